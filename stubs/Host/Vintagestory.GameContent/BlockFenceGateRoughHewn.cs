// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A rough-hewn fence gate block.</summary>
    public class BlockFenceGateRoughHewn : Block
    {
    }
}
