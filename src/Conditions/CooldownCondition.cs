/*
 * Defines a condition that blocks a special action while its linked ability is in cooldown for the
 * acting unit. CanUse first prunes the shared use-count table against the current tactic map. It
 * then maps the special action back to the ability that owns it and asks the table whether that
 * ability is still cooling down for the configured number of turns. Target validation is not
 * restricted.
 */
using System;

using Rentetor.Tools;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.TacticMap.Flow;
using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(CooldownCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(CooldownCondition))]
    internal class CooldownCondition : SpecialActionCondition
    {
        [SerializeField] TacticMapFlowManager _flow = null;
        [SerializeField] AbilityUsesCount _abilityUsesCountTable = null;
        [SerializeField] AbilitySpecialActionsTable _abilitySpecialActionsTable = null;

        /// <summary>
        /// [COOLDOWN] is replaced with _cooldown when the text is built in ToString.
        /// </summary>
        [SerializeField, ContextualizedText] string _description = "After being used, this action will stay in cooldown for [COOLDOWN] turns.";
        [SerializeField] int _cooldown = 1;

        public override string ToString() => _description.Replace("[COOLDOWN]", _cooldown.ToCulture());

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            // Pruning runs before the lookup so that the cooldown check reads the table only after
            // it has been matched to the units on the current map.
            _abilityUsesCountTable.CleanCharacterInstances(_flow.TacticMap);

            // If no ability is mapped to this special action, the action is treated as unusable
            // rather than free of cooldown.
            if (!_abilitySpecialActionsTable.TryGetFirstKey(specialAction, out Abilities.Ability ability))
            {
                return false;
            }

            return !_abilityUsesCountTable.IsInCooldown(unit, ability, _cooldown);
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            return true;
        }
    }
}
