using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit's weapon: its system, its ammo and its cooldown.</summary>
    public class WeaponInstance : MonoBehaviour
    {
        [SerializeField] private WeaponSystem _system;
        [SerializeField] private int _ammoPerAttack = 1;
        [SerializeField] private int _maxAmmo;

        private int _currentAmmo = -1;
        private int _cooldown;

        public WeaponSystem System => _system;
        /// <summary>Ammo one attack spends; zero or less means the weapon uses no ammo.</summary>
        public int AmmoPerAttack => _ammoPerAttack;
        public int MaxAmmo => _maxAmmo;
        /// <summary>Ammo left; a weapon starts full.</summary>
        public int CurrentAmmo => _currentAmmo < 0 ? _maxAmmo : _currentAmmo;
        /// <summary>Turns left before the weapon may be used again.</summary>
        public int Cooldown => _cooldown;

        /// <summary>Not in cooldown, and enough ammo left for one attack.</summary>
        public bool IsUseable => _cooldown <= 0 && (_ammoPerAttack <= 0 || CurrentAmmo >= _ammoPerAttack);

        /// <summary>Spends one attack's ammo, never below zero.</summary>
        public void ConsumeAmmo() => _currentAmmo = Mathf.Max(0, CurrentAmmo - Mathf.Max(0, _ammoPerAttack));

        public void SetCooldown(int turns) => _cooldown = Mathf.Max(0, turns);
    }
}
