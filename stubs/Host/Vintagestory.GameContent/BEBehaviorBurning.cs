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

        /// <summary>Set by the block entity: whether the fire goes on, whether a position can burn, each fire tick, and the fire's end (consumeFuel).</summary>
        public System.Func<bool> ShouldBurn;
        public System.Func<BlockPos, bool> OnCanBurn;
        public System.Action<float> OnFireTick;
        public System.Action<bool> OnFireDeath;

        public BEBehaviorBurning(BlockEntity blockentity) : base(blockentity) { }

        long listenerId;

        void OnTick(float dt)
        {
            if (!IsBurning) return;
            if (ShouldBurn != null && !ShouldBurn()) { KillFire(false); return; }
            OnFireTick?.Invoke(dt);
        }

        /// <summary>Puts the fire out and tells the block entity.</summary>
        public void KillFire(bool consumeFuel)
        {
            if (listenerId != 0) Blockentity.UnregisterGameTickListener(listenerId);
            listenerId = 0;
            IsBurning = false;
            OnFireDeath?.Invoke(consumeFuel);
        }

        public void OnFirePlaced(BlockPos firePos, BlockPos fuelPos, string startedByPlayerUid, bool didSpread)
        {
            FirePos = firePos.Copy();
            FuelPos = fuelPos?.Copy();
            StartedByPlayerUid = startedByPlayerUid;
            IsBurning = true;
            // On the server the fire ticks each second: the block entity hears of each tick, and the fire
            // goes out once its ShouldBurn says so.
            if (Api?.Side == EnumAppSide.Server && listenerId == 0) listenerId = Blockentity.RegisterGameTickListener(OnTick, 1000);
        }
    }
}
