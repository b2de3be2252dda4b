/*
 * Pool takes a scope from a static stack shared by every scope, or makes a new one, and switches
 * the modifiers on at once. Dispose switches them off on the same units, empties the scope and
 * pushes it back for reuse.
 */
using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Characteristics;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Gives units modifiers (as a preview, or as their own) while it lives, and takes them off when disposed.</summary>
    public class AddModifiersScope : IDisposable
    {
        private static readonly Stack<AddModifiersScope> s_pool = new Stack<AddModifiersScope>();

        private readonly List<CharacterInstance> _units = new List<CharacterInstance>();
        private IModifiers _modifiers;
        private bool _preview;

        public static AddModifiersScope Pool(List<CharacterInstance> units, IModifiers modifiers, bool preview)
        {
            var scope = s_pool.Count > 0 ? s_pool.Pop() : new AddModifiersScope();
            scope._modifiers = modifiers;
            scope._preview = preview;
            // The units are copied, so later changes to the caller's list don't change which units
            // lose the modifiers on Dispose.
            scope._units.AddRange(units);
            scope.Set(true);
            return scope;
        }

        public void Dispose()
        {
            // A null _modifiers marks a scope already returned, so a second Dispose does nothing
            // and never pushes the scope twice.
            if (_modifiers == null) return;
            Set(false);
            _units.Clear();
            _modifiers = null;
            s_pool.Push(this);
        }

        private void Set(bool toggle)
        {
            foreach (var unit in _units)
            {
                if (_preview) unit.AddModifiersPreview(_modifiers, toggle);
                else unit.AddModifiers(_modifiers, toggle);
            }
        }
    }
}
