/*
 * A special-action condition that requires one of the weapon systems in _validSystems. It offers a
 * per-system check through ICanUseWeaponSystem and a unit check that needs a usable weapon of a
 * listed system. Targets are never restricted.
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using System.Collections.Generic;

    using Rentetor.MetalSlug.TacticMap;
    using Rentetor.MetalSlug.Weapons;
    using Rentetor.MetalSlug.Weapons.Descriptions;
    using Rentetor.Tools;

    using UnityEngine;

    [CreateAssetMenu(fileName = "WeaponSystemCondition", menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(WeaponSystemCondition))]
    internal class WeaponSystemCondition : SpecialActionCondition, ICanUseWeaponSystem {
        [SerializeField] private List<WeaponSystem> _validSystems;
        [SerializeField] private string _separator = " or a ";
        [SerializeField] private WeaponSystemDescriptor _weaponSystemDescriptor;

        public override string ToString() => $"Unit uses a {_weaponSystemDescriptor.Contextualize(_validSystems, _separator)}";
        /// <summary>
        /// A null system is rejected, and so is any system not in the list; an empty list rejects
        /// every system.
        /// </summary>
        public bool CanUse(WeaponSystem weaponSystem) {
            if (weaponSystem.IsNull()) {
                return false;
            }

            return _validSystems.Contains(weaponSystem);
        }

        public override ConditionDescription GetDescription() => new ConditionDescription { description = ToString() };

        /// <summary>
        /// Passes if any usable weapon of the unit belongs to a listed system, not only the
        /// equipped one.
        /// </summary>
        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit) => unit.TryGetUseableWeaponOfType(_validSystems, out _);
        public override bool CanValidate(SAContext context, Pathfinding.Node target) => true;
    }
}
