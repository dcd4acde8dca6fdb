/*
 * Records block breaking and placing by players into the shared LogDatabase, hooking each server
 * event only when the config enables that kind. Both handlers read the block at the selected
 * position and log its code with the player's UID, name and coordinates. Dispose removes the
 * handlers by reading the same config flags again, so it relies on those flags being unchanged
 * since construction.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using SepiaLog.Database;

namespace SepiaLog.Logging;

public class BlockLogger
{
    private readonly ICoreServerAPI _api;
    private readonly LogDatabase _db;

    public BlockLogger(ICoreServerAPI api, LogDatabase db)
    {
        _api = api;
        _db = db;

        if (SepiaLogCore.Config.LogBlockBreaking)
        {
            api.Event.BreakBlock += OnBlockBreak;
        }

        if (SepiaLogCore.Config.LogBlockPlacing)
        {
            api.Event.DidPlaceBlock += OnBlockPlaced;
        }
    }

    private void OnBlockBreak(
        IServerPlayer byPlayer,
        BlockSelection blockSel,
        ref float dropQuantityMultiplier,
        ref EnumHandling handling)
    {
        if (byPlayer is null || blockSel is null) return;

        // Get block info before it's removed
        Block block = _api.World.BlockAccessor.GetBlock(blockSel.Position);
        if (block is null) return;

        // A block whose Code is null is still logged, just without a block code.
        _db.LogAction(
            byPlayer.PlayerUID,
            byPlayer.PlayerName,
            ActionType.BlockBreak,
            blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z,
            block.Code?.ToString());
    }

    private void OnBlockPlaced(
        IServerPlayer byPlayer,
        int oldBlockId,
        BlockSelection blockSel,
        ItemStack withItemStack)
    {
        if (byPlayer is null || blockSel is null) return;

        // Get block info after placement
        Block block = _api.World.BlockAccessor.GetBlock(blockSel.Position);
        if (block is null) return;

        // This handler runs after placement, so the lookup yields the newly placed block, not the
        // block given by oldBlockId.
        _db.LogAction(
            byPlayer.PlayerUID,
            byPlayer.PlayerName,
            ActionType.BlockPlace,
            blockSel.Position.X, blockSel.Position.Y, blockSel.Position.Z,
            block.Code?.ToString());
    }

    /// <summary>
    /// Unsubscribes only the handlers the constructor subscribed, judged by the current config
    /// flags.
    /// </summary>
    public void Dispose()
    {
        if (SepiaLogCore.Config.LogBlockBreaking)
        {
            _api.Event.BreakBlock -= OnBlockBreak;
        }

        if (SepiaLogCore.Config.LogBlockPlacing)
        {
            _api.Event.DidPlaceBlock -= OnBlockPlaced;
        }
    }
}
