using Vintagestory.API.Common;

namespace medievalexpansion.src.block.mechanical
{
    /// <summary>Water wheel block, a mechanical power producer (BEWaterWheel, BEBehaviorWaterWheel).</summary>
    public class WaterWheel : Block
    {
    }
}
