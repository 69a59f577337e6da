/*
 * Runs an Ink story through the dialogue UI. At Start it picks the Ink JSON asset for the selected
 * locale, builds a Story and advances it one line per click or choice. Tags on each line set the
 * speaker name, portrait emotion, background and the ink `ending` variable, and the text goes to
 * DialogueUIManager for typing, after which choices are shown. When the story cannot continue,
 * portraits and panel are cleared and, if the story declares `ending`, a localized title fades in
 * over a black screen. A locale change reselects the asset and reloads the active scene, which
 * restarts the story.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Ink.Runtime;
using TMPro;



public class DialogueManager : MonoBehaviour
{
    [Header("Ink File")]

    [SerializeField]
    private TextAsset inkJSON_ru;
    [SerializeField]
    private TextAsset inkJSON_kz;
    /// <summary>
    /// Set by SelectInkForCurrentLocale from the two serialized assets; EnterDialogueMode reads it,
    /// so selection has to happen first.
    /// </summary>
    private TextAsset inkJSON;    // Сюда подставляется выбранный файл


    [Header("Ending Screen")]
    [SerializeField] private GameObject ScreenEnd;
    [SerializeField] private TextMeshProUGUI EndingTitle;
    [SerializeField] private Button LoadHome;

    /// <summary>
    /// Seconds for the black screen to go from alpha 0 to 1; at 1.5 s and 60 fps that is about 90
    /// frames.
    /// </summary>
    [SerializeField] private float fadeDuration = 1.5f;
    // Менеджеры (компоненты, на которые ссылаемся)
    private DialogueUIManager uiManager;
    /// <summary>
    /// Looked up with GetComponent in Awake, so these components have to sit on the same GameObject
    /// as this one.
    /// </summary>
    private DialoguePortraitManager portraitManager;
    private DialogueBackgroundManager backgroundManager;
    private BgMusicScript audioManager;

    // История Ink
    private Story currentStory;
    /// <summary>
    /// Gates all click handling in Update; false until EnterDialogueMode and again after
    /// ExitDialogueMode.
    /// </summary>
    private bool dialogueIsPlaying;

    private static DialogueManager instance;


    private void Awake()
    {
        // A second manager destroys its whole GameObject and returns before fetching components,
        // so the first one stays the static instance.
        if (instance != null && instance != this)
        {
            Debug.LogWarning("Нашел больше одного DialogueManager"); 
            Destroy(gameObject);
            return;
        }
        instance = this;

        uiManager = GetComponent<DialogueUIManager>();
        portraitManager = GetComponent<DialoguePortraitManager>();
        backgroundManager = GetComponent<DialogueBackgroundManager>();

        // Only the background manager is null-checked here; ContinueStory skips backgrounds when
        // it is missing, while the UI and portrait managers are used without checks.
        if (backgroundManager == null)
        {
            Debug.LogError("DialogueBackgroundManager не найден!");
        }
    }

    public static DialogueManager GetInstance()
    {
        return instance;
    }

    private void Start()
    {
        dialogueIsPlaying = false;
        // Initialize hides the panels and caches the choice button texts; DisplayChoices depends
        // on that cache, so this has to run before EnterDialogueMode.
        uiManager.Initialize();

        // The event is static, so the handler is removed in OnDestroy; otherwise a destroyed
        // manager would still be called after a scene reload.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

        // 2. теперь уже можно обращаться к SelectedLocale
        SelectInkForCurrentLocale();
        // Without an asset the story is never created and Update keeps returning early.
        if (inkJSON == null)
        {
            Debug.LogError("Ink файл для выбранного языка не назначен!");
            return;
        }

        EnterDialogueMode();
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void Update()
    {
        if (!dialogueIsPlaying)
        {
            return;
        }

        // Проверяем нажатие ЛКМ
        if (Input.GetMouseButtonDown(0))
        {
            // First click while typing shows the whole line and its choices; SkipTyping stops the
            // coroutine without its completion callback, so choices are shown here directly. A
            // later click advances only when there are no choices, otherwise the story waits for
            // MakeChoice.
            if (uiManager.IsTyping())
            {
                // 1. Если текст пишется, пропускаем эффект печати и показываем всё сразу
                uiManager.SkipTyping(currentStory.currentText);
                uiManager.DisplayChoices(currentStory.currentChoices);
            }
            else
            {
                // 2. Если есть выборы, ждём, пока игрок нажмёт на вариант
                if (currentStory.currentChoices.Count == 0)
                {
                    ContinueStory();
                }
            }
        }
    }

    public void EnterDialogueMode()
    {
        // Создаем новый объект Story
        currentStory = new Story(inkJSON.text);
        BindExternalFunctions();

        dialogueIsPlaying = true;
        uiManager.ShowPanel();
        ContinueStory();
    }

    private void BindExternalFunctions()
    {
        // Lets ink call Name("...") to set the name panel; bound before the first ContinueStory so
        // even the first line can use it.
        currentStory.BindExternalFunction("Name", (string characterName) => {
            uiManager.SetNameText(characterName);
        });

    }

    private void ExitDialogueMode()
    {
        Debug.Log("Диалог завершён.");
        // Portraits and panel are cleared before the ending check, so the ending screen shows over
        // an empty scene.
        portraitManager.ClearAllPortraits();
        dialogueIsPlaying = false;
        uiManager.HidePanel();
        // Contains is true only if the ink file declares `ending`; its value may have been set
        // earlier by an `ending:` tag in ContinueStory.
        if (currentStory.variablesState.Contains("ending"))
        {
            string ending = currentStory.variablesState["ending"]?.ToString();
            string locale = LocalizationSettings.SelectedLocale.Identifier.Code;  // "ru" / "kk"

            string finalTitle = GetFinalTitle(locale, ending);

            StartCoroutine(ShowEndingScreen(finalTitle));
        }
        else
        {
            Debug.Log("Переменная ending не найдена — экран финала не показываем.");
        }
    }
    /// <summary>
    /// Any locale code starting with "ru" gets Russian titles, every other code Kazakh ones.
    /// Unknown or null endings fall to default, the neutral title. Example: locale "kk-KZ" with
    /// ending "kz_bad_end" gives the Kazakh bad title; locale "ru-RU" with "kz_good" matches no
    /// Russian case and gives the Russian neutral title.
    /// </summary>
    private string GetFinalTitle(string locale, string ending)
    {
        // Русская версия
        if (locale.StartsWith("ru"))
        {
            switch (ending)
            {
                case "good":
                case "ru_good":
                    return "Хороший финал.";
                case "bad":
                case "ru_bad":
                    return "Плохой финал.";
                case "neutral":
                case "ru_neutral":
                default:
                    return "Нейтральный финал.";
            }
        }

        // Казахская версия
        switch (ending)
        {
            case "good":
            case "kz_good":
            case "kz_good_end":
                return "Жақсы финал.";
            case "bad":
            case "kz_bad":
            case "kz_bad_end":
                return "Жаман финал.";
            case "neutral":
            case "kz_neutral":
            case "kz_neutral_end":
            default:
                return "Бейтарап финал.";
        }
    }

    /// <summary>
    /// Fades the black screen in, shows the title after a short pause, then fades in the home
    /// button over about one second.
    /// </summary>
    private IEnumerator ShowEndingScreen(string title)
    {
        ScreenEnd.SetActive(true);

        // Title stays empty during the fade, so only the dark background appears at first.
        EndingTitle.text = "";

        // ScreenEnd must carry an Image; the original RGB of image and text are kept and only
        // alpha is driven.
        Image blackImage = ScreenEnd.GetComponent<Image>();
        Color bg = blackImage.color;
        Color txt = EndingTitle.color;


        float t = 0f;

        while (t < fadeDuration)  //плавный fade
        {
            t += Time.deltaTime;
            // Alpha ramps linearly with elapsed time; with fadeDuration 1.5, t = 0.75 gives a =
            // 0.5.
            float a = t / fadeDuration;

            blackImage.color = new Color(bg.r, bg.g, bg.b, a);
            EndingTitle.color = new Color(txt.r, txt.g, txt.b, a);

            yield return null;
        }
        yield return new WaitForSeconds(0.4f); //небольшая пауза
        EndingTitle.text = title;

        yield return new WaitForSeconds(1f);  //пауза перед появлением кнопки

        if (LoadHome != null)  //плавное появление кнопки
        {
            LoadHome.gameObject.SetActive(true);

            // A CanvasGroup is added when missing so one alpha value fades the whole button with
            // its children.
            CanvasGroup group = LoadHome.GetComponent<CanvasGroup>();
            if (group == null)
            {
                group = LoadHome.gameObject.AddComponent<CanvasGroup>();
            }

            group.alpha = 0f;

            float btnT = 0f;
            while (btnT < 1f)
            {
                btnT += Time.deltaTime;
                group.alpha = btnT;
                yield return null;
            }
        }

        Debug.Log("Показана концовка: " + title);
    }

    /// <summary>
    /// Advances to the next non-blank line, applies its tags, then types it; when the story cannot
    /// continue the dialogue ends.
    /// </summary>
    private void ContinueStory()
    {
        if (currentStory.canContinue)
        {
            // ✅ Отключаем NamePanel перед обработкой тегов
            uiManager.SetNameText("");

            // Continue can call the bound Name function, which sets the name after the clear
            // above; a speaker tag below overrides it.
            string newLine = currentStory.Continue();

            // Пропускаем пустые строки
            while (string.IsNullOrWhiteSpace(newLine) && currentStory.canContinue)
            {
                newLine = currentStory.Continue();
            }

            // currentTags reflect only the last Continue, so tags on blank lines skipped by the
            // loop above are not read.
            string speaker = "";
            string emotion = "";
            string background = "";

            // Чтение тегов из Ink
            foreach (string tag in currentStory.currentTags)
            {
                // Prefixes are matched case-sensitively and the value is trimmed, e.g. "emotion:
                // sad " gives "sad"; a repeated tag of the same kind overwrites the earlier value.
                if (tag.StartsWith("speaker:"))
                {
                    speaker = tag.Substring("speaker:".Length).Trim();
                    uiManager.SetNameText(speaker); // 🔥 Это покажет NamePanel с нужным именем
                }
                else if (tag.StartsWith("emotion:"))
                {
                    emotion = tag.Substring("emotion:".Length).Trim();
                }
                else if (tag.StartsWith("background:"))
                {
                    background = tag.Substring("background:".Length).Trim();
                }
                else if (tag.StartsWith("sound:"))
                {
                    string soundName = tag.Substring("sound:".Length).Trim();
                }
                else if (tag.StartsWith("ending:"))
                {
                    string endingValue = tag.Substring("ending:".Length).Trim();
                    // Ink не даёт присвоить необъявленную переменную
                    if (currentStory.variablesState.Contains("ending"))
                    {
                        // The value is stored only if the ink file declares `ending`, since ink
                        // rejects undeclared variables; ExitDialogueMode reads it later.
                        currentStory.variablesState["ending"] = endingValue;
                    }
                }
            }

            // Without a background tag the current background stays.
            if (!string.IsNullOrEmpty(background) && backgroundManager != null)
            {
                backgroundManager.SetBackground(background);
            }

            // Устанавливаем эмоцию
            if (!string.IsNullOrEmpty(speaker) && !string.IsNullOrEmpty(emotion))
            {
                // A portrait is spawned or updated only when speaker and emotion are both tagged
                // on the same line.
                portraitManager.SetCharacterEmotion(speaker, emotion);
            }

            // Запуск печати текста
            if (!string.IsNullOrWhiteSpace(newLine))
            {
                // Choices appear only after typing completes; a blank line, such as at a choice
                // point, shows them at once.
                uiManager.StartTyping(newLine, () => {
                    uiManager.DisplayChoices(currentStory.currentChoices);
                });
            }
            else
            {
                uiManager.DisplayChoices(currentStory.currentChoices);
            }
        }
        else
        {
            // canContinue is false both at the end of the story and while it waits at choices, but
            // in the latter case MakeChoice is the path taken, since Update does not call
            // ContinueStory when choices exist.
            ExitDialogueMode();
        }
    }

    /// <summary>
    /// choiceIndex is the position in currentChoices, which matches button order because
    /// DisplayChoices fills buttons in that order. Old buttons are hidden before the story moves
    /// on.
    /// </summary>
    public void MakeChoice(int choiceIndex)
    {
        uiManager.HideChoices();
        currentStory.ChooseChoiceIndex(choiceIndex);
        ContinueStory();
    }

    private void RefreshChoices()
    {

        uiManager.DisplayChoices(currentStory.currentChoices);
    }
    private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
    {
        // The reload creates a fresh manager whose Start selects the asset again and begins the
        // story from the top.
        SelectInkForCurrentLocale();

        //   2. Перезагружаем текущую сцену
        Scene activeScene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(activeScene.buildIndex);
    }

    void SelectInkForCurrentLocale()
    {
        var code = LocalizationSettings.SelectedLocale.Identifier.Code;

        // Exact code match only; any other code, e.g. "en", falls back to the Russian asset.
        switch (code)
        {
            case "ru":
            case "ru-RU":
                inkJSON = inkJSON_ru;
                break;
            case "kk":
            case "kk-KZ":
                inkJSON = inkJSON_kz;
                break;

            default:
                inkJSON = inkJSON_ru;
                break;
        }

        Debug.Log("Выбран Ink-файл: " + (inkJSON != null ? inkJSON.name : "не назначен"));
    }

}
