// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A crucible that smelts the ores in a firepit's cooking slots.</summary>
    public class BlockSmeltingContainer : BlockContainer
    {
    }
}
