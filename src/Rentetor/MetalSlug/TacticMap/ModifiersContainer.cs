using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The modifiers a unit or a weapon holds: toggled ones (on until taken off, each add a stack),
    /// charged ones (off once their charges are used up by their event) and previews (counted in
    /// values, ignored when asking what the holder really has).
    /// </summary>
    public class ModifiersContainer
    {
        private class Entry
        {
            public IModifiers modifiers;
            public bool preview;
            public EChargeType chargeType;
            public int charges;
        }

        private readonly List<Entry> _entries = new List<Entry>();


        /// <summary>Adds a stack (toggle) or takes one stack off (!toggle).</summary>
        public void Toggle(IModifiers modifiers, bool toggle, bool preview = false)
        {
            if (modifiers == null) return;
            if (toggle)
            {
                _entries.Add(new Entry { modifiers = modifiers, preview = preview, chargeType = EChargeType.None, charges = -1 });
                return;
            }
            // Only a toggled stack comes off: charged ones go with their charges.
            int index = _entries.FindIndex(e => e.modifiers == modifiers && e.preview == preview && e.charges < 0);
            if (index >= 0) _entries.RemoveAt(index);
        }

        /// <summary>Adds a stack that the event of that type uses up after so many charges.</summary>
        public void AddCharged(IModifiers modifiers, EChargeType type, int charges)
        {
            if (modifiers == null || charges <= 0) return;
            _entries.Add(new Entry { modifiers = modifiers, chargeType = type, charges = charges });
        }

        /// <summary>The event happened: each stack charged on it loses a charge, and goes at zero.</summary>
        public void UseCharge(EChargeType type)
        {
            if (type == EChargeType.None) return;
            for (int i = _entries.Count - 1; i >= 0; i--)
            {
                var entry = _entries[i];
                if (entry.charges < 0 || entry.chargeType != type) continue;
                if (--entry.charges <= 0) _entries.RemoveAt(i);
            }
        }

        public void Clear() => _entries.Clear();

        public bool Contains(IModifiers modifiers, bool ignorePreview)
            => _entries.Exists(e => e.modifiers == modifiers && !(ignorePreview && e.preview));

        public int GetModifiedValue(Characteristic characteristic, int value)
        {
            using (Rentetor.Tools.PoolableList<ModifierImplementation>.Pool(out var all))
            {
                foreach (var entry in _entries)
                    all.AddRange(entry.modifiers.Implementations);
                return ModifiersExtensions.Apply(all, characteristic, value);
            }
        }
    }
}
