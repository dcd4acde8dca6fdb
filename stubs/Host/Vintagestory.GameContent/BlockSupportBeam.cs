// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A block that exists only to hold support beams.</summary>
    public class BlockSupportBeam : Block
    {
    }
}
