// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A fence block.</summary>
    public class BlockFence : Block
    {
    }
}
