// Stand-in for the Unity engine (UnityEngine): objects, assets and the scene's components, as far
// as the game's files call them. Destroyed objects compare equal to null, as in the engine; a script gets
// Awake once its object is active, Update once a frame while it is, and OnDestroy when destroyed, as
// the engine sends them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Destroy marks the object destroyed at once, so it compares equal to null as soon as the call
    /// returns and its OnDestroy has already run. Unity's Destroy takes effect only after the
    /// current Update loop.
    /// </summary>
    public class Object
    {
        static readonly List<Object> s_live = new List<Object>();

        bool _destroyed;

        public Object() { lock (s_live) s_live.Add(this); }

        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name ?? GetType().Name;

        public static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null)) return;
            if (obj is GameObject go)
                foreach (var component in go.Components) Destroy(component);
            if (obj is MonoBehaviour script && !obj._destroyed) script.SendDestroy();
            obj._destroyed = true;
            lock (s_live) s_live.Remove(obj);
        }

        /// <summary>
        /// A copy as the engine makes it: a new object whose serialized fields (public or
        /// [SerializeField], and all of the engine's own components' state) hold the original's
        /// values, lists and [Serializable] objects copied; a component is copied with its whole
        /// GameObject, and references inside that GameObject point to the copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.Clone();
            if (original is Component component)
            {
                var clone = component.gameObject.Clone();
                return (T)(Object)clone.Components[component.gameObject.Components.FindAll(c => c != null).IndexOf(component)];
            }
            var remap = new Dictionary<object, object>();
            var copy = CloneSerialized(original, remap);
            CopySerializedFields(original, copy, remap);
            return (T)copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only destroyed objects are left out, so components on inactive GameObjects are
            // returned too. Unity's FindObjectsOfType without includeInactive skips objects that
            // are not active.
            lock (s_live) return s_live.FindAll(obj => obj is T && !obj._destroyed).ConvertAll(obj => (T)obj).ToArray();
        }

        internal static Object CloneSerialized(Object original, Dictionary<object, object> remap)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            copy.name = original.name + "(Clone)";
            remap[original] = copy;
            return copy;
        }

        internal static void CopySerializedFields(object original, object copy, Dictionary<object, object> remap)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = original.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false) || type.Namespace == nameof(UnityEngine))) continue;
                    field.SetValue(copy, CopyValue(field.GetValue(original), remap));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> remap)
        {
            if (value == null || value is string) return value;
            if (remap.TryGetValue(value, out var mapped)) return mapped;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), remap), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, remap));
                return copy;
            }
            var type = value.GetType();
            if (type.IsClass && !(value is Object) && type.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = Activator.CreateInstance(type, true);
                remap[value] = copy;
                CopySerializedFields(value, copy, remap);
                return copy;
            }
            return value;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            lock (s_live)
            {
                foreach (var obj in s_live)
                    if (obj is T found && !found._destroyed) return found;
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            // This stub names the instance after its type, where Unity's CreateInstance leaves the
            // name empty.
            instance.name = type.Name;
            return instance;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
    }

    public class Behaviour : Component
    {
    }

    /// <summary>A script: the engine sends it Awake once its object is active, Update once a frame while it is, and OnDestroy when destroyed after that.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] bool _awoken;

        internal void Wake()
        {
            if (_awoken) return;
            _awoken = true;
            SendMessage("Awake");
        }

        internal void SendUpdate()
        {
            if (_awoken && this != null && gameObject.activeSelf) SendMessage("Update");
        }

        internal void SendDestroy()
        {
            if (_awoken) SendMessage("OnDestroy");
        }

        /// <summary>Calls the script's own method of that name without parameters, if it has one.</summary>
        void SendMessage(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 eulerAngles { get; set; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> Components = new List<Component>();

        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) WakeScripts();
        }

        void WakeScripts()
        {
            foreach (var component in Components.ToArray())
                if (component is MonoBehaviour script && component != null) script.Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            // The component takes a copy of the GameObject's name here, and the two names are kept
            // apart from then on. In Unity a component's name is its GameObject's name, so
            // renaming either renames both.
            component.name = name;
            Components.Add(component);
            if (activeSelf && component is MonoBehaviour script) script.Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in Components)
                if (component is T found && component != null) return found;
            return default;
        }

        internal GameObject Clone()
        {
            var copy = new GameObject(name + "(Clone)") { activeSelf = activeSelf };
            Destroy(copy.transform);
            copy.Components.Clear();
            var remap = new Dictionary<object, object> { [this] = copy };
            var originals = Components.FindAll(component => component != null);
            foreach (var component in originals)
            {
                var clone = (Component)CloneSerialized(component, remap);
                clone.gameObject = copy;
                copy.Components.Add(clone);
            }
            for (int i = 0; i < originals.Count; i++) CopySerializedFields(originals[i], copy.Components[i], remap);
            copy.transform = copy.GetComponent<Transform>();
            if (copy.activeSelf) copy.WakeScripts();
            return copy;
        }
    }

    public class Renderer : Component
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Sprite : Object
    {
    }
}
