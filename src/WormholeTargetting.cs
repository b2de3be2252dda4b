/*
 * Decides which nodes this action may target. The node checks always forbid reuse of queued nodes
 * or of the entities on them. They also apply the selected action's own range, altitude and
 * cross-shape flags. Validation depends on _firstTarget: an asset set for the first pick needs an
 * ElectricMine prop on the node. Otherwise the node must be free of the configured blocking
 * entities and carry no LandMine.
 */
using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Props;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "WormholeTargetting", menuName = "MetalSlug/SpecialActions/Targetting/WormholeTargetting")]
    internal class WormholeTargetting : SpecialActionTargetting
    {
        [SerializeField]
        private bool _firstTarget = false;

        [SerializeField]
        private ENodeFreeRequestBlockingEntities _blockingEntities = default;

        /// <see cref="SpecialAction.IsInRangeTarget(SAContext, Node)"/>
        public override bool IsInRange(SAContext context, Node target)
        {
            // Unlike UnitTargetting, reuse is always forbidden here and extended nodes are not
            // filtered.
            if (!TargetReuseCondition(context, target)) return false;

            Node origin = context.Origin;
            if (!DistanceConditions(context, target, origin)) return false;

            return true;
        }

        /// <see cref="SpecialAction.CheckEffects(SAContext, Node)"/>
        public override bool CanValidate(SAContext context, Node target)
        {
            // A first-target asset ignores node freedom and mines; only the ElectricMine module
            // counts.
            if (_firstTarget)
                return context.tacticMap.HasPropModule<ElectricMine>(target);

            if (!context.tacticMap.IsNodeFree(target, _blockingEntities))
                return false;
            
            // A node that passes the free test is still rejected if it has a LandMine module.
            return !context.tacticMap.HasPropModule<LandMine>(target);
        }

        private bool TargetReuseCondition(SAContext context, Node target)
        {
            // Same rule as in UnitTargetting: neither a queued node nor an entity standing on any
            // queued node may be picked again.
            if (context.HasTargetInQueue(target)) return false;

            using (context.PoolTargetsInQueue(out var nodes))
            using (context.tacticMap.PoolEntitiesOnNodes(nodes, out var previousTargets))
            {
                if (context.tacticMap.TryGetEntityOnNode(target, out IEntity entity))
                    return !previousTargets.Contains(entity);
            }
    
            return true;
        }

        private bool DistanceConditions(SAContext context, Node target, Node origin)
        {
            int distance = origin.Distance(target);
            var sa = context.selectedSpecialAction;
            // All distance rules come from the selected action, so one asset behaves differently
            // per action. For example, an action with CrossShape set accepts only aligned nodes.
            if (!sa.Range.IsInRange(distance)) return false;

            if (sa.CheckAltitude && !origin.HasSameAltitude(target)) return false;
            if (sa.CrossShape && !origin.IsAligned(target)) return false;

            return true;
        }
    }
}
