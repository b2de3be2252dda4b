/*
 * Defines a condition that allows a special action only once per turn for each unit. Like the
 * cooldown and limited-use conditions, CanUse prunes the shared use-count table against the
 * current map. It then resolves the ability that owns the special action and refuses if the table
 * records a use of that ability by the unit this turn. Target validation is not restricted.
 */
using Rentetor.Tools;

using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(NotUsedThisTurnCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(NotUsedThisTurnCondition))]
    internal class NotUsedThisTurnCondition : SpecialActionCondition
    {
        [SerializeField] TacticMapFlowManager _flow = null;
        [SerializeField] AbilityUsesCount _abilityUsesCountTable = null;
        [SerializeField] AbilitySpecialActionsTable _abilitySpecialActionsTable = null;

        [SerializeField, ContextualizedText] string _description = "Can be used once per turn.";

        /// <summary>
        /// There are no tokens to substitute, so the configured text is returned as it is.
        /// </summary>
        public override string ToString() => _description;

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            _abilityUsesCountTable.CleanCharacterInstances(_flow.TacticMap);

            // If no ability is mapped to the action, the action is refused rather than treated as
            // unused.
            if (!_abilitySpecialActionsTable.TryGetFirstKey(specialAction, out Abilities.Ability ability))
            {
                return false;
            }

            return !_abilityUsesCountTable.UsedThisTurn(unit, ability);
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            return true;
        }
    }
}
