// Stand-in for Unity's engine library (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Events): a plain
// object hierarchy with components, rect geometry and host-set input, time and screen. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>
        /// Unity defers destruction to the end of the frame and refuses to destroy a Transform.
        /// Here the object or component goes at once, and a Transform is removed like any other
        /// component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject) gameObject.DestroyTree();
            else if (obj is Component component && !obj.destroyed) component.gameObject.RemoveComponent(component);
        }

        public static implicit operator bool(Object obj) => obj != null;
        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Type transformType = types.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AddComponent(transformType);
            foreach (Type type in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t && transform is null) transform = t;
            // Only Awake runs, and it runs at once even on an inactive object. Unity delays Awake
            // until the object becomes active and later calls OnEnable and Start, which this stub
            // never does unless they are sent with SendMessage.
            if (component is MonoBehaviour) component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// Unity's parameterless overload skips inactive objects. This search also returns
        /// components of inactive children.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// Only the flag changes. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours, which does not happen here.
        /// </summary>
        public void SetActive(bool value) => active = value;

        /// <summary>Calls the named method on every MonoBehaviour of this object, as the player loop does.</summary>
        public void SendMessage(string methodName)
        {
            // With no matching method nothing happens. Unity's default options log an error when
            // no receiver exists.
            foreach (Component component in components.ToList()) if (component is MonoBehaviour) component.Call(methodName);
        }

        internal void RemoveComponent(Component component)
        {
            components.Remove(component);
            component.destroyed = true;
            if (component is MonoBehaviour) component.Call("OnDestroy");
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (Transform child in transform) child.gameObject.DestroyTree();
            transform.SetParent(null);
            active = false;
            foreach (Component component in components.ToList()) RemoveComponent(component);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal void Call(string methodName)
        {
            for (Type type = GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) { method.Invoke(this, null); return; }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;

        /// <summary>
        /// worldPositionStays is ignored, and anchoredPosition and localScale stay as they were.
        /// Unity adjusts them so the world position and scale stay the same.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent is null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }

        /// <summary>For UI objects, the pivot's position on the screen.</summary>
        public Vector3 position => this is RectTransform rect ? rect.ScreenPivot() : Vector3.zero;
        internal Vector2 LossyScale => parent is null ? (Vector2)localScale : Vector2.Scale(parent.LossyScale, localScale);

        // A copy, so children may be destroyed or moved while they are enumerated.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        private RectTransform ParentRect => parent as RectTransform;
        // A root canvas covers the screen.
        private bool IsRootCanvas => ParentRect is null && !(GetComponent<Canvas>() is null);

        public Rect rect
        {
            get
            {
                Vector2 size = IsRootCanvas ? new Vector2(Screen.width, Screen.height)
                    : (ParentRect is null ? Vector2.zero : Vector2.Scale(ParentRect.rect.size, anchorMax - anchorMin)) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        internal Vector2 ScreenPivot()
        {
            if (IsRootCanvas) return Vector2.Scale(new Vector2(Screen.width, Screen.height), pivot);
            if (ParentRect is null) return anchoredPosition;
            Rect area = ParentRect.rect;
            Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            Vector2 local = new Vector2(area.x + anchor.x * area.width, area.y + anchor.y * area.height) + anchoredPosition;
            return ParentRect.ScreenPivot() + Vector2.Scale(ParentRect.LossyScale, local);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera camera, out Vector2 localPoint)
        {
            Vector2 scale = rect.LossyScale;
            Vector2 offset = screenPoint - rect.ScreenPivot();
            localPoint = new Vector2(offset.x / scale.x, offset.y / scale.y);
            return true;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        /// <summary>
        /// Unity's Vector2 equality is approximate and treats vectors that differ only by a tiny
        /// amount as equal. This comparison is exact.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        /// <summary>
        /// Unity returns 0 for an empty array. Here an empty array throws.
        /// </summary>
        public static float Max(params float[] values) => values.Max();
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Min(params float[] values) => values.Min();
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0, 1);
        public static float Abs(float value) => Math.Abs(value);
        public static float Ceil(float value) => (float)Math.Ceiling(value);
        public static float Round(float value) => (float)Math.Round(value, MidpointRounding.ToEven);
    }

    /// <summary>
    /// Members are numbered in order from zero, unlike Unity's KeyCode. The names match Unity's,
    /// but numeric values that are cast or stored do not.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Sprite : Object { }
    public class Font : Object { }
    public class Camera : Behaviour { }

    public static class Time
    {
        /// <summary>Set by the host, which advances it every frame.</summary>
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Keys and buttons of the current frame, set by the host.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<string> ButtonsDown = new HashSet<string>();
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key) || KeysDown.Contains(key);
        public static bool GetButtonDown(string name) => ButtonsDown.Contains(name);
    }

    public sealed class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; !(t is null); t = t.parent) root = t.gameObject.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
        // No layout engine: there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "start" };
        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Unity finishes loading a scene in a later frame. Here the change is immediate and
        /// activeSceneChanged fires before LoadScene returns.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Scene previous = active;
            active = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(previous, active);
        }
    }
}
