// Stand-in for the Unity engine's object model (UnityEngine): Object (destroyed-equals-null rule,
// Instantiate, Destroy), Component, Behaviour and GameObject with a real component list, activation
// and OnEnable/OnDisable propagation. Headless; the frame loop lives in EngineHost.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        internal bool _destroyed;
        private string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// hideFlags is only stored in this stub and nothing here reads it, whereas Unity uses
        /// these flags to hide objects and to keep them from being saved or unloaded.
        /// </summary>
        public HideFlags hideFlags { get; set; }

        internal static bool Alive(Object o) { return (object)o != null && !o._destroyed; }
        internal Object CloneRaw() { return (Object)MemberwiseClone(); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        public override bool Equals(object other) { return other == null ? !Alive(this) : ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, position, rotation);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, null, null); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) EngineHost._pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

        // Headless there is no scene to unload (Application.LoadLevel* only logs), so nothing to keep.
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject g in EngineHost._objects)
            {
                if (!g._activeInHierarchy || g._destroyed) continue;
                foreach (Component c in g._components) if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go == null ? null : _go._transform; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }
        public override string name { get { return _go == null ? base.name : _go.name; } set { if (_go == null) base.name = value; else _go.name = value; } }

        public T GetComponent<T>() { return _go == null ? default(T) : _go.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; EnabledChanged(); } }
        }

        public bool isActiveAndEnabled { get { return _enabled && _go != null && _go._activeInHierarchy; } }

        internal virtual void EnabledChanged() { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _activeInHierarchy, _isAsset, _dying;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false)
        {
            EngineHost._objects.Add(this);
            RefreshActive();
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        // The object with its Transform only, not yet in the scene (Instantiate builds clones with it).
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            _transform = rect ? new RectTransform() : new Transform();
            _transform._go = this;
            _components.Add(_transform);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshActive();
        }

        // Recomputes activeInHierarchy down the hierarchy first, then sends Awake/OnEnable or OnDisable to
        // the objects that changed (so an Awake already sees its children active, as in Unity).
        internal void RefreshActive()
        {
            List<GameObject> changed = new List<GameObject>();
            MarkActive(changed);
            foreach (GameObject g in changed)
                foreach (Component c in g._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb._destroyed) continue;
                    if (g._activeInHierarchy) mb.Activate(); else mb.Deactivate();
                }
        }

        private void MarkActive(List<GameObject> changed)
        {
            Transform p = _transform._parent;
            bool now = !_destroyed && !_isAsset && _activeSelf && (p == null || p._go._activeInHierarchy);
            if (now == _activeInHierarchy) return;
            _activeInHierarchy = now;
            changed.Add(this);
            foreach (Transform child in _transform._children) child._go.MarkActive(changed);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return _transform;
            if (type == typeof(RectTransform)) return MakeRect();
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            Component c = (Component)Cloner.New(type);
            Attach(c);
            if (_activeInHierarchy && c is MonoBehaviour) ((MonoBehaviour)c).Activate();
            return c;
        }

        internal void Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
            if (c is MonoBehaviour) EngineHost._behaviours.Add((MonoBehaviour)c);
        }

        // Unity swaps the Transform for a RectTransform when one is asked for; hierarchy and pose carry over.
        private RectTransform MakeRect()
        {
            if (_transform is RectTransform) return (RectTransform)_transform;
            Transform old = _transform;
            RectTransform rt = new RectTransform();
            rt._go = this;
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            rt._children.AddRange(old._children);
            foreach (Transform c in rt._children) c._parent = rt;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            rt.localPosition = old.localPosition;
            _components[0] = rt;
            _transform = rt;
            old._destroyed = true;
            return rt;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in _components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components) if (c is T) return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !_activeInHierarchy) return;
            foreach (Component c in _components) if (c is T) found.Add((T)(object)c);
            foreach (Transform child in _transform._children) child._go.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!t._go._activeInHierarchy) continue;
                T c = t._go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // Calls the method (no parameter) on every script of the object that has one.
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
            {
                System.Reflection.MethodInfo m = c is MonoBehaviour ? EngineHost.FindMethod(c.GetType(), methodName, false) : null;
                if (m != null) { received = true; EngineHost.Call(c, m); }
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // A name with '/' is a path: the object's name is the last part and its parents match the rest.
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject g in EngineHost._objects)
            {
                if (!g._activeInHierarchy || g._destroyed) continue;
                Transform t = g._transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t._go.name == parts[i]) { t = t._parent; i--; }
                if (i < 0 || (i == 0 && parts[0] == "" && t == null)) return g;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in EngineHost._objects)
                if (g._activeInHierarchy && !g._destroyed && g.tag == tag) return g;
            return null;
        }
    }
}
