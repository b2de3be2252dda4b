namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>Something that tells whether it may be used with a weapon of that system.</summary>
    public interface ICanUseWeaponSystem
    {
        bool CanUse(WeaponSystem weaponSystem);
    }
}
