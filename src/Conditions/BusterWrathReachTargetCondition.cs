/*
 * Defines the targeting rule for a straight-line charge that has to run into a hittable occupant.
 * FillNodes walks outward from the origin node, one step at a time toward the target, up to the
 * action's maximum range. It collects the free nodes it passes and stops at the first occupied
 * node. IsInRange is a cheap check for alignment, distance and height. CanValidate runs the full
 * walk and accepts the target only if it is exactly the first thing the charge hits.
 */
using Rentetor.Tools;

using System.Collections.Generic;
using UnityEngine;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine.Events;
using Rentetor.MetalSlug.TacticMap.Characters;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(BusterWrathReachTargetCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(BusterWrathReachTargetCondition))]
    internal class BusterWrathReachTargetCondition : SpecialActionTargetting
    {
        public override string ToString() => "Buster Wrath condition";

        /// <summary>
        /// Fills nodes with the origin followed by every free node crossed. pathTarget is the last
        /// free node, where the mover stops, and attackTarget is the blocking node that gets hit.
        /// The method returns false if the walk leaves the map, changes elevation, hits a blocker
        /// that is not a potential target, or uses up the whole range without hitting anything.
        /// </summary>
        static public bool FillNodes(List<Node> nodes, SAContext context, Node target, out EDirection direction, out Node pathTarget, out Node attackTarget)
        {
            TacticMapGraph tacticMap = context.tacticMap;
            Node origin = context.Origin;
            Node end = target;
            direction = EDirection.ALL_DIRECTIONS;
            pathTarget = null;
            attackTarget = null;

            if (origin == null || end == null)
            {
                return false;
            }

            nodes.Add(origin);

            // The direction is derived even when the target is not on a straight line from the
            // origin. The steps below follow that direction, not the target node itself.
            direction = end.DirectionFromNotAligned(origin);

            int max = context.selectedSpecialAction.Range.y;
            for (int i = 1; i <= max; i++)
            {
                Node node = tacticMap.DistantNeighbour(origin, direction, i);

                if (node == null || !node.HasSameElevation(origin))
                {
                    return false;
                }

                // The acting unit's own node counts as free, so the unit never blocks its own
                // charge.
                if (!tacticMap.IsNodeFree(node)
                    && !(tacticMap.TryFindCharacterOnNode(node, out CharacterInstance unit) && unit == context.user))
                {
                    if (tacticMap.HasPotentialTarget(node))
                    {
                        attackTarget = node;
                        // With a maximum range of 3 and an enemy at step 2, nodes holds the origin
                        // and step 1, pathTarget is step 1, and attackTarget is step 2. If the
                        // enemy is at step 1, pathTarget is the origin.
                        pathTarget = nodes.Last();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    nodes.Add(node);
                }
            }

            // The loop only finishes without returning when every step was free, and in that case
            // attackTarget is still null, so this path always returns false.
            if (attackTarget == null)
            {
                return false;
            }

            return true;
        }

        public override bool IsInRange(SAContext context, Node target)
        {
            // The target must be on a line with the user, at a distance inside the action's range,
            // and on the same height level z.
            if (target == null || !target.IsAligned(context.user.CurrentNode) || !context.selectedSpecialAction.Range.IsInRange(target.Distance(context.user.CurrentNode)) || target.z != context.user.CurrentNode.z)
            {
                return false;
            }

            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            if (target == null || !target.IsAligned(context.user.CurrentNode))
            {
                return false;
            }

            using (PoolableList<Node>.Pool(out var nodes))
            {
                if (!FillNodes(nodes, context, target, out var direction, out var destination, out var attackTarget))
                {
                    return false;
                }

                // A target farther along the line than the first occupant is rejected, because the
                // charge would stop before reaching it.
                return target == attackTarget;
            }
        }
    }
}
