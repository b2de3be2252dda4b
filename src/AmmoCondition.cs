/*
 * A special-action condition that needs an equipped weapon with enough ammo for _attacksCount
 * attacks; it does not restrict targets.
 */
namespace Rentetor.MetalSlug.SpecialActions {
    using Rentetor.MetalSlug.TacticMap;

    using UnityEngine;

    using Tick = Rentetor.Tools.Tick;

    [CreateAssetMenu(fileName = "AmmoCondition", menuName = "MetalSlug/SpecialActions/Conditions/" + nameof(AmmoCondition))]
    internal class AmmoCondition : SpecialActionCondition {
        [SerializeField] private int _attacksCount = 1;

        public override string ToString() => $"Unit has enough ammo to perform {_attacksCount} attacks";
        public override ConditionDescription GetDescription() => new ConditionDescription { description = ToString() };

        public override bool CanUse(SpecialAction specialAction, TacticMapGraph tacticMap, CharacterInstance unit) {
            if (unit.EquippedWeapon.IsNull()) {
                return false;
            }

            int ammoPerAttack = unit.EquippedWeapon.AmmoPerAttack;
            if (ammoPerAttack <= 0) {
                return true;
            }
            // A unit with no weapon fails, and a weapon using no ammo per attack always passes.
            // With 2 ammo per attack and _attacksCount 3, the check becomes CurrentAmmo > 4.
            return unit.EquippedWeapon.CurrentAmmo > (ammoPerAttack * (_attacksCount - 1));
        }

        public override bool CanValidate(SAContext context, Pathfinding.Node target) => true;
    }
}
