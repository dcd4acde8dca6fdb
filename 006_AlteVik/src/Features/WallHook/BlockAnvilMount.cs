/*
 * Defines a wall-mounted plate block that holds one displayed item and passes player clicks to its
 * block entity. OnLoaded turns on placed-priority interaction and, on the client only, builds the
 * add/take help that GetPlacedBlockInteractionHelp shows. Selection boxes come from one north box,
 * rotated to match the end variant of the block code. A click is resolved to a slot index, and
 * then StorageInteractionUtil.HandleSimpleAddTake uses the held slot to choose between
 * BlockEntityAnvilMount.TryPut and TryTake.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using AlteVik.Shared.Util;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace AlteVik.Features.WallHook;

/// <summary>
/// Wall mount block that displays a single item which players can place or take.
/// </summary>
public sealed class BlockAnvilMount : Block
{
    /// <summary>
    /// The single hit box for the north variant spans x 0.125 to 0.875, the bottom 0.1875 of the
    /// block, and z 0 to 0.78125. Its length of one also serves as the slot bound in
    /// OnBlockInteractStart and ResolveSlotIndex.
    /// </summary>
    private static readonly Cuboidf[] NorthBoxes =
    {
        BlockBoxUtil.Box(0.125f, 0f, 0f, 0.875f, 0.1875f, 0.78125f)
    };
    /// <summary>
    /// The other facings are computed once from the north box by BlockBoxUtil.RotateBoxes with step
    /// counts 1, 2 and 3, so editing NorthBoxes changes every facing.
    /// </summary>
    private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
    private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
    private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);

    private WorldInteraction[]? interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // This is set before the side check, so both client and server give this block's
        // interaction precedence over use of the held item.
        PlacedPriorityInteract = true;

        // Interaction help is only displayed on the client, so on the server interactions stays
        // null.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        interactions = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(
            api,
            this,
            "anvilmount",
            null);
    }

    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        // Returning true makes the hit test use the boxes from GetSelectionBoxes rather than the
        // whole block cube.
        return true;
    }

    public override Cuboidf[]? GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // A code with no end variant, or with any variant other than east, south or west, falls
        // back to the north box.
        string variant = Code.EndVariant() ?? "north";
        return variant switch
        {
            "east" => EastBoxes,
            "south" => SouthBoxes,
            "west" => WestBoxes,
            _ => NorthBoxes,
        };
    }

    public override WorldInteraction[]? GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        // On the server, and before OnLoaded runs, interactions is null, so only the base help is
        // returned.
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // The custom add/take help comes first, followed by whatever the base block offers.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityAnvilMount;
        if (be == null)
        {
            // When no block entity exists yet, the server creates one and marks it dirty so
            // clients receive it. Both sides return true, so the click is consumed and nothing is
            // placed or taken on this click.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityAnvilMount", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }
            return true;
        }

        int slotIndex = ResolveSlotIndex(blockSel);
        // ResolveSlotIndex yields 0 for a hit on the plate and -1 otherwise. A miss still returns
        // true, which swallows the click without changing the contents.
        if (slotIndex < 0 || slotIndex >= NorthBoxes.Length)
        {
            return true;
        }

        var activeSlot = player.InventoryManager?.ActiveHotbarSlot;
        // The predicate rejects a null stack before calling WallMountDisplayLogic.CanAccept. The
        // put and take lambdas capture be and slotIndex for HandleSimpleAddTake to invoke.
        return StorageInteractionUtil.HandleSimpleAddTake(
            api,
            this,
            player,
            activeSlot,
            stack => stack != null && WallMountDisplayLogic.CanAccept(this, stack),
            slot => be.TryPut(slot, slotIndex),
            () => be.TryTake(player, slotIndex));
    }

    /// <summary>
    /// Maps a selection to slot 0 or -1. Because there is one box, a SelectionBoxIndex of 0 returns
    /// 0 at once, while any other index, such as -1 or 1, falls through to testing HitPosition
    /// against the boxes for the current facing.
    /// </summary>
    private int ResolveSlotIndex(BlockSelection blockSel)
    {
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < NorthBoxes.Length)
        {
            return 0;
        }

        var hitPos = blockSel.HitPosition;
        if (hitPos == null)
        {
            return -1;
        }

        Cuboidf[] boxes = Code.EndVariant() switch
        {
            "east" => EastBoxes,
            "south" => SouthBoxes,
            "west" => WestBoxes,
            _ => NorthBoxes,
        };

        // HitPosition is compared in block-local coordinates, and every bound is inclusive, so a
        // point at exactly x 0.125 on the plate's edge still counts as a hit.
        float px = (float)hitPos.X;
        float py = (float)hitPos.Y;
        float pz = (float)hitPos.Z;
        for (int i = 0; i < boxes.Length; i++)
        {
            var box = boxes[i];
            if (px >= box.X1 && px <= box.X2
                && py >= box.Y1 && py <= box.Y2
                && pz >= box.Z1 && pz <= box.Z2)
            {
                // Every box maps to slot 0 because the mount has a single display slot.
                return 0;
            }
        }

        return -1;
    }
}
