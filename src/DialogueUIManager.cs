/*
 * Owns the dialogue panel, name panel, typed text and a fixed set of choice buttons driven by
 * DialogueManager. Initialize has to run first: it hides the panels and caches each button's text
 * component, which DisplayChoices writes into. Text is typed one character per typingSpeed seconds
 * in a coroutine whose handle also serves as the IsTyping flag; finishing calls a callback, while
 * SkipTyping stops it without calling it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Ink.Runtime;

public class DialogueUIManager : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField]
    private GameObject namePanel;
    [SerializeField]
    private TextMeshProUGUI nameText;

    [SerializeField]
    private GameObject dialoguePanel;
    [SerializeField]
    private TextMeshProUGUI dialogueText;

    [Header("Choices")]
    [SerializeField]
    private GameObject[] choices;
    /// <summary>
    /// Parallel to choices: entry i is the text inside button i.
    /// </summary>
    private TextMeshProUGUI[] choicesText;

    [Header("Typing Effect")]
    [SerializeField]
    private float typingSpeed = 0.03f;
    /// <summary>
    /// Non-null only while a line is being typed.
    /// </summary>
    private Coroutine typingCoroutine;

    // вызывается в DialogueManager.Start()
    public void Initialize()
    {
        dialoguePanel.SetActive(false);
        namePanel.SetActive(false);

        // Собираем TMP-текстовые ссылки для каждой кнопки
        choicesText = new TextMeshProUGUI[choices.Length];
        int index = 0;
        foreach (GameObject choice in choices)
        {
            // Takes the first TextMeshProUGUI in the button's hierarchy; a button without one
            // leaves a null entry.
            choicesText[index] = choice.GetComponentInChildren<TextMeshProUGUI>();
            index++;
        }
    }

    // ========== ПОКАЗ / СКРЫТИЕ ПАНЕЛИ ==========

    public void ShowPanel()
    {
        dialoguePanel.SetActive(true);
    }

    public void HidePanel()
    {
        namePanel.SetActive(false);
        dialoguePanel.SetActive(false);
        // Clears text and hides choices so the next ShowPanel starts blank.
        dialogueText.text = "";
        nameText.text = "";
        HideChoices();
    }

    // ========== ИМЯ ГОВОРЯЩЕГО ==========

    public void SetNameText(string name)
    {
        // Whitespace-only names count as empty and hide the name panel.
        if (string.IsNullOrWhiteSpace(name))
        {
            namePanel.SetActive(false);
            nameText.text = "";
        }
        else
        {
            namePanel.SetActive(true);
            nameText.text = name;
        }
    }

    // ========== ТЕКСТ С ПЕЧАТАЮЩИМ ЭФФЕКТОМ ==========

    public void StartTyping(string text, System.Action onComplete)
    {
        // Stopping the previous coroutine keeps two from appending to the same text; the stopped
        // one's callback never runs.
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
        }
        typingCoroutine = StartCoroutine(TypeText(text, onComplete));
    }

    public void SkipTyping(string fullText)
    {
        if (typingCoroutine != null)
        {
            StopCoroutine(typingCoroutine);
            typingCoroutine = null;
        }

        dialogueText.text = fullText;
    }

    public bool IsTyping()
    {
        return typingCoroutine != null;
    }

    private IEnumerator TypeText(string text, System.Action onComplete)
    {
        dialogueText.text = "";
        foreach (char letter in text.ToCharArray())
        {
            dialogueText.text += letter;
            yield return new WaitForSeconds(typingSpeed);
        }

        // Cleared before the callback so IsTyping is already false inside it.
        typingCoroutine = null;
        // когда дописали — сообщаем DialogueManager, чтобы он показал кнопки
        onComplete?.Invoke();
    }

    // ========== КНОПКИ ВЫБОРА ==========

    public void DisplayChoices(List<Choice> currentChoices)
    {
        // Choices beyond the button count are logged and not shown.
        if (currentChoices.Count > choices.Length)
        {
            Debug.LogError($"Недостаточно кнопок выбора! Нужно {currentChoices.Count}");
        }

        int index = 0;
        foreach (Choice choice in currentChoices)
        {
            if (index >= choices.Length) break;
            choices[index].gameObject.SetActive(true);
            choicesText[index].text = choice.text;
            index++;
        }

        // Buttons past the last choice are hidden; with no choices every button is hidden.
        for (int i = index; i < choices.Length; i++)
        {
            choices[i].gameObject.SetActive(false);
        }

        if (currentChoices.Count > 0)
        {
            StartCoroutine(SelectFirstChoice());
        }

        // Rebuilds the layout in this frame so spacing follows the buttons just toggled; requires
        // at least one button in choices.
        FixChoicesSpacing();

        if (currentChoices.Count > 0)
        {
            StartCoroutine(SelectFirstChoice());
        }

    }



    private void FixChoicesSpacing()
    {
        Transform parent = choices[0].transform.parent;

        if (parent.GetComponent<UnityEngine.UI.VerticalLayoutGroup>() != null)
        {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(parent.GetComponent<RectTransform>());
        }
    }

    private IEnumerator SelectFirstChoice()
    {
        // Selection is cleared, then set after the frame ends, so keyboard or controller
        // navigation starts on the first button.
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        EventSystem.current.SetSelectedGameObject(choices[0].gameObject);
    }

    /// <summary>
    /// Only deactivates the buttons; their texts stay until the next DisplayChoices.
    /// </summary>
    public void HideChoices()
    {
        foreach (GameObject choice in choices)
        {
            choice.SetActive(false);      // только выключаем кнопку
        }
    }
}
