/*
 * Defines a wall-mounted jar block whose face is split into per-jar selection boxes, five per row,
 * with the row count read from the block's "powderJarRows" attribute (at least 1). An interaction
 * first resolves which box was hit, then passes add and take requests for that slot to the
 * BlockEntityPowderJar. If the block entity is missing, the server creates it instead. Every box
 * is laid out for north and then rotated to the facing named by the last part of the block code.
 * Placement needs a horizontal face, no liquid at the target, and a support block that allows
 * attachment.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace AlteVik.Features.PowderJar;

public sealed class BlockPowderJar : Block
{
    /// <summary>
    /// Only set on the client in OnLoaded, so it stays null on the server.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets interaction with the placed jar take priority over using the held item.
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        // Preview stacks are only needed for client help text, so the world scan is skipped on the
        // server.
        ItemStack[] acceptedStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "powderjar",
            acceptedStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // The jar's own add and take hints come first, followed by the base block's help.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        int rowCount = Math.Max(1, Attributes?["powderJarRows"].AsInt(1) ?? 1);
        return GetBoxesForFacing(rowCount);
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        int rowCount = Math.Max(1, Attributes?["powderJarRows"].AsInt(1) ?? 1);
        // The box has full width and half depth against the back wall, and is a full block high
        // only when there is more than one row.
        Cuboidf[] collisionBoxes =
        {
            Box(0f, 0f, 0f, 1f, rowCount > 1 ? 1f : 0.5f, 0.5f)
        };

        return Code.EndVariant() switch
        {
            "east" => RotateBoxes(collisionBoxes, 1),
            "south" => RotateBoxes(collisionBoxes, 2),
            "west" => RotateBoxes(collisionBoxes, 3),
            _ => collisionBoxes
        };
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // A missing block entity is recreated on the server and the click is consumed. The jar is
        // usable from the next interaction.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityPowderJar be)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity(EntityClass, blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }
            return true;
        }

        int slotIndex = ResolveSlotIndex(blockSel);
        // A box that exists in the layout but is past VisibleJarCount is treated as empty space.
        // The interaction is still consumed.
        if (slotIndex < 0 || slotIndex >= be.VisibleJarCount)
        {
            return true;
        }

        var hotbarSlot = player.InventoryManager?.ActiveHotbarSlot;
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            hotbarSlot,
            CanAcceptClient,
            (slot, quantity) => be.TryPut(slot, slotIndex, quantity),
            quantity => be.TryTake(player, slotIndex, quantity),
            () => be.GetTakeStackSize(slotIndex));
    }

    public override bool TryPlaceBlock(
        IWorldAccessor world,
        IPlayer byPlayer,
        ItemStack itemstack,
        BlockSelection blockSel,
        ref string failureCode)
    {
        // A null or vertical face is rejected, so the jar only mounts on walls.
        if (blockSel == null || blockSel.Face == null || !blockSel.Face.IsHorizontal)
        {
            failureCode = "requiresolidground";
            return false;
        }

        BlockPos pos = blockSel.Position;
        Block currentBlock = world.BlockAccessor.GetBlock(pos, BlockLayersAccess.Fluid);
        if (currentBlock != null && currentBlock.BlockId != 0 && currentBlock.IsLiquid())
        {
            failureCode = "notreplaceable";
            return false;
        }

        // The support is the block the clicked face belongs to, behind the new position.
        BlockPos support = pos.AddCopy(blockSel.Face.Opposite);
        if (world.BlockAccessor.GetMostSolidBlock(support).CanAttachBlockAt(
                world.BlockAccessor,
                this,
                support,
                blockSel.Face,
                null) == false)
        {
            failureCode = "requiresolidground";
            return false;
        }

        return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
    }

    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        // Non-item collectibles are skipped. The list stops at 48 entries to limit the help
        // preview.
        foreach (var collectible in api.World.Collectibles)
        {
            if (collectible is not Item item)
            {
                continue;
            }

            var stack = new ItemStack(item, 1);
            if (!BlockEntityPowderJar.IsAcceptedContent(stack))
            {
                continue;
            }

            stacks.Add(stack);
            if (stacks.Count >= 48)
            {
                break;
            }
        }

        return stacks.ToArray();
    }

    private int ResolveSlotIndex(BlockSelection blockSel)
    {
        // A selection box index is trusted only when it is below rows × 5. For example, two rows
        // accept indices 0 to 9, and anything else falls back to the hit position test.
        if (blockSel.SelectionBoxIndex >= 0)
        {
            int rowCount = Math.Max(1, Attributes?["powderJarRows"].AsInt(1) ?? 1);
            int rawSlotCount = rowCount * 5;
            if (blockSel.SelectionBoxIndex < rawSlotCount)
            {
                return blockSel.SelectionBoxIndex;
            }
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        int rowCountForFacing = Math.Max(1, Attributes?["powderJarRows"].AsInt(1) ?? 1);
        Cuboidf[] boxes = GetBoxesForFacing(rowCountForFacing);
        float hitX = (float)blockSel.HitPosition.X;
        float hitY = (float)blockSel.HitPosition.Y;
        float hitZ = (float)blockSel.HitPosition.Z;

        // Bounds are inclusive, so a hit on an edge shared by two boxes goes to the lower index.
        for (int i = 0; i < boxes.Length; i++)
        {
            Cuboidf box = boxes[i];
            if (hitX < box.X1 || hitX > box.X2 ||
                hitY < box.Y1 || hitY > box.Y2 ||
                hitZ < box.Z1 || hitZ > box.Z2)
            {
                continue;
            }

            return i;
        }

        return -1;
    }

    private Cuboidf[] GetBoxesForFacing(int rowCount)
    {
        Cuboidf[] northBoxes = PowderJarLayout.GetNorthSelectionBoxes(rowCount);
        return Code.EndVariant() switch
        {
            "east" => RotateBoxes(northBoxes, 1),
            "south" => RotateBoxes(northBoxes, 2),
            "west" => RotateBoxes(northBoxes, 3),
            _ => northBoxes
        };
    }

    /// <summary>
    /// Min and max are reordered so rotated boxes keep X1 ≤ X2 and Z1 ≤ Z2.
    /// </summary>
    private static Cuboidf Box(float x1, float y1, float z1, float x2, float y2, float z2)
    {
        return new Cuboidf(
            Math.Min(x1, x2), Math.Min(y1, y2), Math.Min(z1, z2),
            Math.Max(x1, x2), Math.Max(y1, y2), Math.Max(z1, z2));
    }

    private static Cuboidf[] RotateBoxes(Cuboidf[] source, int quarterTurnsClockwise)
    {
        // Normalises to 0 to 3 turns, including negative input. For example, 5 becomes 1 and -1
        // becomes 3.
        int quarterTurns = ((quarterTurnsClockwise % 4) + 4) % 4;
        var rotated = new Cuboidf[source.Length];

        for (int i = 0; i < source.Length; i++)
        {
            Cuboidf box = source[i];
            for (int step = 0; step < quarterTurns; step++)
            {
                // Each quarter turn maps (x, z) to (1 − z, x). For example, the north collision
                // box spans x 0 to 1 and z 0 to 0.5. One turn gives x 0.5 to 1 and z 0 to 1, which
                // is the east wall.
                float nx1 = 1f - box.Z2;
                float nx2 = 1f - box.Z1;
                float nz1 = box.X1;
                float nz2 = box.X2;
                box = Box(nx1, box.Y1, nz1, nx2, box.Y2, nz2);
            }

            rotated[i] = box;
        }

        return rotated;
    }

    private static bool CanAcceptClient(ItemStack stack)
    {
        // Uses the same predicate that filters the preview stacks, so the help hints and the
        // accepted items agree.
        return BlockEntityPowderJar.IsAcceptedContent(stack);
    }
}
