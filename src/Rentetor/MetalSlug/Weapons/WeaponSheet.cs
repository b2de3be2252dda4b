/*
 * A kind of weapon kept as an asset; a weapon instance copies its system, ammo per attack and
 * maximum ammo in Init, and reads its characteristic values through GetBaseValue.
 */
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>A kind of weapon: its system, its ammo, its characteristics, the abilities it gives and its area.</summary>
    [CreateAssetMenu(fileName = "WeaponSheet", menuName = "MetalSlug/Weapons/WeaponSheet")]
    public class WeaponSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private WeaponSystem _system;
        /// <summary>
        /// Zero or less means an instance of the sheet spends no ammo.
        /// </summary>
        [SerializeField] private int _ammoPerAttack = 1;
        /// <summary>
        /// With the default of zero and one ammo per attack, an instance can fire only when forced.
        /// </summary>
        [SerializeField] private int _maxAmmo;
        [SerializeField] private List<CharacterSheet.SCharacteristicValue> _characteristics = new List<CharacterSheet.SCharacteristicValue>();
        [SerializeField] private List<Ability> _abilities = new List<Ability>();
        [SerializeField] private AoEPatron _aoe;

        /// <summary>
        /// An empty display name falls back to the asset's name.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public WeaponSystem System => _system;
        public int AmmoPerAttack => _ammoPerAttack;
        public int MaxAmmo => _maxAmmo;
        public IReadOnlyList<Ability> Abilities => _abilities;
        /// <summary>The area its attacks hit.</summary>
        public AoEPatron Aoe => _aoe;

        /// <summary>The sheet's base value of a characteristic, or the characteristic's default.</summary>
        public int GetBaseValue(Characteristic characteristic)
        {
            // When a characteristic is listed twice, the first entry wins.
            foreach (var value in _characteristics)
                if (value.characteristic == characteristic) return value.value;
            // A null characteristic gives zero.
            return characteristic != null ? characteristic.DefaultValue : 0;
        }

        public override string ToString() => DisplayName;
    }
}
