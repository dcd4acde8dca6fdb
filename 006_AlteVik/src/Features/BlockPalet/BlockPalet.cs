/*
 * Defines the pallet block, which covers two blocks on each axis and lets BlockEntityPalet hold
 * the contents. Selection always covers the whole 2×2×2 space. Collision is a thin floor slab,
 * plus a content box from the entity when blocks are stored. Both are turned by quarter turns
 * taken from the code's last variant. Interaction makes sure an entity exists on the server, then
 * hands add and take to StorageInteractionUtil with the entity's own methods.
 */
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.BlockPalet;

public sealed class BlockPalet : Block, IMultiBlockColSelBoxes
{
    public const int MaxStoredBlocks = 700;
    public const int BlocksPerVisibleStep = 50;
    /// <summary>
    /// Also caps how many placements GetVisiblePlacements keeps.
    /// </summary>
    public const int MaxVisibleBlocks = 14;
    private static readonly Cuboidf[] PaletSelectionBoxes =
    {
        BlockBoxUtil.Box(0f, 0f, 0f, 2f, 2f, 2f)
    };
    private static readonly Cuboidf[] PaletCollisionBoxes =
    {
        BlockBoxUtil.Box(0f, 0f, 0f, 2f, 0.125f, 2f)
    };

    private WorldInteraction[]? interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets the placed pallet handle interaction before the held item's own use.
        PlacedPriorityInteract = true;

        // Help interactions are only needed on the client, so the server skips building previews.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        ItemStack[] acceptedPreviewStacks = BuildAcceptedPreviewStacks(api);
        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "blockpalet",
            acceptedPreviewStacks,
            StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // Pallet actions are listed before the base help.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return RotateBoxes(PaletSelectionBoxes, GetQuarterTurnsClockwise());
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return RotateBoxes(GetCollisionBoxesForState(blockAccessor.GetBlockEntity(pos) as BlockEntityPalet), GetQuarterTurnsClockwise());
    }

    public Cuboidf[]? MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        BlockPos absolutePos = pos.AddCopy(offset);
        // The entity is read at the offset position, and the boxes are turned and then shifted by
        // the offset.
        return BlockBoxUtil.OffsetBoxes(RotateBoxes(GetCollisionBoxesForState(blockAccessor.GetBlockEntity(absolutePos) as BlockEntityPalet), GetQuarterTurnsClockwise()), offset);
    }

    public Cuboidf[]? MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(RotateBoxes(PaletSelectionBoxes, GetQuarterTurnsClockwise()), offset);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection? blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // A pallet with no entity gets one spawned on the server; the client just reports the
        // interaction as handled.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityPalet be)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityPalet", blockSel.Position, null);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityPalet;
                if (be == null)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }

        ItemSlot? activeSlot = player.InventoryManager?.ActiveHotbarSlot;
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            activeSlot,
            be.CanAccept,
            (slot, quantity) => be.TryPut(slot, quantity),
            quantity => be.TryTake(player, quantity),
            be.GetTakeStackSize);
    }

    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        List<ItemStack> accepted = new();
        foreach (CollectibleObject collectible in api.World.Collectibles)
        {
            if (collectible is not Block block)
            {
                continue;
            }

            ItemStack candidate = new(block);
            if (!BlockEntityPalet.IsAcceptedContent(candidate))
            {
                continue;
            }

            accepted.Add(candidate);
            // Stops after 20 previews rather than scanning every collectible.
            if (accepted.Count >= 20)
            {
                break;
            }
        }

        return accepted.ToArray();
    }

    private static Cuboidf[] GetCollisionBoxesForState(BlockEntityPalet? be)
    {
        if (be == null || !be.HasStoredContents())
        {
            return PaletCollisionBoxes;
        }

        Cuboidf contentBox = be.GetContentCollisionBox();
        // The floor slab stays and the content box is added, so there are two boxes while blocks
        // are stored.
        return new[] { PaletCollisionBoxes[0], contentBox };
    }

    private static Cuboidf[] RotateBoxes(Cuboidf[] source, int quarterTurnsClockwise)
    {
        // Brings any count into 0–3, for example −1 becomes 3.
        int steps = (quarterTurnsClockwise % 4 + 4) % 4;
        if (steps == 0)
        {
            // With no turn it still returns a new array of clones, so callers never receive the
            // static box arrays.
            Cuboidf[] clone = new Cuboidf[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                clone[i] = source[i].Clone();
            }

            return clone;
        }

        Cuboidf[] rotated = new Cuboidf[source.Length];
        for (int index = 0; index < source.Length; index++)
        {
            Cuboidf current = source[index];
            // Each quarter turn maps x to z and z to 1 − x, so the box (0, 0, 0)–(2, 0.125, 2)
            // turns once to x 0–2, z −1–1.
            for (int turn = 0; turn < steps; turn++)
            {
                float newX1 = current.Z1;
                float newX2 = current.Z2;
                float newZ1 = 1f - current.X2;
                float newZ2 = 1f - current.X1;
                current = BlockBoxUtil.Box(newX1, current.Y1, newZ1, newX2, current.Y2, newZ2);
            }

            rotated[index] = current;
        }

        return rotated;
    }

    private int GetQuarterTurnsClockwise()
    {
        // North and any unknown variant give no turn.
        return Code.EndVariant() switch
        {
            "east" => 3,
            "south" => 2,
            "west" => 1,
            _ => 0
        };
    }
}
