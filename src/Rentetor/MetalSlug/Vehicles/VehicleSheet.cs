using Rentetor.MetalSlug.TacticMap;
using UnityEngine;

namespace Rentetor.MetalSlug.Vehicles
{
    /// <summary>A kind of vehicle: its name, its animations' prefix, its armor and the prefab that lands on the map.</summary>
    [CreateAssetMenu(fileName = "VehicleSheet", menuName = "MetalSlug/Vehicles/VehicleSheet")]
    public class VehicleSheet : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private string _prefix;
        [SerializeField] private string _suffix;
        [SerializeField] private int _maxArmor = 1;
        [SerializeField] private VehicleInstance _prefab;
        [SerializeField] private Abilities.AbilitiesContainer _abilities = new Abilities.AbilitiesContainer();

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public string Prefix => _prefix;
        /// <summary>The suffix of the vehicle's animation names; empty for most.</summary>
        public string Suffix => _suffix;
        public int MaxArmor => _maxArmor;
        public VehicleInstance Prefab => _prefab;
        public Abilities.AbilitiesContainer Abilities => _abilities;

        public override string ToString() => DisplayName;
    }
}
