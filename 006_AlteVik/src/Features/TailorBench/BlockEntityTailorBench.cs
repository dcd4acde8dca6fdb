/*
 * Stores and displays items on a tailor bench with 30 slots: supply slots 0 and 1 for flax twine
 * or fibers, material slots 2 to 17 for cloth and leather, and drawer slots 18 to 29. Each slot
 * index maps to a category, and that category decides which items a slot accepts, its capacity,
 * its sound, its tooltip lines and how it is drawn. Supply slots are drawn as fill shapes with a
 * piece count that grows with stack size. Leather in the back half of the material slots uses a
 * leather fill shape, and a patch registry can swap in another shape for either. Any slot whose
 * fill mesh cannot be built falls back to the item's own mesh, placed and scaled to fit its slot
 * box. Fill meshes are cached per content and piece count, and that cache is emptied together with
 * the base mesh caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using AlteVik.Features.Workbench;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.TailorBench;

public sealed class BlockEntityTailorBench : BlockEntityBenchBase
{
    /// <summary>
    /// Supply display rates: one fiber piece per 10 fibers, up to 21 pieces, so 210 or more fibers
    /// show the full fill. One twine piece per 20 twine, up to 15 pieces, so 300 or more twine show
    /// the full fill.
    /// </summary>
    private const int FlaxFibersPerVisiblePiece = 10;
    private const int MaxVisibleFlaxFiberPieces = 21;
    private const int FlaxTwinePerVisiblePiece = 20;
    private const int MaxVisibleFlaxTwinePieces = 15;

    private static readonly AssetLocation SupplyPlaceRemoveSound = new("sounds/player/collect2");

    /// <summary>
    /// Both texture keys resolve to debarked wood, with the {material} placeholder filled in by the
    /// base class from the bench's material.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> TailorBenchMaterialTextureTemplates =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["2"] = "game:block/wood/debarked/{material}",
            ["texture"] = "game:block/wood/debarked/{material}"
        };

    private static readonly string[] TailorBenchDrawerOpenAnimationCodes =
    [
        "drawer2open",
        "drawer3open"
    ];

    private static readonly string[] TailorBenchDrawerElementNames =
    [
        "drawer 2",
        "drawer_2"
    ];

    private static readonly AssetLocation TailorBenchFlaxFibersFillShapeLocation = new("altevik:util/benches/tailorbench/tailorbench_flaxfibersfill");
    private static readonly AssetLocation TailorBenchFlaxTwineFillShapeLocation = new("altevik:util/benches/tailorbench/tailorbench_flaxtwinefill");
    private static readonly AssetLocation TailorBenchLeatherFillShapeLocation = new("altevik:util/benches/tailorbench/tailorbench_leatherfill");
    private static readonly string[] TwineFillTextureKeys = ["linen", "kapok", "all"];
    private static readonly string[] FiberFillTextureKeys = ["fibers", "all"];
    private static readonly string[] LeatherFillTextureKeys = ["leather", "null", "all"];

    /// <summary>
    /// Holds supply, leather and patched fill meshes under keys that begin "tailorbenchsupply:",
    /// "tailorbenchmaterial:" or "tailorbenchpatched:", so the three kinds never collide. Failed
    /// builds are not stored, so they are tried again on the next tessellation.
    /// </summary>
    private readonly Dictionary<string, MeshData> supplyFillMeshCache = new();

    /// <summary>
    /// Derived only from the slot index by GetSlotCategory, never from the slot's contents.
    /// </summary>
    private enum TailorBenchSlotCategory
    {
        Supply = 0,
        Material = 1,
        Drawer = 2
    }

    /// <summary>
    /// Describes one supply kind: its cache and registry rule keys, its fill shape and texture
    /// keys, how many items make a visible piece, the piece limit, the slot capacity, and the slot
    /// whose box the fill shape is modelled for.
    /// </summary>
    private readonly struct TailorBenchSupplySettings
    {
        public TailorBenchSupplySettings(
            string cacheKey,
            string ruleKey,
            AssetLocation shapeLocation,
            string[] textureKeys,
            int unitsPerVisiblePiece,
            int maxVisiblePieces,
            int maxSlotStackSize,
            int nativeSlotIndex)
        {
            CacheKey = cacheKey;
            RuleKey = ruleKey;
            ShapeLocation = shapeLocation;
            TextureKeys = textureKeys;
            UnitsPerVisiblePiece = unitsPerVisiblePiece;
            MaxVisiblePieces = maxVisiblePieces;
            MaxSlotStackSize = maxSlotStackSize;
            NativeSlotIndex = nativeSlotIndex;
        }

        public string CacheKey { get; }

        public string RuleKey { get; }

        public AssetLocation ShapeLocation { get; }

        public string[] TextureKeys { get; }

        public int UnitsPerVisiblePiece { get; }

        public int MaxVisiblePieces { get; }

        public int MaxSlotStackSize { get; }

        public int NativeSlotIndex { get; }
    }

    /// <summary>
    /// Shape, texture keys and extra scale from a patch registry entry, used instead of the
    /// built-in fill shape.
    /// </summary>
    private readonly record struct PatchableFillSpec(AssetLocation ShapeLocation, string[] TextureKeys, float ScaleMultiplier);

    public BlockEntityTailorBench()
        : base(2, 12, 30, "tailorbench")
    {
    }

    /// <summary>
    /// These values must agree with each other: 18 + 12 drawer slots = 30 slots, and 2 drawers × 6
    /// sections = 12 drawer slots.
    /// </summary>
    protected override int DrawerCount => 2;

    protected override int DrawerSlotOffset => 18;

    protected override int DrawerSlotCount => 12;

    protected override int DrawerSectionsPerDrawer => 6;

    protected override int SlotCount => 30;

    protected override float MaxDrawerTravel => 0.75f;

    protected override string BenchCode => "tailorbench";

    protected override IReadOnlyDictionary<string, string> MaterialTextureTemplates => TailorBenchMaterialTextureTemplates;

    protected override string[] DrawerOpenAnimationCodes => TailorBenchDrawerOpenAnimationCodes;

    protected override string[] DrawerElementNames => TailorBenchDrawerElementNames;

    /// <summary>
    /// Returns false for null. Otherwise it accepts twine, fiber or cloth/leather by registry match
    /// or code path, without checking which slot the item would go to.
    /// </summary>
    public static bool IsAcceptedTailorBenchItem(ItemStack stack)
    {
        return stack != null && (IsFlaxTwine(stack) || IsFlaxFiber(stack) || IsMaterial(stack));
    }

    protected override DrawerItemRendererBase CreateDrawerItemRenderer(ICoreClientAPI clientApi)
        => new TailorBenchDrawerItemRenderer(clientApi, this);

    /// <summary>
    /// Only drawer slots add food-storage tooltip lines. Supply and material slots add nothing
    /// here.
    /// </summary>
    protected override void AppendOccupiedSlotInfo(int slotIndex, ItemSlot slot, StringBuilder sb)
    {
        if (slotIndex >= DrawerSlotOffset)
        {
            FoodStorageUtil.TryAppendTooltip(Api, Pos, slot, sb);
        }
    }

    /// <summary>
    /// If the block is not a BlockTailorBench, this returns false and leaves slotIndex at -1.
    /// </summary>
    protected override bool TryResolveTooltipSlotIndex(BlockSelection selection, out int slotIndex)
    {
        slotIndex = -1;
        return Block is BlockTailorBench benchBlock
            && benchBlock.TryResolveTooltipSlotIndex(selection, Pos, this, out slotIndex);
    }

    /// <summary>
    /// Either supply kind is accepted in either supply slot. Drawer slots accept anything at this
    /// level.
    /// </summary>
    protected override bool IsAcceptedForSlot(ItemStack stack, int slotIndex)
    {
        return GetSlotCategory(slotIndex) switch
        {
            TailorBenchSlotCategory.Supply => TryGetTailorBenchSupplySettings(stack, out _),
            TailorBenchSlotCategory.Material => IsMaterial(stack),
            TailorBenchSlotCategory.Drawer => true,
            _ => false
        };
    }

    protected override void EnsureSlotCapacity(ItemSlot slot, int slotIndex, ItemStack sourceStack)
    {
        // Falls back to 64 when the stack has no collectible, and is at least 1 so a slot never
        // gets a zero capacity.
        var defaultCapacity = Math.Max(1, sourceStack.Collectible?.MaxStackSize ?? 64);
        // Supply capacity comes from the server config for the stack's kind, not from the item's
        // own stack size. A non-supply item in a supply slot falls through to the default
        // capacity.
        if (GetSlotCategory(slotIndex) == TailorBenchSlotCategory.Supply
            && TryGetTailorBenchSupplySettings(sourceStack, out var supplySettings))
        {
            slot.MaxSlotStackSize = supplySettings.MaxSlotStackSize;
            return;
        }

        slot.MaxSlotStackSize = GetSlotCategory(slotIndex) switch
        {
            TailorBenchSlotCategory.Material => defaultCapacity,
            TailorBenchSlotCategory.Drawer => ConfiguredStorageCapacity.DrawerSlot(sourceStack),
            _ => defaultCapacity,
        };
    }

    protected override int MoveIntoTargetSlot(
        ItemSlot sourceSlot,
        ItemSlot target,
        int slotIndex,
        int moveBudget,
        ItemStack sourceStack)
    {
        // Uses the storage transfer helper when the base class reports an oversized merge, and the
        // slot's own TryPutInto otherwise. The return value is the count that was moved.
        return ShouldUseOversizedSlotMerge(target, sourceStack)
            ? StorageTransferUtil.MoveIntoSlot(sourceSlot, target, moveBudget)
            : sourceSlot.TryPutInto(Api.World, target, moveBudget);
    }

    protected override void OnSlotPut(int slotIndex)
    {
        PlaySlotSound(slotIndex);
    }

    protected override void OnSlotTaken(int slotIndex)
    {
        PlaySlotSound(slotIndex);
    }

    protected override float GetTransitionSpeedMultiplier(EnumTransitionType transType, ItemStack stack, float baseMul)
    {
        // The food-storage spoilage multiplier applies only when the stack is found in a drawer
        // slot (index 18 and up). Stacks anywhere else get 1, not baseMul.
        return FoodStorageUtil.TryFindSlotIndex(inventory, stack, slotIndex => slotIndex >= DrawerSlotOffset, out _)
            ? FoodStorageUtil.GetTransitionSpeedMultiplier(Api, Pos, transType, stack, baseMul)
            : 1f;
    }

    protected override void ClearAdditionalMeshCaches()
    {
        supplyFillMeshCache.Clear();
    }

    private void PlaySlotSound(int slotIndex)
    {
        // Plays only on the client and only for the two supply slots, so material and drawer
        // changes are silent here.
        if (Api?.Side == EnumAppSide.Client && GetSlotCategory(slotIndex) == TailorBenchSlotCategory.Supply)
        {
            Api.World.PlaySoundAt(SupplyPlaceRemoveSound, Pos, -0.5, null, true, 16f);
        }
    }

    protected override void AddStaticSlotMeshes(ITerrainMeshPool mesher)
    {
        if (inventory == null)
        {
            return;
        }

        // Only slots below 18 are meshed here, into the static terrain mesh. Drawer contents are
        // drawn by the drawer item renderer so they can move with the drawers.
        for (var slotIndex = 0; slotIndex < DrawerSlotOffset; slotIndex++)
        {
            var slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack == null)
            {
                continue;
            }

            if (GetSlotCategory(slotIndex) == TailorBenchSlotCategory.Supply)
            {
                AddSupplyMeshes(mesher, slotIndex);
            }
            else if (GetSlotCategory(slotIndex) == TailorBenchSlotCategory.Material)
            {
                AddMaterialMeshes(mesher, slotIndex);
            }
            else
            {
                AddSingleSlotMesh(mesher, slotIndex);
            }
        }
    }

    private void AddSupplyMeshes(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        var stack = slot.Itemstack;
        if (slot.Empty || stack == null)
        {
            return;
        }

        if (!TryGetTailorBenchSupplySettings(stack, out var supplySettings))
        {
            AddSingleSlotMesh(mesher, slotIndex);
            return;
        }

        // The fallback order is: a patched fill shape with its own scale, then the built-in fill
        // shape for the supply kind, then the plain item mesh.
        var visiblePieces = GetVisibleTailorBenchSupplyPieces(slot, supplySettings);
        if (TryGetPatchedTailorBenchFillSpec(stack, slotIndex, out var patchSpec)
            && TryBuildPatchedTailorBenchFillMesh(stack, patchSpec, visiblePieces, out var patchedMesh))
        {
            mesher.AddMeshData(
                patchedMesh,
                GetTailorBenchSupplyFillMeshMatrix(slotIndex, supplySettings, patchSpec.ScaleMultiplier),
                1);
            return;
        }

        if (!TryGetOrCreateTailorBenchSupplyFillMesh(stack, slotIndex, visiblePieces, supplySettings, out var supplyMesh))
        {
            AddSingleSlotMesh(mesher, slotIndex);
            return;
        }

        mesher.AddMeshData(supplyMesh, GetTailorBenchSupplyFillMeshMatrix(slotIndex, supplySettings), 1);
    }

    private void AddMaterialMeshes(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        var stack = slot.Itemstack;
        if (slot.Empty || stack == null)
        {
            return;
        }

        // Patched material fills are built with a piece count of 0, which means no filter, so the
        // whole patched shape is shown whatever the stack size.
        if (TryGetPatchedTailorBenchFillSpec(stack, slotIndex, out var patchSpec)
            && TryBuildPatchedTailorBenchFillMesh(stack, patchSpec, 0, out var patchedMesh))
        {
            AddMaterialFillMesh(mesher, slotIndex, patchedMesh, patchSpec.ScaleMultiplier);
            return;
        }

        // Cloth, and leather in material slots 2 to 9, are shown as the item's own mesh. Only
        // leather in slots 10 to 17 gets the leather fill shape.
        if (!ShouldUseLeatherFillShape(slotIndex, stack))
        {
            AddSingleSlotMesh(mesher, slotIndex);
            return;
        }

        if (!TryGetOrCreateTailorBenchLeatherFillMesh(stack, out var materialMesh))
        {
            AddSingleSlotMesh(mesher, slotIndex);
            return;
        }

        AddMaterialFillMesh(mesher, slotIndex, materialMesh);
    }

    private void AddSingleSlotMesh(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        var stack = slot.Itemstack;
        if (slot.Empty || stack == null)
        {
            return;
        }

        // Places the item mesh bottom-centred in its slot box. Read from the innermost call
        // outwards, the matrix moves the mesh's bounds centre X/Z and min Y to the origin, scales
        // it, moves it to the slot centre relative to the block centre, and rotates the whole
        // block about its centre by the facing.
        var category = GetSlotCategory(slotIndex);
        var mesh = GetOrCreateMesh(slot, slotIndex);
        var meshBounds = DisplayMeshLayout.Measure(mesh);
        var appliedTransform = GetAppliedTransform(slot, category);
        var bounds = DisplayMeshLayout.GetAlignmentBounds(meshBounds, appliedTransform);
        var box = GetNorthBoxForSlot(slotIndex);
        // The final size is the fit-to-box scale times the stack-fill growth times the transform's
        // own scale. The user scale is applied here because ApplyDefaultTransforms applies the
        // transform with its scale reset to 1.
        var baseScale = GetBaseScale(slot, bounds, box, category);
        var fillScale = GetFillScale(slot, category);
        var userScale = GetUserScale(slot, category);

        var targetX = (box.X1 + box.X2) * 0.5f;
        var targetZ = (box.Z1 + box.Z2) * 0.5f;
        // Lifts the mesh just above the slot floor: 0.018 above Y1 for supply slots and 0.015 for
        // the others.
        var baseY = box.Y1 + 0.01f;
        _ = category switch
        {
            TailorBenchSlotCategory.Supply => baseY += 0.008f,
            TailorBenchSlotCategory.Material => baseY += 0.005f,
            _ => baseY += 0.005f
        };

        var finalScale = baseScale * fillScale * userScale;

        mesher.AddMeshData(
            mesh,
            new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(GetFacingRotationDeg())
                .Translate(targetX - 0.5f, baseY, targetZ - 0.5f)
                .Scale(finalScale, finalScale, finalScale)
                .Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ)
                .Values,
            1);
    }

    protected override MeshData GetOrCreateMesh(ItemSlot slot, int slotIndex)
    {
        var cacheKey = GetMeshCacheKey(slot, slotIndex);
        // The mesh is built once per cache key, and the category's default transform is applied
        // only at that first build.
        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            meshCache,
            slot,
            slotIndex,
            cacheKey,
            contentLabel: "displayed item shape",
            initializeMesh: (itemSlot, mesh) => ApplyDefaultTransforms(itemSlot, GetSlotCategory(slotIndex), mesh));
    }

    private string GetMeshCacheKey(ItemSlot slot, int slotIndex)
    {
        var stack = slot.Itemstack;
        var category = GetSlotCategory(slotIndex);
        var categoryKey = category.ToString().ToLowerInvariant();
        var contentKey = DisplayMeshFactory.GetContainedOrCollectibleCacheKey(slot, $"slot-{slotIndex}");
        // Drawer keys also carry a tag from the drawer transform resolver. This lets a drawer
        // item's mesh be rebuilt separately depending on which of the two drawer transform
        // attributes it falls back to.
        var fallbackTag = category is TailorBenchSlotCategory.Drawer && stack != null
            ? ":drawer:" + DrawerTransformResolver.GetShelfFallbackCacheTag(slot, "onTailorBenchDrawerTransform", "onWorkbenchDrawerTransform")
            : string.Empty;
        return $"{categoryKey}:{contentKey}{fallbackTag}";
    }

    private bool TryGetOrCreateTailorBenchSupplyFillMesh(ItemStack stack, int slotIndex, int visiblePieces, TailorBenchSupplySettings supplySettings, out MeshData mesh)
    {
        var fillTextures = supplySettings.TextureKeys;
        // The key includes the visible piece count and the texture tag, so each fill level of each
        // item variant is built once and then reused.
        var cacheKey = $"tailorbenchsupply:{supplySettings.CacheKey}:{stack.Collectible.Code}:{visiblePieces}:{FillShapeLoader.GetTextureCacheTag(stack, fillTextures)}";
        if (supplyFillMeshCache.TryGetValue(cacheKey, out var cachedMesh) && cachedMesh != null)
        {
            mesh = cachedMesh;
            return true;
        }

        // Asks for at least one piece even when the count is 0, so the filter never returns an
        // empty shape.
        var target = Math.Max(1, visiblePieces);
        // The filter keeps only the first target root elements of the fill shape, which is how the
        // stack size becomes the number of pieces drawn.
        if (!FillShapeLoader.TryBuild(capi, supplySettings.ShapeLocation, stack, fillTextures, roots => FilterVisibleTailorBenchFillElements(roots, target), out mesh, out var reason))
        {
            Api.World.Logger.Warning("Tailor bench supply fill mesh unavailable for {0} slot {1} (visible={2}): {3}", stack.Collectible?.Code, slotIndex, visiblePieces, reason);
            mesh = null;
            return false;
        }

        supplyFillMeshCache[cacheKey] = mesh;
        return true;
    }

    private bool TryGetOrCreateTailorBenchLeatherFillMesh(ItemStack stack, out MeshData mesh)
    {
        var cacheKey = $"tailorbenchmaterial:leather:{stack.Collectible.Code}:{FillShapeLoader.GetTextureCacheTag(stack, LeatherFillTextureKeys)}";
        if (supplyFillMeshCache.TryGetValue(cacheKey, out var cachedMesh) && cachedMesh != null)
        {
            mesh = cachedMesh;
            return true;
        }

        // Passes a null filter, so the leather fill shape is always drawn whole.
        if (!FillShapeLoader.TryBuild(capi, TailorBenchLeatherFillShapeLocation, stack, LeatherFillTextureKeys, null, out mesh, out var reason))
        {
            Api.World.Logger.Warning("Tailor bench leather fill mesh unavailable for {0}: {1}", stack.Collectible?.Code, reason);
            mesh = null;
            return false;
        }

        supplyFillMeshCache[cacheKey] = mesh;
        return true;
    }

    private bool TryBuildPatchedTailorBenchFillMesh(ItemStack stack, PatchableFillSpec spec, int visiblePieces, out MeshData mesh)
    {
        var cacheKey = $"tailorbenchpatched:{spec.ShapeLocation}:{stack.Collectible.Code}:{visiblePieces}:{FillShapeLoader.GetTextureCacheTag(stack, spec.TextureKeys)}";
        if (supplyFillMeshCache.TryGetValue(cacheKey, out var cachedMesh) && cachedMesh != null)
        {
            mesh = cachedMesh;
            return true;
        }

        // A filter is attached only for a positive piece count. Material callers pass 0 and get
        // the unfiltered shape.
        var filter = visiblePieces > 0
            ? roots => visiblePieces <= 0 ? null : FilterVisibleTailorBenchFillElements(roots, Math.Max(1, visiblePieces))
            : (FillShapeLoader.ElementFilter?)null;

        if (!FillShapeLoader.TryBuild(capi, spec.ShapeLocation, stack, spec.TextureKeys, filter, out mesh, out var reason))
        {
            Api.World.Logger.Warning("Tailor bench patched fill mesh unavailable for {0} using {1}: {2}", stack.Collectible?.Code, spec.ShapeLocation, reason);
            mesh = null;
            return false;
        }

        supplyFillMeshCache[cacheKey] = mesh;
        return true;
    }

    private void AddMaterialFillMesh(ITerrainMeshPool mesher, int slotIndex, MeshData mesh, float scaleMultiplier = 1f)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        var stack = slot.Itemstack;
        var box = GetNorthBoxForSlot(slotIndex);
        var materialMesh = mesh;
        // Cloth and leather each get a fixed transform. It is applied to a clone because the mesh
        // may be the shared cached instance, and rotating it in place would add the rotation again
        // on every tessellation.
        var hardcodedTransform = stack == null ? null : GetHardcodedMaterialTransform(stack);
        if (hardcodedTransform != null)
        {
            materialMesh = mesh.Clone();
            ApplyMeshTransformWithoutScale(materialMesh, hardcodedTransform);
        }

        var bounds = DisplayMeshLayout.GetAlignmentBounds(
            DisplayMeshLayout.Measure(materialMesh),
            hardcodedTransform);
        // The transform's scale was left out of the mesh above and is applied here as a uniform
        // factor: 1.73 for cloth and 1.25 for leather.
        var presentation = GetTransformUniformScale(hardcodedTransform);
        var baseScale = GetBaseScale(slot, bounds, box, TailorBenchSlotCategory.Material) * scaleMultiplier * presentation;
        var targetX = (box.X1 + box.X2) * 0.5f;
        var targetZ = (box.Z1 + box.Z2) * 0.5f;
        // Material fills sit 0.015 above the slot floor. The matrix follows the same bottom-centre
        // layout as AddSingleSlotMesh.
        var baseY = box.Y1 + 0.015f;

        mesher.AddMeshData(
            materialMesh,
            new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(GetFacingRotationDeg())
                .Translate(targetX - 0.5f, baseY, targetZ - 0.5f)
                .Scale(baseScale, baseScale, baseScale)
                .Translate(-bounds.CenterX, -bounds.MinY, -bounds.CenterZ)
                .Values,
            1);
    }

    /// <summary>
    /// Runs once, when a display mesh is first built. It bakes rotation and translation into the
    /// mesh, and placement code adds scale later.
    /// </summary>
    private void ApplyDefaultTransforms(ItemSlot slot, TailorBenchSlotCategory category, MeshData mesh)
    {
        var stack = slot.Itemstack;
        if (stack == null)
        {
            return;
        }

        var shelfTransform = GetAppliedTransform(slot, category);
        if (shelfTransform != null)
        {
            // Drawer items use the resolver's own application, which skips the transform's render
            // components, and the method returns without the scale reset used for the other
            // categories.
            if (category == TailorBenchSlotCategory.Drawer)
            {
                DrawerTransformResolver.ApplyMeshTransformWithoutRenderComponents(mesh, shelfTransform);
                return;
            }

            // The scale is set to 1 only while the mesh is transformed, then restored so the
            // transform object is left as it was found.
            shelfTransform.EnsureDefaultValues();
            var rememberedScale = shelfTransform.ScaleXYZ.Clone();
            shelfTransform.ScaleXYZ.Set(1f, 1f, 1f);
            mesh.ModelTransform(shelfTransform);
            shelfTransform.ScaleXYZ = rememberedScale;
            return;
        }

        // When no transform exists, items that have no shape or have voxelized textures are laid
        // flat with a 90° rotation about X, shrunk to a third and lowered.
        if (stack.Class == EnumItemClass.Item
            && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private float GetUserScale(ItemSlot slot, TailorBenchSlotCategory category)
    {
        return GetTransformUniformScale(GetAppliedTransform(slot, category));
    }

    /// <summary>
    /// Uses only the X component of ScaleXYZ as the uniform factor. A missing transform gives 1.
    /// </summary>
    private static float GetTransformUniformScale(ModelTransform? transform)
    {
        if (transform == null)
        {
            return 1f;
        }

        transform.EnsureDefaultValues();
        return transform.ScaleXYZ.X;
    }

    private static void ApplyMeshTransformWithoutScale(MeshData mesh, ModelTransform transform)
    {
        transform.EnsureDefaultValues();
        var rememberedScale = transform.ScaleXYZ.Clone();
        transform.ScaleXYZ.Set(1f, 1f, 1f);
        mesh.ModelTransform(transform);
        transform.ScaleXYZ = rememberedScale;
    }

    /// <summary>
    /// Returns the first transform found. For supply slots the order is the IShelvable interface,
    /// then "onshelfTransform" on the item attributes, then on the collectible, then
    /// "onDisplayTransform" in the same order.
    /// </summary>
    private ModelTransform? GetAppliedTransform(ItemSlot slot, TailorBenchSlotCategory category)
    {
        var stack = slot.Itemstack;
        if (stack == null)
        {
            return null;
        }

        if (category == TailorBenchSlotCategory.Supply)
        {
            return stack.Collectible.GetCollectibleInterface<IShelvable>()?.GetOnShelfTransform(stack)
                   ?? stack.ItemAttributes?["onshelfTransform"].AsObject<ModelTransform>()
                   ?? stack.Collectible.Attributes?["onshelfTransform"].AsObject<ModelTransform>()
                   ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>()
                   ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
        }

        if (category == TailorBenchSlotCategory.Material)
        {
            // Cloth and leather always get their fixed transform first. Other material items use
            // the same shelf/display lookup as supply slots.
            return GetHardcodedMaterialTransform(stack)
                   ?? stack.Collectible.GetCollectibleInterface<IShelvable>()?.GetOnShelfTransform(stack)
                   ?? stack.ItemAttributes?["onshelfTransform"].AsObject<ModelTransform>()
                   ?? stack.Collectible.Attributes?["onshelfTransform"].AsObject<ModelTransform>()
                   ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>()
                   ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
        }

        // Drawer slots try the tailor bench drawer attribute, then the workbench one, with the
        // resolver's shelf fallback after that.
        return DrawerTransformResolver.ResolveWithShelfFallback(
            slot,
            "onTailorBenchDrawerTransform",
            "onWorkbenchDrawerTransform");
    }

    /// <summary>
    /// Works out the largest uniform scale that fits the mesh bounds inside a per-category target
    /// volume, taken as fractions of the slot box with minimum sizes. For example, a supply box 0.4
    /// wide and 0.4 deep gives targets 0.3 × 0.16 × 0.18. A mesh 1 × 0.5 × 0.5 then gets min(0.3,
    /// 0.32, 0.36) = 0.3.
    /// </summary>
    private float GetBaseScale(ItemSlot slot, DisplayMeshBounds bounds, Cuboidf box, TailorBenchSlotCategory category)
    {
        // These generic targets stay in use only for a category outside the three handled in the
        // switch below.
        var targetWidth = Math.Max((box.X2 - box.X1) * 0.75f, 0.001f);
        var targetHeight = Math.Max((box.Y2 - box.Y1) * 0.75f, 0.001f);
        var targetDepth = Math.Max((box.Z2 - box.Z1) * 0.75f, 0.001f);

        switch (category)
        {
            case TailorBenchSlotCategory.Supply:
                targetWidth = Math.Max((box.X2 - box.X1) * 0.75f, 0.18f);
                targetHeight = 0.16f;
                targetDepth = Math.Max((box.Z2 - box.Z1) * 0.45f, 0.18f);
                break;

            case TailorBenchSlotCategory.Material:
                targetWidth = Math.Max((box.X2 - box.X1) * 0.78f, 0.16f);
                targetHeight = Math.Max((box.Y2 - box.Y1) * 0.72f, 0.16f);
                targetDepth = Math.Max((box.Z2 - box.Z1) * 0.68f, 0.18f);
                break;

            case TailorBenchSlotCategory.Drawer:
                targetWidth = Math.Max((box.X2 - box.X1) * 0.4f, 0.13f);
                targetHeight = 0.12f;
                targetDepth = Math.Max((box.Z2 - box.Z1) * 0.28f, 0.12f);
                break;
        }

        // Bounds are floored at 0.001 so a flat or empty mesh cannot cause division by zero.
        var scaleFromWidth = targetWidth / Math.Max(bounds.Width, 0.001f);
        var scaleFromHeight = targetHeight / Math.Max(bounds.Height, 0.001f);
        var scaleFromDepth = targetDepth / Math.Max(bounds.Depth, 0.001f);

        return Math.Min(scaleFromWidth, Math.Min(scaleFromHeight, scaleFromDepth));
    }

    /// <summary>
    /// Grows items slightly as the slot fills. Half of a 100-capacity supply slot gives 0.9 + 0.5 ×
    /// 0.18 = 0.99, and a full slot gives 1.08. Drawer items range from 0.95 to 1.03, and materials
    /// stay at 1.
    /// </summary>
    private static float GetFillScale(ItemSlot slot, TailorBenchSlotCategory category)
    {
        if (slot.MaxSlotStackSize <= 0 || slot.Empty)
        {
            return 1f;
        }

        // The ratio is clamped, so a stack larger than the slot capacity grows no further than a
        // full slot.
        var ratio = Math.Clamp((float)slot.StackSize / slot.MaxSlotStackSize, 0f, 1f);

        return category switch
        {
            TailorBenchSlotCategory.Supply => 0.9f + (ratio * 0.18f),
            TailorBenchSlotCategory.Material => 1f,
            _ => 0.95f + (ratio * 0.08f)
        };
    }

    private Cuboidf GetNorthBoxForSlot(int slotIndex)
    {
        // The supply box depends on the slot, not its contents: slot 0 uses the twine box and slot
        // 1 the fiber box.
        return GetSlotCategory(slotIndex) switch
        {
            TailorBenchSlotCategory.Supply => slotIndex == 0
                ? BlockTailorBench.GetNorthTwineBox()
                : BlockTailorBench.GetNorthFiberBox(),

            TailorBenchSlotCategory.Material => BlockTailorBench.GetNorthMaterialBox(slotIndex),
            _ => BlockTailorBench.GetNorthDrawerSectionBox(slotIndex),
        };
    }

    /// <summary>
    /// Any index outside 0 to 17, including negative ones, counts as a drawer slot.
    /// </summary>
    private static TailorBenchSlotCategory GetSlotCategory(int slotIndex)
    {
        return slotIndex switch
        {
            >= 0 and <= 1 => TailorBenchSlotCategory.Supply,
            >= 2 and < 18 => TailorBenchSlotCategory.Material,
            _ => TailorBenchSlotCategory.Drawer
        };
    }

    private static bool IsFlaxTwine(ItemStack stack)
    {
        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        // A registry match under "tailortwine" counts even when the code path is not flax twine.
        if (PatchableRestrictionRegistry.Matches(stack, "tailortwine"))
        {
            return true;
        }

        return code.StartsWith("flaxtwine", StringComparison.Ordinal);
    }

    private static bool IsFlaxFiber(ItemStack stack)
    {
        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        // A registry match under "tailorfiber" counts. Otherwise any code path starting with
        // "flaxfiber" matches, which also covers "flaxfibers".
        if (PatchableRestrictionRegistry.Matches(stack, "tailorfiber"))
        {
            return true;
        }

        return code.StartsWith("flaxfibers", StringComparison.Ordinal)
               || code.StartsWith("flaxfiber", StringComparison.Ordinal);
    }

    /// <summary>
    /// A registry kind of cloth or leather wins. Otherwise only code paths that equal, or start
    /// with the hyphenated form of, "cloth" or "leather" count.
    /// </summary>
    private static bool IsMaterial(ItemStack stack)
    {
        if (TryGetPatchedMaterialKind(stack, out _))
        {
            return true;
        }

        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        return code == "cloth"
               || code.StartsWith("cloth-", StringComparison.Ordinal)
               || code == "leather"
               || code.StartsWith("leather-", StringComparison.Ordinal);
    }

    private static bool IsLeather(ItemStack stack)
    {
        // A registry kind overrides the code path, so an item registered as cloth is not leather
        // even if its path starts with "leather-".
        if (TryGetPatchedMaterialKind(stack, out var isLeather))
        {
            return isLeather;
        }

        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        return code == "leather"
               || code.StartsWith("leather-", StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns true only for the registry kinds "leather" and "cloth". Any other kind returns
    /// false, so callers then fall back to checking the code path.
    /// </summary>
    private static bool TryGetPatchedMaterialKind(ItemStack stack, out bool isLeather)
    {
        isLeather = false;
        if (!PatchableRestrictionRegistry.TryGetKind(
                stack,
                "tailormaterial",
                out var kind))
        {
            return false;
        }

        if (kind == "leather")
        {
            isLeather = true;
            return true;
        }

        if (kind == "cloth")
        {
            isLeather = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Registry kind is checked before the code path and picks cloth or leather. Items matching
    /// neither get null and use attribute transforms instead.
    /// </summary>
    private static ModelTransform? GetHardcodedMaterialTransform(ItemStack stack)
    {
        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (TryGetPatchedMaterialKind(stack, out var isLeather))
        {
            return isLeather ? CreateLeatherMaterialTransform() : CreateClothMaterialTransform();
        }

        return code == "cloth" || code.StartsWith("cloth-", StringComparison.Ordinal)
            ? CreateClothMaterialTransform()
            : code == "leather" || code.StartsWith("leather-", StringComparison.Ordinal)
                ? CreateLeatherMaterialTransform()
            : null;
    }

    /// <summary>
    /// Returns a new instance on each call, so callers may change or reset its scale without
    /// affecting anyone else.
    /// </summary>
    private static ModelTransform CreateClothMaterialTransform()
    {
        var transform = new ModelTransform();
        transform.Rotation = new FastVec3f(0f, -8f, -89f);
        transform.ScaleXYZ = new FastVec3f(1.73f, 1.73f, 1.73f);
        return transform;
    }

    private static ModelTransform CreateLeatherMaterialTransform()
    {
        var transform = new ModelTransform();
        transform.Rotation = new FastVec3f(9f, -11f, 12f);
        transform.ScaleXYZ = new FastVec3f(1.25f, 1.25f, 1.25f);
        return transform;
    }

    /// <summary>
    /// Rotates about the block centre and scales about the centre of the block's base, using the
    /// block shape's Y rotation when the block and its shape are available and the facing
    /// otherwise.
    /// </summary>
    private float[] GetTailorBenchFillMeshMatrix(float scaleMultiplier = 1f)
    {
        var rotation = Block?.Shape?.rotateY ?? GetFacingRotationDeg();
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(rotation)
            .Scale(scaleMultiplier, scaleMultiplier, scaleMultiplier)
            .Translate(-0.5f, 0f, -0.5f)
            .Values;
    }

    /// <summary>
    /// Fill shapes are modelled in the box of their native slot, so the mesh is shifted by the
    /// difference between box centres when the stack sits in the other supply slot. For example,
    /// twine in slot 1 moves by half the centre difference between the fiber box and the twine box.
    /// </summary>
    private float[] GetTailorBenchSupplyFillMeshMatrix(int slotIndex, TailorBenchSupplySettings settings, float scaleMultiplier = 1f)
    {
        var slotBox = GetNorthBoxForSlot(slotIndex);
        var nativeBox = GetNorthBoxForSlot(settings.NativeSlotIndex);
        var translateX = ((slotBox.X1 + slotBox.X2) - (nativeBox.X1 + nativeBox.X2)) * 0.5f;
        var translateZ = ((slotBox.Z1 + slotBox.Z2) - (nativeBox.Z1 + nativeBox.Z2)) * 0.5f;
        var rotation = Block?.Shape?.rotateY ?? GetFacingRotationDeg();
        return new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(rotation)
            .Translate(translateX, 0f, translateZ)
            .Scale(scaleMultiplier, scaleMultiplier, scaleMultiplier)
            .Translate(-0.5f, 0f, -0.5f)
            .Values;
    }

    private bool TryGetPatchedTailorBenchFillSpec(ItemStack? stack, int slotIndex, out PatchableFillSpec spec)
    {
        spec = default;
        string ruleKey;
        string[] fallbackTextures;
        // The registry rule key and the default texture keys depend on the category. Drawer slots
        // never use patched fills.
        switch (GetSlotCategory(slotIndex))
        {
            case TailorBenchSlotCategory.Supply:
                if (!TryGetTailorBenchSupplySettings(stack, out var supplySettings))
                {
                    return false;
                }

                ruleKey = supplySettings.RuleKey;
                fallbackTextures = supplySettings.TextureKeys;
                break;
            case TailorBenchSlotCategory.Material:
                ruleKey = "tailormaterial";
                fallbackTextures = LeatherFillTextureKeys;
                break;
            default:
                return false;
        }

        if (!PatchableRestrictionRegistry.TryGetRenderInfo(stack, ruleKey, out var renderInfo))
        {
            return false;
        }

        var shapeLocation = renderInfo.ResolveShape(true);
        if (shapeLocation == null)
        {
            return false;
        }

        // Texture keys and the scale multiplier from the registry entry are used only when it
        // defines them. Otherwise the category's own texture keys and a scale of 1 apply.
        spec = new PatchableFillSpec(
            shapeLocation,
            renderInfo.HasTextureKeys ? renderInfo.TextureKeys : fallbackTextures,
            renderInfo.HasScaleMultiplier ? renderInfo.ScaleMultiplier!.Value : 1f);
        return true;
    }

    private static bool TryGetTailorBenchSupplySettings(ItemStack? stack, out TailorBenchSupplySettings settings)
    {
        // Twine is checked before fiber, so an item matching both is treated as twine. Capacities
        // are read from the server config on every call, so a config change affects the next
        // capacity check.
        if (IsFlaxTwine(stack))
        {
            settings = new TailorBenchSupplySettings(
                "twine",
                "tailortwine",
                TailorBenchFlaxTwineFillShapeLocation,
                TwineFillTextureKeys,
                FlaxTwinePerVisiblePiece,
                MaxVisibleFlaxTwinePieces,
                CoreModSystem.ServerConfig.TailorBenchTwineSlotCapacity,
                0);
            return true;
        }

        if (IsFlaxFiber(stack))
        {
            settings = new TailorBenchSupplySettings(
                "fiber",
                "tailorfiber",
                TailorBenchFlaxFibersFillShapeLocation,
                FiberFillTextureKeys,
                FlaxFibersPerVisiblePiece,
                MaxVisibleFlaxFiberPieces,
                CoreModSystem.ServerConfig.TailorBenchFlaxFiberSlotCapacity,
                1);
            return true;
        }

        settings = default;
        return false;
    }

    /// <summary>
    /// Rounds up and clamps, so any non-empty slot shows at least one piece. With 20 twine per
    /// piece, 25 twine gives ceil(1.25) = 2 pieces, and 400 twine gives 20, clamped to 15.
    /// </summary>
    private static int GetVisibleTailorBenchSupplyPieces(ItemSlot slot, int unitsPerVisiblePiece, int maxVisiblePieces)
    {
        if (slot.Empty)
        {
            return 0;
        }

        return Math.Clamp((int)Math.Ceiling(slot.StackSize / (float)unitsPerVisiblePiece), 1, maxVisiblePieces);
    }

    private static int GetVisibleTailorBenchSupplyPieces(ItemSlot slot, TailorBenchSupplySettings settings)
    {
        return GetVisibleTailorBenchSupplyPieces(slot, settings.UnitsPerVisiblePiece, settings.MaxVisiblePieces);
    }

    /// <summary>
    /// Keeps the root elements in shape order, so the shape's element order decides which pieces
    /// appear first. Elements are cloned so the loaded shape is not changed by later processing.
    /// </summary>
    private static ShapeElement[]? FilterVisibleTailorBenchFillElements(ShapeElement[] elements, int visiblePieces)
    {
        var filteredElements = new List<ShapeElement>();

        for (var i = 0; i < elements.Length && filteredElements.Count < visiblePieces; i++)
        {
            filteredElements.Add(elements[i].Clone());
        }

        return filteredElements.ToArray();
    }

    private static bool ShouldUseLeatherFillShape(int slotIndex, ItemStack stack)
    {
        if (!IsLeather(stack))
        {
            return false;
        }

        // Converts to a 0-based material index. Indices 8 to 15, which are slots 10 to 17, are the
        // ones drawn with the leather fill.
        var materialSlotIndex = slotIndex - 2;
        return materialSlotIndex >= 8 && materialSlotIndex < 16;
    }

    /// <summary>
    /// Matches by code path: nails and strips, flax twine and fibers, the plain stick, anything
    /// containing "horsetail", poultices, and any "linen" prefix except "linensack".
    /// </summary>
    private static bool IsDrawerSupply(ItemStack stack)
    {
        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;

        return code.StartsWith("metalnailsandstrips", StringComparison.Ordinal)
               || code.StartsWith("flaxtwine", StringComparison.Ordinal)
               || code.StartsWith("flaxfibers", StringComparison.Ordinal)
               || code == "stick"
               || code.Contains("horsetail", StringComparison.Ordinal)
               || code.StartsWith("poultice", StringComparison.Ordinal)
               || (code.StartsWith("linen", StringComparison.Ordinal) && !code.StartsWith("linensack", StringComparison.Ordinal));
    }

    public DisplayMeshBounds GetDrawerAlignmentBounds(int slotIndex)
    {
        // Returns empty bounds for anything outside the drawer slot range 18 to 29, or before the
        // inventory exists.
        if (inventory == null || slotIndex < DrawerSlotOffset || slotIndex >= SlotCount)
        {
            return DisplayMeshBounds.Empty;
        }

        // Combines the base class's uploaded mesh bounds for the slot with the drawer transform
        // resolved for its stack, so the result matches the mesh as it is placed.
        var bounds = GetUploadedDrawerMeshBounds(slotIndex);
        var appliedTransform = GetAppliedTransform(
            inventory[slotIndex],
            TailorBenchSlotCategory.Drawer);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, appliedTransform);
    }
}
