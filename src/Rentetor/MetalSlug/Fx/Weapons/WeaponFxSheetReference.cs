using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.Fx.Weapons
{
    /// <summary>A shared asset that, while it points at a sheet, gives the attacks fired that sheet's FX.</summary>
    [CreateAssetMenu(fileName = "WeaponFxSheetReference", menuName = "MetalSlug/Fx/Weapons/WeaponFxSheetReference")]
    public class WeaponFxSheetReference : ObjectReference<WeaponFxSheet>
    {
    }
}
