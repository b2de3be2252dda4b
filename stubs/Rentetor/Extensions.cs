// Stand-in for the studio's toolkit (Rentetor): null checks that honour the engine's fake
// null, and the collection and range helpers the game's files call.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Rentetor
{
    public static class ObjectExtensions
    {
        /// <summary>True for a null reference and for a destroyed engine object.</summary>
        public static bool IsNull(this object obj) => obj == null || (obj is Object o && o == null);
        public static bool IsNotNull(this object obj) => !obj.IsNull();
        /// <summary>The object, or null for a destroyed engine object.</summary>
        public static T Safe<T>(this T obj) where T : class => obj.IsNull() ? null : obj;

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);
        public static bool IsNullOrWhitespace(this string text) => string.IsNullOrWhiteSpace(text);

        public static string ToCulture(this int value) => value.ToString(CultureInfo.CurrentCulture);

        /// <summary>Inclusive on both ends: x is the minimum, y the maximum.</summary>
        public static bool IsInRange(this Vector2Int range, int value) => value >= range.x && value <= range.y;

        public static bool ContainsAny<T>(this IEnumerable<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                if (System.Linq.Enumerable.Contains(collection, item)) return true;
            return false;
        }

        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items) list.Remove(item);
        }

        public static void SafeSetGameobjectActive(this Component component, bool active)
        {
            if (component.IsNotNull() && component.gameObject != null) component.gameObject.SetActive(active);
        }
    }
}
