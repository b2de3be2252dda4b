using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>A kind of boss: the layer its body stands on.</summary>
    [CreateAssetMenu(fileName = "BossSheet", menuName = "MetalSlug/LevelBuilding/BossSheet")]
    public class BossSheet : RentetorScriptableObject
    {
        [SerializeField] private int _baseHeight;

        /// <summary>The elevation (z) of the tiles the boss stands on; its body's higher tiles are above it.</summary>
        public int BaseHeight => _baseHeight;
    }
}
