using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>A set of modifiers given together to a unit or a weapon.</summary>
    [CreateAssetMenu(fileName = "Modifiers", menuName = "MetalSlug/Characteristics/Modifiers")]
    public class Modifiers : RentetorScriptableObject, IModifiers
    {
        [SerializeField] private List<ModifierImplementation> _modifiers = new List<ModifierImplementation>();

        public IReadOnlyList<ModifierImplementation> List => _modifiers;
        public int Count => _modifiers != null ? _modifiers.Count : 0;

        IEnumerable<ModifierImplementation> IModifiers.Implementations => _modifiers;

        /// <summary>
        /// The value once changed by the modifiers of that characteristic, in order: for example a
        /// combo of 3 with Multiply 200 on damage gives 6.
        /// </summary>
        public int GetModifiedValue(Characteristic characteristic, int value)
            => ModifiersExtensions.Apply(_modifiers, characteristic, value);
    }

    /// <summary>What a unit or a weapon holds as modifiers: a set asset or one built at run time.</summary>
    public interface IModifiers
    {
        IEnumerable<ModifierImplementation> Implementations { get; }
    }

    /// <summary>One modifier built while the game runs, from a computed value.</summary>
    public class RuntimeModifier : IModifiers
    {
        private readonly ModifierImplementation[] _implementation;

        public RuntimeModifier(Characteristic characteristic, ModifierImplementation.EModifierOperation operation, int value)
            => _implementation = new[] { new ModifierImplementation(characteristic, operation, value) };

        public ModifierImplementation Modifier => _implementation[0];
        public IEnumerable<ModifierImplementation> Implementations => _implementation;
        public override string ToString() => Modifier.ToString();
    }

    public static class ModifiersExtensions
    {
        public static bool IsNullOrEmpty(this Modifiers modifiers) => modifiers == null || modifiers.Count == 0;

        /// <summary>Adds come first, then multiplications, then an override sets the value.</summary>
        public static int Apply(IEnumerable<ModifierImplementation> modifiers, Characteristic characteristic, int value)
        {
            if (modifiers == null) return value;
            foreach (var operation in new[] { ModifierImplementation.EModifierOperation.Add, ModifierImplementation.EModifierOperation.Multiply, ModifierImplementation.EModifierOperation.Override })
                foreach (var modifier in modifiers)
                    if (modifier != null && modifier.Characteristic == characteristic && modifier.Operation == operation)
                        value = modifier.GetModifiedValue(value);
            return value;
        }
    }
}
