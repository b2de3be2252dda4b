/*
 * Computes where a ricochet can bounce from the first queued target. IsInRange rebuilds a reused
 * AttackContext around that source node and explores three directions from it: straight on, and
 * rotated each way. Each direction runs up to a range taken from the weapon or the user. The
 * explored graph is merged into the context for previews, and the target is accepted only if it
 * lies in the explored range. CanValidate accepts every target.
 */
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Characteristics;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "RicochetTargetting", menuName = "MetalSlug/SpecialActions/Targetting/RicochetTargetting")]
    internal class RicochetTargetting : SpecialActionTargetting
    {
        [SerializeField]
        private RangeComputer _rangeComputer = default;
        [SerializeField]
        private Characteristic _ricochetRange = default;

        /// <summary>
        /// Created lazily once and reset on each IsInRange call, so each call overwrites the
        /// results of the previous one.
        /// </summary>
        private AttackContext _attack = null;


        private AttackContext Attack => _attack ?? (_attack = new());


        /// <see cref="SpecialAction.IsInRangeTarget(SAContext, Node)"/>
        public override bool IsInRange(SAContext context, Node target)
        {
            // Without a first queued target there is no bounce source, so nothing is in range.
            if (context.EmptyQueue) return false;

            Node source = context.GetQueuedTarget(0);
            // The direction runs from the user's node toward the source, so the straight
            // exploration continues the shot's line from user to source.
            EDirection direction = context.user.CurrentNode.DirectionToNotAligned(source);

            AttackContext attack = Attack;
            attack.TryReset(context.tacticMap, context.user, source, source);

            // Weapon range has priority against user-wide range.
            int maxRange = attack.Attacker.GetWeaponCharacteristicValue(_ricochetRange);
            // A weapon value of 0 is read as no weapon-specific range. For example, weapon 0 and
            // user 3 gives a range of 1 to 3.
            if (maxRange == 0)
                maxRange = attack.Attacker.GetCharacteristicValue(_ricochetRange);

            Vector2Int range = new(1, maxRange);

            _rangeComputer.ExploreDirection(attack, source, attack.RangeContext, direction, range);
            _rangeComputer.ExploreDirection(attack, source, attack.RangeContext, direction.RotateCounterClockwise(), range);
            _rangeComputer.ExploreDirection(attack, source, attack.RangeContext, direction.RotateClockwise(), range);
            
            // Useful for previewing action's effects
            context.ExtendGraph.Merge(attack.ExtendGraph);
            return attack.RangeContext.Contains(target);
        }

        /// <see cref="SpecialAction.CheckEffects(SAContext, Node)"/>
        public override bool CanValidate(SAContext context, Node target) => true;
    }
}
