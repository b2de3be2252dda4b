namespace Rentetor.MetalSlug.Pathfinding
{
    /// <summary>
    /// The four grid directions (Up/NE is +y, Right/SE is +x, Down is -y, Left is -x), and
    /// the special values that ask for no, any or all directions.
    /// </summary>
    public enum EDirection
    {
        None = 0,
        NONE = None,
        none = None,
        Up = 1,
        Right = 2,
        Down = 3,
        Left = 4,
        NE = Up,
        SE = Right,
        ANY = 5,
        ALL = 6,
        ALL_DIRECTIONS = ALL,
    }

    public static class EDirectionExtensions
    {
        public static UnityEngine.Vector2Int ToVector(this EDirection direction) => direction switch
        {
            EDirection.Up => UnityEngine.Vector2Int.up,
            EDirection.Right => UnityEngine.Vector2Int.right,
            EDirection.Down => UnityEngine.Vector2Int.down,
            EDirection.Left => UnityEngine.Vector2Int.left,
            _ => UnityEngine.Vector2Int.zero,
        };

        public static EDirection RotateClockwise(this EDirection direction) => direction switch
        {
            EDirection.Up => EDirection.Right,
            EDirection.Right => EDirection.Down,
            EDirection.Down => EDirection.Left,
            EDirection.Left => EDirection.Up,
            _ => direction,
        };

        /// <summary>The opposite direction; the special values are kept.</summary>
        public static EDirection Reverse(this EDirection direction) => direction.RotateClockwise().RotateClockwise();

        public static EDirection RotateCounterClockwise(this EDirection direction) => direction switch
        {
            EDirection.Up => EDirection.Left,
            EDirection.Left => EDirection.Down,
            EDirection.Down => EDirection.Right,
            EDirection.Right => EDirection.Up,
            _ => direction,
        };
    }
}
