// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The clay oven block.</summary>
    public class BlockClayOven : Block
    {
    }
}
