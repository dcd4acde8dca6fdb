// Stand-in for the host game's API.
namespace Vintagestory.GameContent
{
    /// <summary>A fern plant block.</summary>
    public class BlockFern : BlockPlant
    {
    }
}
