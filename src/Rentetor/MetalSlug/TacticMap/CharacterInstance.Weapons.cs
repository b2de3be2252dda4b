using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>The unit's weapon in hand and the weapon lent over it, its new turn, its display refresh.</summary>
    public partial class CharacterInstance
    {
        private WeaponInstance _overrideWeapon;
        private bool _lockDirectionForTakeDamage;

        /// <summary>Raised when what the unit shows (health, previews) must be drawn again.</summary>
        public event Action onUpdate;

        public void CallUpdateCallback() => onUpdate?.Invoke();

        /// <summary>
        /// The unit's turn starts: its action points are back; its statuses, turn-charged modifiers and weapon cooldowns lose a turn.
        /// </summary>
        public virtual IEnumerator NewTurn()
        {
            RefillActionPoints();
            foreach (var weapon in _weapons)
            {
                if (weapon.IsNotNull()) weapon.SetCooldown(weapon.Cooldown - 1);
            }
            UseModifiersCharge(EChargeType.Duration);
            TickStatuses();
            yield break;
        }

        /// <summary>Takes the weapon in hand; a weapon the unit does not have yet joins its weapons.</summary>
        public void SetEquippedWeapon(WeaponInstance weapon)
        {
            if (weapon.IsNull()) return;
            if (!_weapons.Contains(weapon)) _weapons.Add(weapon);
            _equippedWeaponIndex = _weapons.IndexOf(weapon);
        }

        /// <summary>Takes the weapon of that slot in hand.</summary>
        public void EquipWeapon(int slot)
        {
            if (slot >= 0 && slot < _weapons.Count) _equippedWeaponIndex = slot;
        }

        /// <summary>A locked unit keeps facing its way when it is hit.</summary>
        public void LockDirectionForTakeDamage(bool locked) => _lockDirectionForTakeDamage = locked;

        /// <summary>Holds the weapon over the unit's own; null gives back its own.</summary>
        public void SetOverrideWeapon(WeaponInstance weapon) => _overrideWeapon = weapon;
    }
}
