using Rentetor.MetalSlug.LevelBuilding;
using UnityEngine;

namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// A tile of the tactic map. Coordinates are (x, y) on the grid and z, the elevation: the layer
    /// it stands on (0 on the ground, above it for the extended graph over void). Altitude is the
    /// height of the tile's block, which range checks compare.
    /// </summary>
    public class Node
    {
        public const float TileHeight = 0.5f;

        public Node(int x, int y, int altitude = 0, int elevation = 0)
        {
            Coordinates = new Vector3Int(x, y, elevation);
            Altitude = altitude;
        }

        public Vector3Int Coordinates { get; }
        public int x => Coordinates.x;
        public int y => Coordinates.y;
        public int z => Coordinates.z;
        public int Altitude { get; set; }
        /// <summary>A path modifier: set by PathFactory.ComputeGraph while something stands in the way.</summary>
        public bool Blocked { get; set; }
        public Vector2Int Coordinates2D => new Vector2Int(x, y);
        /// <summary>The ground tile the level built this node from, if any.</summary>
        public MsTile Tile { get; set; }

        /// <summary>World position of the tile's floor, on an isometric grid.</summary>
        public Vector3 Position => new Vector3((x + y) * 0.5f, (y - x) * 0.25f + z * TileHeight);
        /// <summary>World position where a unit standing on the tile is drawn.</summary>
        public Vector3 ElevatedPosition => Position + Vector3.up * (Altitude * TileHeight);

        /// <summary>Grid (Manhattan) distance, on the 2D coordinates.</summary>
        public int Distance(Node other) => Mathf.Abs(x - other.x) + Mathf.Abs(y - other.y);

        /// <summary>On the same row or column, the node itself included.</summary>
        public bool IsAligned(Node other) => other != null && (x == other.x || y == other.y);

        /// <summary>This node and both others stand on one row or one column.</summary>
        public bool AreAligned(Node a, Node b) => (x == a.x && x == b.x) || (y == a.y && y == b.y);

        public bool HasSameAltitude(Node other) => Altitude == other.Altitude;
        public bool HasSameElevation(Node other) => z == other.z;
        public int Elevation() => z;

        /// <summary>The direction of an aligned node; None when not aligned or the same node.</summary>
        public EDirection DirectionTo(Node target)
        {
            if (target == null || target.Coordinates2D == Coordinates2D || !IsAligned(target)) return EDirection.None;
            return DirectionToNotAligned(target);
        }

        /// <summary>The direction along the larger of the two offsets (x wins a tie).</summary>
        public EDirection DirectionToNotAligned(Node target)
        {
            int dx = target.x - x, dy = target.y - y;
            if (dx == 0 && dy == 0) return EDirection.None;
            if (Mathf.Abs(dx) >= Mathf.Abs(dy)) return dx > 0 ? EDirection.Right : EDirection.Left;
            return dy > 0 ? EDirection.Up : EDirection.Down;
        }

        public EDirection DirectionFrom(Node origin) => origin.DirectionTo(this);
        public EDirection DirectionFromNotAligned(Node origin) => origin.DirectionToNotAligned(this);

        public override string ToString() => z == 0 ? $"({x}, {y})" : $"({x}, {y}, {z})";
    }
}
