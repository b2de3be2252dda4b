/*
 * Words an area pattern for descriptions: one covered tile gives the single text, and more gives
 * the area text with the tile count.
 */
using UnityEngine;

namespace Rentetor.MetalSlug.Weapons
{
    /// <summary>Describes an area pattern in words, for the descriptions of what uses it.</summary>
    [CreateAssetMenu(fileName = "AoEPatronDescriptor", menuName = "MetalSlug/Weapons/AoEPatronDescriptor")]
    public class AoEPatronDescriptor : RentetorScriptableObject
    {
        [SerializeField] private string _single = "a single tile";
        /// <summary>
        /// The [COUNT] token is replaced with the tile count; a text without it is used as written.
        /// </summary>
        [SerializeField] private string _area = "an area of [COUNT] tiles";

        public AoEPatronDescription GetDescription(AoEPatron patron)
        {
            // A missing patron counts as one tile, and so does an empty one, whose node count is
            // 1.
            int count = patron.IsNull() ? 1 : patron.GetNodesCount();
            return new AoEPatronDescription(count <= 1 ? _single : _area.Replace("[COUNT]", count.ToCulture()));
        }
    }
}
