// Stand-in for Unity's Component, Behaviour, MonoBehaviour (InvokeRepeating, coroutines, destroyCancellationToken)
// and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectValue;

        public GameObject gameObject { get { return gameObjectValue; } internal set { gameObjectValue = value; } }
        public Transform transform => gameObjectValue?.transform;
        public override string name { get { return gameObjectValue != null ? gameObjectValue.name : base.name; } set { if (gameObjectValue != null) gameObjectValue.name = value; else base.name = value; } }

        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb) Runtime.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled => !destroyed && enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // lifecycle state kept by the runtime
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableCalled;   // OnEnable ran and OnDisable has not yet
        [NonSerialized] internal bool started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Runtime.PendingInvoke> invokes = new List<Runtime.PendingInvoke>();
        [NonSerialized] private CancellationTokenSource _destroyCts;

        public CancellationToken destroyCancellationToken
        {
            get
            {
                if (_destroyCts == null)
                {
                    _destroyCts = new CancellationTokenSource();
                    if (destroyed) _destroyCts.Cancel();
                }
                return _destroyCts.Token;
            }
        }

        internal void CancelDestroyToken()
        {
            if (_destroyCts == null) _destroyCts = new CancellationTokenSource();
            if (!_destroyCts.IsCancellationRequested)
            {
                try { _destroyCts.Cancel(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- Invoke ----
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (destroyed) return;
            invokes.Add(new Runtime.PendingInvoke { method = methodName, due = Time.time + Math.Max(0f, time), repeat = repeatRate });
            Runtime.TrackInvokes(this);
        }

        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Runtime.TrackCoroutine(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Runtime.CallLifecycle(so, "Awake");
            Runtime.CallLifecycle(so, "OnEnable");
            return so;
        }
    }

    // ---- coroutines ----
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal Func<bool> waitUntil;       // resume when true
        internal int resumeFrame;            // for "yield return null": resume in a later frame

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        internal void Step()
        {
            if (done) return;
            waitUntil = null;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || done) { Stop(); return; }
            object y = routine.Current;
            resumeFrame = Time.frameCount + 1;
            // Only null and a nested IEnumerator are told apart here. Any other yielded value,
            // such as a WaitForSeconds, is kept like null, with no wait condition and only
            // resumeFrame set, whereas Unity waits as the yield instruction asks.
            switch (y)
            {
                case null:
                    break;
                case IEnumerator nested:
                    {
                        Coroutine child = owner.StartCoroutine(nested);
                        waitUntil = () => child == null || child.done;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
