/*
 * Runs a gardener bench block entity with 36 inventory slots: slots 0 to 23 form a seed rack that
 * accepts only seeds, and slots 24 to 35 are two drawers of six sections each. Items move in
 * through the base bench class, which calls the overrides here to check acceptance, size slots,
 * merge stacks and play sounds. Seed slots are drawn into the static block mesh, with each item
 * fitted, aligned and rotated into its box. Drawer contents are drawn by a separate renderer and
 * get food-storage tooltips and spoil rates. Meshes are cached by slot content and cleared
 * whenever storage is marked dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlteVik.Features.Workbench;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace AlteVik.Features.GardenerBench;

// ==============================
// BLOCK ENTITY
// ==============================
public sealed class BlockEntityGardenerBench : BlockEntityBenchBase
{
    // ==============================
    // STATE
    // ==============================
    private static readonly AssetLocation SeedPlaceRemoveSound = new AssetLocation("sounds/player/collect1");
    /// <summary>
    /// Maps shape texture keys to assets: three keys go to the debarked wood path with a {material}
    /// placeholder, and the rest go to fixed glass, iron plate and linen textures.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> GardenerBenchMaterialTextureTemplates =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "3", "game:block/glass/plain" },
            { "2", "game:block/wood/debarked/{material}" },
            { "texture", "game:block/wood/debarked/{material}" },
            { "oak1.png", "game:block/wood/debarked/{material}" },
            { "lead1.png", "game:block/metal/plate/iron" },
            { "plain.png", "game:block/cloth/linen/plain" }
        };
    /// <summary>
    /// Drawer animation codes, paired by index with the drawer element names below; both arrays
    /// hold two entries to match DrawerCount.
    /// </summary>
    private static readonly string[] GardenerBenchDrawerOpenAnimationCodes =
    {
        "drawer2open",
        "drawer3open"
    };
    private static readonly string[] GardenerBenchDrawerElementNames = new[] { "drawer 2", "drawer 3" };
    /// <summary>
    /// Used for every seed slot. Its 1.24 scale is not baked into the mesh; GetUserScale reads it
    /// back as a multiplier in the placement matrix.
    /// </summary>
    private static readonly ModelTransform DefaultSeedRackTransform = new ModelTransform
    {
        Translation = new FastVec3f(0f, 0f, -0.10f),
        ScaleXYZ = new FastVec3f(1.24f, 1.24f, 1.24f)
    };

    /// <summary>
    /// These constructor arguments repeat DrawerCount, DrawerSlotCount, SlotCount and BenchCode
    /// below, so they must change together.
    /// </summary>
    public BlockEntityGardenerBench() : base(2, 12, 36, "gardenerbench")
    {
    }

    // ==============================
    // HELPERS
    // ==============================
    protected override int DrawerCount => 2;

    /// <summary>
    /// Drawer slots start at index 24, after the 24 seed slots, and run for 12 slots (2 drawers × 6
    /// sections) up to SlotCount 36. GetSlotCategory hard-codes the same 24.
    /// </summary>
    protected override int DrawerSlotOffset => 24;

    protected override int DrawerSlotCount => 12;

    protected override int DrawerSectionsPerDrawer => 6;

    protected override int SlotCount => 36;

    protected override float MaxDrawerTravel => 0.75f;

    protected override string BenchCode => "gardenerbench";

    protected override IReadOnlyDictionary<string, string> MaterialTextureTemplates => GardenerBenchMaterialTextureTemplates;

    protected override string[] DrawerOpenAnimationCodes => GardenerBenchDrawerOpenAnimationCodes;

    protected override string[] DrawerElementNames => GardenerBenchDrawerElementNames;

    public static bool IsAcceptedGardenerBenchItem(ItemStack stack)
    {
        // A null stack is rejected before the seed and supply checks, which would otherwise read
        // its Collectible.
        if (stack == null) return false;
        return IsSeed(stack) || IsDrawerSupply(stack);
    }

    protected override DrawerItemRendererBase CreateDrawerItemRenderer(ICoreClientAPI clientApi)
    {
        return new GardenerBenchDrawerItemRenderer(clientApi, this);
    }

    protected override void AppendOccupiedSlotInfo(int slotIndex, ItemSlot slot, StringBuilder sb)
    {
        // Drawer slots show food-storage info such as spoilage. Seed slots show crop requirements,
        // and only when the block also treats the index as a seed slot.
        if (slotIndex >= DrawerSlotOffset)
        {
            FoodStorageUtil.TryAppendTooltip(Api, Pos, slot, sb);
            return;
        }

        if (BlockGardenerBench.IsSeedSlotIndex(slotIndex) && slot.Itemstack != null)
        {
            AppendSeedSlotInfo(sb, slot.Itemstack);
        }
    }

    protected override bool TryResolveTooltipSlotIndex(BlockSelection selection, out int slotIndex)
    {
        // The out value must be assigned even when the block is not a BlockGardenerBench, so -1 is
        // set first and the method returns false.
        slotIndex = -1;
        return Block is BlockGardenerBench benchBlock
               && benchBlock.TryResolveTooltipSlotIndex(selection, Pos, this, out slotIndex);
    }

    protected override bool IsAcceptedForSlot(ItemStack stack, int slotIndex)
    {
        // Only seed slots restrict contents; drawer slots accept any stack at this level.
        return GetSlotCategory(slotIndex) switch
        {
            GardenerBenchSlotCategory.Seed => IsSeed(stack),
            _ => true
        };
    }

    protected override void EnsureSlotCapacity(ItemSlot slot, int slotIndex, ItemStack sourceStack)
    {
        // Falls back to 64 when the collectible is missing, and never goes below 1. For example,
        // MaxStackSize 64 gives seed slots 192, and MaxStackSize 0 gives 1, so a seed slot holds
        // 3.
        int baseStack = Math.Max(1, sourceStack.Collectible?.MaxStackSize ?? 64);
        slot.MaxSlotStackSize = GetSlotCategory(slotIndex) switch
        {
            GardenerBenchSlotCategory.Seed => baseStack * 3,
            GardenerBenchSlotCategory.Drawer => ConfiguredStorageCapacity.DrawerSlot(sourceStack),
            _ => baseStack
        };
    }

    protected override int GetMoveBudget(ItemSlot sourceSlot, ItemSlot target, int slotIndex, int quantity)
    {
        // Caps the request at what the source holds, so asking for 10 from a stack of 4 moves at
        // most 4.
        return Math.Min(quantity, sourceSlot.StackSize);
    }

    protected override int MoveIntoTargetSlot(ItemSlot sourceSlot, ItemSlot target, int slotIndex, int moveBudget, ItemStack sourceStack)
    {
        // The seed rack holds three stacks, more than TryPutInto merges.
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
        // The shelf-life multiplier applies only when the stack is found in a drawer slot (index
        // 24 or higher); seeds on the rack keep the normal rate of 1.
        return FoodStorageUtil.TryFindSlotIndex(inventory, stack, slotIndex => slotIndex >= DrawerSlotOffset, out _)
            ? FoodStorageUtil.GetTransitionSpeedMultiplier(Api, Pos, transType, stack, baseMul)
            : 1f;
    }

    protected override void OnStorageMarkedDirty()
    {
        // Cached meshes are keyed by content, so they are dropped here and rebuilt on the next
        // tesselation.
        meshCache.Clear();
    }

    protected override void AfterTesselateStaticBlockMesh(MeshData mesh)
    {
        // The static and animated meshes both go through the same liquid-to-transparent pass
        // change, so the two stay consistent.
        MeshRenderPassUtil.NormalizeLiquidPassToTransparent(mesh);
    }

    protected override void ConfigureAnimationUtil(BlockEntityAnimationUtil util)
    {
        util.OnAfterTesselate = NormalizeAnimatedRenderPasses;
    }

    private void AppendSeedSlotInfo(StringBuilder sb, ItemStack stack)
    {
        // No lines are added when the seed maps to no crop block, or that block has no crop
        // properties.
        Block cropBlock = ResolveSeedCropBlock(stack);
        if (cropBlock?.CropProps == null)
        {
            return;
        }

        sb.AppendLine($"{Lang.Get("soil-nutrition-requirement")}{cropBlock.CropProps.RequiredNutrient}");
        // Temperatures are rounded to one decimal, so 12.34 shows as 12.3.
        sb.AppendLine(Lang.Get("altevik:gardenerbench-tooltip-mintemp", Math.Round(cropBlock.CropProps.ColdDamageBelow, 1)));
        sb.AppendLine(Lang.Get("altevik:gardenerbench-tooltip-maxtemp", Math.Round(cropBlock.CropProps.HeatDamageAbove, 1)));
    }

    private Block ResolveSeedCropBlock(ItemStack stack)
    {
        if (Api?.World == null || stack.Collectible == null) return null;

        // Builds the crop code from the seed's "type" variant in the seed's own domain: type
        // "flax" gives "crop-flax-1". Blocks with id 0 count as not found.
        string variantType = stack.Collectible.Variant?["type"];
        if (string.IsNullOrWhiteSpace(variantType)) return null;

        AssetLocation cropCode = stack.Collectible.CodeWithPath($"crop-{variantType}-1");
        Block cropBlock = Api.World.GetBlock(cropCode);
        return cropBlock != null && cropBlock.BlockId > 0 ? cropBlock : null;
    }

    private void PlaySlotSound(int slotIndex)
    {
        // Plays only on the client, and only for seed-rack slots; drawer moves stay silent.
        if (Api?.Side != EnumAppSide.Client || !BlockGardenerBench.IsSeedSlotIndex(slotIndex)) return;
        Api.World.PlaySoundAt(SeedPlaceRemoveSound, Pos, -0.5, null, true, 16f, 1f);
    }

    protected override void AddStaticSlotMeshes(ITerrainMeshPool mesher)
    {
        if (inventory == null) return;

        // Only the seed range below DrawerSlotOffset goes into the static mesh; drawer contents
        // are drawn by the renderer from CreateDrawerItemRenderer.
        for (int slotIndex = 0; slotIndex < DrawerSlotOffset; slotIndex++)
        {
            ItemSlot slot = inventory[slotIndex];
            if (slot.Empty || slot.Itemstack == null) continue;
            AddSingleSlotMesh(mesher, slotIndex);
        }
    }

    private void AddSingleSlotMesh(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null) return;

        ItemSlot slot = inventory[slotIndex];
        ItemStack stack = slot.Itemstack;
        if (slot.Empty || stack == null) return;

        GardenerBenchSlotCategory category = GetSlotCategory(slotIndex);
        MeshData mesh = GetOrCreateMesh(slot, slotIndex);
        // Bounds are measured on the mesh after its default transforms are applied. Alignment
        // bounds then account for the slot's transform, so the item sits on its base and is
        // centred on X and Z.
        DisplayMeshBounds bounds = DisplayMeshLayout.Measure(mesh);
        ModelTransform transform = GetAppliedTransform(slot, category);
        DisplayMeshBounds alignmentBounds = DisplayMeshLayout.GetAlignmentBounds(bounds, transform);
        Cuboidf box = GetNorthBoxForSlot(slotIndex);
        float baseScale = GetBaseScale(bounds, box);
        float fillScale = GetFillScale(slot, category);
        float userScale = GetUserScale(slot, category);
        float centerX = (box.X1 + box.X2) * 0.5f;
        float centerZ = (box.Z1 + box.Z2) * 0.5f;
        // Lifts the item 0.005 above the box floor so it rests just on the surface.
        float baseY = box.Y1 + 0.005f;
        float finalScale = baseScale * fillScale * userScale;

        // Read right to left, the matrix moves the mesh's bottom centre to the origin, scales it,
        // places it at the slot box centre relative to the block centre, and then rotates the
        // whole thing about the block centre to match the bench facing.
        mesher.AddMeshData(
            mesh,
            new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(GetFacingRotationDeg())
                .Translate(centerX - 0.5f, baseY, centerZ - 0.5f)
                .Scale(finalScale, finalScale, finalScale)
                .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ)
                .Values,
            1);
    }

    protected override MeshData GetOrCreateMesh(ItemSlot slot, int slotIndex)
    {
        string cacheKey = GetMeshCacheKey(slot, slotIndex);
        // The cache key carries the category and any drawer transform source, so a change in
        // either gives a fresh mesh instead of a stale one.
        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            meshCache,
            slot,
            slotIndex,
            cacheKey,
            "displayed item shape",
            null,
            (itemSlot, mesh) => ApplyDefaultTransforms(itemSlot, GetSlotCategory(slotIndex), mesh),
            null);
    }

    private string GetMeshCacheKey(ItemSlot slot, int slotIndex)
    {
        ItemStack stack = slot.Itemstack;
        GardenerBenchSlotCategory category = GetSlotCategory(slotIndex);
        string baseKey = category.ToString().ToLowerInvariant()
                         + ":"
                         + DisplayMeshFactory.GetContainedOrCollectibleCacheKey(slot, $"slot-{slotIndex}");

        // Only drawer items with a stack get the shelf fallback tag, so an item resolved through
        // the gardener-bench transform or the workbench fallback gets a separate cache entry. Seed
        // keys end after the base key.
        string shelfTag = category == GardenerBenchSlotCategory.Drawer && stack != null
            ? ":drawer:" + DrawerTransformResolver.GetShelfFallbackCacheTag(
                slot,
                "onGardenerBenchDrawerTransform",
                "onWorkbenchDrawerTransform")
            : string.Empty;

        return baseKey + shelfTag;
    }

    private void ApplyDefaultTransforms(ItemSlot slot, GardenerBenchSlotCategory category, MeshData mesh)
    {
        ItemStack stack = slot.Itemstack;
        if (stack == null)
        {
            return;
        }

        ModelTransform appliedTransform = GetAppliedTransform(slot, category);
        if (appliedTransform != null)
        {
            // Drawer transforms are applied whole through the resolver. Returning here skips the
            // seed path and the flat-item fallback.
            if (category == GardenerBenchSlotCategory.Drawer)
            {
                DrawerTransformResolver.ApplyMeshTransformWithoutRenderComponents(mesh, appliedTransform);
                return;
            }

            // The scale is set to 1 while the transform is baked into the mesh, then restored.
            // Scale is applied once, through GetUserScale in the placement matrix, and not a
            // second time here.
            appliedTransform.EnsureDefaultValues();
            FastVec3f originalScale = appliedTransform.ScaleXYZ.Clone();
            appliedTransform.ScaleXYZ.Set(1f, 1f, 1f);
            mesh.ModelTransform(appliedTransform);
            appliedTransform.ScaleXYZ = originalScale;
            return;
        }

        // Reached only when no transform was resolved, in practice only by drawer items. Items
        // with no shape or a voxelized texture are laid flat (90° about X), shrunk to a third and
        // lowered by 7.5/16.
        if (stack.Class == EnumItemClass.Item
            && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PI / 2f, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -7.5f / 16f, 0f);
        }
    }

    private float GetUserScale(ItemSlot slot, GardenerBenchSlotCategory category)
    {
        ModelTransform transform = GetAppliedTransform(slot, category);
        if (transform == null)
        {
            return 1f;
        }

        transform.EnsureDefaultValues();
        // Uses X as a uniform factor, so seeds scale by 1.24. With no transform the factor is 1.
        return transform.ScaleXYZ.X;
    }

    private ModelTransform GetAppliedTransform(ItemSlot slot, GardenerBenchSlotCategory category)
    {
        if (slot.Itemstack == null)
        {
            return null;
        }

        return category switch
        {
            GardenerBenchSlotCategory.Seed => DefaultSeedRackTransform.Clone(),
            _ => DrawerTransformResolver.ResolveWithShelfFallback(
                slot,
                "onGardenerBenchDrawerTransform",
                "onWorkbenchDrawerTransform")
        };
    }

    private static float GetBaseScale(DisplayMeshBounds bounds, Cuboidf box)
    {
        // Fits the mesh into 75% of the box on each axis and takes the tightest ratio. For
        // example, a 0.2×0.3×0.2 box gives 0.15, 0.225 and 0.15 usable; a 0.5 cube mesh gives
        // min(0.3, 0.45, 0.3) = 0.3. The 0.001 floors prevent division by zero.
        float usableWidth = Math.Max((box.X2 - box.X1) * 0.75f, 0.001f);
        float usableHeight = Math.Max((box.Y2 - box.Y1) * 0.75f, 0.001f);
        float usableDepth = Math.Max((box.Z2 - box.Z1) * 0.75f, 0.001f);

        return Math.Min(
            usableWidth / Math.Max(bounds.Width, 0.001f),
            Math.Min(
                usableHeight / Math.Max(bounds.Height, 0.001f),
                usableDepth / Math.Max(bounds.Depth, 0.001f)));
    }

    private static float GetFillScale(ItemSlot slot, GardenerBenchSlotCategory category)
    {
        if (slot.MaxSlotStackSize <= 0 || slot.Empty)
        {
            return 1f;
        }

        // Fuller slots draw slightly larger: seeds range from 0.9 to 1.05 and drawer items from
        // 0.95 to 1.03. A seed slot holding 96 of 192 gives 0.9 + 0.5 × 0.15 = 0.975.
        float fillRatio = Math.Clamp((float)slot.StackSize / slot.MaxSlotStackSize, 0f, 1f);
        return category == GardenerBenchSlotCategory.Seed
            ? 0.9f + fillRatio * 0.15f
            : 0.95f + fillRatio * 0.08f;
    }

    private Cuboidf GetNorthBoxForSlot(int slotIndex)
    {
        return GetSlotCategory(slotIndex) switch
        {
            GardenerBenchSlotCategory.Seed => BlockGardenerBench.GetNorthSeedBox(slotIndex),
            _ => BlockGardenerBench.GetNorthDrawerSectionBox(slotIndex)
        };
    }

    private static void NormalizeAnimatedRenderPasses(MeshData mesh)
    {
        MeshRenderPassUtil.NormalizeLiquidPassToTransparent(mesh);
    }

    private enum GardenerBenchSlotCategory
    {
        Seed,
        Drawer
    }

    private static GardenerBenchSlotCategory GetSlotCategory(int slotIndex)
    {
        // Any index of 24 or more counts as a drawer, including indexes at or above 36; callers
        // keep indexes within SlotCount.
        return slotIndex >= 24 ? GardenerBenchSlotCategory.Drawer : GardenerBenchSlotCategory.Seed;
    }

    internal static bool IsSeed(ItemStack stack)
    {
        // The path is lowercased and falls back to empty, so a stack without a code matches only
        // through the registry.
        string path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        // The patchable "seeds" list is checked first, so listed items count as seeds even without
        // "seed" in their path.
        if (PatchableRestrictionRegistry.Matches(stack, "seeds"))
        {
            return true;
        }

        return path.Contains("seed", StringComparison.Ordinal);
    }

    internal static bool IsDrawerSupply(ItemStack stack)
    {
        string path = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (PatchableRestrictionRegistry.Matches(stack, "benchdrawersupply"))
        {
            return true;
        }

        // "stick" must match exactly, while the other entries match by prefix or substring. Paths
        // starting with "linen" are accepted except those starting with "linensack".
        return path.StartsWith("metalnailsandstrips", StringComparison.Ordinal)
               || path.StartsWith("flaxtwine", StringComparison.Ordinal)
               || path.StartsWith("flaxfibers", StringComparison.Ordinal)
               || path == "stick"
               || path.Contains("horsetail", StringComparison.Ordinal)
               || path.StartsWith("poultice", StringComparison.Ordinal)
               || (path.StartsWith("linen", StringComparison.Ordinal) && !path.StartsWith("linensack", StringComparison.Ordinal));
    }

    public DisplayMeshBounds GetDrawerAlignmentBounds(int slotIndex)
    {
        // Returns empty bounds for indexes outside the drawer range 24 to 35, or before the
        // inventory exists.
        if (inventory == null || slotIndex < DrawerSlotOffset || slotIndex >= SlotCount)
        {
            return DisplayMeshBounds.Empty;
        }

        // Unlike static seed meshes, drawer bounds come from the uploaded drawer mesh and are
        // combined with the same resolved transform used when building it, so placement matches
        // the drawn geometry.
        DisplayMeshBounds bounds = GetUploadedDrawerMeshBounds(slotIndex);
        ModelTransform transform = GetAppliedTransform(
            inventory[slotIndex],
            GardenerBenchSlotCategory.Drawer);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, transform);
    }
}
