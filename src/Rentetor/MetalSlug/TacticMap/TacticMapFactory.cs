using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Props;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Creates what appears on the tactic map during a level.</summary>
    [CreateAssetMenu(fileName = "TacticMapFactory", menuName = "MetalSlug/TacticMap/TacticMapFactory")]
    public class TacticMapFactory : RentetorScriptableObject
    {
        [SerializeField] private List<CharacterInstance> _characterPrefabs = new List<CharacterInstance>();

        /// <summary>
        /// A new unit of the config's character, from its prefab, with the config's abilities,
        /// standing on the node and facing the direction; null when no prefab is of that character.
        /// </summary>
        public CharacterInstance SpawnCharacter(TacticMapGraph tacticMap, CharacterMissionConfig config, Node node, EDirection direction)
        {
            var prefab = _characterPrefabs.Find(candidate => candidate.IsNotNull() && candidate.Sheet == config.character);
            if (prefab.IsNull()) return null;

            var unit = Instantiate(prefab);
            foreach (var ability in config.abilities) unit.AddAbility(ability);
            tacticMap.AddCharacter(unit, node);
            unit.SetDirection(direction);
            return unit;
        }

        /// <summary>An empty prop standing on the node; its modules make it a mine, a cloud...</summary>
        public Prop SpawnProp(TacticMapGraph tacticMap, Node node)
        {
            var prop = new GameObject("Prop").AddComponent<Prop>();
            prop.Init(tacticMap, node);
            tacticMap.AddProp(prop);
            return prop;
        }
    }
}
