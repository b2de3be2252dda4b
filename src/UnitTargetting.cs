/*
 * Configurable single-unit targeting. IsInRange works on nodes: it rejects extended nodes and can
 * reject reuse of a queued node or entity. It then checks distance from the context origin against
 * either the action's range or a fixed range, with optional same-altitude and aligned-only rules.
 * CanValidate works on the unit standing there, filtering it by invalid-target rules, required
 * sheets, excluded abilities and party membership.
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
    [CreateAssetMenu(fileName = "UnitTargetting", menuName = "MetalSlug/SpecialActions/Targetting/UnitTargetting")]
    internal class UnitTargetting : SpecialActionTargetting
    {
        [Header("Required")]
        [SerializeField]
        private List<CharacterSheet> _requiredSheets = default;

        [Header("Exclude")]
        [SerializeField]
        private List<Ability> _excludedAbilities = default;
        [SerializeField]
        private InvalidTargets _invalidTargets = default;

        [Header("Distance")]
        [SerializeField]
        private bool _useActionRange = default;
        /// <summary>
        /// Used only when _useActionRange is off, and passed to the same IsInRange check as the
        /// action's range.
        /// </summary>
        [SerializeField]
        private Vector2Int _range = default;
        [SerializeField]
        private bool _crossShape = default;
        [SerializeField]
        private bool _checkAltitude = default;

        [Header("Team")]
        [SerializeField]
        private CharacterParty _party = default;
        [SerializeField]
        private bool _selectableOnly = default;

        [SerializeField]
        private bool _forbidTargetReuse = default;

        /// <see cref="SpecialAction.IsInRangeTarget(SAContext, Node)"/>
        public override bool IsInRange(SAContext context, Node target)
        {
            if (context.tacticMap.IsExtendedNode(target)) return false;

            if (!TargetReuseCondition(context, target)) return false;

            Node origin = context.Origin;
            if (!DistanceConditions(context, target, origin)) return false;

            return true;
        }

        /// <see cref="SpecialAction.CheckEffects(SAContext, Node)"/>
        public override bool CanValidate(SAContext context, Node target)
        {
            if (!context.tacticMap.TryFindCharacterOnNode(target, out CharacterInstance unit))
                return false;

            if (_invalidTargets.IsNotNull()
                && _invalidTargets.Invalid(unit))
                return false;

            // A null or empty list means no sheet is required; otherwise the unit's sheet must be
            // in the list.
            if (!_requiredSheets.IsNullOrEmpty()
                && !_requiredSheets.Contains(unit.Sheet))
                return false;

            if (unit.HasAnyAbility(_excludedAbilities)) return false;

            // With no party set, membership is not checked at all, and _selectableOnly applies
            // only inside this branch.
            if (_party.IsNotNull())
            {
                if (!_party.Instances.Contains(unit)
                    || (_selectableOnly && !_party.IsSelectable(unit))) return false;
            }

            return true;
        }

        /// <summary>
        /// Rejects a node that is already queued, and a node holding an entity found on any queued
        /// node. This stops the same entity from being queued twice through a different node.
        /// </summary>
        private bool TargetReuseCondition(SAContext context, Node target)
        {
            if (!_forbidTargetReuse) return true;
            if (context.HasTargetInQueue(target)) return false;

            // Both pooled collections are released when the using block ends, so the entity check
            // has to happen inside it.
            using (context.PoolTargetsInQueue(out var nodes))
            using (context.tacticMap.PoolEntitiesOnNodes(nodes, out var previousTargets))
            {
                if (context.tacticMap.TryGetEntityOnNode(target, out IEntity entity))
                    return !previousTargets.Contains(entity);
            }
    
            // A node with no entity passes as long as the node itself is not queued.
            return true;
        }

        private bool DistanceConditions(SAContext context, Node target, Node origin)
        {
            int distance = origin.Distance(target);
            // When _useActionRange is set, the action's range replaces _range entirely; the two
            // are never combined.
            if (!(_useActionRange ? context.selectedSpecialAction.Range : _range).IsInRange(distance)) return false;

            if (_checkAltitude && !origin.HasSameAltitude(target)) return false;
            // The altitude and alignment rules are independent. With both set, the target must be
            // at the same altitude and in a straight line from the origin.
            if (_crossShape && !origin.IsAligned(target)) return false;

            return true;
        }
    }
}
