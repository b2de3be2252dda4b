using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>A kind of unit: its name, its animations' prefix and its base health.</summary>
    [CreateAssetMenu(fileName = "CharacterSheet", menuName = "MetalSlug/Characters/CharacterSheet")]
    public class CharacterSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private string _prefix;
        [SerializeField] private int _maxHealth = 1;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public string Prefix => _prefix;
        public int MaxHealth => _maxHealth;
    }
}
