/*
 * Block entity for the nine-slot display, with one inventory slot per box. It accepts only items
 * that match the "chunkdisplay" restriction registry, or whose code path starts with "ore-" or
 * "crystalizedore-", or is "rosequartz". TryPut and TryTake move stacks between a player's slot
 * and one display slot. After each successful move they mark the slots dirty, rebuild the meshes
 * and mark the block entity dirty so clients redraw. The inventory is created in the constructor
 * and checked again before Initialize and before loading from tree attributes, because both base
 * calls use it.
 */
using System;
using System.Text;
using AlteVik.Shared.Util;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChunkDisplay;

public sealed class BlockEntityChunkDisplay : BlockEntityDisplay
{
    private const string DisplayCategory = "shelf";
    /// <summary>
    /// One fixed yaw in degrees per slot, in NorthBoxes order, so items sit at uneven but stable
    /// angles. The array length must equal SlotCount.
    /// </summary>
    private static readonly float[] SlotYawRotations = { -18f, 11f, -24f, 14f, -9f, 21f, -16f, 8f, -12f };
    private InventoryGeneric? inventory;

    public override InventoryBase? Inventory => inventory;
    public override string InventoryClassName => "chunkdisplay";
    public override string AttributeTransformCode => "onshelfTransform";
    public override int DisplayedItems => BlockChunkDisplay.SlotCount;

    public BlockEntityChunkDisplay()
    {
        inventory = CreateInventory();
    }

    public override void Initialize(ICoreAPI api)
    {
        // The inventory must exist before base.Initialize, which works with it.
        EnsureInventory();
        base.Initialize(api);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // The slots must exist before the base reads their contents from the tree.
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Contents are dropped only on the server. The drop point is the same spot TryTake uses
        // when the player's inventory is full.
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            DropContents(Pos.ToVec3d().Add(0.5, 0.35, 0.2));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(inventory, Api!, atPos);
    }

