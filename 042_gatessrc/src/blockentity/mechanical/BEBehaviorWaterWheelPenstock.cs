using Vintagestory.API.Common;

namespace medievalexpansion.src.blockentity.mechanical
{
    /// <summary>Behavior of the penstock block entity.</summary>
    public class BEBehaviorWaterWheelPenstock : BlockEntityBehavior
    {
        public BEBehaviorWaterWheelPenstock(BlockEntity blockentity) : base(blockentity) { }
    }
}
