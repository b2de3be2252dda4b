// Stand-in for the studio's toolkit (Rentetor.Tools.StaticPooler): one pool a type. Get hands out
// a free instance or a new one; Free takes it back once (a second Free of the same instance is
// ignored). An instance that is IPoolable is reset as it goes back.
using System.Collections.Generic;

namespace Rentetor.Tools
{
    public interface IPoolable
    {
        void OnFree();
    }

    public static class StaticPooler<T> where T : class, new()
    {
        static readonly Stack<T> s_free = new Stack<T>();
        static readonly HashSet<T> s_freeSet = new HashSet<T>(ReferenceEqualityComparer.Instance);

        public static T Get()
        {
            if (s_free.Count == 0) return new T();
            var item = s_free.Pop();
            s_freeSet.Remove(item);
            return item;
        }

        public static void Free(T item)
        {
            if (item == null || !s_freeSet.Add(item)) return;
            (item as IPoolable)?.OnFree();
            s_free.Push(item);
        }
    }

    public static class StaticPooler
    {
        public static void Free<T>(T item) where T : class, new() => StaticPooler<T>.Free(item);
    }

    public static class StaticPoolerExtensions
    {
        /// <summary>Disposes (frees) every item, then empties the list.</summary>
        public static void FreeAndClear<T>(this List<T> list) where T : System.IDisposable
        {
            foreach (var item in list) item?.Dispose();
            list.Clear();
        }
    }
}
