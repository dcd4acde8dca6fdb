using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity.mechanical
{
    /// <summary>Block entity of the water wheel penstock.</summary>
    public class BEWaterWheelPenstock : BlockEntity
    {
    }
}
