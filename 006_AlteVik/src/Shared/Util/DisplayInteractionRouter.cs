using System;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace AlteVik.Shared.Util;

/// <summary>
/// Redirects a click to the block's display behaviour under a chosen selection box id.
/// </summary>
public static class DisplayInteractionRouter
{
    public static bool TryHandleDisplayInteraction(
        ICoreAPI api,
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        Func<BlockSelection, string> selectionIdResolver,
        out bool result,
        bool skipClientSide = true,
        bool allowPlainClickStorageFallback = false,
        bool closeOnEmpty = false)
    {
        result = false;

        string selectionId = selectionIdResolver(blockSel);
        // A plain click that no display id resolves for falls back to the clicked box's own id.
        if (string.IsNullOrWhiteSpace(selectionId) && allowPlainClickStorageFallback)
        {
            selectionId = blockSel.SelectionBoxId;
        }
        if (string.IsNullOrWhiteSpace(selectionId))
        {
            return false;
        }

        // On the client the click is reported as handled without touching the block entity,
        // leaving the real work to the server.
        if (skipClientSide && api.Side != EnumAppSide.Server)
        {
            result = true;
            return true;
        }

        BlockEntity? blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position);
        BEBehaviorDisplay? behavior = blockEntity?.GetBehavior<BEBehaviorDisplay>();
        if (behavior == null)
        {
            return false;
        }

        // Works on a clone so the caller's selection keeps its original box id.
        BlockSelection overriddenSel = blockSel.Clone();
        overriddenSel.SelectionBoxId = selectionId;

        EnumHandling handling = EnumHandling.PassThrough;
        result = behavior.OnBlockInteractStart(world, player, overriddenSel, ref handling);
        // Returns true only when the display behaviour actually handled the click; result carries
        // its own return value. With closeOnEmpty an empty-handed click on an empty display slot
        // ends there too.
        return handling != EnumHandling.PassThrough
            || (closeOnEmpty && (player?.InventoryManager?.ActiveHotbarSlot?.Empty ?? true));
    }
}
