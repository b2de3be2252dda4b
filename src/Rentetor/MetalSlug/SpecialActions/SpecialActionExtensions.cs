using System.Collections.Generic;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.SpecialActions
{
    public static partial class SpecialActionExtensions
    {
        /// <summary>The first effect of the action of that type, in list order.</summary>
        public static bool TryGetFirstEffect<T>(this SpecialAction specialAction, out T effect)
        {
            foreach (var candidate in specialAction.Effects)
            {
                if (candidate is T found)
                {
                    effect = found;
                    return true;
                }
            }

            effect = default;
            return false;
        }

        /// <summary>A pooled list of the action's effects of that type, in list order.</summary>
        public static PoolableList<T> PoolEffects<T>(this SpecialAction specialAction, out List<T> effects)
        {
            var handle = PoolableList<T>.Pool(out effects);
            foreach (var candidate in specialAction.Effects)
            {
                if (candidate is T found) effects.Add(found);
            }
            return handle;
        }
    }
}
