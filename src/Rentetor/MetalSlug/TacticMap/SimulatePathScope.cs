using System;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Previews a path's owner standing on the path's end until disposed. It outlives the path it
    /// came from. Pooled.
    /// </summary>
    public class SimulatePathScope : IDisposable
    {
        private Node _previous;
        private int _previousPlacements;
        private int _placements;

        public CharacterInstance Unit { get; private set; }

        public static SimulatePathScope Pool(PathContext path)
        {
            var scope = StaticPooler<SimulatePathScope>.Get();
            scope.Unit = path.Owner;
            scope._previous = path.Owner.CurrentNode;
            scope._previousPlacements = path.Owner.Placements;
            path.Owner.SimulateNode(path.Target);
            scope._placements = path.Owner.Placements;
            return scope;
        }

        /// <summary>Puts the unit back, unless it was placed again since.</summary>
        public void Dispose()
        {
            if (Unit == null) return;
            if (Unit.Placements == _placements) Unit.RestoreNode(_previous, _previousPlacements);
            Unit = null;
            _previous = null;
            StaticPooler<SimulatePathScope>.Free(this);
        }
    }
}
