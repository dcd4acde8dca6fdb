/*
 * Makes the placed display block react to clicks: it adds the held tool to the first acceptable
 * open slot, or takes the filled slot nearest the hit point. Nine slot hit boxes are laid out for
 * the north facing and rotated for the other three. Their order matches the block entity's slot
 * indices, which is how a hit point becomes a slot. Selection uses a single panel box per facing,
 * so slot picking depends only on the hit position. If no block entity exists at the clicked spot,
 * the server spawns one and the click is used up.
 */
using System;
using AlteVik.Shared.Util;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Client;
using Vintagestory.API.Util;

namespace AlteVik.Features.MetalToolDisplay;

public sealed class BlockMetalToolDisplay : Block
{
    /// <summary>
    /// Box i belongs to slot i, and ResolveSlotIndex reads at most the first SlotCount boxes.
    /// </summary>
    private static readonly Cuboidf[] NorthBoxes = new[]
    {
        BlockBoxUtil.Box(0.7175f, 0.53f, 0.0625f, 0.9375f, 0.21249998f, 0.125f),
        BlockBoxUtil.Box(-0.0625f, 0.98f, 0.0625f, 1.125f, 0.905f, 0.1875f),
        BlockBoxUtil.Box(0.0925f, 0.53f, 0.0625f, 0.3125f, 0.21249998f, 0.125f),
        BlockBoxUtil.Box(0.03f, 0.7175f, 0.0625f, 0.25f, 0.55f, 0.125f),
        BlockBoxUtil.Box(0.405f, 0.3425f, 0.0625f, 0.5625f, -0.0375f, 0.125f),
        BlockBoxUtil.Box(0.3125f, 0.85125f, 0.0625f, 0.6875f, 0.9f, 0.125f),
        BlockBoxUtil.Box(0.28f, 0.8512f, 0.0625f, 0.75f, 0.5875f, 0.125f),
        BlockBoxUtil.Box(0.8425f, 0.7262f, 0.0625f, 1f, 0.525f, 0.125f),
        BlockBoxUtil.Box(0.405f, 0.53f, 0.0625f, 0.5625f, 0.3375f, 0.125f)
    };

