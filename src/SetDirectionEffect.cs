/*
 * Turns the user's view to face the chosen target tile; it works synchronously and returns no
 * routine to wait on.
 */
using System.Collections;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "SetDirectionEffect", menuName = "MetalSlug/SpecialActions/Effects/SetDirectionEffect")]
    class SetDirectionEffect : SpecialActionEffect
    {
        public override EffectDescription GetDescription()
        {
            return null;
        }

        public override IEnumerator Run(SAContext context)
        {
            var direction = context.user.CurrentNode.DirectionTo(context.targetNode);
            // The view is reset only when the facing would change.
            if (direction != context.user.CurrentDirection)
            {
                context.user.View.ResetDirection(direction);
            }

            return null;
        }

        public override IEnumerator Clean(SAContext context)
        {
            return null;
        }
    }
}
