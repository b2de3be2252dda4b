using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons.Descriptions
{
    /// <summary>Names weapon systems in the text of a description.</summary>
    [CreateAssetMenu(fileName = "WeaponSystemDescriptor", menuName = "MetalSlug/Weapons/WeaponSystemDescriptor")]
    public class WeaponSystemDescriptor : RentetorScriptableObject
    {
        [SerializeField] private string _format = "<b>[SYSTEM]</b>";

        /// <summary>Each system named in turn, joined by the separator.</summary>
        public string Contextualize(List<WeaponSystem> systems, string separator)
            => string.Join(separator, systems.ConvertAll(system => _format.Replace("[SYSTEM]", system.IsNull() ? string.Empty : system.name)));
    }
}
