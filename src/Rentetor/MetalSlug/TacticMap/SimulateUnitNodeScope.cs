using System;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Previews a unit standing on a node until disposed; a unit placed again meanwhile is left
    /// where it went. Pooled.
    /// </summary>
    public class SimulateUnitNodeScope : IDisposable
    {
        private Node _previous;
        private int _previousPlacements;
        private int _placements;

        public CharacterInstance Unit { get; private set; }

        public static SimulateUnitNodeScope Pool(CharacterInstance unit, Node node)
        {
            var scope = StaticPooler<SimulateUnitNodeScope>.Get();
            scope.Unit = unit;
            scope._previous = unit.CurrentNode;
            scope._previousPlacements = unit.Placements;
            unit.SimulateNode(node);
            scope._placements = unit.Placements;
            return scope;
        }

        /// <summary>As Pool; without a unit or a node nothing is simulated and there is no scope (null).</summary>
        public static SimulateUnitNodeScope SafePool(CharacterInstance unit, Node node)
            => unit.IsNotNull() && node != null ? Pool(unit, node) : null;

        public void Dispose()
        {
            if (Unit == null) return;
            if (Unit.Placements == _placements) Unit.RestoreNode(_previous, _previousPlacements);
            Unit = null;
            _previous = null;
            StaticPooler<SimulateUnitNodeScope>.Free(this);
        }
    }
}
