/*
 * This is a ten-slot display shelf for crocks, pots and pot-type meal containers. Each slot holds
 * one item, addressed by index. The inventory is created with the field and re-ensured before
 * Initialize and before tree attributes are loaded. Its perish transitions run at a configured
 * speed multiplier. The put, take and use methods each validate the index, change one slot, then
 * mark it dirty, refresh meshes and mark the entity dirty. For rendering, each slot's mesh is
 * placed at the center of the matching box in BlockCrockShelf.NorthBoxes, rotated by the block's
 * facing, and scaled to fit that box.
 */
namespace AlteVik.Features.CrockShelf;

using System;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

public sealed class BlockEntityCrockShelf : BlockEntityDisplay {
    private const string DisplayCategory = "shelf";
    /// <summary>
    /// This value is used when no server config is loaded or the configured multiplier is zero or
    /// negative.
    /// </summary>
    private const float DefaultPerishMultiplier = 0.5f;
    private const int SlotCount = 10;
    /// <summary>
    /// This sets the point, inside the block, where dropped or overflow items are spawned.
    /// </summary>
    private const double ShelfCenterX = 0.5;
    private const double ShelfBottomY = 0.35;
    private const double ShelfCenterZ = 0.5;
    private const float BlockCenter = 0.5f;
    /// <summary>
    /// This floor keeps flat meshes or boxes from causing a division by zero in GetDisplayScale.
    /// </summary>
    private const float MinDimension = 0.001f;
    private const float MeshDisplayScale = 0.96f;
    private InventoryGeneric inventory = CreateInventory();

    public override InventoryBase Inventory => this.inventory;

    public override string InventoryClassName => "crockshelves";

    public override string AttributeTransformCode => "onshelfTransform";

    public override int DisplayedItems => SlotCount;

