// Stand-in for Unity's UnityEngine.Events: the UnityAction delegate and UnityEvent with runtime listeners
// (AddListener) and host-only persistent listeners (the inspector wiring that Instantiate copies).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> persistent = new List<Delegate>();
        internal readonly List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() { runtime.Clear(); }

        /// <summary>A new event of the same type holding only the persistent listeners (what Instantiate copies).</summary>
        internal UnityEventBase ClonePersistent(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate d in persistent)
            {
                // a listener on an object inside the copied tree calls the copy, as Unity re-points it
                object target = d.Target == null ? null : remap(d.Target);
                copy.persistent.Add(target == null || ReferenceEquals(target, d.Target) ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
            }
            return copy;
        }

        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (Delegate d in persistent.ToArray()) Call(call, d);
            foreach (Delegate d in runtime.ToArray()) Call(call, d);
        }

        private static void Call(Action<Delegate> call, Delegate d)
        {
            // a listener on a destroyed object is skipped, as Unity does for persistent calls
            if (d.Target is Object o && !o) return;
            try { call(d); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { runtime.Add(call); }
        public void RemoveListener(UnityAction call) { runtime.Remove(call); }
        /// <summary>Host only: a listener wired as in the inspector; Instantiate copies it.</summary>
        public void AddPersistentListener(UnityAction call) { persistent.Add(call); }
        public void Invoke() { InvokeAll(d => ((UnityAction)d)()); }
    }
}
