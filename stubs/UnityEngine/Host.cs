// Not a Unity API: the host's side of the engine stand-in (paths, prefabs and other assets, scenes, the frame loop, queued
// messages) and the engine's object lifecycle (Awake/OnEnable/Start/Update..., animators, cameras' render messages,
// deferred destroys, scene loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static string _persistent = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string assetsPath { get; set; } = Path.GetFullPath("Assets");
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(_persistent); return _persistent; }
            set { _persistent = value; PlayerPrefs.Unload(); }
        }
        public static bool quitRequested { get; set; }

        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static readonly List<KeyValuePair<double, Object>> _destroys = new List<KeyValuePair<double, Object>>();
        static readonly Queue<string[]> _messages = new Queue<string[]>();
        static readonly List<AsyncOperation> _loadOps = new List<AsyncOperation>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static RenderTexture _screen;
        static string _pendingScene;
        static double _fixed;
        internal static int _suspend;
        internal static int frameCount;
        internal static string sceneName = "";

        public static GameObject NewPrefab(string path)
        {
            var g = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { _asset = true };
            _assets[path] = g;
            return g;
        }
        public static void RegisterPrefab(string path, GameObject asset) { _assets[path] = asset; }
        // a Material or another asset that Resources.Load returns for path
        public static void RegisterAsset(string path, Object asset) { _assets[path] = asset; }
        public static void RegisterScene(string name, Action builder) { _scenes[SceneKey(name)] = builder; }

        public static void BuildScene(Action builder)
        {
            _suspend++;
            try { builder(); }
            finally { _suspend--; }
            if (_suspend == 0) foreach (GameObject g in _objects.ToArray()) Refresh(g, false);
        }

        public static void QueueMessage(string gameObjectName, string method, string message)
        {
            lock (_messages) _messages.Enqueue(new[] { gameObjectName, method, message });
        }

        public static void Frame(float dt)
        {
            try
            {
                frameCount++;
                Time.Advance(dt);
                com.teldevio.ble.BleFramework.Step();
                if (_pendingScene != null) LoadScene();
                int queued;
                lock (_messages) queued = _messages.Count;
                for (; queued > 0; queued--)
                {
                    string[] m;
                    lock (_messages) m = _messages.Dequeue();
                    GameObject g = SceneObjects(true).Find(o => o.name == m[0]);
                    if (g is null) Debug.LogWarning("SendMessage: object " + m[0] + " not found!");
                    else Send(g, m[1], m[2]);
                }
                RunStarts();
                // Every whole fixed step in the frame runs here, however large dt is, whereas
                // Unity caps the catch-up with Time.maximumDeltaTime.
                for (_fixed += dt; _fixed >= Time.fixedDeltaTime; _fixed -= Time.fixedDeltaTime)
                {
                    Time.deltaTime = Time.fixedDeltaTime;
                    Broadcast("FixedUpdate");
                    Time.deltaTime = dt;
                }
                Broadcast("Update");
                Coroutines.Run(false);
                foreach (GameObject g in SceneObjects(false))
                    foreach (Component c in g._components.ToArray()) if (c is Animator a) a.Tick();
                Broadcast("LateUpdate");
                Render();
                Coroutines.Run(true);
                AudioSource.MixFrame(dt);
                // Objects destroyed this frame still get LateUpdate, the render messages and
                // end-of-frame coroutines here, whereas Unity removes them after the Update loop,
                // before rendering.
                DestroyDue();
                if (_pendingScene != null) LoadScene();
            }
            finally { Input.EndFrame(); }
        }

        public static void Reset()
        {
            foreach (GameObject g in _objects.ToArray()) if (!g._asset && g.transform._parent is null && g) DestroyNow(g);
            foreach (GameObject g in _objects) { g._destroyed = true; foreach (Component c in g._components) c._destroyed = true; }
            _objects.Clear();
            _assets.Clear();
            _scenes.Clear();
            _destroys.Clear();
            lock (_messages) _messages.Clear();
            _loadOps.Clear();
            Coroutines.Clear();
            Resources.Clear();
            Time.Reset();
            AudioSource.Reset();
            Input.Reset();
            PlayerPrefs.Unload();
            frameCount = 0;
            _fixed = 0;
            _suspend = 0;
            _pendingScene = null;
            sceneName = "";
            quitRequested = false;
        }

        // ---- engine side ----

        internal static void Created(GameObject g) { _objects.Add(g); }

        internal static List<GameObject> SceneObjects(bool activeOnly)
        {
            return _objects.FindAll(g => !g._asset && !g._destroyed && (!activeOnly || g.activeInHierarchy));
        }

        static string SceneKey(string name) { return name.Substring(name.LastIndexOf('/') + 1); }

        internal static AsyncOperation RequestScene(string name)
        {
            var op = new AsyncOperation();
            _pendingScene = name;
            _loadOps.Add(op);
            return op;
        }

        // Called at the end of the frame that asked for it (or at the start of the next frame when asked between frames).
        static void LoadScene()
        {
            string name = _pendingScene;
            _pendingScene = null;
            foreach (GameObject g in _objects.ToArray())
                if (!g._asset && g.transform._parent is null && !g._dontDestroy && g) DestroyNow(g);
            sceneName = SceneKey(name);
            if (_scenes.TryGetValue(sceneName, out Action builder)) BuildScene(builder);
            foreach (AsyncOperation op in _loadOps) op.isDone = true;
            _loadOps.Clear();
            DestroyDue(); // what the new scene's Awake destroyed is gone before any Start, as at the end of Unity's loading frame
        }

        static void DestroyDue()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = _destroys.FindAll(d => d.Key <= Time._time);
                if (due.Count == 0) break;
                _destroys.RemoveAll(d => d.Key <= Time._time);
                foreach (var d in due) if (d.Value) DestroyNow(d.Value);
            }
        }

        internal static void Reparented(GameObject g)
        {
            Transform p = g.transform._parent;
            if (p is object && p._go._asset != g._asset) SetAsset(g, p._go._asset);
            Refresh(g);
        }
        static void SetAsset(GameObject g, bool asset)
        {
            g._asset = asset;
            foreach (Transform c in g.transform._children) SetAsset(c._go, asset);
        }

        // Brings the components of g (and its children) to their state: Awake once when first active, OnEnable/OnDisable.
        internal static void Refresh(GameObject g, bool deep = true)
        {
            if (_suspend > 0 || g._destroyed) return;
            foreach (Component c in g._components.ToArray()) RefreshComponent(c);
            if (deep) foreach (Transform ch in g.transform._children.ToArray()) Refresh(ch._go);
        }

        internal static void RefreshComponent(Component c)
        {
            if (_suspend == 0 && c is Animator a) a.Refresh(Active(a) && a._enabled);
            if (_suspend > 0 || !(c is MonoBehaviour m) || m._destroyed || m._go is null) return;
            if (!m._awoken && Active(m)) { m._awoken = true; Call(m, "Awake", null, false); }
            bool act = Active(m), want = act && m._enabled;
            if (want && !m._live) { m._live = true; Call(m, "OnEnable", null, false); }
            else if (!want && m._live) { m._live = false; Call(m, "OnDisable", null, false); }
            if (!act) Coroutines.Stop(m, null);
        }
        static bool Active(Behaviour m) { return !m._destroyed && m._go is object && !m._go._asset && !m._go._destroyed && m._go.activeInHierarchy; }

        static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (GameObject g in SceneObjects(false))
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour m && m._live && !m._started && !m._destroyed) { m._started = true; any = true; Call(m, "Start", null, false); }
            }
        }

        static void Broadcast(string message)
        {
            foreach (GameObject g in SceneObjects(false))
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour m && m._live && m._started && !m._destroyed) Call(m, message, null, false);
        }

        // The end of the frame's rendering: each enabled camera's components get OnPreRender, OnPostRender and
        // OnRenderImage(source: the blank screen, destination: null, the screen).
        static void Render()
        {
            foreach (GameObject g in SceneObjects(true))
            {
                Camera cam = g.GetComponent<Camera>();
                if (cam is null || !cam._enabled) continue;
                if (_screen is null || _screen.width != Screen.width || _screen.height != Screen.height) _screen = new RenderTexture(Screen.width, Screen.height, 24);
                foreach (string message in new[] { "OnPreRender", "OnPostRender", "OnRenderImage" })
                    foreach (Component c in g._components.ToArray())
                        if (c is MonoBehaviour m && m._live && !m._destroyed) Call(m, message, _screen, true, null);
            }
        }

        internal static void ScheduleDestroy(Object o, float t) { _destroys.Add(new KeyValuePair<double, Object>(Time._time + t, o)); }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                var all = new List<GameObject>();
                Collect(g, all);
                foreach (GameObject x in all)
                    foreach (Component c in x._components.ToArray())
                        if (c is MonoBehaviour m && m._live) { m._live = false; Call(m, "OnDisable", null, false); }
                foreach (GameObject x in all)
                    foreach (Component c in x._components.ToArray())
                        if (c is MonoBehaviour m && m._awoken && !m._destroyed) Call(m, "OnDestroy", null, false);
                foreach (GameObject x in all)
                {
                    x._destroyed = true;
                    foreach (Component c in x._components) { c._destroyed = true; if (c is MonoBehaviour m) Coroutines.Stop(m, null); }
                }
                g.transform._parent?._children.Remove(g.transform);
                _objects.RemoveAll(x => x._destroyed);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour m)
                {
                    if (m._live) { m._live = false; Call(m, "OnDisable", null, false); }
                    if (m._awoken) Call(m, "OnDestroy", null, false);
                    Coroutines.Stop(m, null);
                }
                c._destroyed = true;
                c._go._components.Remove(c);
            }
            else o._destroyed = true;
        }
        static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform c in g.transform._children) Collect(c._go, all);
        }

        // SendMessage: every MonoBehaviour of an active object that has the method (private too) receives it.
        internal static void Send(GameObject g, string method, object value)
        {
            if (g is null || !g.activeInHierarchy) return;
            bool found = false;
            foreach (Component c in g._components.ToArray())
                if (c is MonoBehaviour m && !m._destroyed && Find(m.GetType(), method) != null) { found = true; Call(m, method, value, true); }
            if (!found) Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        // Calls a message by name: the most derived declaration, any visibility, 0, 1 or 2 parameters. Exceptions are logged.
        internal static object Call(object target, string method, object arg, bool withArg, object arg2 = null)
        {
            MethodInfo mi = Find(target.GetType(), method);
            if (mi == null) return null;
            try
            {
                ParameterInfo[] ps = mi.GetParameters();
                object[] args = ps.Length == 0 ? null : ps.Length == 2 ? new[] { arg, arg2 }
                    : new[] { withArg ? arg : ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
                object r = mi.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb && method == "Start") mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        static MethodInfo Find(Type type, string method)
        {
            if (!_methods.TryGetValue(type, out Dictionary<string, MethodInfo> d)) _methods[type] = d = new Dictionary<string, MethodInfo>();
            if (d.TryGetValue(method, out MethodInfo mi)) return mi;
            for (Type t = type; mi == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (MethodInfo x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (x.Name == method && !x.IsGenericMethodDefinition && x.GetParameters().Length <= 2) { mi = x; break; }
            return d[method] = mi;
        }
    }
}
