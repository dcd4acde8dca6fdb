// Stand-in for the host game's API.
namespace Vintagestory.API.MathTools
{
    /// <summary>The eight compass directions, clockwise from north.</summary>
    public enum Cardinal { North, NorthEast, East, SouthEast, South, SouthWest, West, NorthWest }
}
