// Stand-in for the studio's toolkit (Rentetor.Tools): list helpers the game's files call.
using System.Collections.Generic;

namespace Rentetor.Tools
{
    public static class ListExtensions
    {
        /// <summary>Adds the item unless it is null or already in the list.</summary>
        public static bool AddNotNullNoDuplicate<T>(this List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }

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
    }
}
