/*
 * Plays the dialogue through DialogueScene the way the console example does, and asserts on the
 * text of Screen and on the console log. The constructor points Console at a fresh StringWriter,
 * so every Debug line can be searched through log and Count. Start registers scene 0 with an
 * optional change applied right after Build, selects the locale, loads the scene and runs one
 * second. Type feeds input lines in order and returns the screen after the last one. Statics such
 * as Current, the selected locale and the build list are shared between tests, and each Start's
 * LoadScene destroys the previous scene's root objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The jobs of ../shared/JOBS.md, played as the example plays them: the example's scene, typed
/// input and the stand-in's frames, asserting what the screen shows and what is logged.
/// </summary>
public class DialogueJobsTests
{
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit creates a new instance per test, so each test's log starts empty.
    /// </summary>
    public DialogueJobsTests() => Console.SetOut(log);

    static string Screen => DialogueScene.Current.Screen();

    /// <summary>
    /// The change runs inside the builder before any frame, so swapped fields are in place for the
    /// first Awake and Start.
    /// </summary>
    static string Start(string locale, Action<DialogueScene> change = null)
    {
        SceneManager.buildSettings.Clear();
        SceneManager.buildSettings.Add(() =>
        {
            DialogueScene scene = DialogueScene.Build();
            change?.Invoke(scene);
        });
        LocalizationSettings.SelectedLocale = Locale.CreateLocale(locale);
        SceneManager.LoadScene(0);
        DialogueScene.Run(1f);
        return Screen;
    }

    static string Type(params string[] lines)
    {
        foreach (string line in lines) DialogueScene.Type(line);
        return Screen;
    }

    /// <summary>
    /// Only the Russian asset is replaced, so tests that use it must start in ru.
    /// </summary>
    static void UseTestStory(DialogueScene scene) =>
        DialogueScene.Set(scene.manager, "inkJSON_ru", DialogueScene.Story("Ink/test_story.json"));

    /// <summary>
    /// The en case gets the Russian story, as its expected first line shows.
    /// </summary>
    [Theory]
    [InlineData("ru", "text: Утро. Школьный двор.")]
    [InlineData("kk-KZ", "text: Таң. Мектеп ауласы.")]
    [InlineData("en", "text: Утро. Школьный двор.")]
    public void StartsTypingTheFirstLineOfTheLocalesStory(string locale, string firstLine)
    {
        Assert.Contains(firstLine, Start(locale));
    }

    [Fact]
    public void WithoutAnInkFileForTheLocaleAnErrorIsLoggedAndNoDialogueStarts()
    {
        // Clearing inkJSON_kz leaves a kk start with no story.
        string screen = Start("kk", scene => DialogueScene.Set(scene.manager, "inkJSON_kz", null));
        Assert.Contains("[Error] Ink файл для выбранного языка не назначен!", log.ToString());
        Assert.DoesNotContain("text:", screen);
    }

    [Fact]
    public void TypesOneLetterAtATimeAndAClickCompletesThenAdvances()
    {
        Start("ru");
        // The click in the first frame advances to the next line, and the remaining frames type
        // only part of it.
        DialogueScene.Run(0.1f, click: true);
        string typed = Regex.Match(Screen, "text: (.*)\n").Groups[1].Value;
        // Assert.StartsWith takes the expected prefix first, so this checks that typed is a
        // beginning of the full line.
        Assert.StartsWith(typed, "Привет! Ты сегодня рано.");
        Assert.InRange(typed.Length, 1, 10);

        // Four clicks reach a line that is still typing after its second; the fifth click only
        // completes it.
        string typing = Type("", "", "", "");
        Assert.Contains("text: Садитесь. Сегодня", typing);
        Assert.DoesNotContain("готовились.", typing);
        Assert.Contains("text: Садитесь. Сегодня контрольная по истории, надеюсь, все готовились.\n", Type(""));

        string choices = Type("");
        Assert.Contains("text: Арман, ты готов?\n1) Да, готов!", choices);
        // While choices show, a click changes nothing on screen.
        Assert.Equal(choices, Type(""));
    }

    [Fact]
    public void SpeakerTagShowsTheNameAndALineWithoutOneHidesIt()
    {
        Start("ru", UseTestStory);
        Assert.Contains("name: Арман\n", Type("", ""));
        Assert.DoesNotContain("name:", Type(""));
    }

    [Fact]
    public void TheInkFunctionNameShowsItsNameLikeASpeakerTag()
    {
        Start("ru");
        Assert.Contains("name: Голос\ntext: Все в класс, звонок!", Type("", "", ""));
    }

    [Fact]
    public void PortraitsTakeSlotsInSpawnOrderAndTheSpeakerIsHighlighted()
    {
        Start("ru");
        Assert.Contains("left: Айгерим_happy white x0.8\n", Type(""));
        string second = Type("");
        // The second character takes the right slot and only the speaker stays white. A third
        // character replaces the left portrait.
        Assert.Contains("left: Айгерим_happy grey x0.8\nright: Арман_calm white x1.2\n", second);

        string third = Type("", "");
        Assert.Contains("left: Марат_strict white x1.1\nright: Арман_calm grey x1.2\n", third);
    }

    [Fact]
    public void UnknownSpeakerGetsNoPortraitAndUnknownEmotionWarns()
    {
        Start("ru", UseTestStory);
        Assert.DoesNotContain("left:", Type(""));
        // An unknown emotion still spawns a portrait, but without a sprite, so its name prints
        // empty.
        Assert.Contains("left:  grey x1.2\n", Type(""));
        Assert.Contains("[Warning] Эмоция 'angry' не найдена для 'Арман'", log.ToString());
    }

    [Fact]
    public void BackgroundTagShowsTheBackgroundAndAnUnknownOneKeepsIt()
    {
        Assert.Contains("background: yard\n", Start("ru"));
        Assert.Contains("background: classroom\n", Type("", "", "", ""));

        Start("ru", UseTestStory);
        Assert.Contains("background: yard\n", Type("", "", ""));
        Assert.Contains("[Warning] Фон 'moon' не найден", log.ToString());
    }

    [Fact]
    public void ChoicesShowOnTheButtonsAndAChoicePlaysItsBranch()
    {
        Start("ru");
        string choices = Type("", "", "", "", "", "");
        Assert.EndsWith("1) Да, готов!\n2) Нет...\n3) Наверное.\n", choices);
        // The first button is left selected.
        Assert.Equal("Choice0", EventSystem.current.currentSelectedGameObject.name);

        string branch = Type("2");
        Assert.Contains("text: Я не успел.\n", branch);
        Assert.DoesNotContain("1)", branch);
    }

    [Fact]
    public void MoreChoicesThanButtonsLogsAnErrorAndShowsTheOnesThatFit()
    {
        Start("ru", UseTestStory);
        Assert.EndsWith("1) Один\n2) Два\n3) Три\n4) Четыре\n", Type("", "", "", ""));
        // Five choices overflow the four buttons that DialogueScene builds.
        Assert.Contains("[Error] Недостаточно кнопок выбора! Нужно 5", log.ToString());
        Assert.Equal("Choice0", EventSystem.current.currentSelectedGameObject.name);
    }

    [Theory]
    [InlineData("1", "Хороший финал.")]
    [InlineData("2", "Плохой финал.")]
    [InlineData("3", "Нейтральный финал.")]
    public void TheEndingScreenFadesInWithTheTitleOfTheEnding(string choice, string title)
    {
        Start("ru");
        // Six clicks reach the choice, and then the number picks it.
        Type("", "", "", "", "", "", choice);

        string cleared = Type("");
        // Right after the story ends, everything but the background is cleared and the ending line
        // has an empty title. Five more seconds bring in the title and LoadHome.
        Assert.Equal("background: classroom\nending: \n", cleared);
        DialogueScene.Run(5f);
        Assert.EndsWith($"ending: {title} [LoadHome]\n", Screen);
    }

    [Fact]
    public void AStoryWithoutTheEndingVariableShowsNoEndingScreen()
    {
        Start("ru", UseTestStory);
        Type("", "", "", "", "1", "");
        DialogueScene.Run(5f);
        Assert.Equal("background: yard\n", Screen);
        Assert.Contains("Переменная ending не найдена", log.ToString());
    }

    [Fact]
    public void SwitchingTheLocaleRestartsTheStoryInThatLanguage()
    {
        Start("ru");
        Type("", "");
        Assert.Contains("text: Таң. Мектеп ауласы.", Type("kk"));

        Type("", "", "", "", "", "", "2", "");
        DialogueScene.Run(5f);
        Assert.EndsWith("ending: Жаман финал. [LoadHome]\n", Screen);

        int before = Count("Выбран Ink-файл");
        Assert.Contains("text: Утро. Школьный двор.", Type("ru"));
        Assert.Equal(before + 2, Count("Выбран Ink-файл"));
    }

    [Fact]
    public void ASecondDialogueManagerWarnsAndDestroysItsOwnGameObject()
    {
        Start("ru");
        // AddComponent only registers the second manager; its Awake runs during the following Run.
        var second = new GameObject("SecondDialogue").AddComponent<DialogueManager>();
        DialogueScene.Run(1f);
        // Object's == treats a destroyed object as null, which is why this comparison, and not an
        // is-null test, detects the destruction.
        Assert.True(second == null);
        Assert.Same(DialogueScene.Current.manager, DialogueManager.GetInstance());
        Assert.Contains("[Warning] Нашел больше одного DialogueManager", log.ToString());
    }

    /// <summary>
    /// Counts log lines, so a message logged twice counts twice.
    /// </summary>
    int Count(string message) => log.ToString().Split('\n').Count(line => line.Contains(message));
}
