using System.Collections;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit on the tactic map: its sheet, party, tile, facing and health.</summary>
    public class CharacterInstance : MonoBehaviour, IEntity
    {
        [SerializeField] private CharacterSheet _sheet;
        [SerializeField] private CharacterParty _party;
        [SerializeField] private CharacterInstanceView _view;

        private TacticMapGraph _graph;
        private Node _currentNode;
        private Node _simulatedNode;
        private EDirection _currentDirection = EDirection.Down;
        private int _hp = -1;

        public CharacterSheet Sheet => _sheet;
        public CharacterParty Party => _party;
        public TacticMapGraph Graph => _graph;
        /// <summary>The unit's tile, or the one it is previewed on while a simulation runs.</summary>
        public Node CurrentNode => _simulatedNode ?? _currentNode;
        /// <summary>The tile the unit is previewed on, or null when it is not simulated.</summary>
        public Node SimulatedNode => _simulatedNode;
        public EDirection CurrentDirection => _currentDirection;

        public CharacterInstanceView View
        {
            get
            {
                if (_view == null)
                {
                    _view = gameObject.GetComponent<CharacterInstanceView>() ?? gameObject.AddComponent<CharacterInstanceView>();
                    _view.SetOwner(this);
                }
                return _view;
            }
        }

        public int MaxHP => _sheet != null ? _sheet.MaxHealth : 1;
        /// <summary>Health left; a unit starts at its sheet's maximum.</summary>
        public int HP => _hp < 0 ? MaxHP : _hp;
        public bool Alive => HP > 0;
        public bool IsAlive() => Alive;

        public void SetGraph(TacticMapGraph graph) => _graph = graph;

        public void SetParty(CharacterParty party)
        {
            _party?.Remove(this);
            _party = party;
            _party?.Add(this);
        }

        /// <summary>Moves the unit onto a node at once; null takes it off the map.</summary>
        public void SetNode(Node node)
        {
            _currentNode = node;
            _simulatedNode = null;
            if (node != null) transform.position = node.ElevatedPosition;
        }

        /// <summary>
        /// Previews the unit on a node (its own node ends the preview): CurrentNode reads it, but
        /// the map still finds the unit on its real tile and it is not drawn elsewhere.
        /// </summary>
        public void SimulateNode(Node node) => _simulatedNode = node == _currentNode ? null : node;

        /// <summary>
        /// Walks the path node after node, facing each step, and ends on its target. The walk
        /// animation is a stand-in: the unit is placed at once.
        /// </summary>
        public IEnumerator SetPath(PathContext path)
        {
            if (path == null || path.Target == null) yield break;
            OnBeforeMovement(path);
            for (int i = 1; i < path.Nodes.Count; i++)
            {
                SetDirection(path.Nodes[i - 1].DirectionToNotAligned(path.Nodes[i]));
                transform.position = path.Nodes[i].ElevatedPosition;
            }
            SetNode(path.Target);
            SetDirection(path.GetFinalDirection());
            yield return OnAfterMovement(path);
        }

        protected virtual void OnBeforeMovement(PathContext path) { }
        protected virtual IEnumerator OnAfterMovement(PathContext path) { yield break; }

        public void SetDirection(EDirection direction)
        {
            if (direction != EDirection.None) _currentDirection = direction;
        }

        public void SetHP(int hp) => _hp = Mathf.Clamp(hp, 0, MaxHP);

        /// <summary>Loses health, never below zero; at zero the unit is dead.</summary>
        public void TakeDamage(int damage) => SetHP(HP - Mathf.Max(0, damage));

        public void KillImmediate() => SetHP(0);

        public bool IsOnNode(Node node) => _currentNode != null && _currentNode == node;

        public bool IsEnemy() => _party != null && _party.IsEnemy;

        public override string ToString() => _sheet != null ? _sheet.DisplayName : name;
    }
}
