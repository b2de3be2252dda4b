/*
 * Chooses teleport destinations and which character may be teleported. IsInRange gathers the nodes
 * within the selected action's range of the user into a pooled list and drops the first queued
 * target from it. Only nodes left in that list are accepted. CanValidate requires a character on
 * the node that is not in a vehicle, does not use the _rumi sheet and has none of the forbidden
 * abilities.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "TeleportTargetting", menuName = "MetalSlug/SpecialActions/Targetting/TeleportTargetting")]
    internal class TeleportTargetting : SpecialActionTargetting
    {
        [SerializeField]
        private CharacterSheet _rumi = default;
        [SerializeField]
        private List<Ability> _forbiddenAbilities = default;

        /// <see cref="SpecialAction.IsInRangeTarget(SAContext, Node)"/>
        public override bool IsInRange(SAContext context, Node target)
        {
            // The pooled list is released when the using scope ends at method exit, so it must not
            // escape this call.
            using var _ = PoolableList<Node>.Pool(
                out List<Node> candidates);

            context.tacticMap.FillNodesInRange(context.user,
                context.selectedSpecialAction.Range,
                context.selectedSpecialAction.CheckAltitude, candidates);
            
            // Removing the first queued node means the node picked first can never be picked again
            // as the destination.
            if (!context.EmptyQueue)
                candidates.Remove(context.GetQueuedTarget(0));

            return candidates.Contains(target);
        }

        /// <see cref="SpecialAction.CheckEffects(SAContext, Node)"/>
        public override bool CanValidate(SAContext context, Node target)
        {
            if (!context.tacticMap.TryFindCharacterOnNode(target, out CharacterInstance character))
                return false;

            // Any single condition is enough to reject the character.
            if (character.IsInVehicle() || character.Sheet == _rumi || character.HasAnyAbility(_forbiddenAbilities))
                return false;

            return true;
        }
    }
}
