// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A block whose work is done by its block behaviors (the stand-in's Block already hands interaction to them).</summary>
    public class BlockGeneric : Block
    {
    }
}
