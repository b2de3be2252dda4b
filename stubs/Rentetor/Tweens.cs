// Stand-in for the studio's toolkit (Rentetor.Tools tweens, Rentetor.Tools.Extensions, Tools): moves and
// fades of the scene's objects, which set the end value at once and yield nothing; small helpers.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    public static class TweenExtensions
    {
        public static IEnumerator LerpPosition(this Transform transform, float duration, Vector3 target, AnimationCurve curve = null)
        {
            transform.position = target;
            yield break;
        }

        /// <summary>Moves along an arc (the vertical offset curve); it ends on the target.</summary>
        public static IEnumerator LerpPositionVerticalOffset(this Transform transform, float duration, Vector3 target, AnimationCurve verticalOffset, AnimationCurve curve = null)
            => transform.LerpPosition(duration, target, curve);

        public static void Move(this Transform transform, Vector3 offset) => transform.position += offset;

        public static void SetPosition(this Transform transform, Vector3 position) => transform.position = position;

        public static IEnumerator LerpAlpha(this SpriteRenderer renderer, float alpha, float duration)
        {
            var color = renderer.color;
            color.a = alpha;
            renderer.color = color;
            yield break;
        }
    }
}

namespace Rentetor.Tools.Extensions
{
    /// <summary>The namespace the files import; AddNotNullNoDuplicate is in Rentetor.Tools (ToolkitExtensions.cs), where every caller finds it.</summary>
    public static class ListExtensions
    {
        /// <summary>The items' texts joined by the separator (a null item writes nothing).</summary>
        public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
    }
}

namespace Tools
{
    public static class RendererExtensions
    {
        public static void SafeSetSprite(this SpriteRenderer renderer, Sprite sprite)
        {
            if (renderer != null) renderer.sprite = sprite;
        }
    }
}
