using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// Finds the path a unit takes to a tile: the shortest walk over the map's tiles, one grid step
    /// at a time, around the blocked tiles. With _crossUnits the unit passes over them (it still
    /// cannot stop on one).
    /// </summary>
    [CreateAssetMenu(fileName = "PathFactory", menuName = "MetalSlug/TacticMap/PathFactory")]
    public class PathFactory : RentetorScriptableObject
    {
        [SerializeField] private bool _crossUnits = false;

        /// <summary>
        /// Sets the path modifiers for the unit: a tile is Blocked while something else that blocks
        /// stands on it (TacticMapGraph.IsNodeFree), or when it is a hole. TacticMapGraph.
        /// ClearPathModifiers takes them off.
        /// </summary>
        public void ComputeGraph(TacticMapGraph graph, CharacterInstance unit, Node target)
        {
            foreach (Node node in graph.Nodes)
            {
                node.Blocked = graph.HasLevelDesignHole(node) || graph.HasVirtualHole(node)
                    || (!unit.IsOnNode(node) && !graph.IsNodeFree(node));
            }
        }

        /// <summary>
        /// The unit's path to the target, owned by the unit. When the target cannot be reached the
        /// path holds only the unit's tile (its Distance is 0). Pooled: the caller disposes it.
        /// </summary>
        public PathContext CreatePath(TacticMapGraph graph, CharacterInstance unit, Node target)
        {
            PathContext path = StaticPooler<PathContext>.Get();
            path.SetOwner(unit);
            path.SetGraph(graph);

            Node start = unit.CurrentNode;
            if (start == null) return path;

            ComputeGraph(graph, unit, target);
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            {
                if (target != null && target != start && !target.Blocked)
                    FindPath(graph, start, target, nodes);
                if (nodes.Count == 0) nodes.Add(start);
                path.path.Nodes.AddRange(nodes);
            }
            graph.ClearPathModifiers();

            AddLines(path);
            return path;
        }

        /// <summary>Breadth first from the start; fills nodes from start to target, or leaves it empty.</summary>
        private void FindPath(TacticMapGraph graph, Node start, Node target, List<Node> nodes)
        {
            var previous = new Dictionary<Node, Node> { [start] = null };
            var open = new Queue<Node>();
            open.Enqueue(start);

            while (open.Count > 0)
            {
                Node node = open.Dequeue();
                if (node == target)
                {
                    for (Node step = target; step != null; step = previous[step]) nodes.Insert(0, step);
                    return;
                }

                foreach (EDirection direction in s_directions)
                {
                    Vector2Int offset = direction.ToVector();
                    Node next = graph.GetNode(node.x + offset.x, node.y + offset.y, node.z);
                    if (next == null || previous.ContainsKey(next)) continue;
                    if (next.Blocked && !(_crossUnits && BlockedByUnitsOnly(graph, next))) continue;
                    previous[next] = node;
                    open.Enqueue(next);
                }
            }
        }

        /// <summary>No hole, and nothing but units stands in the way on the node.</summary>
        private static bool BlockedByUnitsOnly(TacticMapGraph graph, Node node)
            => !graph.HasLevelDesignHole(node) && !graph.HasVirtualHole(node)
               && graph.IsNodeFree(node, ENodeFreeRequestBlockingEntities.All & ~ENodeFreeRequestBlockingEntities.Characters);

        /// <summary>One line for each straight run of steps.</summary>
        private static void AddLines(PathContext path)
        {
            List<Node> nodes = path.Nodes;
            int start = 0;
            for (int i = 1; i < nodes.Count; i++)
            {
                EDirection direction = nodes[i - 1].DirectionTo(nodes[i]);
                bool last = i == nodes.Count - 1;
                if (last || nodes[i].DirectionTo(nodes[i + 1]) != direction)
                {
                    path.AddLine(start, i, direction);
                    start = i;
                }
            }
        }

        private static readonly EDirection[] s_directions = { EDirection.Up, EDirection.Right, EDirection.Down, EDirection.Left };
    }
}
