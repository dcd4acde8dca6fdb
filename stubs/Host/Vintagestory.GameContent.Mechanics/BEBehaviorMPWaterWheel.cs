// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent.Mechanics
{
    /// <summary>The direction power travels from a block along a network.</summary>
    public struct MechPowerPath
    {
        public BlockFacing OutFacing;
        public float gearingRatio;
        public BlockPos fromPos;
        public bool invert;

        public MechPowerPath(BlockFacing facing, float gearingRatio, BlockPos fromPos, bool inverted)
        {
            OutFacing = facing; this.gearingRatio = gearingRatio; this.fromPos = fromPos; invert = inverted;
        }
    }

    /// <summary>A water wheel: it turns its network when water flows past its rim.</summary>
    public class BEBehaviorMPWaterWheel : BEBehaviorMPBase
    {
        protected BlockFacing facing = BlockFacing.NORTH;
        protected int diameter = 3;
        protected float flowRate;
        protected int suitablePowerSourceBlockCount;
        protected float dir = 1;
        protected MechPowerPath propagationDir;

        public BlockPos Position => Blockentity.Pos;

        public BEBehaviorMPWaterWheel(BlockEntity blockentity) : base(blockentity) { }

        /// <summary>The stand-in's world has no flowing water of its own, so the check finds none.</summary>
        protected void CheckWater()
        {
            flowRate = 0;
            suitablePowerSourceBlockCount = 0;
        }

        public virtual void SetPropagationDirection(MechPowerPath path) { propagationDir = path; }
    }
}
