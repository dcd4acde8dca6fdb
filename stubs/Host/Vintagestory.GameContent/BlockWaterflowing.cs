// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>Flowing water, held in the fluid layer.</summary>
    public class BlockWaterflowing : Block
    {
    }
}
