using System;
using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>One change to a characteristic: add a value, multiply by a percentage, or set it.</summary>
    [Serializable]
    public class ModifierImplementation
    {
        public enum EModifierOperation
        {
            Add,
            /// <summary>Multiplies by the value in percent: 150 gives one and a half times.</summary>
            Multiply,
            Override,
        }

        [SerializeField] private Characteristic _characteristic;
        [SerializeField] private EModifierOperation _operation = EModifierOperation.Add;
        [SerializeField] private int _value;

        public ModifierImplementation() { }

        public ModifierImplementation(Characteristic characteristic, EModifierOperation operation, int value)
        {
            _characteristic = characteristic;
            _operation = operation;
            _value = value;
        }

        public Characteristic Characteristic => _characteristic;
        public EModifierOperation Operation => _operation;
        public int Value => _value;

        /// <summary>The value once changed by this modifier: 20 with Add 10 gives 30, with Multiply 150 gives 30.</summary>
        public int GetModifiedValue(int value)
        {
            switch (_operation)
            {
                case EModifierOperation.Multiply: return Mathf.RoundToInt(value * _value / 100f);
                case EModifierOperation.Override: return _value;
                default: return value + _value;
            }
        }

        public override string ToString()
        {
            string name = _characteristic != null ? " " + _characteristic.DisplayName : string.Empty;
            switch (_operation)
            {
                case EModifierOperation.Multiply: return "x" + (_value / 100f).ToString(System.Globalization.CultureInfo.CurrentCulture) + name;
                case EModifierOperation.Override: return "=" + _value + name;
                default: return (_value >= 0 ? "+" : string.Empty) + _value + name;
            }
        }
    }
}
