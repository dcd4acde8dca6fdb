/*
 * Defines a display block with nine item slots, laid out as three columns of three tiers. Each
 * slot is defined once as a thin box in the north-facing frame and rotated to the block's facing.
 * Interaction first works out which slot was hit, from the selection box index or, failing that,
 * from the hit point turned back to north. It then passes add and take to BlockEntityChunkDisplay
 * through StorageInteractionUtil. On the client, OnLoaded builds the help prompts from a sample of
 * accepted items.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.API.Common.Entities;
using System.Collections.Generic;

namespace AlteVik.Features.ChunkDisplay;

public sealed class BlockChunkDisplay : Block
{
    public const int SlotCount = 9;
    /// <summary>
    /// Index order is column by column: i = column * 3 + tier, bottom tier first. For example, slot
    /// 4 is the middle column (X 0.35–0.6625) at the middle tier (Y 0.38125–0.44375). The block
    /// entity indexes its inventory, transforms and yaw table with the same numbers.
    /// </summary>
    internal static readonly Cuboidf[] NorthBoxes =
    {
        BlockBoxUtil.Box(0.00625f, 0.00625f, 0.00625f, 0.31875f, 0.06875f, 0.38125f),
        BlockBoxUtil.Box(0.00625f, 0.38125f, 0.00625f, 0.31875f, 0.44375f, 0.38125f),
        BlockBoxUtil.Box(0.00625f, 0.75625f, 0.00625f, 0.31875f, 0.81875f, 0.38125f),
        BlockBoxUtil.Box(0.35f, 0.00625f, 0.00625f, 0.6625f, 0.06875f, 0.38125f),
        BlockBoxUtil.Box(0.35f, 0.38125f, 0.00625f, 0.6625f, 0.44375f, 0.38125f),
        BlockBoxUtil.Box(0.35f, 0.75625f, 0.00625f, 0.6625f, 0.81875f, 0.38125f),
        BlockBoxUtil.Box(0.69375f, 0.00625f, 0.00625f, 1.00625f, 0.06875f, 0.38125f),
        BlockBoxUtil.Box(0.69375f, 0.38125f, 0.00625f, 1.00625f, 0.44375f, 0.38125f),
        BlockBoxUtil.Box(0.69375f, 0.75625f, 0.00625f, 1.00625f, 0.81875f, 0.38125f)
    };
    /// <summary>
    /// One solid box spans all three columns, from the floor to the top tier's surface and 0.38125
    /// deep, so players collide with the whole frame.
    /// </summary>
    private static readonly Cuboidf[] NorthCollisionBoxes =
    {
        BlockBoxUtil.Box(0.00625f, 0.00625f, 0.00625f, 1.00625f, 0.81875f, 0.38125f)
    };
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets this block's interact handler run before the held item's.
        PlacedPriorityInteract = true;
        // Interaction help is client-only, so the server leaves interactions null.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        ItemStack[] previewStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "chunkdisplay",
            previewStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        // On the server, or before OnLoaded has run, only the base help is shown.
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        // Enables per-box selection, so SelectionBoxIndex reports which slot box was targeted.
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(blockAccessor.GetBlock(pos)?.Code?.EndVariant());
        Cuboidf[] boxes = new Cuboidf[NorthBoxes.Length];
        // Rotation keeps each box's index, so selection box i still means slot i.
        for (int i = 0; i < NorthBoxes.Length; i++)
        {
            boxes[i] = BlockBoxUtil.RotateBox(NorthBoxes[i], quarterTurns);
        }

        return boxes;
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(blockAccessor.GetBlock(pos)?.Code?.EndVariant());
        Cuboidf[] boxes = new Cuboidf[NorthCollisionBoxes.Length];
        for (int i = 0; i < NorthCollisionBoxes.Length; i++)
        {
            boxes[i] = BlockBoxUtil.RotateBox(NorthCollisionBoxes[i], quarterTurns);
        }

        return boxes;
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // If the block entity is missing, the server spawns it, marks it dirty and reads it again.
        // On the client, or if spawning fails, returning true consumes the click without acting.
        BlockEntityChunkDisplay? be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityChunkDisplay;
        if (be == null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityChunkDisplay", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityChunkDisplay;
            }

            if (be == null)
            {
                return true;
            }
        }

        int slotIndex = ResolveSlotIndex(blockSel, blockSel.Position, world.BlockAccessor);
        // A click in the gaps between boxes resolves to -1 and is swallowed rather than passed on.
        if (slotIndex < 0 || slotIndex >= SlotCount)
        {
            return true;
        }

        ItemSlot handSlot = player.InventoryManager?.ActiveHotbarSlot;
        // The lambdas capture be and slotIndex, so every add, take and size query goes to the one
        // slot that was clicked.
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            handSlot,
            stack => be.CanAcceptInSlot(stack, slotIndex),
            (slot, quantity) => be.TryPut(slot, slotIndex, quantity),
            quantity => be.TryTake(player, slotIndex, quantity),
            () => be.GetTakeStackSize(slotIndex));
    }

    /// <summary>
    /// Scans every registered collectible, keeps only items that the block entity would accept, and
    /// stops at 24 stacks so the help prompt stays short.
    /// </summary>
    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        List<ItemStack> stacks = new List<ItemStack>();
        foreach (CollectibleObject collectible in api.World.Collectibles)
        {
            if (collectible is not Item item)
            {
                continue;
            }

            ItemStack stack = new ItemStack(item);
            if (!BlockEntityChunkDisplay.IsAcceptedContent(stack))
            {
                continue;
            }

            stacks.Add(stack);
            if (stacks.Count >= 24)
            {
                break;
            }
        }

        return stacks.ToArray();
    }

    private int ResolveSlotIndex(BlockSelection blockSel, BlockPos pos, IBlockAccessor blockAccessor)
    {
        // The selection box index is tried first; it matches NorthBoxes order directly.
        if (blockSel.SelectionBoxIndex >= 0 &&
            blockSel.SelectionBoxIndex < SlotCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        int quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(blockAccessor.GetBlock(pos)?.Code?.EndVariant());
        // Turns the hit point back into the north frame so it can be tested against the unrotated
        // boxes. For example, a north-frame point (0.5, 0.4, 0.2) lies inside slot 4.
        Vec3d projected = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, quarterTurns);
        float hitX = (float)projected.X;
        float hitY = (float)projected.Y;
        float hitZ = (float)projected.Z;
        for (int i = 0; i < NorthBoxes.Length; i++)
        {
            Cuboidf box = NorthBoxes[i];
            // Bounds are inclusive and the boxes do not overlap, so the first match is the only
            // one.
            if (hitX >= box.X1 && hitX <= box.X2 &&
                hitY >= box.Y1 && hitY <= box.Y2 &&
                hitZ >= box.Z1 && hitZ <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }
}
