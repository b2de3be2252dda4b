// Stand-in for the studio's toolkit (Rentetor.Tools): random rolls on the engine's Random, and joining items as text.
using System;
using System.Collections.Generic;
using System.Text;

namespace Rentetor.Tools
{
    public static class RandomHelper
    {
        /// <summary>True with that chance out of 100: 0 never, 100 always.</summary>
        public static bool Roll100(int chance) => UnityEngine.Random.Range(0, 100) < chance;

        /// <summary>A value from range.x to range.y, both included.</summary>
        public static int RandomRange(UnityEngine.Vector2Int range) => UnityEngine.Random.Range(range.x, range.y + 1);
    }

    public static class StringJoinExtensions
    {
        /// <summary>The items written by the selector (or ToString), joined by the separator; the fallback for none.</summary>
        public static string ConcatToString<T>(this IEnumerable<T> items, string separator, string empty, Func<T, string> toString)
        {
            var builder = new StringBuilder();
            if (items != null)
                foreach (var item in items)
                {
                    if (builder.Length > 0) builder.Append(separator);
                    builder.Append(toString != null ? toString(item) : item?.ToString());
                }
            return builder.Length > 0 ? builder.ToString() : empty;
        }
    }
}
