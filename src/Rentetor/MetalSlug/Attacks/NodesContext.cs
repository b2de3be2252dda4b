using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.Attacks
{
    /// <summary>A set of an attack's tiles (its range or its area), seen from the attack's origin.</summary>
    public class NodesContext
    {
        public readonly List<Node> Nodes = new List<Node>();

        public Node Origin { get; set; }

        public bool Contains(Node node) => node != null && Nodes.Contains(node);

        /// <summary>The direction from the origin to the node, along the larger offset.</summary>
        public EDirection Direction(Node node) => Origin != null && node != null ? Origin.DirectionToNotAligned(node) : EDirection.None;

        public void Reset() => Nodes.Clear();
    }
}
