// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A clay oven: its fuel ("tfuel"), its temperature ("temp") and whether it burns ("burn") in its tree.</summary>
    public class BlockEntityOven : BlockEntity
    {
        public float FuelBurnTime;
        public float OvenTemperature = 20;
        public bool IsBurning;

        /// <summary>Lights the oven when it has fuel.</summary>
        public void TryIgnite()
        {
            if (FuelBurnTime <= 0) return;
            IsBurning = true;
            MarkDirty(true);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetFloat("tfuel", FuelBurnTime);
            tree.SetFloat("temp", OvenTemperature);
            tree.SetInt("burn", IsBurning ? 1 : 0);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            FuelBurnTime = tree.GetFloat("tfuel");
            OvenTemperature = tree.GetFloat("temp", 20);
            IsBurning = tree.GetInt("burn") > 0;
        }
    }
}
