using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.TacticMap.Path
{
    /// <summary>Where a unit may walk this turn from its tile: the tiles it has a path to within its movement points.</summary>
    public class UnitRange
    {
        private readonly HashSet<Node> _reachable = new HashSet<Node>();

        public UnitRange(Node origin, int movementPoints)
        {
            Origin = origin;
            MovementPoints = movementPoints;
        }

        public Node Origin { get; }
        public int MovementPoints { get; }

        public void AddReachable(Node node) => _reachable.Add(node);

        public bool HasValidPathTo(Node target) => target != null && _reachable.Contains(target);
    }
}
