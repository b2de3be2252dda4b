using System;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.TacticMap.Attack;
using Rentetor.MetalSlug.Vehicles;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A vehicle on the tactic map: its sheet, tile, facing and armor.</summary>
    public class VehicleInstance : MonoBehaviour, IEntity
    {
        [SerializeField] private VehicleSheet _sheet;
        [SerializeField] private CharacterInstanceView _view;

        private Node _currentNode;
        private EDirection _currentDirection = EDirection.Down;
        private int _armor = -1;

        /// <summary>Raised when what the vehicle shows (armor, previews) must be drawn again.</summary>
        public event Action onUpdate;

        public VehicleSheet Sheet => _sheet;
        /// <summary>The unit inside, or null.</summary>
        public CharacterInstance Occupant { get; private set; }
        public bool Occupied => Occupant.IsNotNull();
        public Node CurrentNode => _currentNode;
        public EDirection CurrentDirection => _currentDirection;
        public int MaxArmor => _sheet != null ? _sheet.MaxArmor : 1;
        /// <summary>Armor left; a vehicle starts at its sheet's maximum.</summary>
        public int CurrentArmor => _armor < 0 ? MaxArmor : _armor;

        public CharacterInstanceView View
        {
            get
            {
                if (_view == null) _view = gameObject.GetComponent<CharacterInstanceView>() ?? gameObject.AddComponent<CharacterInstanceView>();
                return _view;
            }
        }

        /// <summary>Makes the vehicle one of that sheet, at full armor.</summary>
        public void Init(VehicleSheet sheet)
        {
            _sheet = sheet;
            _armor = -1;
        }

        public void SetOccupant(CharacterInstance occupant) => Occupant = occupant;

        public void CallUpdateCallback() => onUpdate?.Invoke();

        public void SetArmor(int armor) => _armor = Mathf.Clamp(armor, 0, MaxArmor);

        public void SetNode(Node node)
        {
            _currentNode = node;
            if (node != null) transform.position = node.ElevatedPosition;
        }

        public void SetDirection(EDirection direction)
        {
            if (direction != EDirection.None) _currentDirection = direction;
        }

        public bool IsOnNode(Node node) => _currentNode != null && _currentNode == node;

        public ETargetType EntityType => ETargetType.VEHICLE;

        public override string ToString() => _sheet != null ? _sheet.DisplayName : name;
    }
}
