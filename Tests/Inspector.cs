// Sets a serialized field as the inspector (or an asset's saved data) would, for the few rule tests
// that give a component or ScriptableObject its data without a scene.
using System;
using System.Reflection;

namespace ElroDex.Tests
{
    internal static class Inspector
    {
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
