/*
 * Defines a condition that accepts a target node only when a living character on it has a sheet
 * from a configured allowed list. The action itself is never blocked at turn level.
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
    [CreateAssetMenu(fileName = nameof(UnitSheetCondition), menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(UnitSheetCondition))]
    internal class UnitSheetCondition : SpecialActionCondition
    {
        /// <summary>
        /// If this list is empty, no target can pass.
        /// </summary>
        [SerializeField] List<CharacterSheet> _allowed;

        [SerializeField, ContextualizedText] string _description = "Checks target.";

        public override string ToString() => _description;

        public override ConditionDescription GetDescription() => new ConditionDescription() { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit)
        {
            return true;
        }

        public override bool CanValidate(SAContext context, Node target)
        {
            // Only a character found on the node is checked. The context's explicit character
            // target is not consulted, so an empty node is always rejected.
            if (context.tacticMap.TryFindCharacterOnNode(target, out var unit))
            {
                return unit.Alive && _allowed.Contains(unit.Sheet);
            }
            return false;
        }
    }
}
