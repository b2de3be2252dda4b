/*
 * Defines a condition that rejects target nodes the pathfinding graph marks as blocked. It builds
 * the movement graph for the user toward the target, reads the node's blocked state, and then
 * clears the path modifiers from the map. The only exception is when the target is the node of the
 * context's character target.
 */
using Rentetor.Tools;

using UnityEngine.Events;

using UnityEngine;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(UnblockedNodeCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(UnblockedNodeCondition))]
    internal class UnblockedNodeCondition : SpecialActionCondition
    {
        /// <summary>
        /// Builds the pathfinding data that gives target.Blocked its meaning for this user and
        /// target.
        /// </summary>
        [SerializeField] PathFactory _pathFactory = null;

        [SerializeField, ContextualizedText] string _description = "Target node must be unoccupied.";

        public override string ToString() => _description;

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            // skip if the action is to spawn a mine
            if (context.selectedSpecialAction.Type == ESpecialActionType.SPAWN_MINE && context.characterTarget == null)
            {
                return true;
            }

            // ComputeGraph runs before Blocked is read, because the blocked state is checked
            // against the graph built for this user and target.
            _pathFactory.ComputeGraph(context.tacticMap, context.user, target);

            // A blocked node is still accepted when the context's character target stands on it,
            // which allows actions aimed at an occupied unit. target is dereferenced here, so it
            // is expected to be non-null.
            bool valid = !target.Blocked || (context.characterTarget != null && target == context.characterTarget.CurrentNode);

            // Path modifiers are cleared only after valid has been captured, so the map's
            // pathfinding state is reset without affecting the result.
            context.tacticMap.ClearPathModifiers();

            return valid;
        }
    }
}
