// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A part (branch or foliage) of a fruit tree.</summary>
    public class BlockFruitTreePart : Block { }
}
