using System;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Previews a unit standing on a node (its CurrentNode reads it) until disposed; a unit that
    /// really moved meanwhile is left where it went. Pooled.
    /// </summary>
    public class SimulateUnitNodeScope : IDisposable
    {
        private Node _previous;
        private Node _simulated;

        public CharacterInstance Unit { get; private set; }

        public static SimulateUnitNodeScope Pool(CharacterInstance unit, Node node)
        {
            var scope = StaticPooler<SimulateUnitNodeScope>.Get();
            scope.Unit = unit;
            scope._previous = unit.CurrentNode;
            scope._simulated = node;
            unit.SimulateNode(node);
            return scope;
        }

        /// <summary>As Pool; without a unit or a node nothing is simulated and there is no scope (null).</summary>
        public static SimulateUnitNodeScope SafePool(CharacterInstance unit, Node node)
            => unit.IsNotNull() && node != null ? Pool(unit, node) : null;

        public void Dispose()
        {
            if (Unit == null) return;
            if (Unit.SimulatedNode == _simulated) Unit.SimulateNode(_previous);
            Unit = null;
            _previous = null;
            _simulated = null;
            StaticPooler<SimulateUnitNodeScope>.Free(this);
        }
    }
}
