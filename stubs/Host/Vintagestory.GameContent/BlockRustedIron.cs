// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A block of rusted iron.</summary>
    public class BlockRustedIron : Block
    {
    }
}
