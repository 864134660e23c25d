// Stand-in for Unity's Object.Instantiate: copies a GameObject tree with its components by reflection,
// following Unity's serialization rules, re-points references inside the copy to the copies, gives each
// copy its own UnityEvents (persistent listeners kept, runtime ones dropped), then wakes the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// CreateTree first builds the whole copy inactive and records every source object, transform
    /// and component against its copy in one reference-keyed map. Fields are then copied with that
    /// finished map, so references into the source tree resolve to the copies. Only after that are
    /// the root's active flag and parent restored and the copy woken, so Awake already sees the
    /// copied fields.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Assembly StubAssembly = typeof(Cloner).Assembly;

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                // assets (materials, scriptable objects): a field-by-field copy
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateTree(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, pair.Value, map);

            if (parent != null) root.transform.SetParentSilently(parent);
            root.activeSelfValue = srcRoot.activeSelfValue;
            if (root.activeInHierarchy) Runtime.Wake(root);
            return (Object)map[original];
        }

        /// <summary>New objects and components for the tree, none woken yet (the copy starts inactive).</summary>
        private static GameObject CreateTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.activeSelfValue = false;
            map[src] = go;
            if (src.transform is RectTransform) go.SetTransformForClone(new RectTransform());
            go.transform.CopyPoseFrom(src.transform);
            map[src.transform] = go.transform;
            var used = new HashSet<Component>();
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                // a component a RequireComponent already added is reused
                Component nc = go.components.FirstOrDefault(x => x.GetType() == c.GetType() && !used.Contains(x)) ?? go.AddComponent(c.GetType());
                used.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                map[c] = nc;
            }
            foreach (Transform ch in src.transform.children)
            {
                GameObject child = CreateTree(ch.gameObject, map);
                child.transform.SetParentSilently(go.transform);
                child.activeSelfValue = ch.gameObject.activeSelfValue;
            }
            return go;
        }

        // ---- Unity's serialization rules ----
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Serialized fields: public or [SerializeField], not static/readonly/[NonSerialized], of a
        /// serializable type. Stand-in components (this assembly) keep all their fields, private ones too.</summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(type, out FieldInfo[] f)) return f;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                     && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    bool stub = t.Assembly == StubAssembly;
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsInitOnly || fi.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!stub && !fi.IsPublic && !fi.IsDefined(typeof(SerializeField), false) && !fi.IsDefined(typeof(SerializeReference), false)) continue;
                        if (!Serializable(fi.FieldType)) continue;
                        list.Add(fi);
                    }
                }
                return _fields[type] = list.ToArray();
            }
        }

        private static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Jagged arrays and nested lists pass this recursive test and are copied here, but
            // Unity's serializer does not handle nested arrays or lists, so in Unity such fields
            // keep their initial values in the copy.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo fi in SerializedFields(src.GetType()))
                fi.SetValue(dst, CopyValue(fi.GetValue(src), fi.FieldType, map));
        }

        private static object CopyValue(object v, Type declared, Dictionary<object, object> map)
        {
            // A null value stays null in the copy, whereas Unity's serializer turns a null
            // [Serializable] class, array or List field into an empty instance.
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (v is UnityEventBase ev) return ev.ClonePersistent(x => map.TryGetValue(x, out object m) ? m : x);
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                foreach (object item in list) nl.Add(CopyValue(item, et, map));
                return nl;
            }
            if (t.IsValueType && t.Namespace == "UnityEngine") return v;
            if (!Serializable(t)) return v;
            // [Serializable] class or struct: a deep copy by the same rules
            object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
            if (t.IsValueType)
            {
                object boxed = v;
                foreach (FieldInfo fi in PlainFields(t)) fi.SetValue(boxed, CopyValue(fi.GetValue(v), fi.FieldType, map));
                return boxed;
            }
            foreach (FieldInfo fi in PlainFields(t)) fi.SetValue(copy, CopyValue(fi.GetValue(v), fi.FieldType, map));
            return copy;
        }

        private static IEnumerable<FieldInfo> PlainFields(Type t)
        {
            return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(fi => !fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute), false) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), false) || t.Assembly == StubAssembly)
                             && Serializable(fi.FieldType));
        }
    }
}
