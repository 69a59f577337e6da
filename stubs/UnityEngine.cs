// Stand-in for the Unity engine (not Unity itself): the UnityEngine members that src/ and the
// example call, and a player loop that the host drives one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // Как в Unity: уничтоженный объект равен null
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroy acts at once in this stub: the object compares equal to null and OnDestroy runs
        /// during the call. Unity delays destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            if (obj is not GameObject go) return;
            go.components.ForEach(c => c.destroyed = true);
            foreach (Transform child in go.transform.children.ToList()) Destroy(child.gameObject);
            go.transform.SetParent(null);
            GameObject.all.Remove(go);
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>())
            {
                PlayerLoop.Call(behaviour, "OnDestroy");
            }
            PlayerLoop.coroutines.RemoveAll(c => c.owner.destroyed);
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.activeSelf = original.activeSelf;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                // Makes a shallow field copy, unlike Unity, which remaps references inside the
                // copied hierarchy. The awoken and started flags are copied too, so a clone of a
                // running behaviour gets no Awake or Start.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children) Instantiate(child.gameObject, copy.transform);
            copy.transform.SetParent(parent);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new RectTransform { gameObject = this });
            all.Add(this);
        }

        /// <summary>
        /// Only the flag changes in this stub: no OnEnable or OnDisable runs, and coroutines keep
        /// running. Unity calls those methods and stops the object's coroutines when it is
        /// deactivated.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            // In this stub Awake waits for the next RunFrame; Unity calls Awake inside
            // AddComponent on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips inactive
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>() =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void SetAsLastSibling() => SetParent(parent);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            PlayerLoop.coroutines.Add(coroutine);
            PlayerLoop.Resume(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => PlayerLoop.coroutines.Remove(coroutine);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int yieldFrame;
        internal float waited;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForEndOfFrame { }

    /// <summary>Цикл кадров: Awake, Start, Update и сопрограммы, как в Unity.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static int frame;

        /// <summary>Runs one frame of the given length; mouseDown holds the left button down for it.</summary>
        public static void RunFrame(float deltaTime, bool mouseDown = false)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Input.mouseDown = mouseDown;
            Behaviours(b => !b.awoken, b => { b.awoken = true; Call(b, "Awake"); });
            Behaviours(b => !b.started, b => { b.started = true; Call(b, "Start"); });
            Behaviours(b => true, b => Call(b, "Update"));
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.yieldFrame == frame || c.routine.Current is WaitForEndOfFrame) continue;
                c.waited += deltaTime;
                if (c.routine.Current is WaitForSeconds wait && c.waited < wait.seconds) continue;
                // Any other yielded value, including a Coroutine from StartCoroutine, waits just
                // one frame in this stub, whereas Unity waits for a yielded Coroutine to finish.
                Resume(c);
            }
            foreach (Coroutine c in coroutines.Where(c => c.routine.Current is WaitForEndOfFrame).ToList()) Resume(c);
            Input.mouseDown = false;
        }

        static void Behaviours(Func<MonoBehaviour, bool> due, Action<MonoBehaviour> run)
        {
            foreach (MonoBehaviour b in GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
            {
                if (b != null && due(b)) run(b);
            }
        }

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Catch(() => info?.Invoke(behaviour, null));
        }

        internal static void Resume(Coroutine c)
        {
            if (!coroutines.Contains(c)) return;
            c.yieldFrame = frame;
            c.waited = 0f;
            Catch(() =>
            {
                if (!c.routine.MoveNext()) coroutines.Remove(c);
            }, () => coroutines.Remove(c));
        }

        static void Catch(Action action, Action onError = null)
        {
            try { action(); }
            catch (Exception e)
            {
                onError?.Invoke();
                e = e is TargetInvocationException { InnerException: not null } t ? t.InnerException : e;
                Debug.LogError(e.GetType().Name + ": " + e.Message);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static bool mouseDown;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Rect rect;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) => this.text = text;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
