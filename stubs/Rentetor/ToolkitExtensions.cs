// Stand-in for the studio's toolkit (Rentetor.Tools): list and vector helpers.
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    public static class ToolkitExtensions
    {
        /// <summary>Adds the item unless it is null or already in the list.</summary>
        public static void AddNotNullNoDuplicate<T>(this List<T> list, T item)
        {
            if (item.IsNotNull() && !list.Contains(item)) list.Add(item);
        }

        /// <summary>An item picked at random, or the default when the list is empty.</summary>
        public static T Random<T>(this List<T> list) => list == null || list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];

        /// <summary>The last item, or the default when the list is empty.</summary>
        public static T Last<T>(this List<T> list) => list.Count > 0 ? list[list.Count - 1] : default;

        /// <summary>The item at the index wrapped around the list's length; the default when empty.</summary>
        public static T GetModulo<T>(this List<T> list, int index)
            => list == null || list.Count == 0 ? default : list[((index % list.Count) + list.Count) % list.Count];

        /// <summary>Makes the list hold exactly the source's items, in its order.</summary>
        public static void Synchronize<T>(this List<T> list, IEnumerable<T> source)
        {
            list.Clear();
            list.AddRange(source);
        }

        /// <summary>The item at the index, when the index is in the list.</summary>
        public static bool TryGet<T>(this IList<T> list, int index, out T item)
        {
            bool found = list != null && index >= 0 && index < list.Count;
            item = found ? list[index] : default;
            return found;
        }

        /// <summary>The item at the index, or the default value outside the list.</summary>
        public static T SafeGet<T>(this IList<T> list, int index) => list.TryGet(index, out T item) ? item : default;

        /// <summary>Null, or an engine object already destroyed.</summary>
        public static bool SafeIsUnityNull(this object obj) => obj.IsNull();

        public static Vector3 AddY(this Vector3 vector, float y) => new Vector3(vector.x, vector.y + y, vector.z);
    }
}
