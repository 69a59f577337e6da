/*
 * Builds the dialogue scene in code, as a scene file would: one DialogueSystem GameObject carries
 * the manager, UI, portrait and background components, and Set fills their private fields with
 * panels, four choice buttons, portrait slots, a character table, an ending screen and two Ink
 * stories. Build stores the new scene in Current, which Type and Screen read, so
 * SceneManager.LoadScene(0) must run it first. Type turns one input line into a click, a choice or
 * a locale switch and then calls Run, which drives PlayerLoop frame by frame. Screen reads the
 * built objects back as text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the example: builds the dialogue scene as a scene file would, turns typed
/// input into clicks, choices and a language switch, and prints what the screen shows.
/// </summary>
public class DialogueScene
{
    /// <summary>
    /// Replaced by each Build, so after a reload it points at the new scene.
    /// </summary>
    public static DialogueScene Current { get; private set; }

    public DialogueManager manager;
    GameObject namePanel, dialoguePanel, screenEnd, loadHome;
    TextMeshProUGUI nameText, dialogueText, endingTitle;
    GameObject[] choices;
    Transform leftSlot, rightSlot;
    Image background;

    /// <summary>Builds scene 0; SceneManager.LoadScene calls it through the build settings.</summary>
    public static DialogueScene Build()
    {
        var scene = Current = new DialogueScene();
        var system = new GameObject("DialogueSystem");
        scene.manager = system.AddComponent<DialogueManager>();
        var ui = system.AddComponent<DialogueUIManager>();
        var portraits = system.AddComponent<DialoguePortraitManager>();
        var backgrounds = system.AddComponent<DialogueBackgroundManager>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        scene.background = new GameObject("Background").AddComponent<Image>();
        Set(backgrounds, "backgroundImage", scene.background);
        // Only the sprite names matter here: SetBackground matches them against the name in an Ink
        // background tag.
        Set(backgrounds, "backgrounds", new[] { Blank("yard", 1920, 1080), Blank("classroom", 1920, 1080) });

        (scene.namePanel, scene.nameText) = Panel("NamePanel");
        (scene.dialoguePanel, scene.dialogueText) = Panel("DialoguePanel");
        Set(ui, "namePanel", scene.namePanel);
        Set(ui, "nameText", scene.nameText);
        Set(ui, "dialoguePanel", scene.dialoguePanel);
        Set(ui, "dialogueText", scene.dialogueText);

        var choiceParent = new GameObject("Choices");
        choiceParent.AddComponent<VerticalLayoutGroup>();
        // Builds exactly four buttons, each a panel with a text child and hidden at first. Type
        // accepts 1 to 4 and Screen numbers from 1, both against this same count.
        scene.choices = Enumerable.Range(0, 4).Select(i =>
        {
            var (button, _) = Panel("Choice" + i, choiceParent.transform);
            button.AddComponent<Button>();
            button.SetActive(false);
            return button;
        }).ToArray();
        Set(ui, "choices", scene.choices);

        // The slots carry no Image of their own, so Screen's GetComponentInChildren finds only a
        // portrait spawned beneath one.
        scene.leftSlot = new GameObject("LeftPortrait").transform;
        scene.rightSlot = new GameObject("RightPortrait").transform;
        var prefab = new GameObject("Portrait");
        prefab.AddComponent<Image>();
        prefab.AddComponent<AspectRatioFitter>();
        Set(portraits, "leftPortraitPos", scene.leftSlot);
        Set(portraits, "rightPortraitPos", scene.rightSlot);
        Set(portraits, "characterPrefabPortraits", prefab);
        // A scale of 1 leaves the size to gender, so the tests see the two characters at 1f as
        // x0.8 (female) and x1.2 (male), while the one at 1.1f keeps x1.1.
        Set(portraits, "characterDatabase", new[]
        {
            Character("Айгерим", CharacterGender.Female, 1f, "happy", "sad"),
            Character("Арман", CharacterGender.Male, 1f, "calm", "happy", "sad"),
            Character("Марат", CharacterGender.Male, 1.1f, "strict", "calm"),
        });

        scene.screenEnd = new GameObject("ScreenEnd");
        // The ending screen starts fully transparent and hidden; the tests see its title and
        // LoadHome only after running five more seconds.
        scene.screenEnd.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        scene.endingTitle = new GameObject("EndingTitle").AddComponent<TextMeshProUGUI>();
        scene.endingTitle.transform.SetParent(scene.screenEnd.transform);
        scene.loadHome = new GameObject("LoadHome");
        scene.loadHome.transform.SetParent(scene.screenEnd.transform);
        scene.screenEnd.SetActive(false);
        scene.loadHome.SetActive(false);
        Set(scene.manager, "ScreenEnd", scene.screenEnd);
        Set(scene.manager, "EndingTitle", scene.endingTitle);
        // The manager's LoadHome field takes the Button component, while Screen checks activeSelf
        // on that button's GameObject.
        Set(scene.manager, "LoadHome", scene.loadHome.AddComponent<Button>());
        Set(scene.manager, "inkJSON_ru", Story("Ink/dialogue_ru.json"));
        Set(scene.manager, "inkJSON_kz", Story("Ink/dialogue_kz.json"));
        return scene;
    }

    /// <summary>Sets a private [SerializeField] field, as Unity's scene loader does.</summary>
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Reads the file relative to the program's own directory and names the asset after it, so
    /// Ink/dialogue_ru.json becomes dialogue_ru. A missing file throws.
    /// </summary>
    public static TextAsset Story(string path) =>
        new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, path))) { name = Path.GetFileNameWithoutExtension(path) };

    static Sprite Blank(string name, float width, float height) => new Sprite { name = name, rect = new Rect(0f, 0f, width, height) };

    /// <summary>
    /// Emotion sprites are named character_emotion and widen by 100 per index, so the second
    /// emotion in a list is 500 by 800.
    /// </summary>
    static CharacterData Character(string name, CharacterGender gender, float scale, params string[] emotions) => new CharacterData
    {
        characterName = name,
        gender = gender,
        portraitScale = scale,
        emotions = emotions.Select((e, i) => new EmotionSprite { emotionName = e, sprite = Blank(name + "_" + e, 400 + 100 * i, 800) }).ToArray(),
    };

    /// <summary>
    /// The text goes on a child object, which is where Screen's GetComponentInChildren finds a
    /// choice's label.
    /// </summary>
    static (GameObject, TextMeshProUGUI) Panel(string name, Transform parent = null)
    {
        var panel = new GameObject(name);
        panel.transform.SetParent(parent);
        var text = new GameObject(name + "Text").AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(panel.transform);
        return (panel, text);
    }

    /// <summary>
    /// One line of typed input: empty is a mouse click, 1 to 4 clicks that choice button if it
    /// shows, any other word selects that locale. Then one second of frames runs.
    /// </summary>
    public static void Type(string line)
    {
        // A number outside 1 to 4, such as 5 or 0, falls through to the locale branch and is taken
        // as a locale code.
        if (int.TryParse(line, out int n) && n >= 1 && n <= 4)
        {
            if (Current.choices[n - 1].activeSelf) DialogueManager.GetInstance().MakeChoice(n - 1);
        }
        else if (line != "")
        {
            LocalizationSettings.SelectedLocale = Locale.CreateLocale(line);
        }
        // Only an empty line clicks. A choice line still runs its second without a click, even
        // when its button is hidden and the choice is ignored.
        Run(1f, line == "");
    }

    /// <summary>Runs frames of 1/60 s; a click holds the mouse button down on the first one.</summary>
    public static void Run(float seconds, bool click = false)
    {
        // One second gives 60 frames, and the mouse is held down only in the first.
        for (int frame = 0; frame < seconds * 60f; frame++) PlayerLoop.RunFrame(1f / 60f, click && frame == 0);
    }

    public string Screen()
    {
        var screen = new StringBuilder($"background: {background.sprite?.name}\n");
        foreach (var (slot, side) in new[] { (leftSlot, "left"), (rightSlot, "right") })
        {
            Image portrait = slot.gameObject.GetComponentInChildren<Image>();
            if (portrait != null)
            {
                // Only a red channel of exactly 1 reads as white, so Color.gray (0.5) or any
                // partly lerped tint prints as grey.
                string tint = portrait.color.r == 1f ? "white" : "grey";
                screen.Append($"{side}: {portrait.sprite?.name} {tint} x{portrait.transform.localScale.x}\n");
            }
        }
        if (namePanel.activeSelf) screen.Append($"name: {nameText.text}\n");
        // TrimEnd drops trailing whitespace such as the newline ending an Ink line.
        if (dialoguePanel.activeSelf) screen.Append($"text: {dialogueText.text.TrimEnd()}\n");
        for (int i = 0; i < choices.Length; i++)
        {
            if (choices[i].activeSelf) screen.Append($"{i + 1}) {choices[i].GetComponentInChildren<TextMeshProUGUI>().text}\n");
        }
        // The ending line shows as soon as the screen object is active, even with an empty title.
        // [LoadHome] is appended once that button's object is active.
        if (screenEnd.activeSelf) screen.Append($"ending: {endingTitle.text}{(loadHome.activeSelf ? " [LoadHome]" : "")}\n");
        return screen.ToString();
    }
}
