using System;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Previews a unit standing on a node until disposed: its CurrentNode reads that node, then the
    /// one it read before. Pooled.
    /// </summary>
    public class SimulateUnitNodeScope : IDisposable
    {
        private CharacterInstance _unit;
        private Node _previous;
        private Node _simulated;

        public static SimulateUnitNodeScope Pool(CharacterInstance unit, Node node)
        {
            var scope = StaticPooler<SimulateUnitNodeScope>.Get();
            scope._unit = unit;
            scope._previous = unit.CurrentNode;
            scope._simulated = node;
            unit.SimulateNode(node);
            return scope;
        }

        /// <summary>As Pool, but without a unit or a node nothing is simulated.</summary>
        public static SimulateUnitNodeScope SafePool(CharacterInstance unit, Node node)
            => unit.IsNotNull() && node != null ? Pool(unit, node) : StaticPooler<SimulateUnitNodeScope>.Get();

        /// <summary>Puts the unit back, unless it has really moved since.</summary>
        public void Dispose()
        {
            if (_unit != null && _unit.CurrentNode == _simulated) _unit.SimulateNode(_previous);
            _unit = null;
            _previous = _simulated = null;
            StaticPooler<SimulateUnitNodeScope>.Free(this);
        }
    }
}
