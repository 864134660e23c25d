// Stand-in for Unity's Component, Behaviour, MonoBehaviour (Invoke, coroutines, destroyCancellationToken),
// ScriptableObject and the coroutine yield instructions.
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
        public string tag { get { return gameObjectValue.tag; } set { gameObjectValue.tag = value; } }
        public bool CompareTag(string t) { return gameObjectValue.CompareTag(t); }

        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return gameObjectValue.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObjectValue.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return gameObjectValue.GetComponentInParent<T>(includeInactive); }
        public T[] GetComponentsInParent<T>() { return gameObjectValue.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return gameObjectValue.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName) { gameObjectValue.SendMessage(methodName); }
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

        public bool useGUILayout { get; set; } = true;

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
        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (destroyed) return;
            invokes.Add(new Runtime.PendingInvoke { method = methodName, due = Time.time + Math.Max(0f, time), repeat = repeatRate });
            Runtime.TrackInvokes(this);
        }

        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking() { return invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.method == methodName); }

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

        public Coroutine StartCoroutine(string methodName)
        {
            object r = Runtime.CallByName(this, methodName);
            return r is IEnumerator e ? StartCoroutine(e) : null;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.ToArray()) if (c.routine == routine) c.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

        public static void print(object message) { Debug.Log(message); }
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

    // ---- coroutines and yield instructions ----
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal Func<bool> waitUntil;       // resume when true
        internal bool waitEndOfFrame;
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
            waitEndOfFrame = false;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || done) { Stop(); return; }
            object y = routine.Current;
            resumeFrame = Time.frameCount + 1;
            switch (y)
            {
                case null:
                    break;
                case WaitForSeconds w:
                    { float until = Time.time + w.seconds; waitUntil = () => Time.time >= until; }
                    break;
                case WaitForSecondsRealtime w:
                    { float until = Time.realtimeSinceStartup + w.waitTime; waitUntil = () => Time.realtimeSinceStartup >= until; }
                    break;
                case WaitForEndOfFrame _:
                    waitEndOfFrame = true;
                    break;
                case CustomYieldInstruction c:
                    waitUntil = () => !c.keepWaiting;
                    break;
                case Coroutine other:
                    waitUntil = () => other.done;
                    break;
                case AsyncOperation op:
                    waitUntil = () => op.isDone;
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

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        private readonly float _until;
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => _predicate();
    }
}
