using System.Collections.Generic;
using Rentetor.MetalSlug.Characters;
using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>A side of the battle (the player's or the enemies') and the units that belong to it.</summary>
    [CreateAssetMenu(fileName = "CharacterParty", menuName = "MetalSlug/TacticMap/CharacterParty")]
    public class CharacterParty : RentetorScriptableObject
    {
        [SerializeField] private bool _isEnemy;

        private readonly List<CharacterInstance> _instances = new List<CharacterInstance>();
        private readonly List<CharacterInstance> _assists = new List<CharacterInstance>();

        public bool IsEnemy => _isEnemy;
        /// <summary>Every unit of the party, dead ones included.</summary>
        public List<CharacterInstance> AllInstances => _instances;
        public List<CharacterInstance> Instances => _instances;


        /// <summary>The living units, or only the selectable ones.</summary>
        public Rentetor.Tools.PoolableList<CharacterInstance> PoolUnits(bool selectableOnly, out List<CharacterInstance> units)
        {
            var lease = Rentetor.Tools.PoolableList<CharacterInstance>.Pool(out units);
            foreach (var instance in _instances)
                if (selectableOnly ? IsSelectable(instance) : instance.Alive) units.Add(instance);
            return lease;
        }

        /// <summary>How many living units of the party are made from that sheet.</summary>
        public int CountUnitsWithSheet(CharacterSheet sheet) => _instances.FindAll(instance => instance.Alive && instance.Sheet == sheet).Count;

        public void Add(CharacterInstance unit)
        {
            if (!_instances.Contains(unit)) _instances.Add(unit);
        }

        /// <summary>An invoked unit joins the party as an assist: it fights along but is not one of the squad.</summary>
        public void AddAssist(CharacterInstance unit)
        {
            Add(unit);
            if (!_assists.Contains(unit)) _assists.Add(unit);
        }

        public void Remove(CharacterInstance unit)
        {
            _instances.Remove(unit);
            _assists.Remove(unit);
        }

        public bool IsAssist(CharacterInstance unit) => _assists.Contains(unit);

        /// <summary>The player may pick the unit: one of the party, alive and standing on the map.</summary>
        public bool IsSelectable(CharacterInstance unit)
            => unit != null && _instances.Contains(unit) && unit.Alive && unit.CurrentNode != null;

        /// <summary>A unit of the party (dead or alive) stands on the node.</summary>
        public bool ContainsNode(Node node, out CharacterInstance unit)
        {
            foreach (var instance in _instances)
            {
                if (instance.IsOnNode(node))
                {
                    unit = instance;
                    return true;
                }
            }

            unit = null;
            return false;
        }

        /// <summary>The first living unit of the party made from that sheet.</summary>
        public bool TryGetUnit(CharacterSheet sheet, out CharacterInstance unit)
        {
            unit = _instances.Find(instance => instance.Alive && instance.Sheet == sheet);
            return unit != null;
        }

        public bool TryGetUnitAlive(CharacterSheet sheet, out CharacterInstance unit) => TryGetUnit(sheet, out unit);

        /// <summary>The first dead unit of the party made from that sheet.</summary>
        public bool TryGetUnitDead(CharacterSheet sheet, out CharacterInstance unit)
        {
            unit = _instances.Find(instance => !instance.Alive && instance.Sheet == sheet);
            return unit != null;
        }
    }
}
