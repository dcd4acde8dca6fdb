// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>An ore block: a plain block here.</summary>
    public class BlockOre : Block
    {
    }
}
