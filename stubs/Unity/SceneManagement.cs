// Stand-in for Unity's UnityEngine.SceneManagement (scenes are built by the builders the host
// registers) and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        private Action<AsyncOperation> _completed;
        private readonly List<Action> _continuations = new List<Action>();

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else _completed += value; }
            remove { _completed -= value; }
        }

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            try { _completed?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
            foreach (Action a in _continuations) a();
            _continuations.Clear();
        }

        internal void OnDone(Action continuation)
        {
            if (isDone) continuation();
            else _continuations.Add(continuation);
        }

        /// <summary>Lets `await op` run its continuation on the frame loop once the operation is done.</summary>
        public Awaitable.Awaiter GetAwaiter()
        {
            var aw = new Awaitable();
            OnDone(aw.SetResult);
            return aw.GetAwaiter();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        private readonly string _name;
        internal readonly int handle;
        internal Scene(string name, int handle) { _name = name; this.handle = handle; }
        public string name => _name ?? "";
        public int buildIndex => -1;
        public bool isLoaded => handle != 0;
        public bool IsValid() { return handle != 0; }
        public GameObject[] GetRootGameObjects() { Scene me = this; return Runtime.RootObjects().Where(g => g.sceneValue == me).ToArray(); }
        public int rootCount => GetRootGameObjects().Length;
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public bool Equals(Scene o) { return handle == o.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => 1;

        /// <summary>Loads at the end of the current frame (or at the start of the next one when called between frames).</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Runtime.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Runtime.RequestScene(sceneName); }
        public static void LoadScene(string sceneName) { Runtime.RequestScene(sceneName); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Runtime.RequestScene(sceneName); }
        public static Scene GetActiveScene() { return Runtime.ActiveScene; }

        internal static void RaiseSceneLoaded(Scene s)
        {
            if (sceneLoaded == null) return;
            foreach (Action<Scene, LoadSceneMode> a in sceneLoaded.GetInvocationList())
            {
                try { a(s, LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
