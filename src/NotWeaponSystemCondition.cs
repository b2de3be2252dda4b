/*
 * A special-action condition that excludes the weapon systems in _forbiddenSystems. It offers a
 * per-system check through ICanUseWeaponSystem and a unit check that needs a usable weapon outside
 * the list. Targets are never restricted.
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using System.Collections.Generic;

    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.Weapons;
    using Rentetor.MetalSlug.Weapons.Descriptions;
    using Rentetor.Tools;

    using UnityEngine;

    [CreateAssetMenu(fileName = "NotWeaponSystemCondition", menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(NotWeaponSystemCondition))]
    internal class NotWeaponSystemCondition : SpecialActionCondition, ICanUseWeaponSystem {
        [SerializeField] private List<WeaponSystem> _forbiddenSystems;
        [SerializeField] private string _separator = " or a ";
        [SerializeField] private WeaponSystemDescriptor _weaponSystemDescriptor;

        public override string ToString() => $"Unit uses anything but a {_weaponSystemDescriptor.Contextualize(_forbiddenSystems, _separator)}";
        /// <summary>
        /// A null system is rejected; any other system passes unless it is in the list.
        /// </summary>
        public bool CanUse(WeaponSystem weaponSystem) {
            if (weaponSystem.IsNull()) {
                return false;
            }

            return !_forbiddenSystems.Contains(weaponSystem);
        }

        public override ConditionDescription GetDescription() => new ConditionDescription { description = ToString() };

        /// <summary>
        /// Passes if the unit has at least one usable weapon outside the forbidden systems, even
        /// when its equipped weapon is in the list.
        /// </summary>
        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit) => unit.TryGetUseableWeaponNotOfType(_forbiddenSystems, out _);
        public override bool CanValidate(SAContext context, Pathfinding.Node target) => true;
    }
}
