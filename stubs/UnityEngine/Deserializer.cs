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

        /// <summary>
        /// Creates an asset and sets its serialized fields from (name, value) pairs. As the engine
        /// does, a serialized field of a [Serializable] class is never null: it gets a new instance
        /// (inside serializable structs too) before the given values are set.
        /// </summary>
        public static T Load<T>(params (string field, object value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            FillSerializable(asset, 0);
            foreach (var (field, value) in fields) asset.Set(field, value);
            return asset;
        }

        static void FillSerializable(object obj, int depth)
        {
            if (depth > 7) return;
            for (var type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var info in type.GetFields(Flags))
                {
                    if (info.IsNotSerialized || (!info.IsPublic && !info.IsDefined(typeof(SerializeField), false))) continue;
                    var fieldType = info.FieldType;
                    if (!fieldType.IsDefined(typeof(SerializableAttribute), false) || fieldType.IsPrimitive || fieldType.IsEnum) continue;
                    if (fieldType.IsClass)
                    {
                        if (typeof(Object).IsAssignableFrom(fieldType) || fieldType.IsAbstract || fieldType.GetConstructor(Type.EmptyTypes) == null) continue;
                        var value = info.GetValue(obj) ?? Activator.CreateInstance(fieldType);
                        FillSerializable(value, depth + 1);
                        info.SetValue(obj, value);
                    }
                    else if (fieldType.IsValueType && fieldType.Namespace != "System")
                    {
                        var boxed = info.GetValue(obj);
                        FillSerializable(boxed, depth + 1);
                        info.SetValue(obj, boxed);
                    }
                }
            }
        }
    }
}
