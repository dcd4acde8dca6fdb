// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The rack block; what a part builds on it overrides the interaction.</summary>
    public class BlockMoldRack : Block
    {
    }
}
