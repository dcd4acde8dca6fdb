// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The burning of a fire block: it remembers where the fire stands, what fuels it and who lit it (no fire spread in the stand-in).</summary>
    public class BEBehaviorBurning : BlockEntityBehavior
    {
        public BlockPos FirePos, FuelPos;
        public string StartedByPlayerUid;
        public bool IsBurning;

        public BEBehaviorBurning(BlockEntity blockentity) : base(blockentity) { }

        public void OnFirePlaced(BlockPos firePos, BlockPos fuelPos, string startedByPlayerUid, bool didSpread)
        {
            FirePos = firePos.Copy();
            FuelPos = fuelPos?.Copy();
            StartedByPlayerUid = startedByPlayerUid;
            IsBurning = true;
        }
    }
}
