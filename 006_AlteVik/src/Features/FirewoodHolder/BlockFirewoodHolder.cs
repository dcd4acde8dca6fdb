/*
 * Implements a multiblock holder whose boxes span two blocks in X and Z. Selection always uses a
 * fixed 2×2×2 envelope. Collision adds the block entity's content boxes to a one-high base once
 * something is stored. Every box set is rotated by quarter turns chosen from the block code's end
 * variant. The multiblock methods return the same boxes shifted by the part's offset. Interaction
 * ensures a block entity exists, creating one on the server if needed, then delegates add and take
 * to StorageInteractionUtil with the entity's callbacks. Help text is built only on the client.
 */
using AlteVik.Shared.Util;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.FirewoodHolder;

public sealed class BlockFirewoodHolder : Block, IMultiBlockColSelBoxes
{
    /// <summary>
    /// Shared static arrays; RotateBoxes always returns fresh boxes, so callers never receive these
    /// instances.
    /// </summary>
    private static readonly Cuboidf[] HolderCollisionBoxes =
    {
        BlockBoxUtil.Box(0f, 0f, 0f, 2f, 1f, 2f)
    };

    private static readonly Cuboidf[] SelectionEnvelope =
    {
        BlockBoxUtil.Box(0f, 0f, 0f, 2f, 2f, 2f)
    };

    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets the placed holder handle interaction ahead of the held item.
        PlacedPriorityInteract = true;

        // Interaction help is only built on the client, so interactions stays null on the server.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        var acceptedStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(api, this, "firewoodholder", acceptedStacks, StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        // Falls back to the base help when nothing was built.
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        return ArrayExtensions.Append(interactions, base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return RotateBoxes(SelectionEnvelope, GetQuarterTurnsClockwise());
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var be = blockAccessor.GetBlockEntity(pos) as BlockEntityFirewoodHolder;
        return RotateBoxes(GetCollisionBoxesForState(be), GetQuarterTurnsClockwise());
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(RotateBoxes(SelectionEnvelope, GetQuarterTurnsClockwise()), offset);
    }

    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        // Collision depends on stored contents, so the entity is read at the block position
        // shifted by the offset.
        BlockPos placementPosition = pos.AddCopy(offset);
        var be = blockAccessor.GetBlockEntity(placementPosition) as BlockEntityFirewoodHolder;
        var rotatedBoxes = RotateBoxes(GetCollisionBoxesForState(be), GetQuarterTurnsClockwise());
        return BlockBoxUtil.OffsetBoxes(rotatedBoxes, offset);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        // Without a selection there is nothing to interact with.
        if (blockSel == null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityFirewoodHolder;
        if (be == null)
        {
            // Only the server spawns a missing entity; if it is still missing the interaction is
            // claimed with true so nothing else handles it.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityFirewoodHolder", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityFirewoodHolder;
            }

            if (be == null)
            {
                return true;
            }
        }

        var slot = player.InventoryManager?.ActiveHotbarSlot;
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            slot,
            be.CanAccept,
            (slot, quantity) => be.TryPut(slot, quantity),
            quantity => be.TryTake(player, quantity),
            be.GetTakeStackSize);
    }

    /// <summary>
    /// Takes items only, one of each, in World.Collectibles order, stopping at 20 stacks.
    /// </summary>
    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            if (collectible is not Item item)
            {
                continue;
            }

            var stack = new ItemStack(item, 1);
            if (!BlockEntityFirewoodHolder.IsAcceptedContent(stack))
            {
                continue;
            }

            stacks.Add(stack);
            if (stacks.Count >= 20)
            {
                break;
            }
        }

        return stacks.ToArray();
    }

    private static Cuboidf[] RotateBoxes(Cuboidf[] source, int quarterTurnsClockwise)
    {
        // Normalises negative turns: -1 becomes 3.
        var quarterTurns = ((quarterTurnsClockwise % 4) + 4) % 4;
        if (quarterTurns == 0)
        {
            // Zero turns still clones every box.
            var copy = new Cuboidf[source.Length];
            for (var i = 0; i < source.Length; i++)
            {
                copy[i] = source[i].Clone();
            }

            return copy;
        }

        var rotated = new Cuboidf[source.Length];
        for (var index = 0; index < source.Length; index++)
        {
            var box = source[index];
            // Each turn maps X to Z and Z to 1 minus X; a box spanning X 0 to 2 and Z 0 to 2
            // becomes X 0 to 2 and Z -1 to 1 after one turn.
            for (var turn = 0; turn < quarterTurns; turn++)
            {
                var minX = box.Z1;
                var maxX = box.Z2;
                var minZ = 1f - box.X2;
                var maxZ = 1f - box.X1;
                box = BlockBoxUtil.Box(minX, box.Y1, minZ, maxX, box.Y2, maxZ);
            }

            rotated[index] = box;
        }

        return rotated;
    }

    private int GetQuarterTurnsClockwise()
    {
        // Variants other than east, south or west, including none, give zero turns.
        var variant = Code.EndVariant();
        return variant switch
        {
            "east" => 3,
            "south" => 2,
            "west" => 1,
            _ => 0
        };
    }

    private static Cuboidf[] GetCollisionBoxesForState(BlockEntityFirewoodHolder be)
    {
        // No entity or no stored contents leaves only the base box.
        if (be == null || !be.HasStoredContents())
        {
            return HolderCollisionBoxes;
        }

        var contentBoxes = be.GetContentCollisionBoxes();
        if (contentBoxes.Length == 0)
        {
            return HolderCollisionBoxes;
        }

        // Base boxes come first, followed by the content boxes.
        var combined = new Cuboidf[HolderCollisionBoxes.Length + contentBoxes.Length];
        for (var i = 0; i < HolderCollisionBoxes.Length; i++)
        {
            combined[i] = HolderCollisionBoxes[i];
        }

        for (var i = 0; i < contentBoxes.Length; i++)
        {
            combined[HolderCollisionBoxes.Length + i] = contentBoxes[i];
        }

        return combined;
    }
}
