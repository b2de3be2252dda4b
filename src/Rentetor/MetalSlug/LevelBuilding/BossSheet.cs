using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>A kind of boss: its name, its base health and the layer its body stands on.</summary>
    [CreateAssetMenu(fileName = "BossSheet", menuName = "MetalSlug/LevelBuilding/BossSheet")]
    public class BossSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private int _maxHealth = 1;
        [SerializeField] private int _baseHeight;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public int MaxHealth => _maxHealth;
        /// <summary>The elevation (z) of the tiles the boss stands on; its body's higher tiles are above it.</summary>
        public int BaseHeight => _baseHeight;
    }
}
