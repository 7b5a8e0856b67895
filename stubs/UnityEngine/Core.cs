// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, TextAsset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.destroyed;
            if (b is null) return a.destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object o) => Engine.DestroyLater(o, -1);
        public static void Destroy(Object o, float t) => Engine.DestroyLater(o, t);
        public static void DestroyImmediate(Object o) => Engine.DestroyNow(o);
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            // A child object marks its root here, whereas Unity applies DontDestroyOnLoad only to
            // root objects or components on them and otherwise logs a warning and does nothing.
            if (go != null) go.transform.Root().gameObject.dontDestroy = true;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The instance is only constructed, so its Awake and OnEnable are never called, unlike
        /// Unity, which calls both when it creates a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true, dontDestroy;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            AttachNew(transform);
            Engine.Register(this);
        }

        internal void AttachNew(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            Engine.RegisterComponent(c);
        }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            Engine.HierarchyChanged(this, before);
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return null;
        }
        public T GetComponentInChildren<T>() where T : class => transform.GetComponentInChildren<T>();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(c => r.m_Type0.IsInstanceOfType(c))) AddComponent(r.m_Type0);
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rt = new RectTransform();
                transform.MoveTo(rt);
                components[components.IndexOf(transform)] = rt;
                rt.gameObject = this;
                Engine.RegisterComponent(rt);
                transform.destroyed = true;
                transform = rt;
                return rt;
            }
            var comp = (Component)Activator.CreateInstance(type, true);
            AttachNew(comp);
            Engine.WakeComponentIfNeeded(comp);
            return comp;
        }

        public static GameObject Find(string name)
        {
            // A leading slash is trimmed, so the path need not start at a root object, whereas in
            // Unity a leading slash ties the path to a root.
            string[] parts = name.Trim('/').Split('/');
            foreach (var go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                Transform t = go.transform; bool ok = true;
                for (int i = parts.Length - 1; i >= 0 && ok; i--, t = t?.parent)
                    ok = t != null && t.gameObject.name == parts[i];
                if (ok) return go;
            }
            return null;
        }

        // Calls the named method (any access, with arg if it takes one) on every MonoBehaviour of the object.
        internal void SendMessageInternal(string method, object arg)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Messages.Invoke(mb, method, arg);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => transform.FindInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() where T : class => transform.FindInChildren<T>(true).ToArray();
        public T GetComponentInParent<T>() where T : class
        {
            // Inactive objects on the way up are searched too, whereas Unity's
            // GetComponentInParent by default passes over components on inactive objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        IEnumerable<T> FindInChildren<T>(bool all) where T : class
        {
            foreach (var c in gameObject.components)
                if (c is T t && !c.destroyed) { yield return t; if (!all) yield break; }
            foreach (var child in transform.children)
                if (child.gameObject.activeSelfField)
                    foreach (var t in child.FindInChildren<T>(all)) { yield return t; if (!all) yield break; }
        }

        // Called every frame after the Update pass for components of active objects (Behaviours only while enabled).
        internal virtual void EngineUpdate() { }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, live;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && !destroyed) Engine.SetLive(this, value && gameObject.activeInHierarchy);
            }
        }
        internal void SetEnabledRaw(bool v) => _enabled = v;
        internal virtual void EngineOnEnable() { }
        internal virtual void EngineOnDisable() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
    }

    // Finds and calls MonoBehaviour messages by name, public or not, with results cached per type.
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
            return cache[(type, name)] = m;
        }

        internal static bool Invoke(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                object a = arg;
                if (ps.Length == 1 && a != null && !ps[0].ParameterType.IsInstanceOfType(a) && a is IConvertible)
                    a = Convert.ChangeType(a, ps[0].ParameterType);
                object r = m.Invoke(mb, ps.Length == 1 ? new[] { a } : null);
                if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException);
            }
            return true;
        }
    }
}
