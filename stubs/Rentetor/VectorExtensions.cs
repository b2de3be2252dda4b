// Stand-in for the studio's toolkit (Rentetor.Extensions): vector helpers the game's files call.
using UnityEngine;

namespace Rentetor.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>A random value between x and y.</summary>
        public static float RandomRange(this Vector2 range) => Random.Range(range.x, range.y);
    }
}
