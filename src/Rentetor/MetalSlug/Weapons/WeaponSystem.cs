using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>A family of weapons (pistol, shotgun, heavy machine gun...).</summary>
    [CreateAssetMenu(fileName = "WeaponSystem", menuName = "MetalSlug/Weapons/WeaponSystem")]
    public class WeaponSystem : RentetorScriptableObject
    {
    }
}
