// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A block entity that can be turned with its block (by schematic placement).</summary>
    public interface IRotatable
    {
    }
}
