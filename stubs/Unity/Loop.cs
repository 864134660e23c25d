// Stand-in for Unity's player loop: object registry, lifecycle calls in Unity's order, the frame
// (Start, Update, coroutines, Invoke, async continuations, LateUpdate, end of frame, destroys), scene
// loading through host-registered builders, and the frame thread's SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Holds all engine state in static fields used from the frame thread. GameObject and component
    /// code call in to register roots and behaviours and to wake or sleep subtrees, and RunFrame
    /// walks those lists in a fixed order each frame. Scene loads and ResetAll clear the same
    /// lists. Scheduled destroys, posted continuations, waiters and end-of-frame actions are held
    /// in queues and acted on only during RunFrame, LoadSceneNow or ResetAll.
    /// </summary>
    internal static class Runtime
    {
        internal sealed class PendingInvoke
        {
            public string method;
            public float due;
            public float repeat;
        }

        /// <summary>Runs posted continuations on the frame loop's thread, drained once a frame.</summary>
        internal sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { _queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == loopThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() { return this; }

            internal void Drain()
            {
                int n = _queue.Count;
                for (int i = 0; i < n && _queue.TryDequeue(out var item); i++)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        internal static readonly FrameContext context = new FrameContext();
        internal static int loopThread = -1;

        private static int _order;
        internal static int NextOrder() { return ++_order; }

        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly HashSet<MonoBehaviour> _invokers = new HashSet<MonoBehaviour>();
        private static readonly List<(Object obj, float due)> _destroyQueue = new List<(Object, float)>();
        private static List<Func<bool>> _waiters = new List<Func<bool>>();
        private static List<Action> _endOfFrame = new List<Action>();
        private static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        private static int _building;
        private static int _sceneHandle = 1;
        private static bool _firstSceneLoaded;
        private static string _pendingScene;
        private static AsyncOperation _pendingSceneOp;
        private static bool _quitDone;

        internal static Scene ActiveScene = new Scene("", 0);
        internal static readonly Scene DontDestroyScene = new Scene("DontDestroyOnLoad", -1);

        // ---- registry ----
        internal static void Register(GameObject go) { _roots.Add(go); }
        internal static void RootAdded(GameObject go) { if (_roots.IndexOfRef(go) < 0) _roots.Add(go); }
        internal static void RootRemoved(GameObject go) { _roots.RemoveRef(go); }
        internal static int RootIndex(GameObject go) { return _roots.IndexOfRef(go); }

        // Unity's Equals makes destroyed objects equal to each other, so the registry compares references
        internal static int IndexOfRef<T>(this List<T> list, T item) where T : class { return list.FindIndex(x => ReferenceEquals(x, item)); }
        internal static void RemoveRef<T>(this List<T> list, T item) where T : class { int i = list.IndexOfRef(item); if (i >= 0) list.RemoveAt(i); }

        /// <summary>Live root objects outside templates: DontDestroyOnLoad ones first, then the scene's, in creation order.</summary>
        internal static IEnumerable<GameObject> RootObjects()
        {
            var live = _roots.Where(g => !g.destroyed && !g.isPrefab).ToList();
            return live.Where(g => g.sceneValue == DontDestroyScene).OrderBy(g => g.order)
                .Concat(live.Where(g => g.sceneValue != DontDestroyScene).OrderBy(g => g.order)).ToList();
        }

        /// <summary>Every live scene object, depth first from the roots.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject r in RootObjects()) AddTree(r, list);
            return list;
        }

        private static void AddTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform ch in go.transform.children) AddTree(ch.gameObject, list);
        }

        internal static void MarkPrefab(GameObject go)
        {
            if (go.transform.parent != null) { Debug.LogError("MarkPrefab: '" + go.name + "' is not a root object."); return; }
            go.isPrefab = true;
        }

        // ---- lifecycle ----
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            _methods[(type, name)] = m;
            return m;
        }

        internal static object CallLifecycle(object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length != args.Length) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static object CallByName(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return CallLifecycle(target, name, m.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
        }

        private static bool Sleeping(GameObject go) { return _building > 0 || go.IsPrefabPart; }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            _behaviours.Add(mb);
            if (!Sleeping(c.gameObject) && c.gameObject.activeInHierarchy) WakeComponent(mb);
        }

        private static void WakeComponent(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallLifecycle(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabledValue && !mb.enableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.enableCalled = true;
                CallLifecycle(mb, "OnEnable");
            }
        }

        /// <summary>The object became active in the hierarchy: Awake/OnEnable for it and its active children.</summary>
        internal static void Wake(GameObject go)
        {
            if (Sleeping(go) || go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) WakeComponent(mb);
                if (!go.activeInHierarchy) return;
            }
            foreach (Transform ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelf) Wake(ch.gameObject);
        }

        /// <summary>The object became inactive in the hierarchy: OnDisable, coroutines stopped, for it and its children.</summary>
        internal static void Sleep(GameObject go)
        {
            if (go.IsPrefabPart) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    CallLifecycle(mb, "OnDisable");
                }
                mb.StopAllCoroutines();
            }
            foreach (Transform ch in go.transform.children.ToArray())
                if (ch.gameObject.activeSelf) Sleep(ch.gameObject);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.gameObject == null || Sleeping(mb.gameObject) || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabledValue) WakeComponent(mb);
            else if (mb.enableCalled)
            {
                mb.enableCalled = false;
                CallLifecycle(mb, "OnDisable");
            }
        }

        internal static void TrackCoroutine(Coroutine co) { _coroutines.Add(co); }
        internal static void TrackInvokes(MonoBehaviour mb) { _invokers.Add(mb); }
        internal static void AddWaiter(Func<bool> done) { lock (_waitLock) _waiters.Add(done); }
        internal static void AddEndOfFrame(Action a) { lock (_waitLock) _endOfFrame.Add(a); }
        private static readonly object _waitLock = new object();

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            _destroyQueue.Add((obj, t <= 0f ? float.NegativeInfinity : Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform tr:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    c.gameObject.components.RemoveRef(c);
                    break;
                default:
                    obj.destroyed = true;
                    // A ScriptableObject gets only OnDestroy here, whereas Unity also calls its
                    // OnDisable when it is destroyed, before OnDestroy.
                    if (obj is ScriptableObject) CallLifecycle(obj, "OnDestroy");
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            bool asleep = go.IsPrefabPart;
            if (go.activeInHierarchy && !asleep) Sleep(go);
            var tree = new List<GameObject>();
            AddTree(go, tree);
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                    DestroyComponent(c, !asleep);
            foreach (GameObject g in tree) g.destroyed = true;
            Transform p = go.transform.parentValue;
            if (p != null) p.children.RemoveRef(go.transform);
            else _roots.RemoveRef(go);
        }

        private static void DestroyComponent(Component c, bool callbacks)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (callbacks && mb.enableCalled)
                {
                    mb.enableCalled = false;
                    CallLifecycle(mb, "OnDisable");
                }
                mb.CancelDestroyToken();
                if (callbacks && mb.awoken) CallLifecycle(mb, "OnDestroy");
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                _behaviours.RemoveRef(mb);
            }
            c.destroyed = true;
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var due = _destroyQueue.Where(d => d.due <= Time.time).ToList();
                if (due.Count == 0) return;
                _destroyQueue.RemoveAll(d => d.due <= Time.time);
                foreach (var d in due)
                {
                    try { DestroyNow(d.obj); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        // ---- scenes ----
        internal static void RegisterScene(string name, Action build) { _builders[name] = build; }

        internal static AsyncOperation RequestScene(string name)
        {
            _pendingScene = name;
            _pendingSceneOp = new AsyncOperation();
            return _pendingSceneOp;
        }

        internal static void LoadSceneNow(string name)
        {
            EnsureContext();
            AsyncOperation op = _pendingSceneOp;
            _pendingScene = null;
            _pendingSceneOp = null;
            if (!_builders.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                op?.Complete();
                return;
            }
            // Every [RuntimeInitializeOnLoadMethod] runs here before the first scene is built,
            // whatever load type its attribute names, whereas Unity runs the default
            // AfterSceneLoad ones only after the first scene's objects have received Awake.
            if (!_firstSceneLoaded) RunInitializers();
            _firstSceneLoaded = true;
            foreach (GameObject root in _roots.ToList())
                if (!root.destroyed && !root.isPrefab && root.sceneValue != DontDestroyScene)
                    DestroyNow(root);
            _destroyQueue.RemoveAll(d => d.obj.destroyed);
            ActiveScene = new Scene(name, ++_sceneHandle);
            _building++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { _building--; }
            foreach (GameObject root in RootObjects())
                if (root.activeInHierarchy) Wake(root);
            op?.Complete();
        }

        /// <summary>[RuntimeInitializeOnLoadMethod] statics of the loaded game assemblies, once per play (before the first scene).</summary>
        private static void RunInitializers()
        {
            foreach (MethodInfo m in InitializerMethods())
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        private static List<MethodInfo> _initializers;

        private static List<MethodInfo> InitializerMethods()
        {
            if (_initializers != null) return _initializers;
            string stubs = typeof(Runtime).Assembly.GetName().Name;
            var asms = new Dictionary<string, Assembly>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) asms[a.GetName().Name] = a;
            foreach (Assembly a in asms.Values.ToList())
            {
                if (!a.GetReferencedAssemblies().Any(r => r.Name == stubs)) continue;
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    if (asms.ContainsKey(r.Name)) continue;
                    try { Assembly l = Assembly.Load(r); asms[r.Name] = l; }
                    catch (Exception) { }
                }
            }
            var list = new List<MethodInfo>();
            foreach (Assembly a in asms.Values)
            {
                if (!a.GetReferencedAssemblies().Any(r => r.Name == stubs)) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            list.Add(m);
            }
            _initializers = list;
            return list;
        }

        // ---- the frame ----
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _lastFrameReal = -1;

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            loopThread = Thread.CurrentThread.ManagedThreadId;
        }

        internal static double RealNow => _clock.Elapsed.TotalSeconds;

        internal static void RunFrame()
        {
            EnsureContext();
            if (_quitDone) return;
            if (_pendingScene != null) LoadSceneNow(_pendingScene);

            double now = RealNow;
            float real = _lastFrameReal < 0 ? 0.016f : (float)(now - _lastFrameReal);
            _lastFrameReal = now;
            Time.BeginFrame(real);
            EngineHost.BeginFrameKeys();
            EngineHost.RaiseEarlyUpdate();

            // Start before a component's first Update
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb.destroyed || mb.started || !mb.enableCalled || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                object r = CallLifecycle(mb, "Start");
                if (r is System.Collections.IEnumerator e && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }

            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.enableCalled && mb.gameObject.activeInHierarchy)
                    CallLifecycle(mb, "Update");

            RunCoroutines();
            RunWaiters();
            RunInvokes();
            context.Drain();

            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.enableCalled && mb.gameObject.activeInHierarchy)
                    CallLifecycle(mb, "LateUpdate");

            EngineHost.RaiseFrameTick(Time.deltaTime);

            List<Action> eof;
            lock (_waitLock) { eof = _endOfFrame; _endOfFrame = new List<Action>(); }
            foreach (Action a in eof)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }

            ProcessDestroys();
            if (_pendingScene != null) LoadSceneNow(_pendingScene);
            if (EngineHost.QuitRequested && !_quitDone) Quit();
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed) { co.done = true; continue; }
                if (co.resumeFrame > Time.frameCount) continue;
                if (co.waitUntil != null)
                {
                    bool ready;
                    try { ready = co.waitUntil(); }
                    catch (Exception e) { Debug.LogException(e); co.Stop(); continue; }
                    if (!ready) continue;
                }
                co.Step();
            }
            _coroutines.RemoveAll(c => c.done);
        }

        private static void RunWaiters()
        {
            List<Func<bool>> list;
            lock (_waitLock) { list = _waiters; _waiters = new List<Func<bool>>(); }
            var keep = new List<Func<bool>>();
            foreach (Func<bool> w in list)
            {
                bool done;
                try { done = w(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (!done) keep.Add(w);
            }
            lock (_waitLock) _waiters.InsertRange(0, keep);
        }

        private static void RunInvokes()
        {
            foreach (MonoBehaviour mb in _invokers.ToArray())
            {
                if (mb.destroyed || mb.invokes.Count == 0) { _invokers.Remove(mb); continue; }
                foreach (PendingInvoke inv in mb.invokes.ToArray())
                {
                    if (mb.destroyed || !mb.invokes.Contains(inv) || inv.due > Time.time) continue;
                    if (inv.repeat > 0f) inv.due += inv.repeat;
                    else mb.invokes.Remove(inv);
                    CallByName(mb, inv.method);
                }
            }
        }

        /// <summary>Application.Quit at frame end: OnApplicationQuit to every behaviour, then every object is destroyed.</summary>
        private static void Quit()
        {
            _quitDone = true;
            foreach (MonoBehaviour mb in _behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) CallLifecycle(mb, "OnApplicationQuit");
            foreach (GameObject root in _roots.ToList())
                if (!root.destroyed) DestroyNow(root);
            context.Drain();
        }

        internal static bool QuitDone => _quitDone;

        internal static void ResetAll()
        {
            EnsureContext();
            foreach (GameObject root in _roots.ToList())
            {
                try { if (!root.destroyed) DestroyNow(root); }
                catch (Exception e) { Debug.LogException(e); }
            }
            _roots.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokers.Clear();
            _destroyQueue.Clear();
            lock (_waitLock) { _waiters.Clear(); _endOfFrame.Clear(); }
            // continuations already posted (e.g. an OnDestroy's socket teardown) still run, in later frames
            context.Drain();
            _pendingScene = null;
            _pendingSceneOp = null;
            _firstSceneLoaded = false;
            _quitDone = false;
            _lastFrameReal = -1;
            ActiveScene = new Scene("", 0);
            Time.ResetClock();
        }
    }
}
