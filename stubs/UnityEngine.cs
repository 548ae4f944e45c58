/*
 * Stand-in for the Unity engine (not the engine itself): the object model, the frame loop, time,
 * input and the few value types that the plugin, the start and the tests call. Nothing is drawn;
 * objects only keep the values a renderer would read. Engine.RunFrame runs one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] private string m_name = "";
        [NonSerialized] private static readonly List<Object> s_pending = new List<Object>();

        public virtual string name { get => m_name; set => m_name = value; }

        /// <summary>
        /// As in the engine, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.m_destroyed, bn = b is null || b.m_destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o != null && !s_pending.Contains(o))
                s_pending.Add(o);
        }

        internal static void DestroyPending()
        {
            List<Object> l = s_pending.ToList();
            s_pending.Clear();
            foreach (Object o in l)
                if (!o.m_destroyed)
                    o.DestroyNow();
        }

        internal virtual void DestroyNow() => m_destroyed = true;

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.s_all.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        /// <summary>
        /// Clones the object with its children and its components' values; references to parts of
        /// the cloned tree point into the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, map);
            foreach (KeyValuePair<Object, Object> par in map)
                if (par.Key is Component c)
                    for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsNotSerialized)
                            {
                                // Unlike Unity, which copies only serialized fields and gives the
                                // copy its own copies of serializable lists and arrays, this
                                // copies private fields too and leaves reference values other than
                                // engine objects, such as lists and dictionaries, shared between
                                // the original and the copy.
                                object v = f.GetValue(c);
                                f.SetValue(par.Value, v is Object o && map.TryGetValue(o, out Object m) ? m : v);
                            }
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return copy;
        }

        private static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform.GetType());
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.GetComponents<Component>().Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform hijo in original.transform)
                Clone(hijo.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal static readonly List<GameObject> s_all = new List<GameObject>();
        [NonSerialized] private readonly List<Component> m_components = new List<Component>();
        [NonSerialized] private bool m_active = true;
        [NonSerialized] private Transform m_transform;

        /// <summary>
        /// A RectTransform among the types replaces the plain Transform; every other type is added
        /// as a component.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            s_all.Add(this);
            m_transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }

        public Transform transform => m_transform;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => m_active = value;

        internal Component Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        /// <summary>
        /// Awake runs at once, as in the engine.
        /// </summary>
        public Component AddComponent(Type t)
        {
            Component c = Attach((Component)Activator.CreateInstance(t, true));
            // This calls Awake even when the object is inactive; Unity delays Awake until the
            // object first becomes active.
            Engine.Call(c, "Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c)
                    return c;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default;
            if (GetComponent<T>() is T c)
                return c;
            foreach (Transform hijo in transform)
                if (hijo.gameObject.GetComponentInChildren<T>(includeInactive) is T h)
                    return h;
            return default;
        }

        public static GameObject Find(string name) => s_all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal void Remove(Component c) => m_components.Remove(c);

        internal override void DestroyNow()
        {
            foreach (Transform hijo in transform)
                hijo.gameObject.DestroyNow();
            transform.SetParent(null);
            foreach (Component c in m_components.ToList())
                c.DestroyNow();
            s_all.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            // OnDestroy runs here for every component; Unity calls it only on objects that were
            // active at some point.
            Engine.Call(this, "OnDestroy");
            m_gameObject.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] private Transform m_parent;
        [NonSerialized] private readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent => m_parent;

        public Vector3 position
        {
            // World position is only the sum of local positions up the chain; localScale and
            // rotation play no part, unlike Unity, where the parent's rotation and scale also
            // apply.
            get => (m_parent != null ? m_parent.position : Vector3.zero) + localPosition;
            set => localPosition = value - (m_parent != null ? m_parent.position : Vector3.zero);
        }

        /// <summary>
        /// Local values are kept either way: the stand-in has no rotation or scale to undo.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            // worldPositionStays is ignored; in Unity, true recomputes the local values so that
            // the world position stays unchanged.
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            // With no parent, this throws here, while Unity moves a root object to the front of
            // the scene's root objects.
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(0, this);
        }

        public Transform Find(string n) => m_children.FirstOrDefault(c => c.name == n);

        /// <summary>
        /// Walks a copy, so children may move or be destroyed meanwhile.
        /// </summary>
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f), anchoredPosition, sizeDelta = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        /// <summary>
        /// The rectangle's size: the parent's share between the anchors plus sizeDelta.
        /// </summary>
        public Vector2 size => Vector2.Scale(parent is RectTransform p ? p.size : Vector2.zero, anchorMax - anchorMin) + sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            Vector2 padre = Vector2.Scale(parent is RectTransform p ? p.size : Vector2.zero, anchorMax - anchorMin);
            if (axis == Axis.Horizontal) sizeDelta.x = value - padre.x;
            else sizeDelta.y = value - padre.y;
        }
    }

    public class CanvasRenderer : Component { }

    public class Sprite : Object { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public override string ToString() => FormattableString.Invariant($"({x:0.#}, {y:0.#})");
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int Clamp(int v, int min, int max) => Math.Min(Math.Max(v, min), max);
        public static float Clamp(float v, float min, float max) => Math.Min(Math.Max(v, min), max);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// This is game time advanced by RunFrame, not real elapsed time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => time;
        /// <summary>
        /// A frame always lasts a fixed tenth of a second here, while Unity measures each frame.
        /// </summary>
        public static float deltaTime => 0.1f;
        internal static void Advance() => time += deltaTime;
    }

    public enum KeyCode
    {
        None, Space, Return, Escape, Tab,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();

        /// <summary>
        /// The stand-in's pointer is given in slot units of the grid under it.
        /// </summary>
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode k) => s_pressed.Contains(k);
        /// <summary>
        /// Since Press holds keys for one frame only, GetKey and GetKeyDown give the same answer
        /// here; in Unity, GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode k) => s_pressed.Contains(k);

        /// <summary>
        /// Holds and presses these keys for the next frame.
        /// </summary>
        public static void Press(params KeyCode[] keys) => s_pressed.UnionWith(keys);

        internal static void EndFrame() => s_pressed.Clear();
    }

    /// <summary>
    /// The engine's player loop: one call runs a frame.
    /// </summary>
    public static class Engine
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Every Update, then every LateUpdate, then the pending destroys; then time moves on and
        /// key presses clear.
        /// </summary>
        public static void RunFrame()
        {
            // Start is never called here, while Unity calls it once before a behaviour's first
            // Update. Both loops also call Update and LateUpdate on components that are added
            // during the pass only from the next frame on.
            foreach (string paso in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour b in GameObject.s_all.ToList().SelectMany(g => g.GetComponents<MonoBehaviour>()))
                    if (!b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy)
                        Call(b, paso);
            Object.DestroyPending();
            Time.Advance();
            Input.EndFrame();
        }

        /// <summary>
        /// Destroys every object at once, as loading an empty scene does.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.s_all.ToList())
                if (g.transform.parent == null)
                    Object.Destroy(g);
            Object.DestroyPending();
            Input.EndFrame();
        }

        internal static void Call(Component c, string metodo)
        {
            if (!s_methods.TryGetValue((c.GetType(), metodo), out MethodInfo m))
            {
                for (Type t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[(c.GetType(), metodo)] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }
}
