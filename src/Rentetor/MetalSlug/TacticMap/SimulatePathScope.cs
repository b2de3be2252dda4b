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
        private Node _simulated;

        public CharacterInstance Unit { get; private set; }

        public static SimulatePathScope Pool(PathContext path)
        {
            var scope = StaticPooler<SimulatePathScope>.Get();
            scope.Unit = path.Owner;
            scope._previous = path.Owner.CurrentNode;
            scope._simulated = path.Target;
            path.Owner.SimulateNode(path.Target);
            return scope;
        }

        /// <summary>Puts the unit back, unless it has really moved since.</summary>
        public void Dispose()
        {
            if (Unit == null) return;
            if (Unit.SimulatedNode == _simulated) Unit.SimulateNode(_previous);
            Unit = null;
            _previous = null;
            _simulated = null;
            StaticPooler<SimulatePathScope>.Free(this);
        }
    }
}
