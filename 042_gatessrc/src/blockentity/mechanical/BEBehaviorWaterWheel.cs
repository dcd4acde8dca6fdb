using Vintagestory.API.Common;
using Vintagestory.GameContent.Mechanics;

namespace medievalexpansion.src.blockentity.mechanical
{
    /// <summary>The water wheel's part in a mechanical power network.</summary>
    public class BEBehaviorWaterWheel : BEBehaviorMPBase
    {
        public BEBehaviorWaterWheel(BlockEntity blockentity) : base(blockentity) { }
    }
}
