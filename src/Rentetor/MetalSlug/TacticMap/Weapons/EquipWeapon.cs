using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Weapons
{
    /// <summary>
    /// Puts a weapon in a unit's hands: equips one of its weapons, or lends it one for a while (an
    /// override) that is dropped again to give back the weapon it had.
    /// </summary>
    [CreateAssetMenu(fileName = "EquipWeapon", menuName = "MetalSlug/TacticMap/Weapons/EquipWeapon")]
    public class EquipWeapon : RentetorScriptableObject
    {
        public void Equip(CharacterInstance unit, WeaponInstance weapon)
        {
            unit.SetEquippedWeapon(weapon);
            unit.View.ShowWeapon(unit.EquippedWeapon);
        }

        /// <summary>
        /// The unit holds the weapon over its own until the override is dropped (null). The view
        /// shows the weapon in hand only when overrideView is set.
        /// </summary>
        public void OverrideWeapon(CharacterInstance unit, WeaponInstance weapon = null, bool overrideView = true)
        {
            unit.SetOverrideWeapon(weapon);
            if (overrideView) unit.View.ShowWeapon(unit.EquippedWeapon);
        }
    }
}
