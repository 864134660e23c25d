// Stand-in for Unity's GameObject: name, tree (through its Transform), active state, components.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Holds a tree node whose first component is always its Transform. The constructor registers
    /// the object as a root in the active scene. SetActive compares activeInHierarchy before and
    /// after the change, so Runtime wakes or sleeps the subtree only when its effective state
    /// actually flips.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal Scene sceneValue;
        internal bool isPrefab;      // root of a template (prefab): never woken, not in scenes
        internal readonly int order = Runtime.NextOrder();
        private Transform _transform;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            _transform = rect ? new RectTransform() : new Transform();
            _transform.gameObject = this;
            this.components.Add(_transform);
            sceneValue = Runtime.ActiveScene;
            Runtime.Register(this);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => _transform;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        public Scene scene => RootGameObject().sceneValue;

        internal GameObject RootGameObject() { return _transform.root.gameObject; }
        internal bool IsPrefabPart => RootGameObject().isPrefab;

        public void SetActive(bool value)
        {
            // A destroyed object makes SetActive return quietly in this stub, whereas Unity throws
            // a MissingReferenceException for it.
            if (destroyed || activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool nowActive = activeInHierarchy;
            if (!wasActive && nowActive) Runtime.Wake(this);
            else if (wasActive && !nowActive) Runtime.Sleep(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (!(_transform is RectTransform)) ReplaceTransform(new RectTransform());
                return _transform;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Runtime.ComponentAdded(c);
            return c;
        }

        /// <summary>Adding a RectTransform replaces the plain Transform, keeping parent, children and pose.</summary>
        private void ReplaceTransform(RectTransform rt)
        {
            Transform old = _transform;
            rt.gameObject = this;
            rt.CopyPoseFrom(old);
            Transform parent = old.parent;
            rt.children.AddRange(old.children);
            foreach (Transform ch in rt.children) ch.parentValue = rt;
            old.children.Clear();
            if (parent != null)
            {
                int i = parent.children.IndexOfRef(old);
                parent.children[i] = rt;
                rt.parentValue = parent;
            }
            components[components.IndexOfRef(old)] = rt;
            _transform = rt;
            old.destroyed = true;
        }

        internal void SetTransformForClone(Transform t) { _transform = t; t.gameObject = this; components[0] = t; }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(c => !((Component)(object)c).destroyed); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectChildren(this, includeInactive, list);
            return list.ToArray();
        }

        private static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform ch in go.transform.children.ToArray())
                CollectChildren(ch.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
    }
}
