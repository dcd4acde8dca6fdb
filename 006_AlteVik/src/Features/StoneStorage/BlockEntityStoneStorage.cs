/*
 * Keeps one stack of stone items, up to a capacity read from the server config, and draws the
 * storage block plus a fill mesh that shows more pieces as the slot fills. Items come in through
 * CanAccept and TryPut and leave through TryTake, DropContents or breaking the block, and removal
 * works in units of the item's max stack size. Wood and rock variant strings are saved under a
 * "types" subtree, and a change to either one discards the cached block mesh. The fill mesh is the
 * fill shape asset cut down to its first N renderable leaves and cached per stack, count, facing
 * and texture. If that build fails, the slot's own item mesh is scaled into a fixed box instead,
 * and every content change clears the cache and marks the block dirty so the client tesselates it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace AlteVik.Features.StoneStorage;

/// <summary>
/// Single-item bulk storage block.
/// The inventory holds one stack and renders a fill mesh that grows with contents.
/// </summary>
public sealed class BlockEntityStoneStorage : BlockEntityDisplay
{
    /// <summary>
    /// Name of the subtree that holds the wood and rock strings, used both in saved attributes and
    /// on the temporary stack that generates the block mesh.
    /// </summary>
    private const string MellariaTypesAttribute = "types";
    private const string WoodTypeAttribute = "wood";
    private const string RockTypeAttribute = "rock";
    private const string DefaultStorageWood = "oak";
    private const string DefaultStorageRock = "andesite";
    /// <summary>
    /// GetMaxVisibleElementCount loads this same location with a "shapes/" prefix and a ".json"
    /// suffix to count leaves, so both uses must point at the same shape.
    /// </summary>
    private static readonly AssetLocation FillShapeLocation = new("altevik:util/itemspecific/stone_storage_fill");
    /// <summary>
    /// Passed both to the mesh build and to the texture cache tag, so the cache key changes with
    /// the textures used.
    /// </summary>
    private static readonly string[] FillShapeTextureKeys = ["material", "all"];
    private const int InventorySlotCount = 1;
    /// <summary>
    /// Only the initial slot limit; UpdateSlotCapacity replaces it with the configured value.
    /// </summary>
    private const int DefaultStorageCapacity = 25000;
    /// <summary>
    /// Fallback mesh box in block units; GetFallbackScale takes the smallest per-axis ratio so the
    /// mesh fits all three.
    /// </summary>
    private const float FallbackTargetWidth = 0.52f;
    private const float FallbackTargetHeight = 0.42f;
    private const float FallbackTargetDepth = 0.52f;

    // Render-Scale caches
    private static int? cachedVisibleElementCount;

    /// <summary>
    /// Set in the constructor; EnsureInventory may replace it before loading or initialization.
    /// </summary>
    private InventoryGeneric inventory = null!;
    /// <summary>
    /// Keyed by GetFillMeshCacheKey and emptied by MarkVisualDirty on each content change.
    /// </summary>
    private readonly Dictionary<string, MeshData> fillMeshCache = new();
    /// <summary>
    /// When set, the next OnTesselation rebuilds the block mesh.
    /// </summary>
    private bool meshesDirty = true;
    private string storageWood = DefaultStorageWood;
    private string storageRock = DefaultStorageRock;

    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "stonestorage";
    /// <summary>
    /// The display base sees one item when the slot has contents and none when it is empty.
    /// </summary>
    public override int DisplayedItems => inventory is { Empty: false } ? InventorySlotCount : 0;

    public BlockEntityStoneStorage()
    {
        inventory = CreateInventory();
    }

    // ------------------------------------------------------------------
    // BlockEntityDisplay lifecycle
    // ------------------------------------------------------------------

    public override void Initialize(ICoreAPI api)
    {
        // Makes sure an inventory exists before base initialization runs.
        EnsureInventory();
        base.Initialize(api);
        // Replaces the default of 25000 from CreateInventory with the configured capacity.
        UpdateSlotCapacity();
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);

        // Read after base restores the slot; a changed wood or rock drops the cached block mesh.
        UpdateStorageVisualTypes(tree);
        UpdateSlotCapacity();
        meshesDirty = true;

        // Rebuilds only on the client.
        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Fills missing or blank wood and rock entries from the current fields first, so the read
        // that follows normally finds no change.
        EnsureStorageVisualTypes(tree);
        UpdateStorageVisualTypes(tree);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Only the server spawns the dropped item entities.
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            DropContents(Pos.ToVec3d().Add(0.5, 0.25, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        if (inventory == null || Api == null) return;

        var slot = inventory[0];
        if (slot.Empty || slot.Itemstack == null) return;

        // With 200 stones and a max stack of 64, the loop drops 64, 64, 64 and then 8.
        int unit = GetStackUnit(slot.Itemstack);
        while (!slot.Empty && slot.Itemstack != null)
        {
            var taken = slot.TakeOut(Math.Min(slot.StackSize, unit));
            // Stops the loop if TakeOut yields nothing; otherwise the slot would never empty.
            if (taken == null || taken.StackSize <= 0) break;
            Api.World.SpawnItemEntity(taken, atPos);
        }
    }

    // ------------------------------------------------------------------
    // Public insertion API
    // ------------------------------------------------------------------

    public bool CanAccept(ItemStack stack)
    {
        // Before Api is set, nothing is accepted.
        if (stack == null || Api == null) return false;
        if (!IsAcceptedContent(stack)) return false;
        var slot = inventory[0];
        // A filled slot only takes a stack equal to its own, ignoring the attributes in
        // GlobalConstants.IgnoredStackAttributes.
        if (!slot.Empty && slot.Itemstack is not null &&
            !slot.Itemstack.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
            return false;
        // Accepts while any room is left; TryPut clamps the amount to that room.
        return slot.StackSize < GetStorageCapacity();
    }

    public bool TryPut(ItemSlot sourceSlot, int quantity)
    {
        if (Api == null || inventory == null) return false;
        if (sourceSlot.Empty || sourceSlot.Itemstack == null) return false;
        if (quantity <= 0 || !CanAccept(sourceSlot.Itemstack)) return false;

        var dst = inventory[0];
        int capacity = GetStorageCapacity();
        // Reapplies the current capacity so the move respects the latest config value.
        dst.MaxSlotStackSize = capacity;
        // For quantity 64, a source of 30 and 24990 of 25000 stored, toMove = min(64, 30, 10) =
        // 10.
        int toMove = Math.Min(Math.Min(quantity, sourceSlot.StackSize), capacity - dst.StackSize);
        if (toMove <= 0) return false;

        int moved = StorageTransferUtil.MoveIntoSlot(sourceSlot, dst, toMove);
        if (moved <= 0) return false;

        sourceSlot.MarkDirty();
        dst.MarkDirty();
        MarkVisualDirty();
        return true;
    }

    public bool TryTake(IPlayer byPlayer, int quantity)
    {
        if (Api == null || inventory == null) return false;
        var slot = inventory[0];
        if (slot.Empty || slot.Itemstack == null) return false;

        // Passes the item's stack unit and the same drop offset that DropContents uses.
        int unit = GetStackUnit(slot.Itemstack);
        if (!StorageTransferUtil.TryTakeFromSlot(
                Api, Pos, byPlayer, slot, quantity, new Vec3d(0.5, 0.25, 0.5), unit))
            return false;

        MarkVisualDirty();
        return true;
    }

    public int GetTakeStackSize()
    {
        if (inventory == null) return 1;
        var slot = inventory[0];
        if (slot.Empty || slot.Itemstack == null) return 1;
        // 10 stored with max stack 64 gives 10, 200 stored gives 64, and an empty slot gives 1.
        return Math.Max(1, Math.Min(slot.StackSize, GetStackUnit(slot.Itemstack)));
    }

    // ------------------------------------------------------------------
    // HUD InfoText
    // ------------------------------------------------------------------

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        if (inventory is not { } || inventory[0].Empty || inventory[0].Itemstack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        var stack = inventory[0].Itemstack;
        // N0 adds group separators, so 25000 appears as 25,000 under an English culture.
        sb.AppendLine($"{inventory[0].StackSize:N0}x {stack!.GetName()}");
    }

    // ------------------------------------------------------------------
    // Mesh
    // ------------------------------------------------------------------

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        if (Api?.Side != EnumAppSide.Client) return true;
        if (Api is not ICoreClientAPI capi || Block == null || inventory == null) return true;

        // Resolves the stack's collectible before the fill mesh reads it.
        inventory.ResolveBlocksOrItems();

        // The key covers block code, wood and rock, so a variant change rebuilds the mesh even
        // when the dirty flag is clear.
        string blockKey = GetBlockMeshCacheKey();
        if (meshesDirty || blockMesh == null || blockMeshCacheKey != blockKey)
        {
            blockMesh = BuildStorageBlockMesh(capi);
            blockMeshCacheKey = blockKey;
            meshesDirty = false;
        }

        if (blockMesh != null) mesher.AddMeshData(blockMesh);

        // A failing fill mesh is logged and skipped so the block mesh still renders.
        try
        {
            AddStoneFillMesh(mesher);
        }
        catch (Exception ex)
        {
            var code = inventory[0].Itemstack?.Collectible?.Code?.ToString() ?? "(empty)";
            Api.World.Logger.Warning("Stone storage mesh skipped for stack {0}: {1}", code, ex.Message);
        }

        return true;
    }

    /// <summary>
    /// Cached block mesh and the key it was built for; OnTesselation compares the key on each call.
    /// </summary>
    private MeshData? blockMesh;
    private string? blockMeshCacheKey;

    private void UpdateStorageVisualTypes(ITreeAttribute tree)
    {
        var types = tree.GetTreeAttribute(MellariaTypesAttribute);
        // A missing or blank value falls back to oak and andesite.
        string nextWood = NormalizeTypeValue(types?.GetString(WoodTypeAttribute), DefaultStorageWood);
        string nextRock = NormalizeTypeValue(types?.GetString(RockTypeAttribute), DefaultStorageRock);
        // Unchanged types keep the cached mesh and dirty flag as they are.
        if (nextWood == storageWood && nextRock == storageRock)
        {
            return;
        }

        storageWood = nextWood;
        storageRock = nextRock;
        meshesDirty = true;
        blockMesh = null;
        blockMeshCacheKey = null;
    }

    private void EnsureStorageVisualTypes(ITreeAttribute tree)
    {
        // Creates the subtree when absent; existing non-blank values are kept and only blank ones
        // are filled from the fields.
        ITreeAttribute types = tree.GetOrAddTreeAttribute(MellariaTypesAttribute);
        types.SetString(WoodTypeAttribute, NormalizeTypeValue(types.GetString(WoodTypeAttribute), storageWood));
        types.SetString(RockTypeAttribute, NormalizeTypeValue(types.GetString(RockTypeAttribute), storageRock));
    }

    private static string NormalizeTypeValue(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }

    private string GetBlockMeshCacheKey()
    {
        return $"{Block?.Code}|{storageWood}|{storageRock}";
    }

    private MeshData? BuildStorageBlockMesh(ICoreClientAPI capi)
    {
        if (Block == null) return null;

        // If the block supplies IContainedMeshSource, the mesh comes from a temporary stack
        // carrying the wood and rock attributes; otherwise plain block tesselation is used.
        var source = Block.GetCollectibleInterface<IContainedMeshSource>();
        if (source != null)
        {
            var stack = new ItemStack(Block);
            EnsureStorageVisualTypes(stack.Attributes);
            var slot = new DummySlot(stack);
            return source.GenMesh(slot, capi.BlockTextureAtlas, Pos);
        }

        capi.Tesselator.TesselateBlock(Block, out var fallback);
        return fallback;
    }

    /// <summary>
    /// No per-slot display transforms; the contents are drawn from OnTesselation instead.
    /// </summary>
    protected override float[][] genTransformationMatrices() => [];

    // ------------------------------------------------------------------
    // Acceptance
    // ------------------------------------------------------------------

    public static bool IsAcceptedContent(ItemStack? stack)
    {
        // ItemStone is taken outright, other items only when the code path is "stone" or starts
        // with "stone-" in any case, and blocks never are.
        if (stack?.Collectible is ItemStone) return true;
        if (stack?.Collectible is not Item) return false;
        string path = stack.Collectible.Code?.Path ?? string.Empty;
        return path.Equals("stone", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("stone-", StringComparison.OrdinalIgnoreCase);
    }

    // ------------------------------------------------------------------
    // Mesh
    // ------------------------------------------------------------------

    protected override MeshData? getOrCreateMesh(ItemSlot slot, int index)
    {
        // Returns an existing MeshCache entry first.
        var cached = getMesh(slot);
        if (cached != null) return cached;

        ItemStack? inSlot = slot.Itemstack;
        if (inSlot?.Collectible == null) return base.getOrCreateMesh(slot, index);

        // Block stacks get a clone of the default block mesh, so the cached entry is its own copy.
        if (inSlot.Class == EnumItemClass.Block)
            cached = capi.TesselatorManager.GetDefaultBlockMesh(inSlot.Block).Clone();
        else
            cached = base.getDefaultMesh(inSlot);

        // Stored under the base cache key so the next call returns at the check above.
        MeshCache[getMeshCacheKey(slot)] = cached;
        return cached;
    }

    // ------------------------------------------------------------------
    // Fill mesh:  stone_storage_fill shape, slot mesh fallback
    // ------------------------------------------------------------------

    private void AddStoneFillMesh(ITerrainMeshPool mesher)
    {
        if (inventory == null || Api == null) return;

        var slot = inventory[0];
        var stack = slot.Itemstack;
        if (slot.Empty || stack == null) return;

        // Capacity 25000 with a 100-piece shape and 1000 stored gives fill 0.04 and 4 visible
        // pieces.
        int fillMax = GetStorageCapacity();
        int visibleElements = GetVisibleElementCount(slot.StackSize, fillMax, GetMaxVisibleElementCount());
        if (visibleElements <= 0) return;

        // Falls back to the item mesh when there is no client API or the shape build fails.
        if (TryGetFillMesh(stack, visibleElements, out var fillMesh))
            mesher.AddMeshData(fillMesh);
        else
            AddFallbackSlotMesh(mesher, slot);
    }

    private bool TryGetFillMesh(ItemStack stack, int visibleElements, out MeshData? mesh)
    {
        mesh = null;
        if (capi == null) return false;

        string cacheKey = GetFillMeshCacheKey(stack, visibleElements);
        if (fillMeshCache.TryGetValue(cacheKey, out var cachedMesh))
        {
            mesh = cachedMesh;
            return true;
        }

        if (!FillShapeLoader.TryBuild(
                capi,
                FillShapeLocation,
                stack,
                FillShapeTextureKeys,
                roots => FilterVisibleFillElements(roots, visibleElements),
                out var built,
                out var error))
        {
            Api.World.Logger.Warning(
                "Stone storage fill mesh unavailable for {0} using {1}: {2}",
                stack.Collectible?.Code,
                FillShapeLocation,
                error);
            return false;
        }

        // Rotate to our block's facing
        ApplyFacingRotation(built);
        fillMeshCache[cacheKey] = built;
        mesh = built;
        return true;
    }

    private void AddFallbackSlotMesh(ITerrainMeshPool mesher, ItemSlot slot)
    {
        var mesh = getOrCreateMesh(slot, 0);
        if (mesh == null) return;

        // Bounds let the transform center the mesh on X and Z and set its bottom 0.16 above the
        // floor.
        var bounds = DisplayMeshLayout.Measure(mesh);
        float scale = GetFallbackScale(bounds);
        float angleDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);

        // Applied to vertices from the last call backward: the bottom center moves to the origin,
        // the mesh is scaled, lifted 0.16, turned by the facing, then moved to the block center.
        mesher.AddMeshData(
            mesh,
            new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(angleDeg)
                .Translate(0f, 0.16f, 0f)
                .Scale(scale, scale, scale)
                .Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ)
                .Values);
    }

    private static ShapeElement[]? FilterVisibleFillElements(ShapeElement[] roots, int visibleElements)
    {
        // Returns null when nothing is visible, so no empty shape is built.
        if (roots.Length == 0 || visibleElements <= 0) return null;

        // The counter is shared by ref across all roots, so leaves are kept depth-first in array
        // order until it runs out.
        int remainingPieces = visibleElements;
        List<ShapeElement> kept = new(Math.Min(visibleElements, roots.Length));

        for (int i = 0; i < roots.Length && remainingPieces > 0; i++)
        {
            var trimmed = CloneWithVisiblePieces(roots[i], ref remainingPieces);
            if (trimmed != null) kept.Add(trimmed);
        }

        return kept.Count == 0 ? null : kept.ToArray();
    }

    private static ShapeElement? CloneWithVisiblePieces(ShapeElement element, ref int remainingPieces)
    {
        // A branch is cloned with filtered children and dropped if none survive.
        bool hasChildren = element.Children is { Length: > 0 };
        if (hasChildren)
        {
            var clone = element.Clone();
            clone.Children = FilterChildrenByVisiblePieces(element.Children!, ref remainingPieces);
            return clone.Children.Length == 0 ? null : clone;
        }

        // Only renderable leaves use the budget; others are dropped without using it.
        if (!IsRenderablePiece(element) || remainingPieces <= 0) return null;
        remainingPieces--;
        return element.Clone();
    }

    private static ShapeElement[] FilterChildrenByVisiblePieces(ShapeElement[] children, ref int remainingPieces)
    {
        List<ShapeElement> kept = new();
        foreach (var child in children)
        {
            var trimmed = CloneWithVisiblePieces(child, ref remainingPieces);
            if (trimmed != null) kept.Add(trimmed);
            // Stops as soon as the budget reaches zero.
            if (remainingPieces <= 0) break;
        }

        return kept.ToArray();
    }

    private static bool IsRenderablePiece(ShapeElement element)
    {
        // A leaf renders if any resolved face is set or any face in the Faces map is enabled.
        if (element.FacesResolved is { } resolved)
        {
            for (int i = 0; i < resolved.Length; i++)
                if (resolved[i] != null) return true;
        }

        if (element.Faces is { } faces)
        {
            foreach (var face in faces.Values)
                if (face != null && face.Enabled) return true;
        }

        return false;
    }

    /// <summary>
    /// This counts only renderable leaves, the same pieces that CloneWithVisiblePieces counts.
    /// </summary>
    private static int CountRenderablePieces(ShapeElement? element)
    {
        if (element == null) return 0;

        // Leaves count 1 if renderable, and branches count only the sum of their children.
        if (element.Children == null || element.Children.Length == 0) return IsRenderablePiece(element) ? 1 : 0;

        int count = 0;

        foreach (var child in element.Children)
            count += CountRenderablePieces(child);
        return count;
    }

    /// <summary>
    /// Facing and texture tag are part of the key so variants never share a mesh.
    /// </summary>
    private string GetFillMeshCacheKey(ItemStack stack, int visibleElements) =>
        string.Join("|", $"{FillShapeLocation}", $"{stack.Collectible.Code}",
            $"{visibleElements}", $"{Block?.Code?.EndVariant() ?? "north"}",
            FillShapeLoader.GetTextureCacheTag(stack, FillShapeTextureKeys));

    private void ApplyFacingRotation(MeshData mesh)
    {
        // North or any unknown facing gives 0 and skips rotation.
        float angleRad = GetMeshAngleRad();
        if (angleRad == 0f) return;
        // Rotates about the block center (0.5, 0.5, 0.5).
        mesh.Rotate(Vec3f.Half, 0f, angleRad, 0f);
    }

    private float GetMeshAngleRad()
    {
        string facing = Block?.Code?.EndVariant() ?? "north";
        // East turns 270°, south 180° and west 90° about Y.
        return facing switch
        {
            "east" => 3f * MathF.PI / 2f,
            "south" => MathF.PI,
            "west" => MathF.PI / 2f,
            _ => 0f
        };
    }

    /// <summary>
    /// One stone of 25000 with 100 pieces gives ceil(0.4) = 1; the 1 to max clamp shows any nonzero
    /// amount, and a full slot shows all pieces.
    /// </summary>
    private static int GetVisibleElementCount(int totalCount, int maxCount, int maxVisibleElements)
    {
        // Zero or negative input gives 0, and AddStoneFillMesh then draws nothing.
        if (maxVisibleElements <= 0 || totalCount <= 0 || maxCount <= 0) return 0;
        float fill = Math.Clamp((float)totalCount / maxCount, 0f, 1f);
        return Math.Clamp((int)Math.Ceiling(fill * maxVisibleElements), 1, maxVisibleElements);
    }

    private int GetMaxVisibleElementCount()
    {
        if (cachedVisibleElementCount is { } n) return n;
        if (Api == null)
        {
            cachedVisibleElementCount = 1;
            return cachedVisibleElementCount.Value;
        }

        var shape = Api.Assets
            .TryGet(FillShapeLocation.Clone().WithPathPrefixOnce("shapes/").WithPathAppendixOnce(".json"), true)
            ?.ToObject<Shape>();

        if (shape?.Elements is not { Length: > 0 })
        {
            cachedVisibleElementCount = 1;
            return cachedVisibleElementCount.Value;
        }

        int renderable = 0;
        foreach (var root in shape.Elements)
            renderable += CountRenderablePieces(root);

        // At least 1, so fill math never divides a shape into zero pieces.
        cachedVisibleElementCount = Math.Max(1, renderable);
        return cachedVisibleElementCount.Value;
    }

    // ------------------------------------------------------------------
    // Inventory helpers
    // ------------------------------------------------------------------

    private static int GetStackUnit(ItemStack stack) =>
        Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);

    private void EnsureInventory()
    {
        InventoryLifecycleHelper.Ensure(ref inventory, CreateInventory, _ => UpdateSlotCapacity());
    }

    private static InventoryGeneric CreateInventory()
    {
        // One slot with id "stonestorage-0" and no API yet.
        var inv = new InventoryGeneric(InventorySlotCount, "stonestorage-0", null);
        inv[0].MaxSlotStackSize = DefaultStorageCapacity;
        return inv;
    }

    private void UpdateSlotCapacity()
    {
        if (inventory == null) return;
        inventory[0].MaxSlotStackSize = GetStorageCapacity();
    }

    /// <summary>
    /// Read on every call, so a config change applies at the next use; values below 1 become 1.
    /// </summary>
    private static int GetStorageCapacity() =>
        Math.Max(1, CoreModSystem.ServerConfig.StoneStorageCapacity);

    private void MarkVisualDirty()
    {
        // Clears every fill mesh because the stack or piece count may have changed.
        meshesDirty = true;
        fillMeshCache.Clear();
        MarkDirty(true);
    }

    /// <summary>
    /// Redraws the Mesh for client side on receive treeattributes.
    /// </summary>
    protected override void RedrawAfterReceivingTreeAttributes(IWorldAccessor worldForResolving)
    {
        // Client-only mesh rebuild
        if (worldForResolving.Side != EnumAppSide.Client || Api == null) return;
        // After the base redraw, marks the block dirty so its chunk is tesselated again.
        base.RedrawAfterReceivingTreeAttributes(worldForResolving);
        Api.World.BlockAccessor.MarkBlockDirty(Pos);
    }

    private static float GetFallbackScale(DisplayMeshBounds bounds)
    {
        // Bounds of 1×1×1 give min(0.52, 0.42, 0.52) = 0.42, so height is the limit.
        float widthScale = FallbackTargetWidth / bounds.Width;
        float heightScale = FallbackTargetHeight / bounds.Height;
        float depthScale = FallbackTargetDepth / bounds.Depth;
        return Math.Min(widthScale, Math.Min(heightScale, depthScale));
    }
}
