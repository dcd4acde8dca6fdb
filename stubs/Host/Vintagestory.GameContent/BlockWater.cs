// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Still water, held in the fluid layer.</summary>
    public class BlockWater : Block
    {
    }
}
