// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro), which can't run here: only the
// members the plugin calls, plus Engine, the host's frame loop. Nothing is rendered; the GUI keeps a
// record of what each frame drew and takes the host's input for numbered controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        public string name { get; set; }
        public Object() => live.Add(this);

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // The copy keeps the original's name, whereas Unity adds "(Clone)". Its behaviours get
            // neither Awake nor OnEnable, which Unity calls on an active instance. MemberwiseClone
            // copies every field and shares the objects that reference fields point to, where
            // Unity copies serialized fields.
            var copy = new GameObject(original.name) { active = original.active };
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = component.Copy();
                clone.gameObject = copy;
                copy.components.Add(clone);
                live.Add(clone);
            }
            copy.transform.SetParent(parent);
            foreach (var child in original.transform.children)
                Instantiate(child.gameObject, copy.transform);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public Transform transform { get; }
        public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                // Awake runs here even on an inactive object, and SetActive never calls it later,
                // whereas Unity puts off Awake until the object first becomes active.
                behaviour.Call("Awake");
                if (activeInHierarchy) behaviour.Call("OnEnable");
            }
            return component;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            active = value;
            // Only this object's own behaviours get OnEnable or OnDisable, whatever their enabled
            // flag. Unity also calls them on the enabled behaviours of children whose
            // activeInHierarchy changes.
            foreach (var behaviour in components.OfType<MonoBehaviour>())
                behaviour.Call(value ? "OnEnable" : "OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform Find(string path) => path.Split('/').Aggregate(this,
            (found, name) => found?.children.FirstOrDefault(child => child.gameObject.name == name));
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        public void StartCoroutine(IEnumerator routine) => Engine.Start(routine);

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    /// <summary>The host's side of the engine: one call runs one frame, as the engine's loop does.</summary>
    public static class Engine
    {
        static readonly List<IEnumerator> routines = new List<IEnumerator>();

        // As in the engine, a coroutine runs to its first yield at once.
        internal static void Start(IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add(routine);
        }

        /// <summary>Update, then each coroutine one step, then OnGUI twice: with input (a key-down or mouse-down)
        /// as Event.current and the controls' given input, then a repaint, which is what GUI.Drawn keeps.</summary>
        public static void RunFrame(Event input = null)
        {
            Input.pressed = input?.type == EventType.KeyDown ? input.keyCode : KeyCode.None;
            var behaviours = Object.live.OfType<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
            behaviours.ForEach(b => b.Call("Update"));
            foreach (var routine in routines.ToList())
                if (!routine.MoveNext()) routines.Remove(routine);
            foreach (var guiEvent in new[] { input ?? new Event { type = EventType.Layout }, new Event() })
            {
                Event.current = guiEvent;
                GUI.Drawn.Clear();
                GUI.Controls.Clear();
                behaviours.ForEach(b => b.Call("OnGUI"));
                GUI.given.Clear();
            }
            Input.pressed = KeyCode.None;
        }

        /// <summary>Drops every object and coroutine, for a new scene.</summary>
        public static void Reset()
        {
            Object.live.Clear();
            routines.Clear();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public class Texture2D : Object { }
    public class Sprite : Object { }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 here, while Unity gives the current screen or window width.
        /// </summary>
        public static int width => 1920;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Input
    {
        internal static KeyCode pressed;
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == pressed;
    }

    public enum EventType { Repaint, Layout, MouseDown, KeyDown }

    public class Event
    {
        public static Event current { get; internal set; } = new Event();
        public EventType type;
        public Vector2 mousePosition;
        public KeyCode keyCode;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        /// <summary>
        /// This format is not Unity's, which labels each field, as in "(x:885.00, y:20.00, ...)";
        /// the tests' expected strings follow this one.
        /// </summary>
        public override string ToString() => $"({x}, {y}, {width}, {height})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1f, 0f, 0f);
        /// <summary>
        /// Pure yellow here, while Unity's Color.yellow is (1, 0.92, 0.016, 1).
        /// </summary>
        public static Color yellow => new Color(1f, 1f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class ColorUtility
    {
        /// <summary>Reads #RGB, #RRGGBB and #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Named colours and the four-digit #RGBA form, which Unity accepts, return false here.
            if (htmlString == null || !htmlString.StartsWith("#")) return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => $"{c}{c}"));
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, null, out uint v)) return false;
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }

        public static string ToHtmlStringRGBA(Color color) =>
            string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(c => ((int)Math.Round(Math.Clamp(c, 0f, 1f) * 255f)).ToString("X2")));
    }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public enum TextAnchor { MiddleCenter }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    /// <summary>Draws nothing: Drawn holds what this frame drew, Controls its layout controls by number.</summary>
    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static readonly List<string> Drawn = new List<string>();
        public static readonly List<string> Controls = new List<string>();
        internal static readonly Dictionary<int, object> given = new Dictionary<int, object>();

        /// <summary>Hands control number n its input for the next frame: true for a button, a string for a field, a float for a slider.</summary>
        public static void Give(int control, object input) => given[control] = input;

        internal static object Control(string what)
        {
            Drawn.Add($"[{Controls.Count}] {what}");
            Controls.Add(what);
            return given.TryGetValue(Controls.Count - 1, out object input) ? input : null;
        }

        public static void DrawTexture(Rect position, Texture2D image) => Drawn.Add($"texture {image?.name} {position}");
        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add($"label {text} {position}");
        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GUI.Drawn.Add($"window {text} {screenRect}");
            func(id);
            return screenRect;
        }

        public static void Label(string text) => GUI.Drawn.Add("label " + text);
        public static bool Button(string text) => GUI.Control("button " + text) != null;
        public static string TextField(string text) => (string)GUI.Control("field " + text) ?? text;

        public static float HorizontalSlider(float value, float leftValue, float rightValue) =>
            GUI.Control($"slider {value} ({leftValue} to {rightValue})") is float v ? Math.Clamp(v, leftValue, rightValue) : value;

        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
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
