using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.MetalSlug.Characteristics
{
    /// <summary>Writes a set of modifiers as text, for the descriptions of effects and conditions.</summary>
    [CreateAssetMenu(fileName = "ModifiersDescriptor", menuName = "MetalSlug/Characteristics/ModifiersDescriptor")]
    public class ModifiersDescriptor : RentetorScriptableObject
    {
        /// <summary>Written when there is no modifier.</summary>
        [SerializeField] private string _none = string.Empty;

        public struct SDescription
        {
            public string Description;
        }

        /// <summary>Each modifier as text ("+2 Damage"), joined by the separator.</summary>
        public SDescription GetDescription(Modifiers modifiers, string separator)
        {
            var parts = new List<string>();
            if (modifiers != null)
                foreach (var modifier in modifiers.List)
                    if (modifier != null) parts.Add(modifier.ToString());
            return new SDescription { Description = parts.Count == 0 ? _none : string.Join(separator, parts) };
        }
    }
}
