// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A plant block.</summary>
    public class BlockPlant : Block
    {
    }
}
