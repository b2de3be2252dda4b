/*
 * Holds a unit kind's base data as serialized fields and answers characteristic lookups from its
 * list, falling back to the characteristic's default.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Abilities;
using Rentetor.MetalSlug.Characteristics;
using UnityEngine;

namespace Rentetor.MetalSlug.Characters
{
    /// <summary>A kind of unit: its name, its animations' prefix, its base health, characteristics and abilities.</summary>
    [CreateAssetMenu(fileName = "CharacterSheet", menuName = "MetalSlug/Characters/CharacterSheet")]
    public class CharacterSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private string _prefix;
        /// <summary>
        /// A new sheet starts at 1; Spawn in Program sets each unit's own value through the
        /// deserializer.
        /// </summary>
        [SerializeField] private int _maxHealth = 1;
        [SerializeField] private List<SCharacteristicValue> _characteristics = new List<SCharacteristicValue>();
        [SerializeField] private List<Ability> _abilities = new List<Ability>();

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public string Prefix => _prefix;
        public int MaxHealth => _maxHealth;
        public IReadOnlyList<Ability> Abilities => _abilities;

        /// <summary>The sheet's base value of a characteristic, or the characteristic's default.</summary>
        public int GetBaseValue(Characteristic characteristic)
        {
            // A linear scan where the first matching entry wins, so a later duplicate for the same
            // characteristic is ignored.
            foreach (var value in _characteristics)
                if (value.characteristic == characteristic) return value.value;
            // With no entry for damage, a sheet gives damage's default, 4 in Program. A null
            // characteristic gives 0 unless an entry also holds null.
            return characteristic != null ? characteristic.DefaultValue : 0;
        }

        [Serializable]
        public struct SCharacteristicValue
        {
            public Characteristic characteristic;
            public int value;
        }
    }
}
