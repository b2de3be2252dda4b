/*
 * Defines the targeting rule for a straight-line ride from the user to a target node. FillNodes
 * steps along the line for the full distance and fails on a missing node, a change in elevation,
 * an obstacle that is not destructible, or a boss whose sheet is not in the allowed list.
 * Destructible props on the way get their ground elevation set while the path is checked, so the
 * walk changes map state. CanValidate runs the walk on pooled lists, keeps only the pass or fail
 * result, and discards the collected nodes.
 */
using Rentetor.Tools;

using System.Collections.Generic;
using UnityEngine;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine.Events;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.LevelBuilding;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(WildRideCanReachTargetCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(WildRideCanReachTargetCondition))]
    internal class WildRideCanReachTargetCondition : SpecialActionCondition
    {
        /// <summary>
        /// Bosses on the ride path whose sheet is in this list do not stop the ride. Any other boss
        /// does.
        /// </summary>
        [SerializeField] List<BossSheet> _validBosses = null;

        public override string ToString() => "Wild ride condition";

        /// <summary>
        /// Fills nodes with the origin and each step up to and including the target.
        /// nodesWithTargets gets the same steps with the target removed, leaving only the nodes
        /// passed over.
        /// </summary>
        public bool FillNodes(List<Node> nodes, SAContext context, Node target, List<Node> nodesWithTargets)
        {
            TacticMapGraph tacticMap = context.tacticMap;
            Node origin = context.user.CurrentNode;
            Node end = target;
            if (origin == null || end == null)
            {
                return false;
            }

            nodes.Add(origin);

            EDirection direction = end.DirectionFromNotAligned(origin);
            // The number of steps is the full distance to the target, not an action range. A
            // target 3 away is reached in steps 1 to 3.
            int max = end.Distance(origin);
            for (int i = 1; i <= max; i++)
            {
                Node node = tacticMap.DistantNeighbour(origin, direction, i);

                // The ground elevation is set before the elevation comparison, so a destructible
                // prop's node is compared after that adjustment.
                if(tacticMap.TryFindPropModule(node, out Destructible destructible))
                {
                    destructible.SetGroundElevation();
                }

                if (node == null || !node.HasSameElevation(origin))
                {
                    return false;
                }

                // An obstacle blocks the ride only when the same node has no destructible prop.
                if (tacticMap.TryFindPropModule(node, out Obstacle _) && destructible == null)
                {
                    return false;
                }
                if (tacticMap.TryGetBossOnNode(node, out BossInstance boss)
                    && !_validBosses.Contains(boss.Sheet))
                {
                    return false;
                }

                nodes.Add(node);
                nodesWithTargets.Add(node);
            }

            // The target node is taken out last, so nodesWithTargets lists only the intermediate
            // nodes.
            nodesWithTargets.Remove(target);

            return true;
        }

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            if (target == null || !target.IsAligned(context.user.CurrentNode))
            {
                return false;
            }

            using (var nodes = PoolableList<Node>.Pool())
            using (var nodesWithTargets = PoolableList<Node>.Pool())
            {
                return FillNodes(nodes.List, context, target, nodesWithTargets.List);
            }
        }
    }
}
