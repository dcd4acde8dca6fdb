/*
 * A block entity for a display container that holds one kind of produce across four inventory
 * slots. It decides what may be put in, moves items in and out, and draws the contents as a pile
 * on top of a wooden block mesh. Every successful put or take sets meshesDirty and marks the block
 * dirty, so the next OnTesselation rebuilds both the block mesh and the pile. Rendering first
 * tries a custom fill shape registered for the item, and falls back to repeating the item's own
 * mesh on a 3x3 grid. The tooltip and the inventory's perish speed both take their rate from the
 * server config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Shared.Config;
using AlteVik.Core;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.ProduceBin;

public sealed class BlockEntityProduceBin : BlockEntityDisplay
{
    /// <summary>
    /// Fixed when the inventory is built. GetPreferredSlotCount caps the configured stored-stack
    /// count by this value.
    /// </summary>
    private const int InventorySlotCount = 4;
    internal const int MaxDebugPiles = 9;
    /// <summary>
    /// Upper bound for grid piles. PileOffsets is indexed up to this count, so the value must not
    /// exceed that array's length of nine.
    /// </summary>
    private const int MaxVisualItems = 9;
    private const float BaseGridSpreadScale = 1f;
    /// <summary>
    /// Target box in block units that GetFillMeshBaseScale fits a custom fill mesh into uniformly,
    /// together with the height and depth below.
    /// </summary>
    private const float FillMeshTargetWidth = 0.74f;
    private const float FillMeshTargetHeight = 0.95f;
    private const float FillMeshTargetDepth = 0.74f;

    /// <summary>
    /// Nullable even though the constructor creates it, because EnsureInventory runs again before
    /// base initialization and before loading from tree attributes.
    /// </summary>
    private InventoryGeneric? inventory;
    /// <summary>
    /// Starts true so the first tesselation builds the block mesh. Initialize, FromTreeAttributes
    /// and MarkVisualDirty set it, and OnTesselation clears it after a rebuild.
    /// </summary>
    private bool meshesDirty = true;
    /// <summary>
    /// Supplies the bin's own block mesh for the oak material. Its variant state is read from and
    /// written to the tree attributes alongside the inventory.
    /// </summary>
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
    private MeshData? blockMesh;
    /// <summary>
    /// Built once, with defaults filled in. It holds the per-item, per-category, global scale and
    /// separation multipliers read during grid layout.
    /// </summary>
    private static readonly ProduceBinRenderConfig VisualConfig = CreateVisualConfig();
    /// <summary>
    /// A 3x3 grid with X and Z at -0.18, 0 and 0.18 and a shared Y of 0.275 above the anchor. W is
    /// passed on as an extra yaw, and the Z value steps once every three entries.
    /// </summary>
    private static readonly Vec4f[] PileOffsets =
    [
        new Vec4f(-0.18f, 0.275f, -0.18f, 0f),
        new Vec4f(0.00f, 0.275f, -0.18f, 0f),
        new Vec4f(0.18f, 0.275f, -0.18f, 0f),
        new Vec4f(-0.18f, 0.275f, 0.00f, 0f),
        new Vec4f(0.00f, 0.275f, 0.00f, 0f),
        new Vec4f(0.18f, 0.275f, 0.00f, 0f),
        new Vec4f(-0.18f, 0.275f, 0.18f, 0f),
        new Vec4f(0.00f, 0.275f, 0.18f, 0f),
        new Vec4f(0.18f, 0.275f, 0.18f, 0f)
    ];
    /// <summary>
    /// Profile through which ClutterDebugState stores per-item and per-class overrides. It hands
    /// out the same default grid so debug edits start from the normal layout.
    /// </summary>
    internal static readonly ClutterDebugProfile DebugProfile = new()
    {
        Key = "producebin",
        Title = "Produce Bin",
        MaxDebugPiles = MaxDebugPiles,
        DefaultOffsets = PileOffsets,
        GetDefaultOffsetForIndex = GetDefaultPileOffsetForIndex
    };
    /// <summary>
    /// Texture key list used for a custom fill shape when the render info gives no keys of its own.
    /// </summary>
    private static readonly string[] DefaultFillTextureKeys = ["all"];

    public override InventoryBase Inventory => inventory!;

    public override string InventoryClassName => "producebin";

    /// <summary>
    /// The same attribute name is the first one GetProduceBinTransform checks.
    /// </summary>
    public override string AttributeTransformCode => "onProduceBinTransform";

    /// <summary>
    /// Reports at most one displayed item however many slots are filled, because all the contents
    /// render as one pile built from the first non-empty slot.
    /// </summary>
    public override int DisplayedItems => inventory == null || inventory.Empty ? 0 : 1;

    public BlockEntityProduceBin()
    {
        // The inventory id is the class name followed by "-0", the same form EnsureInventory uses.
        inventory = new InventoryGeneric(InventorySlotCount, $"{InventoryClassName}-0", null, null);
    }

    public override void Initialize(ICoreAPI api)
    {
        // Runs before base.Initialize so the base class already has an inventory to work with.
        EnsureInventory();
        base.Initialize(api);
        // Hooks the perish-speed callback only after base initialization has run.
        InventoryLifecycleHelper.AttachTransitionSpeed(inventory!, Inventory_OnAcquireTransitionSpeed);
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        EnsureInventory();
        // The base call loads the slot contents first. The variant is then read and the mesh
        // marked dirty, so the pile reflects the loaded stacks.
        base.FromTreeAttributes(tree, worldAccessForResolve);
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        meshesDirty = true;
        RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Writes the block variant next to the inventory data, so FromTreeAttributes can restore
        // it.
        blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Drops happen only on the server, at the block centre slightly above the floor (0.5,
        // 0.35, 0.5).
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            DropContents(Pos.ToVec3d().Add(0.5, 0.35, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    /// <summary>
    /// Needs a non-null stack, a loaded Api and an item that fits the bin rules, and it must match
    /// the kind already stored. It only checks that the total is below capacity, so there is room
    /// for at least one more item, not for the whole stack.
    /// </summary>
    public bool CanAccept(ItemStack? stack)
    {
        if (stack == null || Api == null)
        {
            return false;
        }

        if (!ProduceStorageRules.FitsProduceBin(Api.World, stack))
        {
            return false;
        }

        // Compares against the first non-empty slot while ignoring the global ignored attributes,
        // so stacks that differ only in those attributes count as the same kind.
        var representative = GetRepresentativeStack();
        if (representative != null && !representative.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
        {
            return false;
        }

        // Falls back to 64 when Collectible is null, and floors at 1 so capacity is never computed
        // from zero. For example, a 64-size item gets ForStacks(64, ProduceBinStoredStacks) as its
        // limit.
        var stackUnit = Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);
        return GetTotalCount() < GetMaxContentCount(stackUnit);
    }

    /// <summary>
    /// Returns true once at least one item moved. The amount that actually moves is left to
    /// StorageTransferUtil, which gets the capacity and the current total.
    /// </summary>
    public bool TryPut(ItemSlot sourceSlot, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (sourceSlot.Empty || sourceSlot.Itemstack == null)
        {
            return false;
        }

        if (quantity <= 0 || !CanAccept(sourceSlot.Itemstack))
        {
            return false;
        }

        var stackUnit = Math.Max(1, sourceSlot.Itemstack.Collectible?.MaxStackSize ?? 64);
        var maxCount = GetMaxContentCount(stackUnit);
        // Every slot is a valid target, while the first GetPreferredSlotCount slots are given as
        // the preferred ones.
        var movedAmount = StorageTransferUtil.TryPutIntoInventory(
            Api.World,
            sourceSlot,
            StorageTransferUtil.Slots(inventory, 0, inventory.Count),
            StorageTransferUtil.Slots(inventory, 0, GetPreferredSlotCount()),
            quantity,
            maxCount,
            GetTotalCount());

        if (movedAmount <= 0)
        {
            return false;
        }

        MarkVisualDirty();

        return true;
    }

    /// <summary>
    /// Takes up to quantity items across all slots, spawning them at the block centre (0.5, 0.35,
    /// 0.5) when the transfer needs to. Returns false when nothing moved, and in that case the
    /// visuals are left untouched.
    /// </summary>
    public bool TryTake(IPlayer? byPlayer, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (quantity <= 0)
        {
            return false;
        }

        var movedAny = StorageTransferUtil.TryTakeFromInventory(
            Api,
            Pos,
            byPlayer,
            StorageTransferUtil.Slots(inventory, 0, inventory.Count, true),
            quantity,
            new Vec3d(0.5, 0.35, 0.5));

        if (!movedAny)
        {
            return false;
        }

        MarkVisualDirty();

        return true;
    }

    /// <summary>
    /// Scans from the last slot backwards and returns the max stack size of the first filled slot
    /// it finds (64 if unknown, at least 1). An empty bin returns 1.
    /// </summary>
    public int GetTakeStackSize()
    {
        if (inventory == null)
        {
            return 1;
        }

        for (var i = inventory.Count - 1; i >= 0; i--)
        {
            var slot = inventory[i];
            if (!slot.Empty && slot.Itemstack != null)
            {
                return Math.Max(1, slot.Itemstack.Collectible?.MaxStackSize ?? 64);
            }
        }

        return 1;
    }

    /// <summary>
    /// The count and freshness lines appear only when the bin holds something. The perish-rate line
    /// is appended even when it is empty.
    /// </summary>
    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        var stack = GetRepresentativeStack();
        if (stack == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
        }
        else
        {
            sb.AppendLine($"{GetTotalCount()}x {stack.GetName()}");
            AppendFreshnessInfo(sb);
        }

        AppendPerishRateInfo(sb);
    }

    /// <summary>
    /// Returns true on every path, telling the tesselator this entity produced the block's geometry
    /// itself. The server and missing-block cases therefore add nothing.
    /// </summary>
    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        if (Api == null || Api.Side != EnumAppSide.Client)
        {
            return true;
        }

        if (Api is not ICoreClientAPI capi || Block == null || inventory == null)
        {
            return true;
        }

        // Resolves the stacks' item and block references before any mesh is built from them.
        inventory.ResolveBlocksOrItems();
        // Reuses the cached block mesh unless contents or state changed. The dirty flag is passed
        // on so the variant cache can rebuild.
        if (meshesDirty || blockMesh == null)
        {
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
            meshesDirty = false;
        }

        if (blockMesh != null)
        {
            mesher.AddMeshData(blockMesh);
        }

        // A failure in pile meshing is logged with the item code and skipped, so the bin body
        // still renders.
        try
        {
            AddPileMeshes(mesher);
        }
        catch (Exception ex)
        {
            var stackLabel = GetRepresentativeStack()?.Collectible?.Code?.ToString() ?? "(empty)";
            Api.World.Logger.Warning("Produce bin mesh skipped for stack {0}: {1}", stackLabel, ex.Message);
        }

        return true;
    }

    /// <summary>
    /// No per-slot display matrices, because AddPileMeshes positions every pile itself instead of
    /// using the base display layout.
    /// </summary>
    protected override float[][] genTransformationMatrices() => [];

    /// <summary>
    /// Builds the pile from the first non-empty slot only. A custom fill mesh wins when one exists,
    /// otherwise the item mesh is repeated for the visible count with config, per-item debug and
    /// per-class adjustments.
    /// </summary>
    private void AddPileMeshes(ITerrainMeshPool mesher)
    {
        var representativeSlot = GetRepresentativeSlot();
        var representative = representativeSlot?.Itemstack;
        if (representativeSlot == null || representative == null)
        {
            return;
        }

        var totalCount = GetTotalCount();
        var maxCount = GetMaxContentCount(Math.Max(1, representative.Collectible?.MaxStackSize ?? 64));

        // Both the spec and a built mesh are required. If the fill shape fails to build, the grid
        // layout below is used instead.
        if (TryGetCustomFillShapeSpec(representative, out var customFillShape) &&
            TryGetCustomFillMesh(representative, totalCount, maxCount, customFillShape, out var customFillMesh))
        {
            AddCustomFillMesh(mesher, customFillMesh!, customFillShape.ScaleMultiplier, representative);
            return;
        }

        // One mesh from the representative slot serves for every pile, and the pile loop varies
        // only its placement.
        var meshData = getOrCreateMesh(representativeSlot, 0);
        if (meshData == null)
        {
            return;
        }

        var itemCode = GetDebugItemCode(representative);
        var useDebugOverrides = ClutterDebugState.IsEditableOverride(DebugProfile, itemCode);
        // For example, 100 items against a capacity of 256 give a fill of 0.39, and 0.39 × 9 = 3.5
        // rounds up to 4 piles. A positive debug count replaces this, clamped to 1..9.
        var visibleCount = GetVisibleCount(totalCount, maxCount);
        if (useDebugOverrides)
        {
            var debugCount = ClutterDebugState.GetVisiblePileCountOverride(DebugProfile, itemCode);
            if (debugCount > 0)
            {
                visibleCount = Math.Clamp(debugCount, 1, MaxVisualItems);
            }
        }

        if (visibleCount <= 0)
        {
            return;
        }

        var rotationDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);
        var measuredBounds = DisplayMeshLayout.Measure(meshData);
        var alignmentBounds = GetAlignmentBounds(representative, measuredBounds);
        // An explicit class override beats the automatic resolver. The result is recorded so the
        // debug tooling can show which class was used.
        var shapeClass = ClutterDebugState.TryGetItemShapeClassOverride(DebugProfile, itemCode, out var overriddenClass)
            ? overriddenClass
            : DisplayItemAutoLayoutResolver.ResolveShapeClassForDebug(representative, Api, DebugProfile.Key);
        ClutterDebugState.RecordResolvedClass(DebugProfile, itemCode, shapeClass);
        // The final base scale is the fit-to-target size times the per-item debug multiplier
        // (debug mode only) times the per-class multiplier.
        var baseScale = GetBaseScale(representative, measuredBounds) *
                        (useDebugOverrides ? ClutterDebugState.GetExtraScaleMultiplier(DebugProfile, itemCode) : 1.0f) *
                        ClutterDebugState.GetClassExtraScaleMultiplier(DebugProfile, shapeClass);
        var spreadMultiplier = GetConfiguredSeparationMultiplier(representative) *
                               (useDebugOverrides ? ClutterDebugState.GetExtraSeparationMultiplier(DebugProfile, itemCode) : 1.0f) *
                               ClutterDebugState.GetClassExtraSeparationMultiplier(DebugProfile, shapeClass);
        // The fill ratio grows the piles slightly with content: fillScale runs from 0.92 when
        // nearly empty to 1.02 when full, for example 0.97 at half full.
        var fillRatio = maxCount <= 0 ? 0f : Math.Clamp((float)totalCount / maxCount, 0f, 1f);
        var fillScale = 0.92f + 0.10f * fillRatio;
        var surfacePitchDeg = useDebugOverrides ? ClutterDebugState.GetSurfacePitchDeg(DebugProfile, itemCode) : 0f;
        var wholeYOffset = useDebugOverrides ? ClutterDebugState.GetWholePileYOffset(DebugProfile, itemCode) : 0f;
        var wholeXOffset = useDebugOverrides ? ClutterDebugState.GetWholePileXOffset(DebugProfile, itemCode) : 0f;
        var wholeZOffset = useDebugOverrides ? ClutterDebugState.GetWholePileZOffset(DebugProfile, itemCode) : 0f;
        var wholeRotX = useDebugOverrides ? ClutterDebugState.GetWholePileRotationX(DebugProfile, itemCode) : 0f;
        var wholeRotY = useDebugOverrides ? ClutterDebugState.GetWholePileRotationY(DebugProfile, itemCode) : 0f;
        var wholeRotZ = useDebugOverrides ? ClutterDebugState.GetWholePileRotationZ(DebugProfile, itemCode) : 0f;
        // Per-class adjustments are always added on top. Per-item values apply only when the item
        // is in editable-override mode and are zero otherwise.
        wholeYOffset += ClutterDebugState.GetClassWholePileYOffset(DebugProfile, shapeClass);
        surfacePitchDeg += ClutterDebugState.GetClassSurfacePitchDeg(DebugProfile, shapeClass);
        wholeXOffset += ClutterDebugState.GetClassWholePileXOffset(DebugProfile, shapeClass);
        wholeZOffset += ClutterDebugState.GetClassWholePileZOffset(DebugProfile, shapeClass);
        wholeRotX += ClutterDebugState.GetClassWholePileRotationX(DebugProfile, shapeClass);
        wholeRotY += ClutterDebugState.GetClassWholePileRotationY(DebugProfile, shapeClass);
        wholeRotZ += ClutterDebugState.GetClassWholePileRotationZ(DebugProfile, shapeClass);

        for (var i = 0; i < visibleCount; i++)
        {
            // Indexing PileOffsets by i is in range because visibleCount never exceeds
            // MaxVisualItems.
            var offset = useDebugOverrides ? ClutterDebugState.GetPileOffset(DebugProfile, itemCode, i) : PileOffsets[i];
            var extraScale = useDebugOverrides ? ClutterDebugState.GetPileScale(DebugProfile, itemCode, i) : 1.0f;
            var extraRotX = useDebugOverrides ? ClutterDebugState.GetPileRotationX(DebugProfile, itemCode, i) : 0f;
            var extraRotZ = useDebugOverrides ? ClutterDebugState.GetPileRotationZ(DebugProfile, itemCode, i) : 0f;
            var scale = baseScale * fillScale * extraScale;
            // Spread multiplies only X and Z, so separation widens the grid without lifting it.
            var offsetX = offset.X * spreadMultiplier;
            var offsetZ = offset.Z * spreadMultiplier;
            // Anchors each copy at the block centre (0.5, 0, 0.5). Y adds the grid height, the
            // whole-pile lift and a slope term taken from the final Z.
            DisplayMeshLayout.AddAnchoredMesh(
                mesher,
                meshData,
                alignmentBounds,
                rotationDeg,
                0.5f,
                0f,
                0.5f,
                offsetX + wholeXOffset,
                offset.Y + wholeYOffset + GetSurfaceSlopeYOffset(offsetZ + wholeZOffset, surfacePitchDeg),
                offsetZ + wholeZOffset,
                offset.W + wholeRotY,
                extraRotX + wholeRotX,
                extraRotZ + wholeRotZ,
                scale);
        }
    }

    /// <summary>
    /// Places the single fill mesh anchored at height 0.275. Per-pile offsets, fill scaling and
    /// surface slope are not applied here.
    /// </summary>
    private void AddCustomFillMesh(ITerrainMeshPool mesher, MeshData mesh, float extraScale, ItemStack representative)
    {
        var itemCode = GetDebugItemCode(representative);
        var useDebugOverrides = ClutterDebugState.IsEditableOverride(DebugProfile, itemCode);
        var bounds = DisplayMeshLayout.Measure(mesh);
        var shapeClass = ClutterDebugState.TryGetItemShapeClassOverride(DebugProfile, itemCode, out var overriddenClass)
            ? overriddenClass
            : DisplayItemAutoLayoutResolver.ResolveShapeClassForDebug(representative, Api, DebugProfile.Key);
        ClutterDebugState.RecordResolvedClass(DebugProfile, itemCode, shapeClass);
        var baseScale = GetFillMeshBaseScale(bounds) *
                        extraScale *
                        (useDebugOverrides ? ClutterDebugState.GetExtraScaleMultiplier(DebugProfile, itemCode) : 1.0f) *
                        ClutterDebugState.GetClassExtraScaleMultiplier(DebugProfile, shapeClass);
        var rotationYaw = BlockBoxUtil.GetFacingYRotationDeg(Block);
        var wholeXOffset = useDebugOverrides ? ClutterDebugState.GetWholePileXOffset(DebugProfile, itemCode) : 0f;
        var wholeYOffset = useDebugOverrides ? ClutterDebugState.GetWholePileYOffset(DebugProfile, itemCode) : 0f;
        var wholeZOffset = useDebugOverrides ? ClutterDebugState.GetWholePileZOffset(DebugProfile, itemCode) : 0f;
        var wholeRotX = useDebugOverrides ? ClutterDebugState.GetWholePileRotationX(DebugProfile, itemCode) : 0f;
        var wholeRotY = useDebugOverrides ? ClutterDebugState.GetWholePileRotationY(DebugProfile, itemCode) : 0f;
        var wholeRotZ = useDebugOverrides ? ClutterDebugState.GetWholePileRotationZ(DebugProfile, itemCode) : 0f;
        wholeXOffset += ClutterDebugState.GetClassWholePileXOffset(DebugProfile, shapeClass);
        wholeYOffset += ClutterDebugState.GetClassWholePileYOffset(DebugProfile, shapeClass);
        wholeZOffset += ClutterDebugState.GetClassWholePileZOffset(DebugProfile, shapeClass);
        wholeRotX += ClutterDebugState.GetClassWholePileRotationX(DebugProfile, shapeClass);
        wholeRotY += ClutterDebugState.GetClassWholePileRotationY(DebugProfile, shapeClass);
        wholeRotZ += ClutterDebugState.GetClassWholePileRotationZ(DebugProfile, shapeClass);

        DisplayMeshLayout.AddAnchoredMesh(
            mesher,
            mesh,
            bounds,
            rotationYaw,
            0.5f,
            0.275f,
            0.5f,
            wholeXOffset,
            wholeYOffset,
            wholeZOffset,
            wholeRotY,
            wholeRotX,
            wholeRotZ,
            baseScale);
    }

    /// <summary>
    /// Meshes come from DisplayMeshFactory keyed by the slot's cache key. The callback applies the
    /// bin transforms to each newly built mesh that has a stack.
    /// </summary>
    protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        var cacheKey = getMeshCacheKey(slot);
        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            MeshCache,
            slot,
            index,
            cacheKey,
            "displayed item shape",
            null,
            (itemSlot, mesh) =>
            {
                if (itemSlot.Itemstack != null)
                {
                    ApplyProduceBinTransforms(itemSlot.Itemstack, mesh);
                }

                return;
            },
            null);
    }

    /// <summary>
    /// The cache key includes the total and capacity, so every distinct count gets its own fill
    /// mesh. For example, going from 10 to 11 items misses the cache and builds anew.
    /// </summary>
    private bool TryGetCustomFillMesh(ItemStack stack, int totalCount, int maxCount, in CustomFillShapeSpec spec, out MeshData? mesh)
    {
        var cacheKey = GetCustomFillMeshCacheKey(stack, totalCount, maxCount, spec);
        if (MeshCache.TryGetValue(cacheKey, out mesh))
        {
            return true;
        }

        // The filter callback trims the shape's root elements to the visible count before the mesh
        // is built.
        if (!FillShapeLoader.TryBuild(
                capi,
                spec.ShapeLocation,
                stack,
                spec.TextureKeys,
                roots => FilterVisibleFillElements(roots, totalCount, maxCount),
                out mesh,
                out var error))
        {
            Api.World.Logger.Warning(
                "Produce bin fill mesh unavailable for {0} using {1}: {2}",
                stack.Collectible?.Code,
                spec.ShapeLocation,
                error);
            mesh = null;
            return false;
        }

        // Only successful builds are cached, so a failed shape is retried and logged again at the
        // next tesselation.
        MeshCache[cacheKey] = mesh;
        return true;
    }

    /// <summary>
    /// Succeeds only when the registry has render info for this stack under "producebin" and a
    /// shape location can be resolved from it, possibly from the configured fallback.
    /// </summary>
    private static bool TryGetCustomFillShapeSpec(ItemStack? stack, out CustomFillShapeSpec spec)
    {
        spec = default;
        if (!PatchableRestrictionRegistry.TryGetRenderInfo(stack, "producebin", out var renderInfo))
        {
            return false;
        }

        var shapeLocation = renderInfo.ResolveShape(allowConfiguredFallback: true);
        if (shapeLocation == null)
        {
            return false;
        }

        spec = new CustomFillShapeSpec(
            shapeLocation,
            renderInfo.HasTextureKeys ? renderInfo.TextureKeys : DefaultFillTextureKeys,
            renderInfo.HasScaleMultiplier ? renderInfo.ScaleMultiplier!.Value : 1f);
        return true;
    }

    /// <summary>
    /// Keeps the first visibleCount root elements in order, cloned. For example, 6 roots with 50 of
    /// 100 stored gives ceil(0.5 × 6) = 3 elements. Returns null when nothing is visible.
    /// </summary>
    private static ShapeElement[]? FilterVisibleFillElements(ShapeElement[] roots, int totalCount, int maxCount)
    {
        var visibleCount = GetVisibleCount(totalCount, maxCount, roots.Length);
        if (visibleCount <= 0)
        {
            return null;
        }

        var filtered = new List<ShapeElement>(visibleCount);
        for (var i = 0; i < roots.Length && filtered.Count < visibleCount; i++)
        {
            filtered.Add(roots[i].Clone());
        }

        return filtered.Count == 0 ? null : filtered.ToArray();
    }

    private static string GetCustomFillMeshCacheKey(ItemStack stack, int totalCount, int maxCount, in CustomFillShapeSpec spec)
    {
        var textureTag = FillShapeLoader.GetTextureCacheTag(stack, spec.TextureKeys);
        // The key combines shape, total, capacity, item code and texture tag, so two items sharing
        // one shape never share a mesh.
        return $"producebinfill:{spec.ShapeLocation}:{totalCount}:{maxCount}:{stack.Collectible?.Code}:{textureTag}";
    }

    /// <summary>
    /// The first non-empty slot in index order. It decides both the kind that CanAccept enforces
    /// and the mesh that gets drawn.
    /// </summary>
    private ItemSlot? GetRepresentativeSlot()
    {
        if (inventory == null)
        {
            return null;
        }

        for (var i = 0; i < inventory.Count; i++)
        {
            var slot = inventory[i];
            if (!slot.Empty)
            {
                return slot;
            }
        }

        return null;
    }

    private ItemStack? GetRepresentativeStack() => GetRepresentativeSlot()?.Itemstack;

    /// <summary>
    /// Sums StackSize over every slot, empty ones included.
    /// </summary>
    private int GetTotalCount()
    {
        if (inventory == null)
        {
            return 0;
        }

        var total = 0;
        for (var i = 0; i < inventory.Count; i++)
        {
            total += inventory[i].StackSize;
        }

        return total;
    }

    /// <summary>
    /// Default target is 0.24 × 0.18 × 0.24, and paths containing "pumpkin" get 0.20 × 0.16 × 0.20.
    /// The block check runs last, so any block stack ends at 0.21 × 0.17 × 0.21 even if it is a
    /// pumpkin.
    /// </summary>
    private static float GetBaseScale(ItemStack stack, DisplayMeshBounds bounds)
    {
        var path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        var targetFootprint = 0.24f;
        var targetHeight = 0.18f;
        var targetDepth = 0.24f;

        if (path.Contains("pumpkin", StringComparison.Ordinal))
        {
            targetFootprint = 0.20f;
            targetHeight = 0.16f;
            targetDepth = 0.20f;
        }

        if (stack.Class == EnumItemClass.Block)
        {
            targetFootprint = 0.21f;
            targetHeight = 0.17f;
            targetDepth = 0.21f;
        }

        return DisplayMeshLayout.UniformScaleToFit(bounds, targetFootprint, targetHeight, targetDepth) *
               GetConfiguredScaleMultiplier(stack);
    }

    private static float GetFillMeshBaseScale(DisplayMeshBounds bounds)
        => DisplayMeshLayout.UniformScaleToFit(bounds, FillMeshTargetWidth, FillMeshTargetHeight, FillMeshTargetDepth);

    /// <summary>
    /// Applies the attribute transform first. Items with no shape or a voxelized texture are then
    /// turned 90° about X, scaled to a third and lowered by 0.46875 so they lie flat.
    /// </summary>
    private static void ApplyProduceBinTransforms(ItemStack stack, MeshData mesh)
    {
        var transform = GetProduceBinTransform(stack);
        DisplayMeshLayout.ApplyModelTransform(mesh, transform);

        if (stack.Class == EnumItemClass.Item && (stack.Item!.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0.0f, 0.0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    /// <summary>
    /// Lookup order is stack item attributes before collectible attributes, and within each the
    /// bin, rack and display transform names in that order. The first one found wins.
    /// </summary>
    private static ModelTransform? GetProduceBinTransform(ItemStack stack)
    {
        return stack.ItemAttributes?["onProduceBinTransform"].AsObject<ModelTransform>(null!)
               ?? stack.ItemAttributes?["onProduceRackTransform"].AsObject<ModelTransform>(null!)
               ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>(null!)
               ?? stack.Collectible?.Attributes?["onProduceBinTransform"].AsObject<ModelTransform>(null!)
               ?? stack.Collectible?.Attributes?["onProduceRackTransform"].AsObject<ModelTransform>(null!)
               ?? stack.Collectible?.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null!);
    }

    /// <summary>
    /// Bounds are adjusted by the same transform so anchoring matches the transformed mesh.
    /// </summary>
    private static DisplayMeshBounds GetAlignmentBounds(ItemStack stack, DisplayMeshBounds bounds)
    {
        return DisplayMeshLayout.GetAlignmentBounds(bounds, GetProduceBinTransform(stack));
    }

    /// <summary>
    /// Only perishing is altered; every other transition type runs at multiplier 1.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack? stack, float baseMul)
    {
        if (transType != EnumTransitionType.Perish)
        {
            return 1f;
        }

        return ProduceStoragePerishDefaults.AsFinalTransitionMultiplier(GetTargetPerishRate(), baseMul);
    }

    private void AppendPerishRateInfo(StringBuilder sb)
    {
        sb.AppendLine(Lang.Get("Stored food perish speed: {0}x", Math.Round(GetTargetPerishRate(), 2)));
    }

    private void AppendFreshnessInfo(StringBuilder sb)
    {
        if (Api == null || inventory == null)
        {
            return;
        }

        FoodStorageUtil.AppendAggregateFreshnessInfo(Api, inventory, 0, inventory.Count, sb);
    }

    /// <summary>
    /// A positive per-item entry replaces the category multiplier. Either one is then multiplied by
    /// the global multiplier.
    /// </summary>
    private static float GetConfiguredScaleMultiplier(ItemStack stack)
    {
        var configKey = (stack.Collectible?.Code?.ToString() ?? string.Empty).ToLowerInvariant();
        if (VisualConfig.ItemScaleMultipliers.TryGetValue(configKey, out var itemScale) && itemScale > 0f)
        {
            return itemScale * VisualConfig.GlobalScaleMultiplier;
        }

        return GetCategoryScaleMultiplier(stack) * VisualConfig.GlobalScaleMultiplier;
    }

    private static float GetCategoryScaleMultiplier(ItemStack stack)
    {
        return GetContentCategory(stack) switch
        {
            ProduceBinContentCategory.Fruit => VisualConfig.FruitScaleMultiplier,
            ProduceBinContentCategory.Mushroom => VisualConfig.MushroomScaleMultiplier,
            _ => VisualConfig.VegetableScaleMultiplier
        };
    }

    /// <summary>
    /// A positive per-item spread is multiplied into the global separation. Otherwise only the
    /// global separation applies.
    /// </summary>
    private static float GetConfiguredSeparationMultiplier(ItemStack stack)
    {
        var configKey = (stack.Collectible?.Code?.ToString() ?? string.Empty).ToLowerInvariant();
        if (VisualConfig.ItemSeparationMultipliers.TryGetValue(configKey, out var itemSpread) && itemSpread > 0f)
        {
            return BaseGridSpreadScale * itemSpread * VisualConfig.SeparationMultiplier;
        }

        return BaseGridSpreadScale * VisualConfig.SeparationMultiplier;
    }

    /// <summary>
    /// Returns a copy so callers cannot change the shared grid. Out-of-range indices get the centre
    /// position at height 0.275.
    /// </summary>
    internal static Vec4f GetDefaultPileOffsetForIndex(int index)
    {
        if (index < 0 || index >= PileOffsets.Length)
        {
            return new Vec4f(0f, 0.275f, 0f, 0f);
        }

        var vec = PileOffsets[index];
        return new Vec4f(vec.X, vec.Y, vec.Z, vec.W);
    }

    private static string? GetDebugItemCode(ItemStack? stack)
    {
        return stack?.Collectible?.Code?.ToString()?.ToLowerInvariant();
    }

    /// <summary>
    /// The lift is tan(pitch) × z. For example, a 10° pitch at z = 0.18 gives about 0.032. Pitches
    /// under 0.001° are treated as flat.
    /// </summary>
    private static float GetSurfaceSlopeYOffset(float offsetZ, float surfacePitchDeg)
    {
        if (Math.Abs(surfacePitchDeg) < 0.001f)
        {
            return 0f;
        }

        return (float)Math.Tan(surfacePitchDeg * GameMath.DEG2RAD) * offsetZ;
    }

    /// <summary>
    /// A patched category takes precedence, with unknown strings mapped to vegetable. Otherwise a
    /// path containing "mushroom" beats a fruit food category, and vegetable is the final fallback.
    /// </summary>
    private static ProduceBinContentCategory GetContentCategory(ItemStack stack)
    {
        if (ProduceStorageRules.TryGetPatchedBinCategory(stack, out var patchedCategory))
        {
            return patchedCategory switch
            {
                "fruit" => ProduceBinContentCategory.Fruit,
                "mushroom" => ProduceBinContentCategory.Mushroom,
                _ => ProduceBinContentCategory.Vegetable
            };
        }

        var path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (path.Contains("mushroom", StringComparison.Ordinal))
        {
            return ProduceBinContentCategory.Mushroom;
        }

        var nutrition = stack.Collectible?.GetNutritionProperties(null, stack, null);
        if (nutrition?.FoodCategory == EnumFoodCategory.Fruit)
        {
            return ProduceBinContentCategory.Fruit;
        }

        return ProduceBinContentCategory.Vegetable;
    }

    private void EnsureInventory() => InventoryLifecycleHelper.Ensure(ref inventory, () => new InventoryGeneric(InventorySlotCount, $"{InventoryClassName}-0", null, null));

    /// <summary>
    /// MarkDirty(true) also requests a client redraw, which triggers the tesselation that rebuilds
    /// from the flag set just above.
    /// </summary>
    private void MarkVisualDirty()
    {
        meshesDirty = true;
        MarkDirty(true);
    }

    /// <summary>
    /// Both the tooltip and the perish callback read the server config each time, so a config
    /// change takes effect without rebuilding the inventory.
    /// </summary>
    private float GetTargetPerishRate()
    {
        return ProduceStoragePerishDefaults.ToFinalPerishRateFromConfig(
            CoreModSystem.ServerConfig.ProduceBinPerishMultiplier);
    }

    /// <summary>
    /// Maps fill onto 1..MaxVisualItems, so any non-empty bin shows at least one pile.
    /// </summary>
    private static int GetVisibleCount(int totalCount, int maxCount)
    {
        if (totalCount <= 0 || maxCount <= 0)
        {
            return 0;
        }

        var fill = Math.Clamp((float)totalCount / maxCount, 0f, 1f);
        return Math.Clamp((int)Math.Ceiling(fill * MaxVisualItems), 1, MaxVisualItems);
    }

    /// <summary>
    /// Same mapping against a caller-given maximum, used for fill-shape root elements. Zero or
    /// fewer elements yields 0.
    /// </summary>
    private static int GetVisibleCount(int totalCount, int maxCount, int maxVisibleItems)
    {
        if (maxVisibleItems <= 0 || totalCount <= 0 || maxCount <= 0)
        {
            return 0;
        }

        var fill = Math.Clamp((float)totalCount / maxCount, 0f, 1f);
        return Math.Clamp((int)Math.Ceiling(fill * maxVisibleItems), 1, maxVisibleItems);
    }

    /// <summary>
    /// Capacity in items for one kind, scaled by its stack size and the configured number of stored
    /// stacks.
    /// </summary>
    private static int GetMaxContentCount(int stackUnit)
        => ConfiguredStorageCapacity.ForStacks(stackUnit, CoreModSystem.ServerConfig.ProduceBinStoredStacks);

    /// <summary>
    /// Cannot exceed the real slot count even if the config asks for more stacks.
    /// </summary>
    private int GetPreferredSlotCount() => Math.Min(CoreModSystem.ServerConfig.ProduceBinStoredStacks, inventory?.Count ?? InventorySlotCount);

    private static ProduceBinRenderConfig CreateVisualConfig()
    {
        var config = new ProduceBinRenderConfig();
        config.EnsureDefaults();
        return config;
    }

    /// <summary>
    /// Immutable bundle of a fill shape's location, texture keys and scale multiplier. It is passed
    /// by in-reference to avoid copies.
    /// </summary>
    private readonly struct CustomFillShapeSpec(
        AssetLocation shapeLocation,
        string[] textureKeys,
        float scaleMultiplier)
    {
        public AssetLocation ShapeLocation { get; } = shapeLocation;

        public string[] TextureKeys { get; } = textureKeys;

        public float ScaleMultiplier { get; } = scaleMultiplier;
    }

    /// <summary>
    /// Vegetable is the first member and the fallback for anything not recognised as fruit or
    /// mushroom.
    /// </summary>
    private enum ProduceBinContentCategory
    {
        Vegetable,
        Fruit,
        Mushroom
    }
}
