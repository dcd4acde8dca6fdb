/*
 * Defines a four-shelf bakery display ladder block whose shelves are separate selection boxes, so
 * a player can click one shelf at a time. The shelf shapes are authored once for north facing and
 * rotated to the block's facing variant. These rotated boxes are used both for hit tests and for
 * the selection outline. A click is turned into a shelf index, and the add or take is then passed
 * to the block entity through the shared storage helper. The help text and its preview stacks are
 * built only on the client.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace AlteVik.Features.BakeryDisplayLadder;

public sealed class BlockBakeryDisplayLadder : Block
{
    public const int ShelfCount = 4;

    private WorldInteraction[]? interactions;

    /// <summary>
    /// Shelf boxes in block-local 0..1 coordinates for the north variant, ordered bottom (index 0)
    /// to top (index 3). The index here is the shelf index used by the block entity.
    /// </summary>
    internal static readonly Cuboidf[] NorthShelfBoxes =
    {
        Box(0.090625f, 0.103f, 0.06875f, 0.909375f, 0.21875f, 0.7875f),
        Box(0.090625f, 0.347f, 0.06875f, 0.909375f, 0.475f, 0.65625f),
        Box(0.090625f, 0.534375f, 0.06875f, 0.909375f, 0.718f, 0.56875f),
        Box(0.090625f, 0.784375f, 0.046f, 0.909375f, 0.974f, 0.467f)
    };

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Set before the side check so both server and client give the placed ladder's interaction
        // priority.
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        // Preview stacks that are missing from the loaded game are skipped, so this array may be
        // empty.
        ItemStack[] previewStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "bakery ladder",
            previewStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // The facing is the last variant part of the block code. An unrecognised value falls back
        // to the north boxes.
        return GetSelectionBoxesForFacing(Code.EndVariant());
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        // Only the client fills interactions in OnLoaded, so elsewhere only the base help is
        // returned.
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        BlockEntityBakeryDisplayLadder? be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBakeryDisplayLadder;
        if (be == null)
        {
            // Only the server creates a missing block entity. On the client the lookup stays null
            // and the click is reported as handled without acting.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityBakeryDisplayLadder", blockSel.Position, null);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBakeryDisplayLadder;
            }

            if (be == null)
            {
                return true;
            }
        }

        int shelfIndex = ResolveShelfIndex(blockSel);
        // A click that hits no shelf still returns true, so it counts as handled and is not passed
        // on.
        if (shelfIndex < 0 || shelfIndex >= ShelfCount)
        {
            return true;
        }

        ItemSlot? heldSlot = player.InventoryManager?.ActiveHotbarSlot;
        // The lambdas capture shelfIndex and the block entity, so the helper decides between add
        // and take while every check and transfer stays bound to the clicked shelf.
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            heldSlot,
            stack => be.CanAcceptOnShelf(stack, shelfIndex),
            (slot, quantity) => be.TryPut(slot, shelfIndex, quantity),
            quantity => be.TryTake(player, shelfIndex, quantity),
            () => be.GetTakeStackSize(shelfIndex));
    }

    internal static Cuboidf[] GetSelectionBoxesForFacing(string facing)
    {
        Cuboidf[] boxes = new Cuboidf[ShelfCount];
        for (int index = 0; index < ShelfCount; index++)
        {
            boxes[index] = GetShelfBoxForFacing(index, facing);
        }

        return boxes;
    }

    internal static Cuboidf GetShelfBoxForFacing(int shelfIndex, string facing)
    {
        return TransformBox(NorthShelfBoxes[shelfIndex], facing);
    }

    /// <summary>
    /// Shelves 0 and 1 hold 8, and shelves 2 and 3 hold 4. Any index of 2 or more, even one out of
    /// range, gets 4.
    /// </summary>
    internal static int GetShelfCapacity(int shelfIndex)
    {
        return shelfIndex >= 2 ? 4 : 8;
    }

    private int ResolveShelfIndex(BlockSelection blockSel)
    {
        // A partial-selection box index is trusted first because it matches the boxes returned by
        // GetSelectionBoxes one to one.
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < ShelfCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        Cuboidf[] boxes = GetSelectionBoxesForFacing(Code.EndVariant());
        float x = (float)blockSel.HitPosition.X;
        float y = (float)blockSel.HitPosition.Y;
        float z = (float)blockSel.HitPosition.Z;
        // Fallback hit test with inclusive bounds. Where boxes touch, the lower shelf index wins
        // because the loop returns on the first match.
        for (int index = 0; index < boxes.Length; index++)
        {
            Cuboidf box = boxes[index];
            if (x >= box.X1 && x <= box.X2 &&
                y >= box.Y1 && y <= box.Y2 &&
                z >= box.Z1 && z <= box.Z2)
            {
                return index;
            }
        }

        return -1;
    }

    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        List<ItemStack> stacks = new();
        Item? bread = api.World.GetItem(new AssetLocation("game", "bread-spelt-perfect"));
        if (bread != null)
        {
            stacks.Add(new ItemStack(bread, 1));
        }

        Block? pie = api.World.GetBlock(new AssetLocation("game", "pie-perfect"));
        if (pie != null)
        {
            ItemStack pieStack = new(pie, 1);
            // The attributes make the preview show a single-size pie at a quarter serving that is
            // not marked bakeable.
            pieStack.Attributes.SetInt("pieSize", 1);
            pieStack.Attributes.SetFloat("quantityServings", 0.25f);
            pieStack.Attributes.SetBool("bakeable", false);
            stacks.Add(pieStack);
        }

        return stacks.ToArray();
    }

    private static Cuboidf TransformBox(Cuboidf northBox, string facing)
    {
        // Each case is a quarter turn about the block centre on the Y axis. For example, the
        // bottom shelf's north Z range 0.06875..0.7875 becomes the east X range 0.2125..0.93125,
        // and its X range 0.090625..0.909375 becomes Z. Heights are never changed.
        return facing switch
        {
            "east" => Box(1f - northBox.Z2, northBox.Y1, northBox.X1, 1f - northBox.Z1, northBox.Y2, northBox.X2),
            "south" => Box(1f - northBox.X2, northBox.Y1, 1f - northBox.Z2, 1f - northBox.X1, northBox.Y2, 1f - northBox.Z1),
            "west" => Box(northBox.Z1, northBox.Y1, 1f - northBox.X2, northBox.Z2, northBox.Y2, 1f - northBox.X1),
            _ => northBox.Clone()
        };
    }

    private static Cuboidf Box(
        float x1,
        float y1,
        float z1,
        float x2,
        float y2,
        float z2)
    {
        // The min/max pairing gives a valid cuboid even when a caller passes the corners in any
        // order.
        return new Cuboidf(
            Math.Min(x1, x2),
            Math.Min(y1, y2),
            Math.Min(z1, z2),
            Math.Max(x1, x2),
            Math.Max(y1, y2),
            Math.Max(z1, z2));
    }
}
