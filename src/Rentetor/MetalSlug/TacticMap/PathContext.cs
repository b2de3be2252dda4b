using System;
using System.Collections.Generic;
using Rentetor.MetalSlug.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.MetalSlug.TacticMap
{
    /// <summary>The nodes a path goes through, from its start to its end.</summary>
    public class NodePath
    {
        public readonly List<Node> Nodes = new List<Node>();
    }

    /// <summary>A straight part of a path, between two indices of its nodes.</summary>
    public struct PathLine
    {
        public int start;
        public int end;
        public EDirection direction;
    }

    /// <summary>
    /// The path a unit walks (or jumps, or is sent along): its owner, its nodes and lines, and how
    /// it is played. Pooled: get it from StaticPooler, dispose it after use.
    /// </summary>
    public class PathContext : IDisposable, IPoolable
    {
        public readonly NodePath path = new NodePath();
        private readonly List<PathLine> _lines = new List<PathLine>();

        public CharacterInstance Owner { get; private set; }
        public TacticMapGraph Graph { get; private set; }
        public bool IgnoreAnimations { get; private set; }
        public float SpeedModifier { get; private set; } = 1f;

        public List<Node> Nodes => path.Nodes;
        public List<PathLine> Lines => _lines;
        public Node Origin => Nodes.Count > 0 ? Nodes[0] : null;
        public Node Target => Nodes.Count > 0 ? Nodes[Nodes.Count - 1] : null;

        /// <summary>The grid distance covered, node to node.</summary>
        public int Distance
        {
            get
            {
                int distance = 0;
                for (int i = 1; i < Nodes.Count; i++)
                    distance += Nodes[i - 1].Distance(Nodes[i]);
                return distance;
            }
        }

        public void SetOwner(CharacterInstance owner) => Owner = owner;
        public void SetGraph(TacticMapGraph graph) => Graph = graph;
        /// <summary>The unit is moved without its walk animations (the caller plays its own).</summary>
        public void SetIgnoreAnimations() => IgnoreAnimations = true;
        public void SetSpeedModifer(float speedModifier) => SpeedModifier = speedModifier;

        public void AddLine(int start, int end, EDirection direction)
            => _lines.Add(new PathLine { start = start, end = end, direction = direction });

        /// <summary>The facing at the end: the last line's, else from the node before the end.</summary>
        public EDirection GetFinalDirection()
        {
            if (_lines.Count > 0 && _lines[_lines.Count - 1].direction != EDirection.None)
                return _lines[_lines.Count - 1].direction;
            if (Nodes.Count > 1)
                return Nodes[Nodes.Count - 2].DirectionToNotAligned(Target);
            return Owner != null ? Owner.CurrentDirection : EDirection.None;
        }

        public void Dispose() => StaticPooler<PathContext>.Free(this);

        public void OnFree()
        {
            path.Nodes.Clear();
            _lines.Clear();
            Owner = null;
            Graph = null;
            IgnoreAnimations = false;
            SpeedModifier = 1f;
        }
    }
}
