using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>
    /// One of a unit's numbers (damage, range, movement, health...): its value is the sheet's base
    /// plus the unit's modifiers, kept within bounds.
    /// </summary>
    [CreateAssetMenu(fileName = "Characteristic", menuName = "MetalSlug/Characteristics/Characteristic")]
    public class Characteristic : RentetorScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private int _defaultValue;
        [SerializeField] private int _minValue;
        [SerializeField] private int _maxValue = int.MaxValue;
        /// <summary>A lower value is the better one (a cost, a cooldown).</summary>
        [SerializeField] private bool _lessIsMore;

        public string DisplayName => string.IsNullOrEmpty(_displayName) ? name : _displayName;
        public int DefaultValue => _defaultValue;
        public bool LessIsMore => _lessIsMore;

        public int Clamp(int value) => Mathf.Clamp(value, _minValue, _maxValue);

        public override string ToString() => DisplayName;
    }
}
