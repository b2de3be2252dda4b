using Rentetor.MetalSlug.Pathfinding;

namespace Rentetor.MetalSlug.Sort
{
    /// <summary>
    /// The order a tile draws in: tiles lower on the screen (greater y - x is higher up) draw in
    /// front, and what stands on a tile draws in front of the tile itself.
    /// </summary>
    public static class NodeSorting
    {
        public const int OrderStep = 10;

        public static int Order(Node node, bool onTop) => (node.x - node.y) * OrderStep + node.z * 2 + (onTop ? 1 : 0);
    }
}
