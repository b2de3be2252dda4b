// Stand-in for the studio's toolkit (Rentetor.Tools): pooled collections. Pool(out x) hands out a
// cleared collection; disposing the handle clears it and takes it back.
using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    public sealed class PoolableList<T> : IDisposable
    {
        static readonly Stack<PoolableList<T>> s_free = new Stack<PoolableList<T>>();

        public readonly List<T> List = new List<T>();

        /// <summary>A pooled copy of the source, read through List.</summary>
        public static PoolableList<T> Pool(IEnumerable<T> source)
        {
            var handle = Pool(out var list);
            list.AddRange(source);
            return handle;
        }

        public static PoolableList<T> Pool(out List<T> list)
        {
            var handle = s_free.Count > 0 ? s_free.Pop() : new PoolableList<T>();
            list = handle.List;
            return handle;
        }

        public static PoolableList<T> Pool() => Pool(out _);

        public void Dispose()
        {
            List.Clear();
            s_free.Push(this);
        }

        /// <summary>Gives the list back to the pool, as Dispose.</summary>
        public void Free() => Dispose();
    }

    public sealed class PoolableDictionary<TKey, TValue> : IDisposable
    {
        static readonly Stack<PoolableDictionary<TKey, TValue>> s_free = new Stack<PoolableDictionary<TKey, TValue>>();

        public readonly Dictionary<TKey, TValue> Dictionary = new Dictionary<TKey, TValue>();

        public static PoolableDictionary<TKey, TValue> Pool(out Dictionary<TKey, TValue> dictionary)
        {
            var handle = s_free.Count > 0 ? s_free.Pop() : new PoolableDictionary<TKey, TValue>();
            dictionary = handle.Dictionary;
            return handle;
        }

        public void Dispose()
        {
            Dictionary.Clear();
            s_free.Push(this);
        }
    }

    /// <summary>A pooled single value holder.</summary>
    public sealed class PoolableWrapper<T> : IDisposable
    {
        static readonly Stack<PoolableWrapper<T>> s_free = new Stack<PoolableWrapper<T>>();

        public T value;

        public static implicit operator T(PoolableWrapper<T> wrapper) => wrapper.value;

        public static PoolableWrapper<T> Pool() => s_free.Count > 0 ? s_free.Pop() : new PoolableWrapper<T>();

        public void Dispose()
        {
            value = default;
            s_free.Push(this);
        }
    }

    public static class PoolExtensions
    {
        /// <summary>A pooled copy of the collection.</summary>
        public static PoolableList<T> Pool<T>(this IEnumerable<T> source, out List<T> copy)
        {
            var handle = PoolableList<T>.Pool(out copy);
            copy.AddRange(source);
            return handle;
        }
    }
}
