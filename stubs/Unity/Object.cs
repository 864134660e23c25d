// Stand-in for Unity's UnityEngine.Object: Unity's == null for destroyed objects, Destroy (at frame end),
// DontDestroyOnLoad, Instantiate (deep copy of a GameObject tree) and the Find*ByType searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }
    public enum FindObjectsInactive { Include = 1 }

    public class Object
    {
        private static int _nextId;
        private readonly int _instanceId = ++_nextId;
        private string _name = "";
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return _instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            Runtime.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneValue = Runtime.DontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Instantiate(original, parent); }

        // ---- searches over live scene objects (prefab templates excluded) ----
        internal static IEnumerable<T> AllOfType<T>(bool includeInactive)
        {
            foreach (GameObject go in Runtime.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T self) { yield return self; continue; }
                foreach (Component c in go.components)
                {
                    if (c is T t && !c.destroyed) yield return t;
                }
            }
        }

        public static T FindAnyObjectByType<T>() where T : Object { return AllOfType<T>(false).FirstOrDefault(); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive) where T : Object { return AllOfType<T>(inactive == FindObjectsInactive.Include).ToArray(); }
    }
}
