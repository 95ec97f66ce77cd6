// Stand-in for the Unity engine's player loop (UnityEngine), headless: EngineHost is the host's handle
// (a program or test steps frames, registers resources and presses keys); Time, Input, KeyCode and
// Screen read the state it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal class Invocation { public MonoBehaviour _target; public string _method; public float _due; }

        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> _invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, float>> _pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static bool _inEndOfFrame;
        private static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();

        // Folder Resources.Load reads files from.
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        // What Input.touchCount reports.
        public static int TouchCount { get; set; }
        // What a bundle's entry becomes when it is more than a text asset: Unity reads prefabs out of
        // bundles, headless the host builds one from the entry's data (null: the entry stays text).
        public static Func<string, TextAsset, AssetBundle, Object> BundleAssetBuilder { get; set; }
        // Set once the game has called Application.Quit().
        public static bool QuitRequested { get; internal set; }

        // One frame: Start, Update, Invokes, coroutines, Start (for objects made meanwhile), LateUpdate,
        // WaitForEndOfFrame, destroys due; then Time advances.
        public static void Step(float deltaTime)
        {
            Time._frameCount++;
            Time._deltaTime = Math.Min(deltaTime, Time.maximumDeltaTime);
            Input.NextFrame();
            StartPass();
            foreach (MonoBehaviour b in _behaviours.ToArray()) if (b._started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (Invocation i in _invokes.ToArray())
            {
                if (i._due > Time.time || !_invokes.Remove(i) || !Object.Alive(i._target)) continue;
                MethodInfo m = FindMethod(i._target.GetType(), i._method, false);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i._target.GetType().Name + "." + i._method + " couldn't be called.");
                else Call(i._target, m);
            }
            Resume(false);
            StartPass();
            foreach (MonoBehaviour b in _behaviours.ToArray()) if (b._started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            _inEndOfFrame = true;
            Resume(true);
            _inEndOfFrame = false;
            foreach (KeyValuePair<Object, float> d in _pendingDestroy.ToArray())
                if (d.Value <= Time.time && _pendingDestroy.Remove(d)) DestroyNow(d.Key);
            _behaviours.RemoveAll(b => b._destroyed);
            _objects.RemoveAll(g => g._destroyed);
            Time._time += Time._deltaTime;
            Time._unscaledTime += deltaTime;
        }

        // The object answers Resources.Load(path). A GameObject (or a component's GameObject) becomes an
        // asset, like a prefab: out of the scene (no messages, not found by Find*), active again so its
        // clones are. Build a prefab inactive (SetActive(false)) to keep its Awake from running.
        public static void RegisterResource(string path, Object obj)
        {
            _resources[Resources.Norm(path)] = obj;
            GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
            if (go == null || go._isAsset) return;
            go._isAsset = true;
            go.RefreshActive();
            go._activeSelf = true;
        }

        // Input.GetKeyDown is true in the next frame stepped, GetKeyUp in the frame after.
        public static void PressKey(KeyCode key) { Input._pendingKeys.Add(key); }

        // Destroys every object (OnDisable/OnDestroy sent), forgets resources, coroutines, time and input.
        public static void Reset()
        {
            foreach (GameObject g in _objects.ToArray()) if (g._transform._parent == null) DestroyTree(g);
            _objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear(); _pendingDestroy.Clear();
            _resources.Clear(); Resources._loaded.Clear(); Caching.CleanCache();
            Time._time = Time._unscaledTime = Time._levelLoadTime = 0f; Time._deltaTime = 0.02f; Time._frameCount = 0;
            Time.maximumDeltaTime = 0.3333333f;
            Input._pendingKeys.Clear(); Input.NextFrame(); Input.NextFrame();
            TouchCount = 0; QuitRequested = false;
            Application.ResetState();
        }

        private static void StartPass()
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
                if (!b._started && b._awoken && b.isActiveAndEnabled) { b._started = true; Send(b, "Start"); }
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done) continue;
                if (!Object.Alive(c._owner)) c._done = true;
                else if (c.Ready(endOfFrame)) c.Advance();
            }
            _coroutines.RemoveAll(c => c._done);
        }

        internal static void Send(object target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message, false);
            if (m != null) Call(target, m);
        }

        internal static void Call(object target, MethodInfo m)
        {
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // A script's own method (any access, base classes too) with no parameter, or with one if oneArg.
        internal static MethodInfo FindMethod(Type type, string name, bool oneArg)
        {
            var key = (type, name, oneArg);
            MethodInfo found;
            if (_methods.TryGetValue(key, out found)) return found;
            for (Type k = type; found == null && k != null && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject) && k != typeof(object); k = k.BaseType)
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= (oneArg ? 1 : 0)) { found = m; break; }
            _methods[key] = found;
            return found;
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject) { DestroyTree((GameObject)o); return; }
            Component c = o as Component;
            if (c is Transform) { Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject"); return; }
            if (c != null && c._go != null)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { mb.Deactivate(); if (mb._awoken) Send(mb, "OnDestroy"); }
                c._go._components.Remove(c);
            }
            o._destroyed = true;
        }

        private static void DestroyTree(GameObject root)
        {
            if (root._dying || root._destroyed) return;
            List<GameObject> all = new List<GameObject>();
            Gather(root._transform, all);
            foreach (GameObject g in all) g._dying = true;
            foreach (GameObject g in all)
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour) ((MonoBehaviour)c).Deactivate();
            foreach (GameObject g in all)
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour && ((MonoBehaviour)c)._awoken) Send(c, "OnDestroy");
            Transform p = root._transform._parent;
            if (p != null) p._children.Remove(root._transform);
            root._transform._parent = null;
            foreach (GameObject g in all)
            {
                g._destroyed = true;
                g._activeInHierarchy = false;
                foreach (Component c in g._components) c._destroyed = true;
            }
        }

        private static void Gather(Transform t, List<GameObject> all)
        {
            all.Add(t._go);
            foreach (Transform child in t._children) Gather(child, all);
        }
    }

    public static class Time
    {
        internal static float _time, _deltaTime = 0.02f, _unscaledTime, _levelLoadTime;
        internal static int _frameCount;

        // Time at the start of the current frame; the host's steps are the clock (realtime too).
        public static float time { get { return _time; } }
        public static float deltaTime { get { return _deltaTime; } }
        public static float unscaledTime { get { return _unscaledTime; } }
        public static float realtimeSinceStartup { get { return _unscaledTime; } }
        public static float timeSinceLevelLoad { get { return _time - _levelLoadTime; } }
        public static int frameCount { get { return _frameCount; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, I = 105, O = 111, P = 112, U = 117 }

    // What a touch moved since the last frame; headless nobody touches, so it stays zero unless set.
    public struct Touch
    {
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> _pendingKeys = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyDown(string name) { KeyCode k; return Enum.TryParse(name, true, out k) && _down.Contains(k); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        // Headless nobody clicks a mouse.
        public static bool GetMouseButtonDown(int button) { return false; }
        public static int touchCount { get { return EngineHost.TouchCount; } }

        internal static void NextFrame()
        {
            _up = _down; _down = _pendingKeys; _pendingKeys = new HashSet<KeyCode>();
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3
    }

    // The host may set width/height (Unity's are read-only); the game sets orientation and autorotation.
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
    }
}
