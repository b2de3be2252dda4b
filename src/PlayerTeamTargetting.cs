/*
 * Restricts a special action's targets to units of a configured player party. IsInRange rejects
 * extended nodes and, when enabled, nodes outside the selected action's range measured from the
 * context origin. CanValidate then requires a party member on the node and filters it by excluded
 * abilities, selectability and assist status.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.TacticMap;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Abilities;
using UnityEngine;

namespace Rentetor.MetalSlug.SpecialActions
{
    [CreateAssetMenu(fileName = "PlayerTeamTargetting", menuName = "MetalSlug/SpecialActions/Targetting/PlayerTeamTargetting")]
    internal class PlayerTeamTargetting : SpecialActionTargetting
    {
        [SerializeField]
        private CharacterParty _playerParty = default;
        [SerializeField]
        private bool _selectableUnitsOnly = default;
        [SerializeField]
        private bool _useActionRange = default;
        [SerializeField]
        private bool _allowAssists = true;
        [SerializeField]
        private List<Ability> _excludeUnitsWithAbilities = default;

        /// <see cref="SpecialAction.IsInRangeTarget(SAContext, Node)"/>
        public override bool IsInRange(SAContext context, Node target)
        {
            return CheckDistance(context, target);
        }

        /// <see cref="SpecialAction.CheckEffects(SAContext, Node)"/>
        public override bool CanValidate(SAContext context, Node target)
        {
            // The unit found here feeds every later check, so a node without a party member fails
            // before any ability or status filter runs.
            if (!_playerParty.ContainsNode(target, out CharacterInstance unit)) return false;
            if (unit.HasAnyAbility(_excludeUnitsWithAbilities)) return false;
            if (_selectableUnitsOnly && !_playerParty.IsSelectable(unit)) return false;
            // Assists pass by default because _allowAssists starts true, and clearing it rejects
            // them.
            if (!_allowAssists && _playerParty.IsAssist(unit)) return false;
            return true;
        }

        private bool CheckDistance(SAContext context, Node target)
        {
            if (context.tacticMap.IsExtendedNode(target)) return false;
            // Without an origin the range test is skipped and any non-extended node passes. For
            // example, a null origin with _useActionRange on still returns true.
            if (_useActionRange && context.Origin is not null)
            {
                int distance = context.Origin.Distance(target);
                if (!context.selectedSpecialAction.Range.IsInRange(distance)) return false;
            }
            return true;
        }
    }
}
