using UnityEngine;

namespace Rentetor.MetalSlug.Fx.Weapons
{
    /// <summary>The look of a weapon's shots (a stand-in: nothing is drawn, an attack only keeps the sheet it is fired with).</summary>
    [CreateAssetMenu(fileName = "WeaponFxSheet", menuName = "MetalSlug/Fx/Weapons/WeaponFxSheet")]
    public class WeaponFxSheet : RentetorScriptableObject
    {
    }
}
