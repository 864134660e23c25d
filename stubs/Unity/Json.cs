// Stand-in for Unity's JsonUtility on Newtonsoft.Json with Unity's field contract: public fields and
// [SerializeField] private fields (not [NonSerialized]), no properties; nested [Serializable] classes,
// arrays and List<T>; fields missing from the text keep their defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// ToJson and FromJson share one settings object. Its contract resolver picks fields and wraps
    /// each supported one in a provider that writes empty values in place of nulls. FromJson parses
    /// to a token first, so text that is not an object fails before any target is created, and then
    /// populates a fresh instance.
    /// </summary>
    public static class JsonUtility
    {
        private sealed class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                    }
                }
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                Type ft = ((FieldInfo)member).FieldType;
                if (!Supported(ft)) { p.Ignored = true; return p; }
                // Unity writes no nulls: "" for a string, an empty object/array for the rest
                p.ValueProvider = new NoNullValues(p.ValueProvider, ft);
                return p;
            }
        }

        private static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Supported(t.GetElementType());
            // Nested arrays and lists pass this recursive test, so they are read and written here,
            // although Unity's JsonUtility does not support them.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Supported(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            if (typeof(Object).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !typeof(IDictionary).IsAssignableFrom(t);
        }

        private sealed class NoNullValues : IValueProvider
        {
            private readonly IValueProvider _inner;
            private readonly Type _type;
            public NoNullValues(IValueProvider inner, Type type) { _inner = inner; _type = type; }
            public void SetValue(object target, object value) { _inner.SetValue(target, value); }
            public object GetValue(object target)
            {
                object v = _inner.GetValue(target);
                if (v != null) return v;
                if (_type == typeof(string)) return "";
                if (_type.IsArray) return Array.CreateInstance(_type.GetElementType(), 0);
                return Activator.CreateInstance(_type, true);
            }
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContract(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            // a value of the wrong kind leaves the field as it was, instead of failing the whole text
            Error = (s, e) => { if (e.CurrentObject != null && e.ErrorContext.Member != null) e.ErrorContext.Handled = true; },
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JToken token = Parse(json);
            if (token.Type != JTokenType.Object) throw new ArgumentException("JSON must represent an object type.");
            object target = Activator.CreateInstance(type, true);
            Populate(token, target);
            return target;
        }

        private static JToken Parse(string json)
        {
            try { return JToken.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        private static void Populate(JToken token, object target)
        {
            using JsonReader reader = token.CreateReader();
            JsonSerializer.Create(Settings).Populate(reader, target);
        }
    }
}
