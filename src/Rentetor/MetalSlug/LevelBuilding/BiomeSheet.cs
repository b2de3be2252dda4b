using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>A kind of land a level is set in (desert, jungle, snow...).</summary>
    [CreateAssetMenu(fileName = "BiomeSheet", menuName = "MetalSlug/LevelBuilding/BiomeSheet")]
    public class BiomeSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;

        public override string ToString() => DisplayName;
    }
}
