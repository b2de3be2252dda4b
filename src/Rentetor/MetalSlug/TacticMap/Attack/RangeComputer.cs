using Rentetor.MetalSlug.Pathfinding;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap.Attack
{
    /// <summary>
    /// Explores the map in straight lines from an origin, the way shots travel: a line stops at a
    /// missing tile (unless it may go over void), at a tile higher than the origin and after the
    /// first entity it meets (unless it passes over obstacles).
    /// </summary>
    [CreateAssetMenu(fileName = "RangeComputer", menuName = "MetalSlug/TacticMap/Attack/RangeComputer")]
    public class RangeComputer : RentetorScriptableObject
    {
        public struct SExplorationParameters
        {
            public Vector2Int range;
            public bool canUseNodeOverVoid;
            /// <summary>Whether the reach is counted along the path rather than from the origin.</summary>
            public bool cumulativeRange;
            public bool overObstacle;
        }

        public bool IsInRange(SAContext context, Node origin, SExplorationParameters parameters, Node target)
        {
            if (origin == null || target == null || !origin.IsAligned(target)) return false;
            var direction = origin.DirectionTo(target);
            if (direction == EDirection.None) return parameters.range.x <= 0;

            var step = direction.ToVector();
            for (int distance = 1; distance <= parameters.range.y; distance++)
            {
                var node = FindNode(context.tacticMap, origin.x + step.x * distance, origin.y + step.y * distance, origin.z, parameters.canUseNodeOverVoid);
                if (node == null) return false;
                if (!parameters.overObstacle && node.Altitude > origin.Altitude) return false;
                if (node == target) return distance >= parameters.range.x;
                if (!parameters.overObstacle && context.tacticMap.TryGetEntityOnNode(node, out _)) return false;
            }

            return false;
        }

        private static Node FindNode(TacticMapGraph graph, int x, int y, int elevation, bool overVoid)
        {
            var node = graph.GetNode(x, y, elevation);
            if (node != null || !overVoid) return node;
            foreach (var extended in graph.ExtendGraph.Nodes)
            {
                if (extended.x == x && extended.y == y) return extended;
            }
            return null;
        }
    }
}
