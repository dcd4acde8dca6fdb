using Vintagestory.API.Common;

namespace medievalexpansion.src.block.mechanical
{
    /// <summary>Penstock that feeds water to a water wheel.</summary>
    public class WaterWheelPenstock : Block
    {
    }
}
