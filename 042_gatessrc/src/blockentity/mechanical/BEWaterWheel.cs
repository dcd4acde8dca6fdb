using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity.mechanical
{
    /// <summary>Block entity of the water wheel.</summary>
    public class BEWaterWheel : BlockEntity
    {
    }
}
