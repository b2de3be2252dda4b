/*
 * Defines a condition that caps how many times a unit may use a special action per mission. CanUse
 * prunes the shared use-count table against the current map and resolves the ability that owns the
 * special action. It then compares that ability's recorded use count for the unit with the
 * configured maximum. Target validation is not restricted.
 */
using Rentetor.Tools;

using System;

using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;

using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(LimitedUseCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(LimitedUseCondition))]
    internal class LimitedUseCondition : SpecialActionCondition
    {
        [SerializeField] TacticMapFlowManager _flow = null;
        [SerializeField] AbilityUsesCount _abilityUsesCountTable = null;
        [SerializeField] AbilitySpecialActionsTable _abilitySpecialActionsTable = null;

        /// <summary>
        /// [MAXUSES] is replaced with _maxUses when ToString builds the text.
        /// </summary>
        [SerializeField, ContextualizedText] string _description = "This action can only be used a maximum of [MAXUSES] times per mission.";
        [SerializeField] int _maxUses = 1;

        public override string ToString() => _description.Replace("[MAXUSES]", _maxUses.ToCulture());

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            _abilityUsesCountTable.CleanCharacterInstances(_flow.TacticMap);

            // A special action with no mapped ability is reported as unusable.
            if (!_abilitySpecialActionsTable.TryGetFirstKey(specialAction, out Abilities.Ability ability))
            {
                return false;
            }

            // The comparison is strict, so with _maxUses 1 the action is allowed at 0 recorded
            // uses and refused from 1 use onward. A maximum of 0 or less always refuses.
            return _abilityUsesCountTable.GetAbilityUsedCount(unit, ability) < _maxUses;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            return true;
        }
    }
}
