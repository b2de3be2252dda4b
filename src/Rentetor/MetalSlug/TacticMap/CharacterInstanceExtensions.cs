using Rentetor.MetalSlug.Weapons;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Look-ups on a unit's weapons.</summary>
    public static class CharacterInstanceExtensions
    {
        /// <summary>The unit's first weapon of that system.</summary>
        public static bool TryGetWeaponOfSystem(this CharacterInstance unit, WeaponSystem system, out WeaponInstance weapon)
        {
            weapon = unit.Weapons.Find(candidate => candidate.IsNotNull() && candidate.System == system);
            return weapon != null;
        }

        /// <summary>The unit's weapon on the slot of that name.</summary>
        public static bool TryGetWeaponOnSlot(this CharacterInstance unit, string slot, out WeaponInstance weapon)
        {
            weapon = unit.Weapons.Find(candidate => candidate.IsNotNull() && candidate.Slot == slot);
            return weapon != null;
        }
    }
}
