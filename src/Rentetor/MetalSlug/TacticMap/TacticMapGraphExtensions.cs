using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.MetalSlug.Sort;
using Rentetor.MetalSlug.TacticMap.DefaultData;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Pooled queries on the tactic map.</summary>
    public static class TacticMapGraphExtensions
    {
        /// <summary>
        /// The sorting layer and order of a tile of the map (onTop: of what stands on it); false,
        /// leaving them as they are, for a tile that is not on the map.
        /// </summary>
        public static bool TryGetSorting(this TacticMapGraph graph, Node node, bool onTop, ref string layer, ref int order)
        {
            if (node == null || (graph.GetNode(node.x, node.y, node.z) != node && !graph.IsExtendedNode(node))) return false;
            layer = onTop ? SortingLayers.Units : SortingLayers.Ground;
            order = NodeSorting.Order(node, onTop);
            return true;
        }

        /// <summary>Every tile of the map, then every tile over void.</summary>
        public static PoolableList<Node> PoolAllNodesWithExtended(this TacticMapGraph graph, out List<Node> nodes)
        {
            var handle = PoolableList<Node>.Pool(out nodes);
            nodes.AddRange(graph.Nodes);
            nodes.AddRange(graph.ExtendGraph.Nodes);
            return handle;
        }

        /// <summary>The distinct entities that stand on any of the nodes.</summary>
        public static PoolableList<IEntity> PoolEntitiesOnNodes(this TacticMapGraph graph, IEnumerable<Node> nodes, out List<IEntity> entities)
        {
            var handle = PoolableList<IEntity>.Pool(out entities);
            foreach (var node in nodes)
            {
                if (graph.TryGetEntityOnNode(node, out var entity) && !entities.Contains(entity))
                    entities.Add(entity);
            }
            return handle;
        }

        /// <summary>The tiles next to the node, of the map or over void, on any layer.</summary>
        public static PoolableList<Node> PoolNeighbours(this TacticMapGraph graph, Node node, out List<Node> neighbours)
        {
            var handle = PoolableList<Node>.Pool(out neighbours);
            using (graph.PoolAllNodesWithExtended(out var nodes))
            {
                foreach (var other in nodes)
                {
                    if (other.Distance(node) == 1) neighbours.Add(other);
                }
            }
            return handle;
        }

        /// <summary>The mean of the nodes' elevated positions.</summary>
        public static UnityEngine.Vector3 Barycentre(this List<Node> nodes)
        {
            var sum = UnityEngine.Vector3.zero;
            foreach (var node in nodes) sum += node.ElevatedPosition;
            return nodes.Count > 0 ? sum / nodes.Count : sum;
        }

        /// <summary>The node of the list nearest to their barycentre (the first of equals).</summary>
        public static Node Barycentre(this TacticMapGraph graph, List<Node> nodes)
        {
            var centre = nodes.Barycentre();
            Node nearest = null;
            foreach (var node in nodes)
            {
                if (nearest == null || UnityEngine.Vector3.Distance(node.ElevatedPosition, centre) < UnityEngine.Vector3.Distance(nearest.ElevatedPosition, centre))
                    nearest = node;
            }
            return nearest;
        }
    }
}
