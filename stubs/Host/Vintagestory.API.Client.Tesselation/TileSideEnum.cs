// Stand-in for the host game's API.
namespace Vintagestory.API.Client.Tesselation
{
    /// <summary>The six sides in the order North, East, South, West, Up, Down, over a chunk's blocks with a one-block border (34 per row).</summary>
    public static class TileSideEnum
    {
        public const int North = 0, East = 1, South = 2, West = 3, Up = 4, Down = 5;

        /// <summary>The index step to the neighbour on each side in the bordered chunk (index = (y * 34 + z) * 34 + x).</summary>
        public static readonly int[] MoveIndex = { -34, 1, 34, -1, 34 * 34, -34 * 34 };

        public static int GetOpposite(int side) => side < 4 ? (side + 2) % 4 : 9 - side;
    }
}
