using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The level's tiles, the extended graph over void, and the entities that stand on them.
    /// </summary>
    public class TacticMapGraph : MonoBehaviour
    {
        readonly Dictionary<Vector3Int, Node> _nodes = new Dictionary<Vector3Int, Node>();
        readonly List<IEntity> _entities = new List<IEntity>();
        readonly List<CharacterInstance> _specialActionUsersThisTurn = new List<CharacterInstance>();
        ExtendedGraph _extendGraph;

        public IEnumerable<Node> Nodes => _nodes.Values;
        public ExtendedGraph ExtendGraph => _extendGraph ??= new ExtendedGraph(this);
        public IReadOnlyList<IEntity> Entities => _entities;

        public Node AddNode(int x, int y, int altitude = 0, int elevation = 0)
        {
            var node = new Node(x, y, altitude, elevation);
            _nodes[node.Coordinates] = node;
            return node;
        }

        /// <summary>A tile of the map (not over void), or null.</summary>
        public Node GetNode(int x, int y, int elevation = 0)
            => _nodes.TryGetValue(new Vector3Int(x, y, elevation), out var node) ? node : null;

        public bool IsExtendedNode(Node node) => node != null && ExtendGraph.Contains(node);

        public void AddEntity(IEntity entity)
        {
            if (!_entities.Contains(entity)) _entities.Add(entity);
        }

        public void RemoveEntity(IEntity entity) => _entities.Remove(entity);

        /// <summary>Places a unit on the map: it becomes one of its entities and stands on the node.</summary>
        public void AddCharacter(CharacterInstance character, Node node)
        {
            AddEntity(character);
            character.SetGraph(this);
            character.SetNode(node);
        }

        /// <summary>Takes off the path modifiers a PathFactory set on the tiles.</summary>
        public void ClearPathModifiers()
        {
            foreach (var node in _nodes.Values) node.Blocked = false;
            foreach (var node in ExtendGraph.Nodes) node.Blocked = false;
        }

        public bool TryGetEntityOnNode(Node node, out IEntity entity)
        {
            foreach (var candidate in _entities)
            {
                if (node != null && candidate.IsOnNode(node))
                {
                    entity = candidate;
                    return true;
                }
            }

            entity = null;
            return false;
        }

        public bool TryFindCharacterOnNode(Node node, out CharacterInstance character)
        {
            foreach (var candidate in _entities)
            {
                if (node != null && candidate is CharacterInstance unit && unit.IsOnNode(node))
                {
                    character = unit;
                    return true;
                }
            }

            character = null;
            return false;
        }

        public void RecordSpecialActionUse(CharacterInstance user) => _specialActionUsersThisTurn.Add(user);

        public bool HasUsedSpecialActionThisTurn(CharacterInstance user) => _specialActionUsersThisTurn.Contains(user);

        public void ClearSpecialActionsUsedThisTurn() => _specialActionUsersThisTurn.Clear();
    }
}
