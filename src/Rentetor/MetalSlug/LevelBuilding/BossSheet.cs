using UnityEngine;

namespace Rentetor.MetalSlug.LevelBuilding
{
    /// <summary>A kind of boss: its name and its base health.</summary>
    [CreateAssetMenu(fileName = "BossSheet", menuName = "MetalSlug/LevelBuilding/BossSheet")]
    public class BossSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private int _maxHealth = 1;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public int MaxHealth => _maxHealth;
    }
}
