// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>The pit kiln block.</summary>
    public class BlockPitkiln : Block
    {
    }
}
