// Stand-in for Unity's UnityEngine.SceneManagement (scenes are built by the builders the host
// registers) and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public bool isDone { get; private set; }
        private readonly List<Action> _continuations = new List<Action>();

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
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
    public struct Scene : IEquatable<Scene>
    {
        private readonly string _name;
        internal readonly int handle;
        internal Scene(string name, int handle) { _name = name; this.handle = handle; }
        public string name => _name ?? "";
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public bool Equals(Scene o) { return handle == o.handle; }
        public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the current frame (or at the start of the next one when called between frames).</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Runtime.RequestScene(sceneName); }
    }
}
