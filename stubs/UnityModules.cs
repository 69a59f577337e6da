// Stand-in for Unity's UI, TextMeshPro, EventSystems, SceneManagement and Localization packages
// (not Unity itself): only the members that src/ and the example call. There is no renderer and no
// layout engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Localization;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color = Color.white;
        public Sprite sprite;

        // Без рендерера размер не нужен
        public void SetNativeSize() { }
    }

    public class Button : Component { }

    public class AspectRatioFitter : Component
    {
        public float aspectRatio = 1f;
    }

    public class VerticalLayoutGroup : Component { }

    public static class LayoutRebuilder
    {
        // Движка разметки нет: ничего не делает
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Component
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public EventSystem() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The scenes of the build, by build index: the host registers one builder per scene.</summary>
        public static readonly List<Action> buildSettings = new List<Action>();
        static Scene active;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex)
        {
            foreach (GameObject root in GameObject.all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(root);
            active = new Scene { buildIndex = sceneBuildIndex };
            buildSettings[sceneBuildIndex]();
        }
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code { get; }
        public LocaleIdentifier(string code) => Code = code;
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; private set; }
        public static Locale CreateLocale(string code) => new Locale { Identifier = new LocaleIdentifier(code) };
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        static Locale selected;
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => selected;
            set
            {
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }
}