    /// <summary>
    /// EnsureInventory runs before the base call so the base class works on this shelf's inventory.
    /// The perish hook is attached afterwards.
    /// </summary>
    public override void Initialize(ICoreAPI api) {
        this.EnsureInventory();
        base.Initialize(api);
        InventoryLifecycleHelper.AttachTransitionSpeed(this.inventory, Inventory_OnAcquireTransitionSpeed);
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving) {
        this.EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
        this.RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null) {
        // Contents drop only on the server, at the shelf's center point, and before the base
        // removal runs.
        if (this.inventory != null && this.Api?.Side == EnumAppSide.Server) {
            this.DropContents(this.Pos.ToVec3d().Add(ShelfCenterX, ShelfBottomY, ShelfCenterZ));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos) {
        StorageTransferUtil.SpawnAllContents(this.inventory, this.Api, atPos);
    }

    public bool HasItem(int slotIndex) {
        return this.inventory != null
            && slotIndex >= 0
            && slotIndex < this.inventory.Count
            && !this.inventory[slotIndex].Empty;
    }

    /// <summary>
    /// A slot accepts an item only if its index is in range, the slot is empty and the stack passes
    /// IsAcceptedContent. Together with the single-item transfer in TryPut, this keeps one item per
    /// slot.
    /// </summary>
    public bool CanAcceptInSlot(ItemStack stack, int slotIndex) {
        return this.inventory != null
            && slotIndex >= 0
            && slotIndex < this.inventory.Count
            && this.inventory[slotIndex].Empty
            && IsAcceptedContent(stack);
    }

    public bool TryPut(ItemSlot sourceSlot, int slotIndex) {
        if (this.Api == null || this.inventory == null) {
            return false;
        }

        if (sourceSlot.Empty || sourceSlot.Itemstack == null) {
            return false;
        }

        if (!this.CanAcceptInSlot(sourceSlot.Itemstack, slotIndex)) {
            return false;
        }

        // At most one item is moved, so a stack of three crocks leaves two in the source slot. A
        // result of zero means nothing moved and nothing changed.
        if (sourceSlot.TryPutInto(this.Api.World, this.inventory[slotIndex], 1) <= 0) {
            return false;
        }

        sourceSlot.MarkDirty();
        this.inventory[slotIndex].MarkDirty();
        // Meshes are rebuilt before MarkDirty(true) so the shelf redraws with the new item.
        this.updateMeshes();
        this.MarkDirty(true);
        return true;
    }

    public bool TryTake(IPlayer byPlayer, int slotIndex) {
        if (this.Api == null || this.inventory == null) {
            return false;
        }

        if (slotIndex < 0 || slotIndex >= this.inventory.Count) {
            return false;
        }

        if (this.inventory[slotIndex].Empty) {
            return false;
        }

        // The whole stack is removed. If the player's inventory refuses it, it is spawned at the
        // shelf point instead.
        ItemStack taken = this.inventory[slotIndex].TakeOutWhole();
        if (taken == null) {
            return false;
        }

        if (!byPlayer.InventoryManager.TryGiveItemstack(taken)) {
            this.Api.World.SpawnItemEntity(taken, this.Pos.ToVec3d().Add(ShelfCenterX, ShelfBottomY, ShelfCenterZ));
        }

        this.inventory[slotIndex].MarkDirty();
        this.updateMeshes();
        this.MarkDirty(true);
        return true;
    }

    /// <summary>
    /// This passes the click to the contained item's IContainedInteractable. It returns false when
    /// the slot is empty, the item has no such interface, or the item declines. Otherwise it only
    /// marks meshes dirty rather than rebuilding them at once.
    /// </summary>
    public bool TryUseContained(IPlayer byPlayer, ItemSlot activeSlot, int slotIndex, BlockSelection blockSel) {
        if (this.inventory == null || slotIndex < 0 || slotIndex >= this.inventory.Count || this.inventory[slotIndex].Empty) {
            return false;
        }

        IContainedInteractable? containedInteractable = this.inventory[slotIndex].Itemstack?.Collectible.GetCollectibleInterface<IContainedInteractable>();
        if (containedInteractable == null) {
            return false;
        }

        if (!containedInteractable.OnContainedInteractStart(this, this.inventory[slotIndex], byPlayer, blockSel)) {
            return false;
        }

        this.inventory[slotIndex].MarkDirty();
        this.MarkMeshesDirty();
        this.MarkDirty(true);
        return true;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb) {
        // The selection box index serves as the slot index. No selection gives -1, and -1 or any
        // out-of-range index falls back to the base block info.
        int slotIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
        if (this.inventory == null || slotIndex is < 0 or >= SlotCount) {
            base.GetBlockInfo(forPlayer, sb);
            return;
        }

        ItemSlot slot = this.inventory[slotIndex];
        if (slot.Empty || slot.Itemstack == null) {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        sb.AppendLine(slot.Itemstack.GetName());
        StringBuilder infoBuilder = new();
        slot.Itemstack.Collectible.GetHeldItemInfo(slot, infoBuilder, this.Api.World, false);
        if (infoBuilder.Length > 0) {
            sb.Append(infoBuilder);
        }
    }

    /// <summary>
    /// For each slot, the matrix moves to the block center, rotates by the facing yaw, and moves to
    /// the slot box's center and bottom. It then scales, and finally shifts by -0.5 so the mesh's
    /// own center lands there. For example, a box spanning X 0.1 to 0.3 has centerX 0.2, so its
    /// offset from the block center before rotation is -0.3.
    /// </summary>
    protected override float[][] genTransformationMatrices() {
        float[][] matrices = new float[DisplayedItems][];
        float blockYaw = BlockBoxUtil.GetFacingYRotationDeg(this.Block);

        for (int slotIndex = 0; slotIndex < DisplayedItems; slotIndex++) {
            Cuboidf box = BlockCrockShelf.NorthBoxes[slotIndex];
            float centerX = (box.X1 + box.X2) / 2f;
            float centerZ = (box.Z1 + box.Z2) / 2f;

            ItemSlot? slot = this.inventory?[slotIndex];
            // An empty slot passes a null mesh, which gives a scale of 1. Its matrix is still
            // built, so the array has an entry for every slot.
            MeshData mesh = slot is null || slot.Empty ? null! : this.getOrCreateMesh(slot, slotIndex);
            float scale = GetDisplayScale(mesh, box);

            matrices[slotIndex] = new Matrixf()
                .Translate(BlockCenter, 0f, BlockCenter)
                .RotateYDeg(blockYaw)
                .Translate(centerX - BlockCenter, box.Y1, centerZ - BlockCenter)
                .Scale(scale, scale, scale)
                .Translate(-BlockCenter, 0f, -BlockCenter)
                .Values;
        }

        return matrices;
    }

    /// <summary>
    /// A match in the patchable "crockshelf" registry accepts any stack, item or block. Otherwise
    /// only blocks qualify: first by a lowercase path containing one of the pot or crock words,
    /// such as "claypot-burned", and then as a meal container whose attachable category code is
    /// "pot", ignoring case.
    /// </summary>
    public static bool IsAcceptedContent(ItemStack stack) {
        if (stack?.Collectible == null) {
            return false;
        }

        if (PatchableRestrictionRegistry.Matches(stack, "crockshelf")) {
            return true;
        }

        if (stack.Class != EnumItemClass.Block) {
            return false;
        }

        string path = stack.Collectible.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (path.Contains("crock", StringComparison.Ordinal)
            || path.Contains("claypot", StringComparison.Ordinal)
            || path.Contains("metalpot", StringComparison.Ordinal)
            || path.Contains("dirtyclaypot", StringComparison.Ordinal)) {
            return true;
        }

        JsonObject attributes = stack.Collectible.Attributes;
        if (attributes?["mealContainer"].AsBool(false) != true) {
            return false;
        }

        return string.Equals(attributes["attachableToEntity"]["categoryCode"].AsString(string.Empty), "pot", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only perishing is altered, and every other transition runs at 1. baseMul is not used. For
    /// example, a configured value of 0 or -1 falls back to 0.5, which halves the perish speed.
    /// </summary>
    private static float Inventory_OnAcquireTransitionSpeed(
        EnumTransitionType transType,
        ItemStack stack,
        float baseMul
    ) {
        if (transType != EnumTransitionType.Perish) {
            return 1f;
        }

        float perishMultiplier = CoreModSystem.ServerConfig?.CrockShelfPerishMultiplier ?? DefaultPerishMultiplier;
        return perishMultiplier > 0f ? perishMultiplier : DefaultPerishMultiplier;
    }

    /// <summary>
    /// The scale is the smallest box-to-mesh ratio across the three axes, times 0.96. For example,
    /// a mesh of 1×1×1 in a box 0.2 wide, 0.4 high and 0.2 deep gets min(0.2, 0.4, 0.2) × 0.96 =
    /// 0.192.
    /// </summary>
    private static float GetDisplayScale(MeshData mesh, Cuboidf box) {
        if (mesh?.xyz == null || mesh.VerticesCount <= 0) {
            return 1f;
        }

        // The vertex count is clamped to the coordinate array's length so the loop never reads
        // past xyz.
        int vertices = Math.Min(mesh.VerticesCount, mesh.xyz.Length / 3);
        if (vertices <= 0) {
            return 1f;
        }

        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float minZ = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;
        float maxZ = float.MinValue;
        for (int vertex = 0; vertex < vertices; vertex++) {
            int index = vertex * 3;
            float x = mesh.xyz[index];
            float y = mesh.xyz[index + 1];
            float z = mesh.xyz[index + 2];
            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
            minZ = Math.Min(minZ, z);
            maxX = Math.Max(maxX, x);
            maxY = Math.Max(maxY, y);
            maxZ = Math.Max(maxZ, z);
        }

        float meshWidth = Math.Max(maxX - minX, MinDimension);
        float meshHeight = Math.Max(maxY - minY, MinDimension);
        float meshDepth = Math.Max(maxZ - minZ, MinDimension);
        float boxWidth = Math.Max(box.X2 - box.X1, MinDimension);
        float boxHeight = Math.Max(box.Y2 - box.Y1, MinDimension);
        float boxDepth = Math.Max(box.Z2 - box.Z1, MinDimension);

        return MeshDisplayScale * Math.Min(
            boxWidth / meshWidth,
            Math.Min(boxHeight / meshHeight, boxDepth / meshDepth));
    }

    private void EnsureInventory() {
        InventoryLifecycleHelper.Ensure(ref this.inventory, CreateInventory);
    }

    /// <summary>
    /// Each slot is an ItemSlotDisplay in the "shelf" display category.
    /// </summary>
    private static InventoryGeneric CreateInventory() {
        return new InventoryGeneric(SlotCount, "crockshelves-0", null, (_, inv) => new ItemSlotDisplay(inv, DisplayCategory));
    }
}
