using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A side of the battle (the player's or the enemies') and the units that belong to it.</summary>
    [CreateAssetMenu(fileName = "CharacterParty", menuName = "MetalSlug/TacticMap/CharacterParty")]
    public class CharacterParty : RentetorScriptableObject
    {
        [SerializeField] private bool _isEnemy;

        private readonly List<CharacterInstance> _instances = new List<CharacterInstance>();

        public bool IsEnemy => _isEnemy;
        /// <summary>Every unit of the party, dead ones included.</summary>
        public List<CharacterInstance> AllInstances => _instances;

        public void Add(CharacterInstance unit)
        {
            if (!_instances.Contains(unit)) _instances.Add(unit);
        }

        public void Remove(CharacterInstance unit) => _instances.Remove(unit);

        /// <summary>The first living unit of the party made from that sheet.</summary>
        public bool TryGetUnit(CharacterSheet sheet, out CharacterInstance unit)
        {
            unit = _instances.Find(instance => instance.Alive && instance.Sheet == sheet);
            return unit != null;
        }
    }
}
