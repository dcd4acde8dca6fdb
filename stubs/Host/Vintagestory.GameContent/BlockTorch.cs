// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A torch block (lit, extinct or burnt out by its code).</summary>
    public class BlockTorch : Block
    {
    }
}
