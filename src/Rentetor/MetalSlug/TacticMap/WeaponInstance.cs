using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit's weapon: its sheet, the slot it fills, its system, its ammo and its cooldown.</summary>
    public class WeaponInstance : MonoBehaviour
    {
        [SerializeField] private string _slot;
        [SerializeField] private WeaponSheet _sheet;
        [SerializeField] private WeaponSystem _system;
        [SerializeField] private int _ammoPerAttack = 1;
        [SerializeField] private int _maxAmmo;

        private int _currentAmmo = -1;
        private int _cooldown;
        private readonly ModifiersContainer _modifiers = new ModifiersContainer();
        private AsyncOperationHandle<GameObject>? _prefabInstantiateOperation;

        public string Slot => _slot;
        /// <summary>The area its attacks hit, from its sheet.</summary>
        public AoEPatron Aoe => _sheet.IsNotNull() ? _sheet.Aoe : null;
        public WeaponSheet Sheet => _sheet;
        public WeaponSystem System => _system;
        /// <summary>Set, the weapon may fire whatever its ammo and cooldown.</summary>
        public bool ForceCanFire { get; set; }
        /// <summary>Ammo one attack spends; zero or less means the weapon uses no ammo.</summary>
        public int AmmoPerAttack => _ammoPerAttack;
        /// <summary>Ammo left; a weapon starts full.</summary>
        public int CurrentAmmo => _currentAmmo < 0 ? _maxAmmo : _currentAmmo;
        /// <summary>Turns left before the weapon may be used again.</summary>
        public int Cooldown => _cooldown;

        /// <summary>Set while the weapon is put away (DeactivateWeaponScope): it may not be used.</summary>
        public bool Deactivated { get; set; }

        /// <summary>Not put away, and forced to fire, or else not in cooldown with enough ammo left for one attack.</summary>
        public bool IsUseable => !Deactivated && (ForceCanFire || _cooldown <= 0 && (_ammoPerAttack <= 0 || CurrentAmmo >= _ammoPerAttack));

        /// <summary>Spends one attack's ammo, never below zero.</summary>
        public void ConsumeAmmo() => _currentAmmo = Mathf.Max(0, CurrentAmmo - Mathf.Max(0, _ammoPerAttack));

        public void SetCooldown(int turns) => _cooldown = Mathf.Max(0, turns);

        /// <summary>Makes the weapon one of that sheet: its system and ammo, full, out of cooldown.</summary>
        public void Init(WeaponSheet sheet)
        {
            _sheet = sheet;
            _system = sheet.System;
            _ammoPerAttack = sheet.AmmoPerAttack;
            _maxAmmo = sheet.MaxAmmo;
            _currentAmmo = -1;
            _cooldown = 0;
        }


        /// <summary>The weapon's value of the characteristic: its sheet's, changed by its modifiers, within the characteristic's bounds.</summary>
        public int GetValue(Characteristic characteristic)
        {
            if (characteristic == null) return 0;
            return characteristic.Clamp(_modifiers.GetModifiedValue(characteristic, GetBaseValue(characteristic)));
        }

        /// <summary>What the weapon's modifiers add to its value of the characteristic.</summary>
        public int GetModifiersBonus(Characteristic characteristic) => characteristic == null ? 0 : GetValue(characteristic) - GetBaseValue(characteristic);

        private int GetBaseValue(Characteristic characteristic) => _sheet != null ? _sheet.GetBaseValue(characteristic) : characteristic.DefaultValue;

        /// <summary>Gives the weapon the modifiers until they are taken off (toggle), or takes one stack off (!toggle).</summary>
        public void AddModifiers(IModifiers modifiers, bool toggle) => _modifiers.Toggle(modifiers, toggle);

        public void ClearCharacteristicModifiers() => _modifiers.Clear();

        /// <summary>Whether the weapon's sheet gives one of the abilities.</summary>
        public bool HasAnyAbility(List<Ability> abilities)
        {
            if (_sheet == null || abilities == null) return false;
            foreach (var ability in _sheet.Abilities)
                if (abilities.Contains(ability)) return true;
            return false;
        }

        /// <summary>The load that made the weapon from its prefab: the weapon's instance is released with it.</summary>
        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> operation) => _prefabInstantiateOperation = operation;

        /// <summary>Takes the weapon off its unit for good: the unit no longer finds it.</summary>
        public void Remove()
        {
            if (_prefabInstantiateOperation.HasValue) Addressables.ReleaseInstance(_prefabInstantiateOperation.Value);
            _prefabInstantiateOperation = null;
            Destroy(this);
        }
    }
}
