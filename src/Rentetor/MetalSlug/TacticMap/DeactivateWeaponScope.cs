using System;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Puts a unit's weapon in hand away until disposed; without a unit or a weapon it does nothing. Pooled.</summary>
    public class DeactivateWeaponScope : IDisposable
    {
        private WeaponInstance _weapon;
        private bool _wasDeactivated;

        public static DeactivateWeaponScope Pool(CharacterInstance unit)
        {
            var scope = StaticPooler<DeactivateWeaponScope>.Get();
            scope._weapon = unit.IsNotNull() ? unit.EquippedWeapon : null;
            if (scope._weapon.IsNotNull())
            {
                scope._wasDeactivated = scope._weapon.Deactivated;
                scope._weapon.Deactivated = true;
            }
            return scope;
        }

        public void Dispose()
        {
            if (_weapon.IsNotNull()) _weapon.Deactivated = _wasDeactivated;
            _weapon = null;
            StaticPooler<DeactivateWeaponScope>.Free(this);
        }
    }
}