    /// <summary>
    /// These are computed once from the north set, so any change to NorthBoxes carries over to
    /// every facing.
    /// </summary>
    private static readonly Cuboidf[] SouthBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 2);
    private static readonly Cuboidf[] EastBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 1);
    private static readonly Cuboidf[] WestBoxes = BlockBoxUtil.RotateBoxes(NorthBoxes, 3);
    /// <summary>
    /// A single box covering the face to a depth of 0.1875, used as the selection shape so the
    /// display is targeted as one piece.
    /// </summary>
    private static readonly Cuboidf[] NorthSingleBox = new[] { BlockBoxUtil.Box(0f, 0f, 0f, 1f, 1f, 0.1875f) };
    private static readonly Cuboidf[] SouthSingleBox = BlockBoxUtil.RotateBoxes(NorthSingleBox, 2);
    private static readonly Cuboidf[] EastSingleBox = BlockBoxUtil.RotateBoxes(NorthSingleBox, 1);
    private static readonly Cuboidf[] WestSingleBox = BlockBoxUtil.RotateBoxes(NorthSingleBox, 3);
    /// <summary>
    /// Built only on the client and stays null on the server, where the interaction help falls back
    /// to the base list.
    /// </summary>
    private WorldInteraction[] interactions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Makes interaction with the placed block take priority over the held item's own use.
        this.PlacedPriorityInteract = true;
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        this.interactions = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(api, this, "tooldisplay", null);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (this.interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        return this.interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityMetalToolDisplay;
        if (be == null)
        {
            // With no block entity present, the server spawns one and marks it dirty so it syncs.
            // Both sides return true, so this click neither adds nor takes anything.
            if (this.api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityMetalToolDisplay", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            return true;
        }

        ItemSlot active = player.InventoryManager?.ActiveHotbarSlot;
        // The helper gets three things: a check for whether the held stack fits any open slot, an
        // add action that fills the first acceptable slot, and a take action that finds the slot
        // from the hit point.
        return StorageInteractionUtil.HandleSimpleAddTake(
            this.api,
            this,
            player,
            active,
            stack => CanAcceptAnyOpenSlot(be, stack),
            slot => be.TryPutAuto(slot, player),
            () =>
            {
                int slotIndex = this.ResolveSlotIndex(blockSel, be);
                // A miss returns -1 and takes nothing.
                if (slotIndex >= 0 && slotIndex < BlockEntityMetalToolDisplay.SlotCount)
                {
                    be.TryTake(player, slotIndex);
                }
            });
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return this.GetSingleBoxForFacing();
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return base.GetCollisionBoxes(blockAccessor, pos);
    }

    /// <summary>
    /// Picks the filled slot whose box lies closest to the hit position; empty slots are skipped
    /// only when a block entity is passed. The winner counts only within 0.17 blocks. For example,
    /// if slot 3's box is 0.1 away and every other filled box is 0.2 away, the result is 3; if
    /// every box is 0.18 away, the result is -1.
    /// </summary>
    private int ResolveSlotIndex(BlockSelection blockSel, BlockEntityMetalToolDisplay be = null)
    {
        if (blockSel?.HitPosition == null)
        {
            return -1;
        }

        Cuboidf[] boxes = this.GetBoxesForFacing();
        float hx = (float)blockSel.HitPosition.X;
        float hy = (float)blockSel.HitPosition.Y;
        float hz = (float)blockSel.HitPosition.Z;
        int bestIndex = -1;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < boxes.Length && i < BlockEntityMetalToolDisplay.SlotCount; i++)
        {
            if (be != null && !be.SlotHasItem(i))
            {
                continue;
            }

            // Only a strictly smaller distance replaces the best, so a tie keeps the lower index.
            float distance = DistanceToBox(boxes[i], hx, hy, hz);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                bestIndex = i;
            }
        }

        const float maxSnapRange = 0.17f;
        return bestDistance <= maxSnapRange ? bestIndex : -1;
    }

    private Cuboidf[] GetBoxesForFacing()
    {
        switch (this.Code.EndVariant())
        {
            case "east":
                return EastBoxes;
            case "south":
                return SouthBoxes;
            case "west":
                return WestBoxes;
            default:
                return NorthBoxes;
        }
    }

    private Cuboidf[] GetSingleBoxForFacing()
    {
        switch (this.Code.EndVariant())
        {
            case "east":
                return EastSingleBox;
            case "south":
                return SouthSingleBox;
            case "west":
                return WestSingleBox;
            default:
                return NorthSingleBox;
        }
    }

    /// <summary>
    /// True when any empty slot would accept the stack; a null stack is refused.
    /// </summary>
    private static bool CanAcceptAnyOpenSlot(BlockEntityMetalToolDisplay be, ItemStack stack)
    {
        if (stack == null)
        {
            return false;
        }

        for (int i = 0; i < BlockEntityMetalToolDisplay.SlotCount; i++)
        {
            if (!be.SlotHasItem(i) && be.CanAcceptInSlot(stack, i))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsInside(Cuboidf box, float x, float y, float z)
    {
        return x >= box.X1 && x <= box.X2 &&
               y >= box.Y1 && y <= box.Y2 &&
               z >= box.Z1 && z <= box.Z2;
    }

    /// <summary>
    /// Returns the straight-line distance from the point to the nearest point of the box: on each
    /// axis, the gap to the nearer face, or 0 within that axis's range. For example, 0.3 past X2
    /// and 0.4 below Y1, with Z inside the box, gives sqrt(0.09 + 0.16) = 0.5.
    /// </summary>
    private static float DistanceToBox(Cuboidf box, float x, float y, float z)
    {
        if (IsInside(box, x, y, z))
        {
            return 0f;
        }

        float dx = 0f;
        if (x < box.X1) dx = box.X1 - x;
        else if (x > box.X2) dx = x - box.X2;

        float dy = 0f;
        if (y < box.Y1) dy = box.Y1 - y;
        else if (y > box.Y2) dy = y - box.Y2;

        float dz = 0f;
        if (z < box.Z1) dz = box.Z1 - z;
        else if (z > box.Z2) dz = z - box.Z2;

        return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }
    
}
