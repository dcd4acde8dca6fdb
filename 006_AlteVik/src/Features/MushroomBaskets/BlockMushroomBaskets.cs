/*
 * Runs a placed rack of twenty mushroom baskets that spans neighbouring block spaces and lets
 * players add or take mushrooms one basket at a time. All boxes are written for a north-facing
 * rack and rotated by the block code's last variant, for both the main block and, with an offset,
 * its multiblock parts. An interaction works out which basket was hit, creates the block entity on
 * the server if it is absent, and passes add, take and stack-size callbacks bound to that basket
 * to StorageInteractionUtil. Interaction help is built only on the client, from a capped list of
 * accepted mushrooms.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.MushroomBaskets;

public sealed class BlockMushroomBaskets : Block, IMultiBlockColSelBoxes
{
    public const int BasketCount = 20;
    /// <summary>
    /// Array position is the basket index used by the block entity. Rows run top to bottom and
    /// snake: the top row goes left to right in x, the next right to left, and so on. Each lower
    /// row sits further out in z, from 0.046875 up to 0.421875.
    /// </summary>
    internal static readonly Cuboidf[] BasketBoxes =
    {
        Box(-0.90625f, 1.340625f, 0.046875f, -0.53125f, 1.41875f, 0.421875f),
        Box(-0.328125f, 1.340625f, 0.046875f, 0.046875f, 1.41875f, 0.421875f),
        Box(0.3f, 1.340625f, 0.046875f, 0.675f, 1.41875f, 0.421875f),
        Box(0.921875f, 1.340625f, 0.046875f, 1.296875f, 1.41875f, 0.421875f),
        Box(1.515625f, 1.340625f, 0.046875f, 1.890625f, 1.41875f, 0.421875f),
        Box(1.515625f, 0.965625f, 0.109375f, 1.890625f, 1.04375f, 0.484375f),
        Box(0.953125f, 0.965625f, 0.109375f, 1.328125f, 1.04375f, 0.484375f),
        Box(0.3f, 0.965625f, 0.109375f, 0.675f, 1.04375f, 0.484375f),
        Box(-0.328125f, 0.965625f, 0.109375f, 0.046875f, 1.04375f, 0.484375f),
        Box(-0.90625f, 0.965625f, 0.109375f, -0.53125f, 1.04375f, 0.484375f),
        Box(-0.90625f, 0.546875f, 0.234375f, -0.53125f, 0.625f, 0.609375f),
        Box(-0.328125f, 0.546875f, 0.234375f, 0.046875f, 0.625f, 0.609375f),
        Box(0.3f, 0.546875f, 0.234375f, 0.675f, 0.625f, 0.609375f),
        Box(0.953125f, 0.546875f, 0.234375f, 1.328125f, 0.625f, 0.609375f),
        Box(1.515625f, 0.546875f, 0.234375f, 1.890625f, 0.625f, 0.609375f),
        Box(1.515625f, 0.109375f, 0.421875f, 1.890625f, 0.1875f, 0.796875f),
        Box(0.953125f, 0.109375f, 0.421875f, 1.328125f, 0.1875f, 0.796875f),
        Box(0.3f, 0.109375f, 0.421875f, 0.675f, 0.1875f, 0.796875f),
        Box(-0.328125f, 0.109375f, 0.421875f, 0.046875f, 0.1875f, 0.796875f),
        Box(-0.90625f, 0.109375f, 0.421875f, -0.53125f, 0.1875f, 0.796875f)
    };
    /// <summary>
    /// One box covering x -1..2, y 0..2, z 0..1, so it reaches into the neighbouring spaces the
    /// rack occupies.
    /// </summary>
    private static readonly Cuboidf[] NorthCollisionBoxes =
    {
        Box(-1f, 0f, 0f, 2f, 2f, 1f)
    };
    /// <summary>
    /// Stays null on the server, where OnLoaded returns before building it.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets the placed block's interaction be tried before the held item's.
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        ItemStack[] preview = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "mushroombaskets",
            preview,
            StorageInteractionHelpKinds.AddAndTake);
    }

    /// <summary>
    /// Partial selection gives the selection its SelectionBoxIndex, which ResolveBasketIndex reads
    /// first.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // EndVariant is the last part of the block code, such as "east"; null or an unknown value
        // falls back to north in TransformBox.
        return GetSelectionBoxesForFacing(Code?.EndVariant());
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetCollisionBoxesForFacing(Code?.EndVariant());
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        // Called for the multiblock's other positions; the facing boxes are shifted by that part's
        // offset.
        return BlockBoxUtil.OffsetBoxes(GetSelectionBoxesForFacing(Code?.EndVariant()), offset);
    }

    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(GetCollisionBoxesForFacing(Code?.EndVariant()), offset);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // Basket add/take help is shown ahead of the base block's help.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        BlockEntityMushroomBaskets be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityMushroomBaskets;
        if (be == null)
        {
            // Only the server creates a missing block entity; it is marked dirty so clients
            // receive it.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityMushroomBaskets), blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityMushroomBaskets;
            }

            // Still no entity, as on the client: the interaction is consumed but does nothing.
            if (be == null)
            {
                return true;
            }
        }

        int basketIndex = ResolveBasketIndex(blockSel);
        // A miss or an out-of-range index still returns true, so nothing else acts on the click.
        if (basketIndex < 0 || basketIndex >= BasketCount)
        {
            return true;
        }

        // May be null when the player has no inventory manager.
        ItemSlot slot = player.InventoryManager?.ActiveHotbarSlot;
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            slot,
            stack => be.CanAcceptIntoBasket(stack, basketIndex),
            (victim, quantity) => be.TryPut(victim, basketIndex, quantity),
            quantity => be.TryTake(player, basketIndex, quantity),
            () => be.GetTakeStackSize(basketIndex));
    }

    internal static Cuboidf GetBasketBox(int basketIndex)
    {
        // Out-of-range indexes clamp to the ends, e.g. -3 gives basket 0 and 25 gives basket 19.
        // The clone keeps callers from changing the shared static box.
        return BasketBoxes[GameMath.Clamp(basketIndex, 0, BasketBoxes.Length - 1)].Clone();
    }

    internal static Cuboidf GetBasketBoxForFacing(int basketIndex, string facing)
    {
        return TransformBox(BasketBoxes[GameMath.Clamp(basketIndex, 0, BasketBoxes.Length - 1)], facing);
    }

    internal static Cuboidf[] GetSelectionBoxesForFacing(string facing)
    {
        return TransformBoxes(BasketBoxes, facing);
    }

    private static Cuboidf[] GetCollisionBoxesForFacing(string facing)
    {
        return TransformBoxes(NorthCollisionBoxes, facing);
    }

    private int ResolveBasketIndex(BlockSelection blockSel)
    {
        // The engine's selection box index is trusted when it names a basket; otherwise the hit
        // point is tested against each box.
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < BasketCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        float x = (float)blockSel.HitPosition.X;
        float y = (float)blockSel.HitPosition.Y;
        float z = (float)blockSel.HitPosition.Z;
        // The boxes are rotated for the current facing, so they match the frame of the hit
        // position.
        Cuboidf[] boxes = GetSelectionBoxesForFacing(Code?.EndVariant());
        for (int i = 0; i < boxes.Length; i++)
        {
            Cuboidf box = boxes[i];
            // Bounds are inclusive, so a point on a shared edge goes to the lower index, the first
            // match.
            if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }

    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        List<ItemStack> stacks = new();
        // Each item and block is wrapped in a one-unit stack and tested with the block entity's
        // acceptance rule.
        foreach (CollectibleObject collectible in api.World.Collectibles)
        {
            ItemStack stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (stack == null || !BlockEntityMushroomBaskets.IsAcceptedMushroom(stack))
            {
                continue;
            }

            stacks.Add(stack);

            // Stops at 40 stacks.
            if (stacks.Count >= 40)
            {
                // Enough preview entries to cover player-facing intent without enumerating all mushrooms.
                break;
            }
        }

        return stacks.ToArray();
    }

    private static Cuboidf[] TransformBoxes(Cuboidf[] northBoxes, string facing)
    {
        Cuboidf[] boxes = new Cuboidf[northBoxes.Length];
        for (int i = 0; i < northBoxes.Length; i++)
        {
            boxes[i] = TransformBox(northBoxes[i], facing);
        }

        return boxes;
    }

    /// <summary>
    /// Rotates a north box within the block's 0..1 footprint, keeping y. Example for east with
    /// basket 0 (x -0.90625..-0.53125, z 0.046875..0.421875): new x is 1-0.421875..1-0.046875 =
    /// 0.578125..0.953125 and new z is -0.90625..-0.53125. Any facing not listed, including null,
    /// returns a clone of the north box.
    /// </summary>
    private static Cuboidf TransformBox(Cuboidf northBox, string facing)
    {
        return facing switch
        {
            "east" => Box(1f - northBox.Z2, northBox.Y1, northBox.X1, 1f - northBox.Z1, northBox.Y2, northBox.X2),
            "south" => Box(1f - northBox.X2, northBox.Y1, 1f - northBox.Z2, 1f - northBox.X1, northBox.Y2, 1f - northBox.Z1),
            "west" => Box(northBox.Z1, northBox.Y1, 1f - northBox.X2, northBox.Z2, northBox.Y2, 1f - northBox.X1),
            _ => northBox.Clone()
        };
    }

    /// <summary>
    /// Sorts each axis pair so X1&lt;=X2, Y1&lt;=Y2 and Z1&lt;=Z2, whatever order the corners are
    /// given in.
    /// </summary>
    private static Cuboidf Box(float x1, float y1, float z1, float x2, float y2, float z2)
    {
        return new Cuboidf(
            Math.Min(x1, x2),
            Math.Min(y1, y2),
            Math.Min(z1, z2),
            Math.Max(x1, x2),
            Math.Max(y1, y2),
            Math.Max(z1, z2));
    }
}