    public bool CanAcceptInSlot(ItemStack stack, int slotIndex)
    {
        if (inventory == null || Api == null)
        {
            return false;
        }

        if (slotIndex < 0 || slotIndex >= inventory.Count || !IsAcceptedContent(stack))
        {
            return false;
        }

        ItemSlot target = inventory[slotIndex];
        if (target.Empty || target.Itemstack == null)
        {
            return true;
        }

        // The slot can also take a stack of the same kind, compared while ignoring
        // GlobalConstants.IgnoredStackAttributes, while it is below its max stack size. If the
        // collectible is missing, the limit defaults to 64.
        return target.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes) &&
               target.StackSize < (target.Itemstack.Collectible?.MaxStackSize ?? 64);
    }

    public bool TryPut(ItemSlot sourceSlot, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null || sourceSlot.Empty || sourceSlot.Itemstack == null)
        {
            return false;
        }

        if (!CanAcceptInSlot(sourceSlot.Itemstack, slotIndex))
        {
            return false;
        }

        ItemSlot target = inventory[slotIndex];
        int requested = Math.Max(1, quantity);
        int maxStack = sourceSlot.Itemstack.Collectible?.MaxStackSize ?? 64;
        // The amount moved is limited by the request, the source count and the room left. For
        // example, a request of 5 from a source of 3 into a slot holding 62 of 64 gives min(min(5,
        // 3), 2) = 2.
        int moveAmount = Math.Min(Math.Min(requested, sourceSlot.StackSize), maxStack - target.StackSize);
        if (moveAmount <= 0)
        {
            return false;
        }

        // TryPutInto returns how many items actually moved; zero means nothing changed, so no
        // redraw is done.
        if (sourceSlot.TryPutInto(Api.World, target, moveAmount) <= 0)
        {
            return false;
        }

        sourceSlot.MarkDirty();
        target.MarkDirty();
        updateMeshes();
        MarkDirty(true);
        return true;
    }

    public bool TryTake(IPlayer byPlayer, int slotIndex, int quantity)
    {
        if (Api == null || inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
        {
            return false;
        }

        ItemSlot source = inventory[slotIndex];
        if (source.Empty)
        {
            return false;
        }

        // int.MaxValue means take the whole stack; any other value is raised to at least 1. For
        // example, 0 takes one item.
        int requested = quantity == int.MaxValue ? source.StackSize : Math.Max(1, quantity);
        ItemStack taken = source.TakeOut(requested);
        if (taken == null || taken.StackSize <= 0)
        {
            return false;
        }

        // If the player has no room, the items are dropped in front of the display rather than
        // lost.
        if (!byPlayer.InventoryManager.TryGiveItemstack(taken))
        {
            Api.World.SpawnItemEntity(taken, Pos.ToVec3d().Add(0.5, 0.35, 0.2));
        }

        source.MarkDirty();
        updateMeshes();
        MarkDirty(true);
        return true;
    }

    /// <summary>
    /// Returns the content's max stack size as the "take a stack" amount. It returns 1 for an empty
    /// slot or a bad index.
    /// </summary>
    public int GetTakeStackSize(int slotIndex)
    {
        if (inventory == null || slotIndex < 0 || slotIndex >= inventory.Count)
        {
            return 1;
        }

        ItemStack stack = inventory[slotIndex].Itemstack;
        return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // Shows information for the slot box under the cursor. With no valid box it falls back to
        // the base text.
        int slotIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
        if (inventory == null || slotIndex < 0 || slotIndex >= BlockChunkDisplay.SlotCount)
        {
            base.GetBlockInfo(forPlayer, sb);
            return;
        }

        ItemSlot slot = inventory[slotIndex];
        if (slot.Empty || slot.Itemstack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine($"{slot.StackSize}x {slot.Itemstack.GetName()}");
    }

    /// <summary>
    /// For each slot, the matrix moves to the block centre and turns by the facing yaw, so the
    /// north-frame boxes follow the block's rotation. It then shifts to the box centre, 0.010 above
    /// the box top. There it adds the slot's yaw, scales by 0.62 and re-centres the model. Slot 0,
    /// for example, gets an offset of (-0.3375, 0.07875, -0.30625).
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        var values = new float[BlockChunkDisplay.SlotCount][];
        float blockYawDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);
        for (int i = 0; i < BlockChunkDisplay.SlotCount; i++)
        {
            Cuboidf box = BlockChunkDisplay.NorthBoxes[i];
            float localCenterX = (box.X1 + box.X2) * 0.5f;
            float placeY = box.Y2 + 0.010f;
            float localCenterZ = (box.Z1 + box.Z2) * 0.5f;

            values[i] = new Matrixf()
                .Translate(0.5f, 0.0f, 0.5f)
                .RotateYDeg(blockYawDeg)
                .Translate(localCenterX - 0.5f, placeY, localCenterZ - 0.5f)
                .RotateYDeg(SlotYawRotations[i])
                .Scale(0.62f, 0.62f, 0.62f)
                .Translate(-0.5f, 0.0f, -0.5f)
                .Values;
        }

        return values;
    }

    public static bool IsAcceptedContent(ItemStack? stack)
    {
        // Only item-class stacks with a collectible are considered; the registry match is checked
        // before the built-in path rules.
        if (stack?.Collectible == null || stack.Class != EnumItemClass.Item)
        {
            return false;
        }

        if (PatchableRestrictionRegistry.Matches(stack, "chunkdisplay"))
        {
            return true;
        }

        // The path is lower-cased before the ordinal prefix checks; a missing code gives an empty
        // path, which fails every check.
        string path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        return path.StartsWith("ore-", StringComparison.Ordinal) ||
               path.StartsWith("crystalizedore-", StringComparison.Ordinal) ||
               path == "rosequartz";
    }

    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(
            ref inventory,
            CreateInventory);
    }

    private static InventoryGeneric CreateInventory()
    {
        // The slot factory gives each slot an ItemSlotDisplay tagged with the "shelf" category.
        return new InventoryGeneric(
            BlockChunkDisplay.SlotCount,
            "chunkdisplay-0",
            null,
            (_, inv) => new ItemSlotDisplay(inv, DisplayCategory));
    }
}
