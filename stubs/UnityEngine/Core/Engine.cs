// Plain stand-in for the Unity engine: Engine, the host-facing side of the engine (the part the
// Unity player itself would play): object registry, lifecycle calls by reflection, the frame loop,
// scene and resource registries, coroutines and delayed calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Raised at the end of Reset so the other stand-in parts clear their statics.</summary>
        public static event Action OnReset;

        /// <summary>The project's layer names by index (the player fills them).</summary>
        public static string[] LayerNames = DefaultLayerNames();

        /// <summary>Unscaled seconds each Frame() advances.</summary>
        public static float FrameStep = 1f / 30f;

        public static int FrameCount { get; private set; }

        /// <summary>Set once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<Object>> loaders = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> delayedDestroy = new List<KeyValuePair<Object, double>>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<AsyncOperation> sceneOps = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> lifecycle = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Type, string), MethodInfo[]> named = new Dictionary<(Type, string), MethodInfo[]>();
        static string activeScene = "";
        static string pendingScene;
        static int building, loadingAssets;
        static bool inFrame, inEndOfFrame, loadingScene;
        static double fixedAccumulator;

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
        }

        static string[] DefaultLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            return names;
        }

        // ================= host API =================

        /// <summary>Forgets everything: objects (without callbacks), registries, time, input, coroutines, unsaved PlayerPrefs.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            foreach (Object o in loaded.Values)
            {
                if (!ReferenceEquals(o, null)) o.destroyed = true;
            }
            objects.Clear();
            scenes.Clear();
            loaders.Clear();
            loaded.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            coroutines.Clear();
            invokes.Clear();
            sceneOps.Clear();
            Input.pending.Clear();
            Input.current.Clear();
            activeScene = "";
            pendingScene = null;
            building = loadingAssets = 0;
            inFrame = inEndOfFrame = loadingScene = false;
            fixedAccumulator = 0;
            FrameCount = 0;
            QuitRequested = false;
            Time.Reset();
            Application.ClearQuitting();
            PlayerPrefs.ClearCache();
            Action handlers = OnReset;
            if (handlers != null) handlers();
        }

        public static void SetDataPaths(string streamingAssets, string persistent)
        {
            Application._streamingAssets = streamingAssets;
            Application._persistent = persistent;
            Directory.CreateDirectory(persistent);
            PlayerPrefs.ClearCache();
        }

        /// <summary>build() makes the scene's root objects; their Awake/OnEnable run after it returns.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>load() makes the asset once, on first Resources.Load; GameObjects it makes are prefabs.</summary>
        public static void RegisterResource(string path, Func<Object> load)
        {
            loaders[path] = load;
            loaded.Remove(path);
        }

        public static void LoadScene(string name) { SceneManager.LoadScene(name); }

        /// <summary>Input.GetKeyUp(key) is true during the next frame only.</summary>
        public static void PressKey(KeyCode key) { Input.pending.Add(key); }

        /// <summary>Sends OnApplicationPause(paused) to every active object (the app going to the background and back).</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (Component c in ActiveComponents(false)) CallByName(c, "OnApplicationPause", paused, false);
        }

        /// <summary>Runs frames until that much unscaled time has passed.</summary>
        public static void Run(float seconds)
        {
            if (FrameStep <= 0f) throw new InvalidOperationException("Engine.FrameStep must be positive");
            double end = Time._unscaledTime + seconds - 1e-6;
            while (Time._unscaledTime < end) Frame();
        }

        /// <summary>One frame: time, fixed steps (FixedUpdate, physics), Start, Update, coroutines,
        /// Invokes, LateUpdate, OnGUI, end-of-frame coroutines, destroys, then a requested scene load.</summary>
        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame() called inside a frame");
            inFrame = true;
            try
            {
                FrameCount++;
                Input.current.Clear();
                Input.current.UnionWith(Input.pending);
                Input.pending.Clear();
                Time._unscaledDeltaTime = FrameStep;
                Time._deltaTime = FrameStep * Time.timeScale;
                Time._unscaledTime += FrameStep;
                Time._time += Time._deltaTime;
                fixedAccumulator += Time._deltaTime;
                StartPass();
                // No Time.maximumDeltaTime cap applies here, so a large FrameStep runs every fixed
                // step that fits, whereas Unity limits how much time one frame may add to the
                // fixed-step catch-up.
                while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6 && Time.fixedDeltaTime > 0f)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time._inFixedStep = true;
                    try
                    {
                        CallAll("FixedUpdate");
                        Physics.Simulate();
                    }
                    finally { Time._inFixedStep = false; }
                }
                StartPass();
                CallAll("Update");
                ResumeCoroutines(false);
                RunInvokes();
                CallAll("LateUpdate");
                CallAll("OnGUI");
                ResumeCoroutines(true);
                FlushDestroys();
                if (pendingScene != null)
                {
                    string name = pendingScene;
                    pendingScene = null;
                    List<AsyncOperation> ops = new List<AsyncOperation>(sceneOps);
                    sceneOps.Clear();
                    LoadSceneNow(name);
                    foreach (AsyncOperation op in ops) op.Complete();
                }
            }
            finally
            {
                inFrame = false;
                Input.current.Clear();
            }
        }

        /// <summary>Every component of the live objects (in a scene or DontDestroyOnLoad, not prefabs).</summary>
        internal static IEnumerable<Component> LiveComponents()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in objects)
            {
                if (go.IsLive) list.AddRange(go.components);
            }
            return list;
        }

        // ================= objects =================

        internal static bool LoadingAssets { get { return loadingAssets > 0; } }

        internal static void Track(GameObject go) { objects.Add(go); }

        internal static List<GameObject> LiveObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (go.IsLive) list.Add(go);
            }
            return list;
        }

        /// <summary>The object and all below it, parents before children.</summary>
        internal static List<GameObject> Tree(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            }
            return list;
        }

        /// <summary>Root order follows the registry order: moves the object to its end or start.</summary>
        internal static void MoveRoot(GameObject go, bool toEnd)
        {
            if (!objects.Remove(go)) return;
            if (toEnd) objects.Add(go);
            else objects.Insert(0, go);
        }

        /// <summary>The live root objects: the active scene's and those kept by DontDestroyOnLoad.</summary>
        public static List<GameObject> RootObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (go.transform.parent == null && go.IsLive) list.Add(go);
            }
            return list;
        }

        internal static List<GameObject> SceneRoots()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in objects)
            {
                if (go.transform.parent == null && go.IsLive && !go.dontDestroyOnLoad) list.Add(go);
            }
            return list;
        }

        internal static Component NewComponent(Type type, GameObject go)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            go.components.Add(c);
            return c;
        }

        // ================= lifecycle =================

        static bool IsEnabled(Component c) { return !(c is Behaviour b) || b.enabled; }

        /// <summary>Awake and OnEnable for the components of the object that have not had them (deferred while a scene is built).</summary>
        internal static void Wake(GameObject go)
        {
            if (building > 0 || !go.IsLive) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c.destroyed) continue;
                if (!c.awoken)
                {
                    c.awoken = true;
                    Call(c, "Awake");
                }
                if (!c.destroyed && !c.enabledCalled && IsEnabled(c) && go.activeInHierarchy)
                {
                    c.enabledCalled = true;
                    Call(c, "OnEnable");
                }
            }
        }

        internal static void Activate(GameObject root)
        {
            if (building > 0 || !root.IsLive) return;
            foreach (GameObject go in Tree(root))
            {
                if (!go.destroyed && go.activeInHierarchy) Wake(go);
            }
        }

        /// <summary>OnDisable for the enabled components below root, and their coroutines end.</summary>
        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in Tree(root))
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb) StopCoroutines(mb, null);
                    if (c.enabledCalled && !c.destroyed)
                    {
                        c.enabledCalled = false;
                        Call(c, "OnDisable");
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.gameObject;
            if (building > 0 || b.destroyed || go == null || !go.IsLive || !b.awoken || !go.activeInHierarchy) return;
            if (b.enabled && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Call(b, "OnEnable");
            }
            else if (!b.enabled && b.enabledCalled)
            {
                b.enabledCalled = false;
                Call(b, "OnDisable");
            }
        }

        static List<Component> ActiveComponents(bool enabledOnly)
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.IsLive || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c.awoken && (!enabledOnly || IsEnabled(c))) list.Add(c);
                }
            }
            return list;
        }

        static bool StillActive(Component c) { return !c.destroyed && IsEnabled(c) && c.gameObject.activeInHierarchy; }

        static void StartPass()
        {
            foreach (Component c in ActiveComponents(true))
            {
                if (c.started || !StillActive(c)) continue;
                c.started = true;
                if (Call(c, "Start") is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
        }

        static void CallAll(string method)
        {
            foreach (Component c in ActiveComponents(true))
            {
                if (c.started && Lookup(c.GetType(), method) != null && StillActive(c)) Call(c, method);
            }
        }

        /// <summary>The instance method without parameters of that name, any visibility, base classes included.</summary>
        static MethodInfo Lookup(Type type, string method)
        {
            var key = (type, method);
            if (lifecycle.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            lifecycle[key] = found;
            return found;
        }

        static object Call(Component c, string method)
        {
            MethodInfo m = Lookup(c.GetType(), method);
            return m == null ? null : Invoke(m, c, null);
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            // as in Unity, an exception in a script is logged and the frame goes on
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                // the script's own frames only, without the reflection call that led there
                string[] lines = e.ToString().Split('\n');
                Debug.LogError("Exception in " + target.GetType().Name + "." + m.Name + ": " + string.Join("\n", Array.FindAll(lines,
                    l => !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains("UnityEngine.Engine."))));
                return null;
            }
        }

        /// <summary>Calls the named method (any visibility) with value when it takes one argument; false when there is none.</summary>
        internal static bool CallByName(Component c, string method, object value, bool passValue)
        {
            var key = (c.GetType(), method);
            if (!named.TryGetValue(key, out MethodInfo[] pair))
            {
                pair = new MethodInfo[2];
                for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int n = m.GetParameters().Length;
                        if (m.Name == method && n < 2 && pair[n] == null) pair[n] = m;
                    }
                }
                named[key] = pair;
            }
            bool one = passValue || value != null;
            MethodInfo chosen = one ? pair[1] ?? pair[0] : pair[0] ?? pair[1];
            if (chosen == null) return false;
            object[] args = null;
            if (chosen.GetParameters().Length == 1)
            {
                Type pt = chosen.GetParameters()[0].ParameterType;
                object arg = value;
                if (arg == null) arg = pt.IsValueType ? Activator.CreateInstance(pt) : null;
                else if (!pt.IsInstanceOfType(arg) && arg is IConvertible) arg = Convert.ChangeType(arg, pt);
                args = new[] { arg };
            }
            Invoke(chosen, c, args);
            return true;
        }

        // ================= destroy =================

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            // Called outside a frame, Destroy takes effect at once in this stub, as
            // DestroyImmediate would, while Unity's Destroy always waits until after the current
            // update loop.
            if (delay > 0f) delayedDestroy.Add(new KeyValuePair<Object, double>(obj, Time._time + delay));
            else if (inFrame) pendingDestroy.Add(obj);
            else DestroyNow(obj);
        }

        static void FlushDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (delayedDestroy[i].Value <= Time._time + 1e-6)
                {
                    pendingDestroy.Add(delayedDestroy[i].Key);
                    delayedDestroy.RemoveAt(i);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go) DestroyObject(go);
            else if (obj is Transform t) Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyObject(GameObject root)
        {
            List<GameObject> tree = Tree(root);
            if (root.IsLive)
            {
                Deactivate(root);
                foreach (GameObject go in tree)
                {
                    foreach (Component c in go.components.ToArray())
                    {
                        if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
                    }
                }
            }
            Transform parent = root.transform.parent;
            if (parent != null) parent.children.Remove(root.transform);
            root.transform._parent = null;
            foreach (GameObject go in tree)
            {
                go.destroyed = true;
                foreach (Component c in go.components) Forget(c);
            }
            objects.RemoveAll(o => o.destroyed);
        }

        static void DestroyComponent(Component c)
        {
            if (c.gameObject.IsLive)
            {
                if (c.enabledCalled)
                {
                    c.enabledCalled = false;
                    Call(c, "OnDisable");
                }
                if (c.awoken) Call(c, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            Forget(c);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                CancelInvoke(mb, null);
            }
        }

        // ================= coroutines =================

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.IsLive || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Runs the coroutine up to its next yield; a yielded IEnumerator runs nested.</summary>
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is YieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitFor = y;
                co.resumeFrame = FrameCount + 1;
                if (y is WaitForSeconds w) co.resumeTime = Time._time + w.seconds - 1e-6;
                else if (y is WaitForEndOfFrame && inFrame && !inEndOfFrame) co.resumeFrame = FrameCount;
                return;
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (FrameCount < co.resumeFrame || (co.waitFor is WaitForEndOfFrame) != endOfFrame) return false;
            switch (co.waitFor)
            {
                case WaitForSeconds _: return Time._time >= co.resumeTime;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine co in coroutines.ToArray())
                {
                    if (co.done) continue;
                    if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                    else if (Ready(co, endOfFrame)) Step(co);
                }
                coroutines.RemoveAll(co => co.done);
            }
            finally { inEndOfFrame = false; }
        }

        /// <summary>Stops the owner's coroutines: all (what == null), one Coroutine, or the one started with that IEnumerator.</summary>
        internal static void StopCoroutines(MonoBehaviour owner, object what)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == owner && (what == null || what == co || what == co.routine)) co.done = true;
            }
        }

        // ================= Invoke =================

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = Time._time + delay - 1e-6 });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time._time < i.due || !invokes.Remove(i)) continue;
                if (!CallByName(i.owner, i.method, null, false))
                {
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                }
            }
        }

        // ================= scenes and resources =================

        internal static string ActiveScene { get { return activeScene; } }

        /// <summary>Loads at once outside a frame; otherwise at the end of the frame (op completes then).</summary>
        internal static bool RequestScene(string name, AsyncOperation op)
        {
            if (name == null || !scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            if (op == null && !inFrame && !loadingScene && building == 0)
            {
                // Outside a frame the scene is swapped within the LoadScene call itself, while
                // Unity's SceneManager.LoadScene never completes within the call and the new scene
                // appears in the next frame.
                LoadSceneNow(name);
                return true;
            }
            pendingScene = name;
            if (op != null) sceneOps.Add(op);
            return true;
        }

        static void LoadSceneNow(string name)
        {
            loadingScene = true;
            try
            {
                foreach (GameObject go in SceneRoots()) DestroyNow(go);
                pendingDestroy.RemoveAll(o => o.destroyed);
                activeScene = name;
                building++;
                try { scenes[name](); }
                finally { building--; }
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && go.IsLive && go.activeInHierarchy) Wake(go);
                }
            }
            finally { loadingScene = false; }
        }

        internal static Object LoadResource(string path)
        {
            if (loaded.TryGetValue(path, out Object obj)) return obj;
            if (path == null || !loaders.TryGetValue(path, out Func<Object> load)) return null;
            loadingAssets++;
            try { obj = load(); }
            finally { loadingAssets--; }
            loaded[path] = obj;
            return obj;
        }
    }
}
