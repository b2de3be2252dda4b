using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>Pooled queries on the tactic map.</summary>
    public static class TacticMapGraphExtensions
    {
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
    }
}
