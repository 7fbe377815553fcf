// Stands in for the Unity engine's object model and runtime: Object, GameObject, Component,
// Transform, RectTransform, Behaviour, MonoBehaviour, the Awake/Start/Update life cycle,
// coroutines and their yield instructions, deferred Destroy, Resources (prefab templates and
// placeholder textures) with the field filler that stands in for what a prefab would hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: objects, components and a transform tree whose liveness,
    /// activity and awake state feed Engine's frame loop, with Instantiate and Resources.Load
    /// building objects from a prefab name and filling their serialized fields instead of copying
    /// assets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }

    public class Object
    {
        internal bool m_destroyed;
        public virtual string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.m_destroyed, bn = (object)b == null || b.m_destroyed;
            if (an || bn) { return an && bn; }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && m_destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }
        /// <summary>
        /// Unlike Unity, which clones original with its components and field values and names the
        /// copy with a (Clone) suffix, this stub builds a new object named exactly like the
        /// original from its prefab name, so nothing set on original carries over.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            Engine.MainThreadOnly("Instantiate");
            if (original is GameObject go) { return (T)(Object)Prefabs.Make(go.name, parent); }
            if (original is Component c) { return Prefabs.Make(c.gameObject.name, parent).GetComponent(c.GetType()) as T; }
            throw new ArgumentException("cannot instantiate " + original);
        }
        /// <summary>
        /// worldPositionStays is ignored here, while Unity uses it to keep or reset the world
        /// position.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return Instantiate(original, parent); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate<Object>(original, parent); }

        public static void Destroy(Object o) { if (o) { Engine.QueueDestroy(o); } }
        /// <summary>
        /// The delay t is ignored: the object goes at the end of this frame, while Unity waits t
        /// seconds.
        /// </summary>
        public static void Destroy(Object o, float t) { Destroy(o); }
        public static void DestroyImmediate(Object o) { if (o) { Engine.DestroyNow(o); } }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true, m_filled;
        internal readonly long m_serial = Engine.NextSerial();
        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
            Engine.s_roots.Add(this);
        }

        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return !m_destroyed && m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public void SetActive(bool value)
        {
            Engine.MainThreadOnly("SetActive");
            if (m_active == value) { return; }
            m_active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) { ((Transform)new RectTransform()).ReplaceOf(transform); }
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) { Engine.s_behaviours.Add(mb); }
            c.OnAdded();
            if (activeInHierarchy && Engine.s_suspendAwake == 0) { Engine.AwakeOf(c); }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) { if (type.IsInstanceOfType(c) && !c.m_destroyed) { return c; } }
            // On objects built by the filler, a missing concrete component is added and filled,
            // while Unity returns null.
            if (m_filled && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type))
            {
                return Filler.AddFilled(this, type);
            }
            return null;
        }
        public T[] GetComponents<T>() { return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>()
        {
            foreach (Component c in m_components) { if (c is T t && !c.m_destroyed) { return t; } }
            foreach (Transform ch in transform.m_children)
            {
                if (!ch.gameObject.activeInHierarchy) { continue; }
                T t = ch.gameObject.GetComponentInChildren<T>();
                if (t != null) { return t; }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.AllObjects()) { if (go.activeInHierarchy && (go.name == name || Engine.PathOf(go).EndsWith("/" + name))) { return go; } }
            return null;
        }

        /// <summary>
        /// A method found on no component is silently skipped here, while Unity's default
        /// RequireReceiver option logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour)) { continue; }
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) { continue; }
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        internal virtual void OnAdded() { }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 position
        {
            // Parent rotation and scale are ignored: the world position is the sum of the local
            // positions up the chain, unlike in Unity.
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_children.Count; } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public void SetSiblingIndex(int i)
        {
            if (m_parent == null) { return; }
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Max(0, Math.Min(i, m_parent.m_children.Count)), this);
        }
        /// <summary>
        /// Only direct children are matched by name, while Unity also accepts a slash-separated
        /// path.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (Transform c in m_children) { if (c.name == n) { return c; } }
            return null;
        }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) { if (t == p) { return true; } } return false; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == m_parent) { return; }
            Vector3 world = position;
            if (m_parent != null) { m_parent.m_children.Remove(this); } else { Engine.s_roots.Remove(gameObject); }
            m_parent = p;
            if (p != null) { p.m_children.Add(this); } else { Engine.s_roots.Add(gameObject); }
            if (worldPositionStays) { position = world; }
            Engine.Refresh(gameObject);
        }

        // Puts this transform in place of old (same object, parent, children, position).
        internal void ReplaceOf(Transform old)
        {
            GameObject go = old.gameObject;
            gameObject = go;
            m_parent = old.m_parent;
            m_children.AddRange(old.m_children);
            foreach (Transform c in m_children) { c.m_parent = this; }
            if (m_parent != null) { m_parent.m_children[m_parent.m_children.IndexOf(old)] = this; }
            localPosition = old.localPosition;
            go.m_components[go.m_components.IndexOf(old)] = this;
            go.transform = this;
            old.m_destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        /// <summary>
        /// Anchors are ignored here, so these offsets match Unity's only when anchorMin equals
        /// anchorMax.
        /// </summary>
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
        /// <summary>
        /// Unity places the rect's origin at minus pivot times size; here x and y are always 0.
        /// </summary>
        public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;
        /// <summary>
        /// Setting enabled only stores the flag, while Unity would also call OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public bool isActiveAndEnabled { get { return m_enabled && !m_destroyed && gameObject.activeInHierarchy; } }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal MonoBehaviour m_owner;
        internal object m_wait;
        internal long m_frame;      // the frame a null/WaitForEndOfFrame wait resumes at
        internal double m_until;    // the game time a WaitForSeconds wait resumes at
        internal bool m_done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Engine.MainThreadOnly("StartCoroutine");
            if (routine == null) { return null; }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = this };
            c.m_stack.Push(routine);
            Engine.s_coroutines.Add(c);
            Engine.Advance(c);
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) { Engine.Stop(c); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.s_coroutines.ToArray()) { if (c.m_owner == this && c.m_stack.Contains(routine)) { Engine.Stop(c); } }
        }
        /// <summary>
        /// Unlike Unity, which calls the method on this behaviour alone, the call goes through
        /// SendMessage to every MonoBehaviour on the object that has a method of that name.
        /// </summary>
        public void Invoke(string method, float time) { StartCoroutine(InvokeLater(method, time)); }
        private IEnumerator InvokeLater(string method, float time)
        {
            yield return new WaitForSeconds(time);
            SendMessage(method);
        }
    }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_isDone;
        public bool isDone { get { return m_isDone; } }
        /// <summary>
        /// Progress jumps from 0 to 1 here, while Unity reports intermediate values.
        /// </summary>
        public float progress { get { return m_isDone ? 1 : 0; } }
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            m_isDone = true;
            Engine.RunOnMainThread(() => completed?.Invoke(this));
        }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }
        /// <summary>
        /// Unity returns null for a path with no asset; here any texture type gives a fresh blank
        /// texture, GameObject or Object gives a fresh template, and other types give null.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (typeof(Texture).IsAssignableFrom(type)) { return Filler.Blank(path); }
            if (type == typeof(GameObject) || type == typeof(Object)) { return Prefabs.Template(path); }
            return null;
        }
    }

    // Prefab templates: a GameObject standing for Resources/<path>, never in the scene.
    internal static class Prefabs
    {
        private static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        public static GameObject Template(string path)
        {
            string n = path.Substring(path.LastIndexOf('/') + 1);
            GameObject t = new GameObject(n);
            Engine.s_roots.Remove(t);
            t.m_active = false;
            return t;
        }

        // The app class named like the prefab, if there is one.
        public static Type AppType(string name)
        {
            lock (s_types)
            {
                if (!s_types.TryGetValue(name, out Type t))
                {
                    t = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly)
                        .Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null && typeof(MonoBehaviour).IsAssignableFrom(x));
                    s_types[name] = t;
                }
                return t;
            }
        }

        public static GameObject Make(string name, Transform parent)
        {
            GameObject go = Filler.NewObject(name, parent);
            Type t = AppType(name);
            Engine.s_suspendAwake++;
            try
            {
                if (t != null) { Filler.AddFilled(go, t); }
                Engine.PrefabMade?.Invoke(go);
            }
            finally { Engine.s_suspendAwake--; }
            Engine.Refresh(go);
            return go;
        }
    }

    // Fills the serialized fields of a component as the missing prefab would have: see architecture.md.
    internal static class Filler
    {
        private const int MaxDepth = 8;
        private static readonly object Skip = new object();

        public static Texture2D Blank(string name = "blank")
        {
            Texture2D t = new Texture2D(2, 2);
            t.name = name;
            Color32[] px = new Color32[4];
            for (int i = 0; i < 4; i++) { px[i] = new Color32(255, 255, 255, 255); }
            t.SetPixels32(px);
            return t;
        }

        public static GameObject NewObject(string name, Transform parent)
        {
            GameObject go = new GameObject(name, true) { m_filled = true };
            ((RectTransform)go.transform).sizeDelta = new Vector2(Screen.width, 100);
            if (parent != null) { go.transform.SetParent(parent, false); }
            return go;
        }

        public static Component AddFilled(GameObject go, Type type)
        {
            Engine.s_suspendAwake++;
            Component c;
            try
            {
                c = go.AddComponent(type);
                if (c is RawImage ri && ri.texture == null) { ri.texture = Blank(); }
                else if (c is Image im) { im.m_texture = Blank(); }
                FillFields(c, go, "", Depth(go));
            }
            finally { Engine.s_suspendAwake--; }
            Engine.Refresh(go);
            return c;
        }

        private static int Depth(GameObject go)
        {
            int d = 0;
            for (Transform t = go.transform; t != null && t.gameObject.m_filled; t = t.parent) { d++; }
            return d;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                var own = new List<FieldInfo>();
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector))) { continue; }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) { own.Add(f); }
                }
                list.InsertRange(0, own);
            }
            // A GameObject `target` first, then grids, so the fields beside them can be made inside them.
            return list.OrderBy(f => IsTarget(f) ? 0 : typeof(GridLayoutGroup).IsAssignableFrom(f.FieldType) ? 1 : 2).ToList();
        }

        private static bool IsTarget(FieldInfo f)
        {
            return f.Name == "target" && f.FieldType == typeof(GameObject);
        }

        private static void FillFields(object target, GameObject owner, string prefix, int depth)
        {
            GameObject grid = null;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                GameObject where = grid != null && typeof(Button).IsAssignableFrom(f.FieldType) ? grid : owner;
                object v = Make(f.FieldType, prefix + f.Name, where, depth);
                if (v == Skip) { continue; }
                f.SetValue(target, v);
                // A struct's GameObject `target` is its popup or panel: the struct's other parts go inside it.
                if (prefix != "" && IsTarget(f)) { owner = (GameObject)v; }
                if (v is GridLayoutGroup g && prefix != "") { grid = g.gameObject; }
                // The grid's add button holds only its Button: the bars tell pictures from it by
                // GetComponent<ImageUploadItem>() == null.
                if (where == grid && v is Button b) { b.gameObject.m_filled = false; }
            }
        }

        private static bool IsStruct(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum
                && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string) && t.Assembly != typeof(Object).Assembly
                && t.Assembly != typeof(object).Assembly && (t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null);
        }

        private static object Make(Type t, string name, GameObject owner, int depth)
        {
            if (t == typeof(string)) { return ""; }
            // A list's page size, as its prefab sets it (0 would ask the server for no rows).
            if (t == typeof(int) && name.EndsWith("loadCount")) { return 10; }
            if (depth > MaxDepth) { return Skip; }
            if (t == typeof(GameObject)) { return NewObject(name, owner.transform); }
            if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                GameObject go = NewObject(name, owner.transform);
                return typeof(Transform).IsAssignableFrom(t) ? go.transform : go.GetComponent(t);
            }
            if (t == typeof(Texture) || t == typeof(Texture2D)) { return Blank(); }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Type e = t.GetElementType();
                Array a = Array.CreateInstance(e, 3);
                for (int i = 0; i < 3; i++)
                {
                    object v = Make(e, name + "[" + i + "]", owner, depth);
                    if (v == Skip) { return Skip; }
                    a.SetValue(v, i);
                }
                return a;
            }
            if (IsStruct(t))
            {
                object o = Activator.CreateInstance(t);
                FillFields(o, owner, name + ".", depth + 1);
                return o;
            }
            return Skip;
        }
    }
}
