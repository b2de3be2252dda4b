using UnityEngine;

namespace Rentetor.MetalSlug.Fx.Weapons
{
    /// <summary>The look of a weapon's shots: the projectile and hit FX it plays (names of stand-in FX).</summary>
    [CreateAssetMenu(fileName = "WeaponFxSheet", menuName = "MetalSlug/Fx/Weapons/WeaponFxSheet")]
    public class WeaponFxSheet : RentetorScriptableObject
    {
        [SerializeField] private string _projectile;
        [SerializeField] private string _hit;

        public string Projectile => _projectile;
        public string Hit => _hit;
    }
}
