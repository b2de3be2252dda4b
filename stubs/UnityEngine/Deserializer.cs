// Stand-in for the Unity engine's asset deserializer: sets an object's serialized fields by name,
// as the engine does when it loads an asset or a scene object.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Deserializer
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Sets the field of that name, declared on the type or on one of its bases; returns the object.</summary>
        public static T Set<T>(this T obj, string field, object value)
        {
            for (var type = obj.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, Flags);
                if (info == null) continue;
                info.SetValue(obj, value);
                return obj;
            }
            throw new MissingFieldException(obj.GetType().Name, field);
        }

        /// <summary>Creates an asset and sets its serialized fields from (name, value) pairs.</summary>
        public static T Load<T>(params (string field, object value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in fields) asset.Set(field, value);
            return asset;
        }
    }
}
