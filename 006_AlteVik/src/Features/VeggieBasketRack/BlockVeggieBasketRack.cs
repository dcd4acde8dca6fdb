/*
 * Runs a Vintage Story block for a rack that holds eight baskets. It picks selection and collision
 * boxes by the block's facing variant, maps the box the player points at to a basket index, and
 * passes add and take requests to the rack's block entity through the shared storage helpers. On
 * the client, OnLoaded builds the add/take help hints once. GetPlacedBlockInteractionHelp shows
 * those hints when they exist.
 */
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.VeggieBasketRack;

public sealed class BlockVeggieBasketRack : Block, IMultiBlockColSelBoxes
{
    /// <summary>
    /// Basket indices run from 0 to 7 and must match the entries in NorthBoxes, because a selection
    /// box index is used directly as the basket index.
    /// </summary>
    public const int BasketCount = 8;
    /// <summary>
    /// The order of these boxes is the basket order. Some coordinates go past 1 (up to 1.696875),
    /// so the baskets reach beyond the origin block into the rest of the multiblock.
    /// </summary>
    internal static readonly Cuboidf[] NorthBoxes =
    [
        BlockBoxUtil.Box(0.1875f, 0.25f, 0.4375f, 0.46875f, 0.375f, 0.71875f),
        BlockBoxUtil.Box(0.1875f, 0.8125f, 0.4375f, 0.46875f, 0.9375f, 0.71875f),
        BlockBoxUtil.Box(0.796875f, 0.25f, 0.4375f, 1.078125f, 0.375f, 0.71875f),
        BlockBoxUtil.Box(0.796875f, 0.796875f, 0.4375f, 1.078125f, 0.921875f, 0.71875f),
        BlockBoxUtil.Box(0.796875f, 1.328125f, 0.4375f, 1.078125f, 1.453125f, 0.71875f),
        BlockBoxUtil.Box(1.415625f, 0.25f, 0.4375f, 1.696875f, 0.375f, 0.71875f),
        BlockBoxUtil.Box(1.415625f, 0.796875f, 0.4375f, 1.696875f, 0.921875f, 0.71875f),
        BlockBoxUtil.Box(1.415625f, 1.328125f, 0.4375f, 1.696875f, 1.453125f, 0.71875f)
    ];
    private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
    private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
    private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);
    /// <summary>
    /// A single 2×2×2 box is the whole rack's collision shape, so players collide with the full
    /// frame and not with each basket.
    /// </summary>
    private static readonly Cuboidf[] NorthCollisionBoxes = [BlockBoxUtil.Box(0f, 0f, 0f, 2f, 2f, 2f)];
    private static readonly Cuboidf[] EastCollisionBoxes = BlockBoxUtil.RotateBoxes(NorthCollisionBoxes, 1);
    private static readonly Cuboidf[] SouthCollisionBoxes = BlockBoxUtil.RotateBoxes(NorthCollisionBoxes, 2);
    private static readonly Cuboidf[] WestCollisionBoxes = BlockBoxUtil.RotateBoxes(NorthCollisionBoxes, 3);
    private WorldInteraction[]? interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Set before the side check so it applies on both sides; it lets the rack's interact
        // handler run ahead of the held item.
        PlacedPriorityInteract = true;

        // On the server, interactions stays null, so GetPlacedBlockInteractionHelp falls back to
        // the base hints alone.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        var previewStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "veggiebasketrack",
            previewStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // Puts the rack's add/take hints before any hints from the base block.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    /// <summary>
    /// Returning true lets the game hit-test each basket box separately, which fills
    /// SelectionBoxIndex for ResolveBasketIndex.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetBoxesForFacing();
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetCollisionBoxesForFacing();
    }

    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        var @base = GetCollisionBoxesForFacing();
        return BlockBoxUtil.OffsetBoxes(@base, offset);
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        var @base = GetBoxesForFacing();
        return BlockBoxUtil.OffsetBoxes(@base, offset);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityVeggieBasketRack;
        // When the entity is missing, the server spawns it and marks it dirty. The click is
        // consumed without storing anything, so the next click reaches the new entity.
        if (be == null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityVeggieBasketRack", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            return true;
        }

        var basketIndex = ResolveBasketIndex(blockSel);
        // Out-of-range indices still return true, which swallows the click instead of letting
        // other handling run.
        if (basketIndex < 0 || basketIndex >= BasketCount)
        {
            return true;
        }

        var slot = player.InventoryManager?.ActiveHotbarSlot;
        // Each lambda captures basketIndex, so the helper's accept, put, take and size checks all
        // target the same basket.
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            slot,
            stack => be.CanAcceptIntoBasket(stack, basketIndex),
            (s, quantity) => be.TryPut(s, basketIndex, quantity),
            quantity => be.TryTake(player, basketIndex, quantity),
            () => be.GetTakeStackSize(basketIndex));
    }

    /// <summary>
    /// Collects at most 40 one-item stacks that fit a produce basket, in the order of
    /// World.Collectibles. Collectibles that are neither Item nor Block are skipped.
    /// </summary>
    private static ItemStack?[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack?>();

        foreach (var collectible in api.World.Collectibles)
        {
            var stack = collectible switch
            {
                Item item => new ItemStack(item, 1),
                Block block => new ItemStack(block, 1),
                _ => null
            };
            if (stack == null || !ProduceStorageRules.FitsProduceRackBasket(api.World, stack))
            {
                continue;
            }

            stacks.Add(stack);
            if (stacks.Count >= 40)
            {
                break;
            }
        }

        return [.. stacks];
    }

    /// <summary>
    /// Trusts SelectionBoxIndex when it falls in 0–7. Otherwise it tests HitPosition against the
    /// facing's boxes with inclusive bounds and returns the first match, or -1. For example, a
    /// north hit at (0.3, 0.3, 0.5) lies inside box 0 and gives index 0.
    /// </summary>
    private int ResolveBasketIndex(BlockSelection blockSel)
    {
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < BasketCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        var boxes = GetBoxesForFacing();
        var hit = new Vec3f((float)blockSel.HitPosition.X, (float)blockSel.HitPosition.Y, (float)blockSel.HitPosition.Z);
        for (var i = 0; i < boxes.Length; i++)
        {
            var box = boxes[i];
            if (hit.X >= box.X1 && hit.X <= box.X2 &&
                hit.Y >= box.Y1 && hit.Y <= box.Y2 &&
                hit.Z >= box.Z1 && hit.Z <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }

    private Cuboidf[] GetBoxesForFacing()
    {
        // Any end variant other than east, south or west, including north, falls back to
        // NorthBoxes.
        return Code.EndVariant() switch
        {
            "east" => EastBoxes,
            "south" => SouthBoxes,
            "west" => WestBoxes,
            _ => NorthBoxes
        };
    }

    private Cuboidf[] GetCollisionBoxesForFacing()
    {
        // This mapping must stay in step with GetBoxesForFacing, so that collision and selection
        // agree for the same facing.
        return Code.EndVariant() switch
        {
            "east" => EastCollisionBoxes,
            "south" => SouthCollisionBoxes,
            "west" => WestCollisionBoxes,
            _ => NorthCollisionBoxes
        };
    }
}
