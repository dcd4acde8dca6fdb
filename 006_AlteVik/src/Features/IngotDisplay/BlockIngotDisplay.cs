/*
 * Runs a wall-mounted ingot display with six slots, turning a click's hit position into a slot by
 * testing six boxes rotated for the facing variant. A click first ensures the block entity exists,
 * then either toggles its lock or hands off to StorageInteractionUtil.HandleAddTake with
 * block-entity callbacks bound to that slot. Placement needs a horizontal face on a block that
 * accepts attachment.
 */
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace AlteVik.Features.IngotDisplay;

public sealed class BlockIngotDisplay : Block
{
    /// <summary>
    /// ResolveSlotIndex returns the index in this array as the slot, so reordering remaps slots:
    /// the upper row runs from high to low X (0 to 2), the lower row from low to high X (3 to 5).
    /// </summary>
    private static readonly Cuboidf[] NorthBoxes =
    {
        BlockBoxUtil.Box(11 / 16f, 8.3f / 16f, 0f, 15 / 16f, 15.7f / 16f, 3.5f / 16f),
        BlockBoxUtil.Box(6 / 16f, 8.3f / 16f, 0f, 10 / 16f, 15.7f / 16f, 3.5f / 16f),
        BlockBoxUtil.Box(1 / 16f, 8.3f / 16f, 0f, 5 / 16f, 15.7f / 16f, 3.5f / 16f),

        BlockBoxUtil.Box(1 / 16f, 0.3f / 16f, 0f, 5 / 16f, 8 / 16f, 3.5f / 16f),
        BlockBoxUtil.Box(6 / 16f, 0.3f / 16f, 0f, 10 / 16f, 8 / 16f, 3.5f / 16f),
        BlockBoxUtil.Box(11 / 16f, 0.3f / 16f, 0f, 15 / 16f, 8 / 16f, 3.5f / 16f)
    };

    private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
    private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
    private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);

    /// <summary>
    /// Built only on the client; it stays null on the server, where help falls back to base.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        interactions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(api, this, "ingotdisplay", null, StorageInteractionHelpKinds.AddAndTake);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        // Block-specific hints come before the base ones.
        return interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // With no entity, the server spawns one and marks it dirty; both sides return true, so
        // this click only creates the entity.
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntityIngotDisplay blockEntity)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityIngotDisplay", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            return true;
        }

        var activeHotbarSlot = player.InventoryManager?.ActiveHotbarSlot;
        int slotIndex = ResolveSlotIndex(blockSel);

        // With an empty hand, a hit slot and the take-all modifier held, the click toggles the
        // lock instead of taking.
        if (activeHotbarSlot != null && activeHotbarSlot.Empty && slotIndex >= 0 && StorageInteractionUtil.IsTakeAllModifier(player))
        {
            blockEntity.ToggleLock(player);
            return true;
        }

        if (slotIndex >= 0)
        {
            // Only ingot-like stacks are accepted; each callback captures slotIndex and acts on
            // the clicked slot.
            return StorageInteractionUtil.HandleAddTake(
                api,
                this,
                player,
                activeHotbarSlot,
                IsIngotLike,
                (slot, quantity) => blockEntity.TryPut(slot, slotIndex, quantity),
                quantity => blockEntity.TryTake(player, slotIndex, quantity),
                () => blockEntity.GetTakeStackSize(slotIndex));
        }

        // Clicks between boxes are still consumed without effect.
        return true;
    }

    public override bool TryPlaceBlock(IWorldAccessor world, IPlayer byPlayer, ItemStack itemstack, BlockSelection blockSel, ref string failureCode)
    {
        if (blockSel == null || blockSel.Face == null || !blockSel.Face.IsHorizontal)
        {
            failureCode = "requiresolidground";
            return false;
        }

        // The support is the neighbour behind the clicked face, the block being aimed at; it must
        // accept attachment on that face.
        BlockPos support = blockSel.Position.AddCopy(blockSel.Face.Opposite);
        if (!world.BlockAccessor.GetMostSolidBlock(support).CanAttachBlockAt(world.BlockAccessor, this, support, blockSel.Face))
        {
            failureCode = "requiresolidground";
            return false;
        }

        return base.TryPlaceBlock(world, byPlayer, itemstack, blockSel, ref failureCode);
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // Selection uses the collision shape, not the six slot boxes.
        return GetCollisionBoxes(blockAccessor, pos);
    }

    /// <summary>
    /// Returns the first box containing the hit, edges included, or -1. Facing north, hit (0.5,
    /// 0.25, 0.1) misses boxes 0 to 3 and falls in box 4 (X 0.375 to 0.625, Y up to 0.5), giving
    /// slot 4; X 0.34 lies between columns and gives -1.
    /// </summary>
    private int ResolveSlotIndex(BlockSelection blockSel)
    {
        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        var boxes = GetBoxesForFacing();
        float x = (float)blockSel.HitPosition.X;
        float y = (float)blockSel.HitPosition.Y;
        float z = (float)blockSel.HitPosition.Z;

        for (int i = 0; i < boxes.Length; i++)
        {
            var box = boxes[i];
            if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }

    private Cuboidf[] GetBoxesForFacing()
    {
        return Code.EndVariant() switch
        {
            "east" => EastBoxes,
            "south" => SouthBoxes,
            "west" => WestBoxes,
            _ => NorthBoxes
        };
    }

    private static bool IsIngotLike(ItemStack stack)
    {
        // A null stack, collectible or code gives false; otherwise the path must start with ingot-
        // or preparedingot-, in any case.
        string path = stack?.Collectible?.Code?.Path;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        return path.StartsWith("ingot-", System.StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("preparedingot-", System.StringComparison.OrdinalIgnoreCase);
    }
}
