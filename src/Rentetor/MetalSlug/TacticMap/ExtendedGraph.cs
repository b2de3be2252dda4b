using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>
    /// The tiles added over void (bridges, ledges): they are no part of the walkable graph, but
    /// some actions may aim at them.
    /// </summary>
    public class ExtendedGraph
    {
        readonly TacticMapGraph _graph;
        readonly List<Node> _nodes = new List<Node>();

        public ExtendedGraph(TacticMapGraph graph) => _graph = graph;

        public IReadOnlyList<Node> Nodes => _nodes;

        public bool Contains(Node node) => _nodes.Contains(node);

        public Node AddNode(Node node)
        {
            _nodes.Add(node);
            return node;
        }

        /// <summary>Adds the other graph's tiles this one lacks.</summary>
        public void Merge(ExtendedGraph other)
        {
            if (other == null) return;
            foreach (var node in other._nodes)
                if (!_nodes.Contains(node)) _nodes.Add(node);
        }

        /// <summary>The other tiles, of the map or over void, with the same (x, y) as the node.</summary>
        public PoolableList<Node> PoolNodesMatching2DCoordinates(Node node, out List<Node> nodes)
        {
            var handle = PoolableList<Node>.Pool(out nodes);
            foreach (var other in _graph.Nodes)
                if (other != node && other.Coordinates2D == node.Coordinates2D) nodes.Add(other);
            foreach (var other in _nodes)
                if (other != node && other.Coordinates2D == node.Coordinates2D) nodes.Add(other);
            return handle;
        }
    }
}
