using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>An area pattern shared between assets: set, it replaces the area of the attacks built meanwhile.</summary>
    [CreateAssetMenu(fileName = "AoEPatronReference", menuName = "MetalSlug/Weapons/AoEPatronReference")]
    public class AoEPatronReference : ObjectReference<AoEPatron>
    {
    }
}
