/*
 * Drives the seeping of one wall block. On the server a once-a-second tick counts seeping time
 * and, once the drip time is reached, places still water at TargetWaterPos, then again each seep
 * interval while that spot stays empty. A solid block at the target makes it unregister the tick
 * and remove itself. The target and the seeping time are saved; the interval timer and the
 * first-fill flag start again from zero after loading.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Watersheds.Config;

namespace Watersheds.Groundwater;

/// <summary>
/// A wall seeping groundwater into the broken block beside it: after the drip time a water block
/// fills the hole, then water is spawned again each seep interval while the hole is open. It
/// removes itself when the hole is built over.
/// </summary>
public class BlockEntityGroundwater : BlockEntity
{
    public BlockPos TargetWaterPos;
    public double SecondsSeeping;
    private double secondsSinceSeep;
    private long listenerId;
    private bool filledOnce;

    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // Only the server ticks, so clients never place water; the listener id is kept so
        // CleanupAndRemove can unregister it.
        if (api.Side == EnumAppSide.Server) listenerId = RegisterGameTickListener(OnSeepTick, 1000);
    }

    private void OnSeepTick(float dt)
    {
        if (TargetWaterPos == null) return;
        Block target = Api.World.BlockAccessor.GetBlock(TargetWaterPos);
        if (target != null && target.Id != 0 && !target.IsLiquid())
        {
            CleanupAndRemove();
            return;
        }

        SecondsSeeping += dt;
        // Without a loaded config the drip time is 60 seconds and the seep interval is 5 seconds.
        double dripTime = WatershedsConfigAccess.InstanceOrNull != null ? WatershedsConfigAccess.GROUNDWATER_DRIP_TIME_SECONDS : 60;
        double seepInterval = WatershedsConfigAccess.InstanceOrNull != null ? WatershedsConfigAccess.GROUNDWATER_SEEP_INTERVAL_SECONDS : 5;
        if (SecondsSeeping < dripTime) return;

        secondsSinceSeep += dt;
        // The first fill skips the interval check, so with 1-second ticks water appears on the
        // tick that reaches the drip time, then about every 5 seconds after.
        if (filledOnce && secondsSinceSeep < seepInterval) return;
        secondsSinceSeep = 0;
        filledOnce = true;

        Block water = Api.World.GetBlock(new AssetLocation("water-still-7"));
        // Water goes only into air or a missing block; a liquid already there is left as it is.
        if (water != null && (target == null || target.Id == 0)) Api.World.BlockAccessor.SetBlock(water.Id, TargetWaterPos);
    }

    /// <summary>Stops seeping and removes this block entity.</summary>
    public void CleanupAndRemove()
    {
        if (listenerId != 0) UnregisterGameTickListener(listenerId);
        listenerId = 0;
        Api?.World.BlockAccessor.RemoveBlockEntity(Pos);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        if (TargetWaterPos != null)
        {
            tree.SetInt("targetX", TargetWaterPos.X);
            tree.SetInt("targetY", TargetWaterPos.Y);
            tree.SetInt("targetZ", TargetWaterPos.Z);
        }
        tree.SetDouble("secondsSeeping", SecondsSeeping);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        base.FromTreeAttributes(tree, worldAccessForResolve);
        if (tree.HasAttribute("targetX")) TargetWaterPos = new BlockPos(tree.GetInt("targetX"), tree.GetInt("targetY"), tree.GetInt("targetZ"));
        SecondsSeeping = tree.GetDouble("secondsSeeping");
    }
}
