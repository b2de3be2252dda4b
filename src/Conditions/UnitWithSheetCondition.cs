/*
 * Defines a condition that makes an action usable only while the configured party matches the
 * required and forbidden character sheets. Every required sheet must resolve to a unit through the
 * party's TryGetUnit, and no forbidden sheet may resolve. With both lists empty, the action is
 * always usable. Any target node is accepted.
 */
using Rentetor.Tools;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Rentetor.MetalSlug.SpecialActions.Conditions
{
    [CreateAssetMenu(fileName = nameof(UnitWithSheetCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(UnitWithSheetCondition))]
    internal class UnitWithSheetCondition : SpecialActionCondition
    {
        [SerializeField] CharacterParty _party = null;
        [SerializeField] List<CharacterSheet> _required;
        [SerializeField] List<CharacterSheet> _forbidden;

        [SerializeField, ContextualizedText] string _description = "Checks units alive.";

        public override string ToString() => _description;

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            foreach (var sheet in _required)
            {
                // The first required sheet with no matching unit in the party makes the action
                // unusable.
                if (!_party.TryGetUnit(sheet, out var _))
                {
                    return false;
                }
            }

            foreach (var sheet in _forbidden)
            {
                // Any forbidden sheet that matches a unit in the party makes the action unusable,
                // even if all required sheets are present.
                if (_party.TryGetUnit(sheet, out var _))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            return true;
        }
    }
}
