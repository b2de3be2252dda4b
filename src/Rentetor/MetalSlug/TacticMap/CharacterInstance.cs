using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Weapons;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A unit on the tactic map: its sheet, party, tile, facing and health.</summary>
    public class CharacterInstance : MonoBehaviour, IEntity
    {
        [SerializeField] private CharacterSheet _sheet;
        [SerializeField] private CharacterParty _party;
        [SerializeField] private CharacterInstanceView _view;
        [SerializeField] private List<WeaponInstance> _weapons = new List<WeaponInstance>();
        [SerializeField] private int _equippedWeaponIndex;

        private TacticMapGraph _graph;
        private Node _currentNode;
        private EDirection _currentDirection = EDirection.Down;
        private int _hp = -1;

        public CharacterSheet Sheet => _sheet;
        public CharacterParty Party => _party;
        public TacticMapGraph Graph => _graph;
        public Node CurrentNode => _currentNode;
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

        public List<WeaponInstance> Weapons => _weapons;
        /// <summary>The weapon in hand, or null.</summary>
        public WeaponInstance EquippedWeapon => _equippedWeaponIndex >= 0 && _equippedWeaponIndex < _weapons.Count ? _weapons[_equippedWeaponIndex] : null;

        /// <summary>The first weapon of the unit that can be used now and is of one of the systems.</summary>
        public bool TryGetUseableWeaponOfType(List<WeaponSystem> systems, out WeaponInstance weapon)
        {
            weapon = _weapons.Find(candidate => candidate.IsNotNull() && candidate.IsUseable && systems.Contains(candidate.System));
            return weapon != null;
        }

        /// <summary>The first weapon of the unit that can be used now and is of none of the systems.</summary>
        public bool TryGetUseableWeaponNotOfType(List<WeaponSystem> systems, out WeaponInstance weapon)
        {
            weapon = _weapons.Find(candidate => candidate.IsNotNull() && candidate.IsUseable && !systems.Contains(candidate.System));
            return weapon != null;
        }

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
            if (node != null) transform.position = node.ElevatedPosition;
        }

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
