/*
 * Runs the workbench block entity: it decides which items each slot accepts, sizes slot capacities
 * from server config, plays placement sounds, and builds the static meshes that show the stored
 * items. Firewood, coal and gears are drawn as fill shapes or stacked copies whose size follows
 * the slot's fill level. Tools and drawer goods are drawn as single item meshes, placed with
 * transforms read from item attributes. All geometry is laid out in north-facing box coordinates
 * and then rotated about the block centre by the block's facing. The two fill-mesh dictionaries
 * are cached per shape, item and texture, and are emptied whenever the base class clears its mesh
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using AlteVik.Core;
using AlteVik.Shared.Util;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.Workbench;

public sealed class BlockEntityWorkbench : BlockEntityBenchBase
{
    /// <summary>
    /// Maps texture keys to a debarked-wood texture path. The {material} placeholder is filled in
    /// by base-class code.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> WorkbenchMaterialTextureTemplates =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["2"] = "game:block/wood/debarked/{material}",
            ["texture"] = "game:block/wood/debarked/{material}"
        };

    /// <summary>
    /// Gear slots hold at most 16. At GearsPerVisiblePiece = 2, a full slot draws 16 / 2 = 8
    /// copies, which is exactly MaxVisibleGears.
    /// </summary>
    private const int GearSlotCapacity = 16;
    private const int MaxVisibleGears = 8;
    /// <summary>
    /// Vertical spacing between stacked gear copies, in block units.
    /// </summary>
    private const float GearStackStep = 0.09f;
    private static readonly AssetLocation FirewoodPlaceRemoveSound = new("sounds/block/planks");
    private static readonly AssetLocation GearPlaceRemoveSound = new("sounds/player/buildhigh");
    /// <summary>
    /// The three arrays run in parallel with each other, one entry per drawer, matching DrawerCount
    /// = 3.
    /// </summary>
    private static readonly string[] WorkbenchDrawerOpenAnimationCodes = { "drawer1open", "drawer2open", "drawer3open" };
    private static readonly string[] WorkbenchDrawerElementNames = { "drawer 1", "drawer_2", "drawer_3" };
    /// <summary>
    /// Every 10 logs add one visible firewood piece, capped at 6 pieces.
    /// </summary>
    private const int FirewoodLogsPerVisiblePiece = 10;
    private const int MaxVisibleFirewoodPieces = 6;
    private const int GearsPerVisiblePiece = 2;
    /// <summary>
    /// Coal height is drawn in eighths of the full pile.
    /// </summary>
    private const int CoalVisibleHeightSteps = 8;
    /// <summary>
    /// Height of the plane the coal fill is scaled from, so the bottom of the pile stays fixed
    /// while its top grows.
    /// </summary>
    private const float CoalFillBaseY = 0.0625f;
    private static readonly AssetLocation WorkbenchFirewoodFillShapeLocation =
        new("altevik:util/benches/workbench/workbench_firewoodfill");
    private static readonly AssetLocation WorkbenchCoalLeftFillShapeLocation =
        new("altevik:util/benches/workbench/workbench_coalleftfill");
    private static readonly AssetLocation WorkbenchCoalRightFillShapeLocation =
        new("altevik:util/benches/workbench/workbench_coalrightfill");
    /// <summary>
    /// Used when a tool has no rack transform of its own: it turns the tool 90° on X and Y and
    /// pushes it 0.10 along Z.
    /// </summary>
    private static readonly ModelTransform DefaultWorkbenchToolRackTransform = new()
    {
        Translation = new FastVec3f(0f, 0f, 0.10f),
        Rotation = new FastVec3f(90f, 90f, 0f)
    };
    /// <summary>
    /// Both spellings are looked up in order, and the first one that yields a transform wins.
    /// </summary>
    private static readonly string[] WorkbenchToolRackTransformKeys =
    {
        "onWorkbenchToolRackTransform",
        "onworkbenchtoolrackTransform"
    };
    private static readonly string[] WorkbenchToolRackTransformByTypeKeys =
    {
        "onWorkbenchToolRackTransformByType",
        "onworkbenchtoolrackTransformByType"
    };
    private static readonly string[] FirewoodFillTextureKeys = { "north", "south", "side", "bark" };
    private static readonly string[] CoalFillTextureKeys = { "2", "all" };

    /// <summary>
    /// Keyed by the strings built in the TryGetOrCreate methods, so a different piece count or
    /// texture gets its own mesh.
    /// </summary>
    private readonly Dictionary<string, MeshData> firewoodFillMeshCache = new();
    private readonly Dictionary<string, MeshData> coalFillMeshCache = new();

    /// <summary>
    /// These arguments agree with the DrawerCount, DrawerSlotCount, SlotCount and BenchCode
    /// overrides below.
    /// </summary>
    public BlockEntityWorkbench()
        : base(3,
            18,
            31,
            "workbench")
    {
    }

    protected override int DrawerCount => 3;
    /// <summary>
    /// Drawer slots run from index 9 up to 9 + 18 = 27, exclusive. Indices 0 to 8 and 27 to 30 of
    /// the 31 slots belong to the other categories.
    /// </summary>
    protected override int DrawerSlotOffset => 9;
    protected override int DrawerSlotCount => 18;
    protected override int DrawerSectionsPerDrawer => 6;
    protected override int SlotCount => 31;
    protected override int DrawerSlotEndExclusive => 27;
    protected override float MaxDrawerTravel => 0.75f;
    protected override string BenchCode => "workbench";
    protected override IReadOnlyDictionary<string, string> MaterialTextureTemplates =>
        WorkbenchMaterialTextureTemplates;
    protected override string[] DrawerOpenAnimationCodes => WorkbenchDrawerOpenAnimationCodes;
    protected override string[] DrawerElementNames => WorkbenchDrawerElementNames;

    /// <summary>
    /// Answers whether the item belongs anywhere on the bench, whatever the slot. Null is rejected
    /// here, which the per-category checks rely on, IsTool most of all.
    /// </summary>
    public static bool IsAcceptedWorkbenchItem(ItemStack? stack)
    {
        if (stack == null)
        {
            return false;
        }

        return IsFirewood(stack)
            || IsCoal(stack)
            || IsGear(stack)
            || IsTool(stack)
            || IsDrawerSupply(stack);
    }

    protected override DrawerItemRendererBase CreateDrawerItemRenderer(ICoreClientAPI clientApi)
    {
        return new WorkbenchDrawerItemRenderer(clientApi, this);
    }

    protected override void AppendOccupiedSlotInfo(int slotIndex, ItemSlot slot, StringBuilder sb)
    {
        // Only drawer slots add the food-storage tooltip text. Other slots keep just the
        // base-class info.
        if (!BlockWorkbench.IsDrawerSlotIndex(slotIndex))
        {
            return;
        }

        FoodStorageUtil.TryAppendTooltip(Api, Pos, slot, sb);
    }

    protected override bool TryResolveTooltipSlotIndex(BlockSelection? selection, out int slotIndex)
    {
        // Stays -1 when the block is not a BlockWorkbench or its resolver finds no slot.
        slotIndex = -1;
        return Block is BlockWorkbench block && block.TryResolveTooltipSlotIndex(selection!, Pos, this, out slotIndex);
    }

    /// <summary>
    /// The category comes from the slot index alone. Drawer slots take any stack at this point,
    /// while every other category runs its item test.
    /// </summary>
    protected override bool IsAcceptedForSlot(ItemStack? stack, int slotIndex)
    {
        return GetSlotCategory(slotIndex) switch
        {
            WorkbenchSlotCategory.Firewood => IsFirewood(stack),
            WorkbenchSlotCategory.Coal => IsCoal(stack),
            WorkbenchSlotCategory.Gear => IsGear(stack),
            WorkbenchSlotCategory.Tool => IsTool(stack),
            WorkbenchSlotCategory.Drawer => true,
            _ => false
        };
    }

    protected override void EnsureSlotCapacity(ItemSlot slot, int slotIndex, ItemStack sourceStack)
    {
        // Falls back to 64 when the stack has no collectible, and is never less than 1 so the
        // capacity helpers get a usable size.
        int stackMax = Math.Max(1, sourceStack.Collectible?.MaxStackSize ?? 64);
        slot.MaxSlotStackSize = GetSlotCategory(slotIndex) switch
        {
            WorkbenchSlotCategory.Firewood => CoreModSystem.ServerConfig.WorkbenchFirewoodSlotCapacity,
            WorkbenchSlotCategory.Coal => AlteVik.Shared.Util.ConfiguredStorageCapacity.ForStacks(stackMax, CoreModSystem.ServerConfig.WorkbenchCoalStoredStacks),
            WorkbenchSlotCategory.Gear => GearSlotCapacity,
            WorkbenchSlotCategory.Tool => 1,
            WorkbenchSlotCategory.Drawer => AlteVik.Shared.Util.ConfiguredStorageCapacity.DrawerSlot(sourceStack),
            _ => stackMax
        };
    }

    protected override int MoveIntoTargetSlot(
        ItemSlot sourceSlot,
        ItemSlot target,
        int slotIndex,
        int moveBudget,
        ItemStack sourceStack)
    {
        // The game's TryPutInto is used unless the base class reports that the target needs
        // merging past normal stack limits. In that case the shared transfer helper moves the
        // items.
        if (!ShouldUseOversizedSlotMerge(target, sourceStack))
        {
            return sourceSlot.TryPutInto(Api.World, target, moveBudget);
        }

        return StorageTransferUtil.MoveIntoSlot(sourceSlot, target, moveBudget);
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
        // Food-storage speed changes apply only when the stack is found in a drawer slot.
        // Firewood, coal, gears and tools spoil at the normal rate of 1.
        if (!FoodStorageUtil.TryFindSlotIndex(inventory, stack, BlockWorkbench.IsDrawerSlotIndex, out _))
        {
            return 1f;
        }

        return FoodStorageUtil.GetTransitionSpeedMultiplier(Api, Pos, transType, stack, baseMul);
    }

    protected override void ClearAdditionalMeshCaches()
    {
        firewoodFillMeshCache.Clear();
        coalFillMeshCache.Clear();
    }

    protected override void AfterTesselateStaticBlockMesh(MeshData mesh)
    {
        MeshRenderPassUtil.NormalizeLiquidPassToTransparent(mesh);
    }

    private void PlaySlotSound(int slotIndex)
    {
        // Sounds are played only on the client side. Tool and drawer slots make no sound.
        if (Api?.Side != EnumAppSide.Client)
        {
            return;
        }

        var category = GetSlotCategory(slotIndex);
        if (category == WorkbenchSlotCategory.Coal)
        {
            Api.World.PlaySoundAt(new AssetLocation("sounds/block/charcoal"), Pos, -0.5, null, true, 16, 1f);
            return;
        }

        if (category == WorkbenchSlotCategory.Firewood)
        {
            Api.World.PlaySoundAt(FirewoodPlaceRemoveSound, Pos, -0.5, null, true, 16, 1f);
            return;
        }

        if (category == WorkbenchSlotCategory.Gear)
        {
            Api.World.PlaySoundAt(GearPlaceRemoveSound, Pos, -0.5, null, true, 16, 1f);
        }
    }

    internal static bool IsFirewood(ItemStack? stack)
    {
        // The item path is lowercased so the substring tests below ignore case. With no stack,
        // code or path it becomes empty and no substring test matches.
        string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        // The patchable registry is checked first, so configured items are accepted even if their
        // path or class would not match.
        if (PatchableRestrictionRegistry.Matches(stack, "firewood"))
        {
            return true;
        }

        // Accepted if the collectible is an ItemFirewood, or if its code path contains "firewood".
        return stack?.Collectible is ItemFirewood ||
            path.Contains("firewood", StringComparison.Ordinal);
    }

    private static bool IsCoal(ItemStack? stack)
    {
        string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (PatchableRestrictionRegistry.Matches(stack, "coal"))
        {
            return true;
        }

        // Matched by substring, so any path containing "coal" passes, as do coke, lignite and
        // anthracite variants.
        return path.Contains("coal", StringComparison.Ordinal)
            || path.Contains("lignite", StringComparison.Ordinal)
            || path.Contains("browncoal", StringComparison.Ordinal)
            || path.Contains("charcoal", StringComparison.Ordinal)
            || path.Contains("coke", StringComparison.Ordinal)
            || path.Contains("anthracite", StringComparison.Ordinal);
    }

    internal static bool IsGear(ItemStack? stack)
    {
        string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (PatchableRestrictionRegistry.Matches(stack, "gears"))
        {
            return true;
        }

        // Without a registry match, only these two exact paths count as gears.
        return path == "gear-rusty" || path == "gear-temporal";
    }

    private static bool IsTool(ItemStack? stack)
    {
        if (PatchableRestrictionRegistry.Matches(stack, "workbenchtools"))
        {
            return true;
        }

        // Counts as a tool if the collectible reports a tool type for the stack, or if its
        // attributes set "rackable" to true.
        var dummy = new DummySlot(stack!);
        return stack!.Collectible.GetTool(dummy).HasValue
            || (stack.Collectible.Attributes?["rackable"].AsBool(false) ?? false);
    }

    internal static bool IsDrawerSupply(ItemStack? stack)
    {
        string path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
        if (PatchableRestrictionRegistry.Matches(stack, "benchdrawersupply"))
        {
            return true;
        }

        // Uses prefix, exact and substring matches on the lowercased path. Linen items are
        // accepted, but anything starting with "linensack" is turned away.
        return path.StartsWith("metalnailsandstrips", StringComparison.Ordinal)
            || path.StartsWith("flaxtwine", StringComparison.Ordinal)
            || path.StartsWith("flaxfibers", StringComparison.Ordinal)
            || path == "stick"
            || path.Contains("horsetail", StringComparison.Ordinal)
            || path.StartsWith("poultice", StringComparison.Ordinal)
            || (path.StartsWith("linen", StringComparison.Ordinal) && !path.StartsWith("linensack", StringComparison.Ordinal));
    }

    protected override void AddStaticSlotMeshes(ITerrainMeshPool mesher)
    {
        if (inventory == null)
        {
            return;
        }

        // Walks all 31 slots, which is SlotCount. Drawer items are skipped here and drawn
        // elsewhere, by the renderer from CreateDrawerItemRenderer.
        for (var i = 0; i < 31; i++)
        {
            var slot = inventory[i];
            if (slot.Empty || slot.Itemstack == null)
            {
                continue;
            }

            var category = GetSlotCategory(i);
            if (category == WorkbenchSlotCategory.Drawer)
            {
                continue;
            }

            if (category == WorkbenchSlotCategory.Gear)
            {
                AddGearMeshes(mesher, i);
                continue;
            }

            if (category == WorkbenchSlotCategory.Coal)
            {
                AddCoalMeshes(mesher, i);
                continue;
            }

            if (category == WorkbenchSlotCategory.Firewood)
            {
                AddFirewoodMeshes(mesher, i);
                continue;
            }

            // Only tool slots reach this point, since every other category has continued above.
            AddSingleSlotMesh(mesher, i);
        }
    }

    private void AddFirewoodMeshes(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        ItemStack stack = slot.Itemstack!;
        if (slot.Empty || stack == null)
        {
            return;
        }

        // For example, 25 logs give ceil(2.5) = 3 pieces of the fill shape.
        int visiblePieces = GetVisibleWorkbenchFirewoodPieces(slot);
        if (TryGetOrCreateWorkbenchFirewoodFillMesh(stack, visiblePieces, out var fillMesh))
        {
            // Turns the fill about the block centre, using the block shape's Y rotation if there
            // is one, otherwise the facing angle.
            float rotY = Block?.Shape?.rotateY ?? GetFacingRotationDeg();
            var modelMat = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(rotY)
                .Translate(-0.5f, 0f, -0.5f);
            mesher.AddMeshData(fillMesh, modelMat.Values);
            return;
        }

        // If the fill shape cannot be built, the firewood is drawn as a single scaled item mesh
        // instead.
        AddSingleSlotMesh(mesher, slotIndex);
    }

    private void AddCoalMeshes(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        ItemStack stack = slot.Itemstack!;
        if (slot.Empty || stack == null)
        {
            return;
        }

        if (!TryGetOrCreateWorkbenchCoalFillMesh(stack, slotIndex, out var fillMesh))
        {
            AddSingleSlotMesh(mesher, slotIndex);
            return;
        }

        // The fill is built once at full height. Its height comes only from this matrix, which is
        // why the coal cache key leaves out the stack size.
        float heightScale = GetWorkbenchCoalHeightScale(slot);
        // Read from the last call backward: the mesh is shifted down by CoalFillBaseY, scaled on
        // Y, and shifted back up. This scales it about that plane before it is rotated to the
        // facing.
        var modelMat = new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(GetFacingRotationDeg())
            .Translate(-0.5f, 0f, -0.5f)
            .Translate(0f, CoalFillBaseY, 0f)
            .Scale(1f, heightScale, 1f)
            .Translate(0f, -CoalFillBaseY, 0f);
        mesher.AddMeshData(fillMesh, modelMat.Values);
    }

    private void AddSingleSlotMesh(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        var stack = slot.Itemstack!;
        if (slot.Empty || stack == null)
        {
            return;
        }

        var category = GetSlotCategory(slotIndex);
        // The mesh is measured before placement so it can be scaled to the slot box and have its
        // alignment centre and floor moved to the origin.
        var mesh = GetOrCreateMesh(slot, slotIndex);
        DisplayMeshBounds bounds = DisplayMeshLayout.Measure(mesh);
        var appliedTransform = GetAppliedTransform(slot, category);
        DisplayMeshBounds alignmentBounds = DisplayMeshLayout.GetAlignmentBounds(bounds, appliedTransform);
        var box = GetNorthBoxForSlot(slotIndex);
        // Tool boxes are mirrored in depth before use. The tool is then pulled to the front of
        // that box and turned 180°.
        if (category == WorkbenchSlotCategory.Tool)
        {
            box = MirrorBoxDepth(box);
        }
        // The overall scale is fit-to-box times fill level times the item transform's own X scale.
        // That X scale was held back from the mesh in ApplyDefaultTransforms so it is applied only
        // here.
        float baseScale = GetBaseScale(slot, alignmentBounds, box, category);
        float fillScale = GetFillScale(slot, category);
        float userScale = GetUserScale(slot, category);
        float centerX = (box.X1 + box.X2) / 2f;
        float centerZ = (box.Z1 + box.Z2) / 2f;
        float y = box.Y1 + 0.010f;
        float extraYaw = 0f;

        switch (category)
        {
            case WorkbenchSlotCategory.Firewood:
                y += 0.010f;
                break;
            case WorkbenchSlotCategory.Coal:
                y += 0.010f;
                break;
            case WorkbenchSlotCategory.Tool:
                // Tools hang 0.20 below the box floor, but never lower than 0.02 above the block
                // bottom.
                y = Math.Max(0.02f, box.Y1 - 0.20f);
                centerZ = box.Z1 + 0.06f;
                extraYaw += 180f;
                break;
            default:
                y += 0.005f;
                break;
        }

        float totalScale = baseScale * fillScale * userScale;
        // Read from the last call backward: the mesh is centred on X and Z with its floor at y =
        // 0, scaled, given its extra yaw, moved to the slot point, and finally rotated about the
        // block centre by the facing.
        var modelMat = new Matrixf()
            .Translate(0.5f, 0f, 0.5f)
            .RotateYDeg(GetFacingRotationDeg())
            .Translate(centerX - 0.5f, y, centerZ - 0.5f)
            .RotateYDeg(extraYaw)
            .Scale(totalScale, totalScale, totalScale)
            .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ);
        mesher.AddMeshData(mesh, modelMat.Values);
    }

    private static Cuboidf MirrorBoxDepth(Cuboidf source)
    {
        // Reflects the box through z = 0.5 and swaps its Z ends. For example, Z1 = 0.1 and Z2 =
        // 0.3 become 0.7 and 0.9.
        return new Cuboidf(source.X1, source.Y1, 1f - source.Z2, source.X2, source.Y2, 1f - source.Z1);
    }

    private void AddGearMeshes(ITerrainMeshPool mesher, int slotIndex)
    {
        if (inventory == null)
        {
            return;
        }

        var slot = inventory[slotIndex];
        var stack = slot.Itemstack!;
        if (slot.Empty || stack == null)
        {
            return;
        }

        var mesh = GetOrCreateMesh(slot, slotIndex);
        var bounds = DisplayMeshLayout.Measure(mesh);
        var appliedTransform = GetAppliedTransform(slot, WorkbenchSlotCategory.Gear);
        var alignmentBounds = DisplayMeshLayout.GetAlignmentBounds(bounds, appliedTransform);
        var box = GetNorthBoxForSlot(slotIndex);
        float baseScale = GetBaseScale(slot, alignmentBounds, box, WorkbenchSlotCategory.Gear);
        float userScale = GetUserScale(slot, WorkbenchSlotCategory.Gear);
        float centerX = (box.X1 + box.X2) / 2f;
        float centerZ = (box.Z1 + box.Z2) / 2f;
        // For example, 5 gears give ceil(2.5) = 3 copies, and 16 gears give 8.
        int visiblePieces = GetVisibleWorkbenchGearPieces(slot);

        for (var i = 0; i < visiblePieces; i++)
        {
            // Each copy sits 0.09 above the one below it, and alternates small X/Z offsets and a
            // 22° yaw step so the pile looks uneven. Copy 0 gets (-0.012, -0.010, 0°), copy 1 gets
            // (+0.012, +0.010, 22°), and copy 3 gets (+0.012, -0.010, 66°).
            float y = box.Y1 + 0.010f + (i * GearStackStep);
            float xOffset = (i & 1) == 0 ? -0.012f : 0.012f;
            float zOffset = i % 3 == 0 ? -0.010f : 0.010f;
            float yaw = i * 22f % 360f;
            // Gears leave out the fill scale, since the number of copies already shows how full
            // the slot is.
            float itemScale = baseScale * userScale;
            var modelMat = new Matrixf()
                .Translate(0.5f, 0f, 0.5f)
                .RotateYDeg(GetFacingRotationDeg())
                .Translate(centerX - 0.5f + xOffset, y, centerZ - 0.5f + zOffset)
                .RotateYDeg(yaw)
                .Scale(itemScale, itemScale, itemScale)
                .Translate(-alignmentBounds.CenterX, -alignmentBounds.MinY, -alignmentBounds.CenterZ);
            mesher.AddMeshData(mesh, modelMat.Values);
        }
    }

    protected override MeshData? GetOrCreateMesh(ItemSlot slot, int slotIndex)
    {
        // The cache key comes from the category and item, so one stack shown in two categories
        // gets two differently transformed meshes.
        string cacheKey = GetMeshCacheKey(slot, slotIndex);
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
        var stack = slot.Itemstack;
        WorkbenchSlotCategory category = GetSlotCategory(slotIndex);

        string stackKey = category.ToString().ToLowerInvariant();
        string itemKey = DisplayMeshFactory.GetContainedOrCollectibleCacheKey(slot, $"slot-{slotIndex}");
        // Drawer entries add the resolver's tag for the drawer transform, so a change in which
        // transform applies gives a new cache entry.
        string drawerKey = category == WorkbenchSlotCategory.Drawer && stack != null
            ? ":drawer:" + DrawerTransformResolver.GetShelfFallbackCacheTag(slot, "onWorkbenchDrawerTransform")
            : string.Empty;
        return stackKey + ":" + itemKey + drawerKey;
    }

    private bool TryGetOrCreateWorkbenchFirewoodFillMesh(ItemStack stack, int visiblePieces, out MeshData? mesh)
    {
        var shapeLocation = WorkbenchFirewoodFillShapeLocation;
        string[] textureKeys = FirewoodFillTextureKeys;
        // Registry render info can replace the default firewood shape and its texture keys.
        if (PatchableRestrictionRegistry.TryGetRenderInfo(stack, "firewood", out var registryInfo))
        {
            shapeLocation = registryInfo.ResolveShape(includeDefaults: true) ?? shapeLocation;
            if (registryInfo.HasTextureKeys)
            {
                textureKeys = registryInfo.TextureKeys;
            }
        }
        // The visible piece count is part of the key, because each count builds a different
        // filtered shape.
        string cacheKey = $"workbenchfirewood:{shapeLocation}:{stack.Collectible.Code}:{visiblePieces}:" +
            $"{FillShapeLoader.GetTextureCacheTag(stack, textureKeys)}";
        if (firewoodFillMeshCache.TryGetValue(cacheKey, out mesh) && mesh != null)
        {
            return true;
        }

        // At least one piece is requested, so an element filter of 0 is never passed in.
        int target = Math.Max(1, visiblePieces);
        if (!FillShapeLoader.TryBuild(
                capi,
                shapeLocation,
                stack,
                textureKeys,
                roots => FilterVisibleWorkbenchFirewoodElements(roots, target),
                out mesh,
                out string error))
        {
            // A failed build is logged and reported as false, so the caller falls back to a plain
            // item mesh. Nothing is cached on failure, so the build is tried again on the next
            // tesselation.
            Api.World.Logger.Warning(
                "Workbench firewood fill mesh unavailable for {0} (visible={1}): {2}",
                stack.Collectible?.Code,
                visiblePieces,
                error);
            return false;
        }

        firewoodFillMeshCache[cacheKey] = mesh;
        return true;
    }

    private bool TryGetOrCreateWorkbenchCoalFillMesh(ItemStack stack, int slotIndex, out MeshData? mesh)
    {
        // Only slot 1 uses the left coal shape. Every other coal slot uses the right one.
        bool leftSlot = slotIndex == 1;
        var shapeLocation = leftSlot ? WorkbenchCoalLeftFillShapeLocation : WorkbenchCoalRightFillShapeLocation;
        string[] textureKeys = CoalFillTextureKeys;
        if (PatchableRestrictionRegistry.TryGetRenderInfo(stack, "coal", out var registryInfo))
        {
            shapeLocation = registryInfo.ResolveShape(includeDefaults: true) ?? shapeLocation;
            if (registryInfo.HasTextureKeys)
            {
                textureKeys = registryInfo.TextureKeys;
            }
        }
        string cacheKey =
            $"workbenchcoal:{(leftSlot ? "left" : "right")}:{shapeLocation}:{stack.Collectible.Code}:" +
            FillShapeLoader.GetTextureCacheTag(stack, textureKeys);
        if (coalFillMeshCache.TryGetValue(cacheKey, out mesh) && mesh != null)
        {
            return true;
        }

        // The whole coal shape is used with no element filter. Its visible height is set later by
        // the matrix.
        if (!FillShapeLoader.TryBuild(
                capi,
                shapeLocation,
                stack,
                textureKeys,
                null,
                out mesh,
                out string error))
        {
            Api.World.Logger.Warning(
                "Workbench coal fill mesh unavailable for {0} slot {1}: {2}",
                stack.Collectible?.Code,
                slotIndex,
                error);
            return false;
        }

        coalFillMeshCache[cacheKey] = mesh;
        return true;
    }

    private static float GetWorkbenchCoalHeightScale(ItemSlot slot)
    {
        // An empty slot or a missing capacity still shows one eighth, the lowest step.
        if (slot.Empty || slot.MaxSlotStackSize <= 0)
        {
            return 1f / CoalVisibleHeightSteps;
        }

        // For example, 20 of 64 gives 0.3125 × 8 = 2.5, which rounds up to 3 steps, so 3/8 =
        // 0.375. Any non-empty amount shows at least one step.
        float fillProgress = Math.Clamp(slot.StackSize / (float)slot.MaxSlotStackSize, 0f, 1f);
        int visibleSteps = Math.Clamp((int)Math.Ceiling(fillProgress * CoalVisibleHeightSteps), 1, CoalVisibleHeightSteps);
        return visibleSteps / (float)CoalVisibleHeightSteps;
    }

    private void ApplyDefaultTransforms(ItemSlot slot, WorkbenchSlotCategory category, MeshData mesh)
    {
        var stack = slot.Itemstack;
        if (stack == null)
        {
            return;
        }

        // Drawer transforms are applied by the resolver's own helper. For other categories the
        // transform is applied with its scale set to 1.
        var appliedTransform = GetAppliedTransform(slot, category);
        if (appliedTransform != null)
        {
            if (category == WorkbenchSlotCategory.Drawer)
            {
                DrawerTransformResolver.ApplyMeshTransformWithoutRenderComponents(mesh, appliedTransform);
            }
            else
            {
                appliedTransform.EnsureDefaultValues();
                // The scale is reset only for the duration of the ModelTransform call and then put
                // back. This keeps the transform's scale for GetUserScale, so it is not applied
                // twice.
                var saveScale = appliedTransform.ScaleXYZ.Clone();
                appliedTransform.ScaleXYZ.Set(1f, 1f, 1f);
                mesh.ModelTransform(appliedTransform);
                appliedTransform.ScaleXYZ = saveScale;
            }
            return;
        }

        // With no transform, items that have no shape or a voxelized texture are laid flat: turned
        // 90° on X, scaled to a third, and lowered by 0.46875.
        if (stack.Class == EnumItemClass.Item
            && (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private float GetUserScale(ItemSlot slot, WorkbenchSlotCategory category)
    {
        // Returns the X component of the applied transform's scale, or 1 when there is none. Only
        // X is used, as a uniform factor.
        var transform = GetAppliedTransform(slot, category);
        if (transform == null)
        {
            return 1f;
        }

        transform.EnsureDefaultValues();
        return transform.ScaleXYZ.X;
    }

    private ModelTransform? GetAppliedTransform(ItemSlot slot, WorkbenchSlotCategory category)
    {
        var stack = slot.Itemstack;
        if (stack == null)
        {
            return null;
        }

        if (category == WorkbenchSlotCategory.Tool)
        {
            // Tools always get a transform: their own rack transform, or a copy of the default so
            // the shared static is never changed.
            return ResolveToolRackTransform(stack) ?? DefaultWorkbenchToolRackTransform.Clone();
        }
        if (category == WorkbenchSlotCategory.Gear)
        {
            // A new transform is made on each call. Its 3.18 scale becomes the gear's user scale,
            // on top of the fit-to-box scale.
            return new ModelTransform
            {
                Translation = new FastVec3f(0.020f, 0f, 0f),
                ScaleXYZ = new FastVec3f(3.18f, 3.18f, 3.18f)
            };
        }

        if (category == WorkbenchSlotCategory.Drawer)
        {
            return DrawerTransformResolver.ResolveWithShelfFallback(slot, "onWorkbenchDrawerTransform");
        }

        // Other categories try, in order: the IShelvable shelf transform, then onshelfTransform
        // and onDisplayTransform, each from the item attributes first and then from the
        // collectible attributes. The result is null when none of these are set.
        return stack.Collectible.GetCollectibleInterface<IShelvable>()?.GetOnShelfTransform(stack)
            ?? stack.ItemAttributes?["onshelfTransform"].AsObject<ModelTransform>(null)
            ?? stack.Collectible.Attributes?["onshelfTransform"].AsObject<ModelTransform>(null)
            ?? stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>(null)
            ?? stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>(null);
    }

    private static ModelTransform? ResolveToolRackTransform(ItemStack stack)
    {
        // Direct keys come before by-type maps, and either spelling can supply a match.
        var resolved = ResolveDirectToolRackTransform(stack);
        if (resolved != null)
        {
            return resolved;
        }

        foreach (string byTypeKey in WorkbenchToolRackTransformByTypeKeys)
        {
            resolved = ResolveToolRackTransformByType(stack, byTypeKey);
            if (resolved != null)
            {
                return resolved;
            }
        }

        return null;
    }

    private static ModelTransform? ResolveDirectToolRackTransform(ItemStack stack)
    {
        foreach (string key in WorkbenchToolRackTransformKeys)
        {
            // Item attributes are read before collectible attributes for each key. The match is
            // copied and has its defaults filled in before it is returned.
            var resolved = stack.ItemAttributes?[key].AsObject<ModelTransform>(null)
                ?? stack.Collectible.Attributes?[key].AsObject<ModelTransform>(null);
            if (resolved != null)
            {
                return resolved.Clone().EnsureDefaultValues();
            }
        }

        return null;
    }

    private static ModelTransform? ResolveToolRackTransformByType(ItemStack stack, string byTypeKey)
    {
        var code = stack.Collectible?.Code;
        if (code == null)
        {
            return null;
        }

        // Only a JSON object can be used as a by-type map. A missing entry or any other token type
        // gives null.
        var byType = stack.ItemAttributes?[byTypeKey] ?? stack.Collectible?.Attributes?[byTypeKey];
        if (byType?.Exists != true || byType.Token is not JObject byTypeObject)
        {
            return null;
        }

        string codePath = code.Path;
        string fullCode = code.ToString();
        ModelTransform? matched = null;
        // Every property is checked, and a later match replaces an earlier one, so the last
        // matching pattern in the object wins.
        foreach (var property in byTypeObject.Properties())
        {
            if (!MatchesByTypePattern(property.Name, codePath, fullCode))
            {
                continue;
            }

            var transform = new JsonObject(property.Value).AsObject<ModelTransform>(null);
            if (transform != null)
            {
                matched = transform;
            }
        }

        return matched?.Clone().EnsureDefaultValues();
    }

    /// <summary>
    /// Patterns are tested against both the code path and the full domain-qualified code. "*"
    /// matches anything. A leading "@" marks a regular expression. Any other "*" acts as a
    /// wildcard. Otherwise the name must equal the code, ignoring case.
    /// </summary>
    private static bool MatchesByTypePattern(string pattern, string codePath, string fullCode)
    {
        if (string.IsNullOrWhiteSpace(pattern))
        {
            return false;
        }

        if (pattern.Equals("*", StringComparison.Ordinal))
        {
            return true;
        }

        if (pattern.StartsWith("@", StringComparison.Ordinal))
        {
            string regex = pattern[1..];
            return RegexMatches(codePath, regex) || RegexMatches(fullCode, regex);
        }

        if (pattern.Contains('*', StringComparison.Ordinal))
        {
            return WildcardMatches(pattern, codePath) || WildcardMatches(pattern, fullCode);
        }

        return string.Equals(pattern, codePath, StringComparison.OrdinalIgnoreCase)
            || string.Equals(pattern, fullCode, StringComparison.OrdinalIgnoreCase);
    }

    private static bool WildcardMatches(string pattern, string value)
    {
        // Regex.Escape turns each "*" into "\*", which is then widened to ".*" and anchored. For
        // example, "axe-*" becomes ^axe-.*$ and matches "axe-copper".
        string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal) + "$";
        return RegexMatches(value, regex);
    }

    private static bool RegexMatches(string value, string regex)
    {
        try
        {
            // Matching ignores case and culture. An invalid pattern throws ArgumentException and
            // is treated as no match.
            return Regex.IsMatch(value, regex, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private float GetBaseScale(ItemSlot slot, DisplayMeshBounds bounds, Cuboidf box, WorkbenchSlotCategory category)
    {
        // By default the item may take up 75% of the box on each axis. Each axis is floored at
        // 0.001 so no target is zero.
        float itemWidth = Math.Max((box.X2 - box.X1) * 0.75f, 0.001f);
        float itemHeight = Math.Max((box.Y2 - box.Y1) * 0.75f, 0.001f);
        float itemDepth = Math.Max((box.Z2 - box.Z1) * 0.75f, 0.001f);
        // Tool, gear, firewood, coal and drawer items replace these with their own targets. Some
        // are fixed sizes and some are box fractions with minimums.
        switch (category)
        {
            case WorkbenchSlotCategory.Tool:
                itemWidth = Math.Max(box.X2 - box.X1, 0.20f);
                itemHeight = 0.38f;
                itemDepth = 0.18f;
                break;
            case WorkbenchSlotCategory.Gear:
                itemWidth = 0.18f;
                itemHeight = 0.12f;
                itemDepth = 0.12f;
                break;
            case WorkbenchSlotCategory.Firewood:
                itemWidth = Math.Max((box.X2 - box.X1) * 0.90f, 0.55f);
                itemHeight = 0.20f;
                itemDepth = Math.Max((box.Z2 - box.Z1) * 0.80f, 0.55f);
                break;
            case WorkbenchSlotCategory.Coal:
                itemWidth = Math.Max((box.X2 - box.X1) * 0.80f, 0.25f);
                itemHeight = 0.12f;
                itemDepth = Math.Max((box.Z2 - box.Z1) * 0.38f, 0.20f);
                break;
            case WorkbenchSlotCategory.Drawer:
                itemWidth = Math.Max((box.X2 - box.X1) * 0.4f, 0.13f);
                itemHeight = 0.12f;
                itemDepth = Math.Max((box.Z2 - box.Z1) * 0.28f, 0.12f);
                break;
        }

        // Uses the smallest of the three target-to-mesh ratios, so the item fits on every axis.
        // For example, a gear 0.5 wide, 0.2 high and 0.2 deep gets min(0.36, 0.6, 0.6) = 0.36.
        return Math.Min(
            itemWidth / Math.Max(bounds.Width, 0.001f),
            Math.Min(itemHeight / Math.Max(bounds.Height, 0.001f), itemDepth / Math.Max(bounds.Depth, 0.001f)));
    }

    private static float GetFillScale(ItemSlot slot, WorkbenchSlotCategory category)
    {
        if (slot.MaxSlotStackSize <= 0 || slot.Empty)
        {
            return 1f;
        }

        // Scale grows linearly with how full the slot is. Firewood goes from 0.92 to 1.10, coal
        // from 0.88 to 1.04, and others from 0.95 to 1.03. A half-full firewood slot gives 0.92 +
        // 0.09 = 1.01.
        float fillProgress = Math.Clamp(slot.StackSize / (float)slot.MaxSlotStackSize, 0f, 1f);
        return category switch
        {
            WorkbenchSlotCategory.Firewood => 0.92f + (fillProgress * 0.18f),
            WorkbenchSlotCategory.Coal => 0.88f + (fillProgress * 0.16f),
            _ => 0.95f + (fillProgress * 0.08f)
        };
    }

    private static int GetVisiblePilePieces(ItemSlot slot, int maxPieces)
    {
        if (slot.Empty || slot.MaxSlotStackSize <= 0)
        {
            return 0;
        }

        float fillProgress = Math.Clamp(slot.StackSize / (float)slot.MaxSlotStackSize, 0f, 1f);
        return Math.Clamp((int)Math.Ceiling(fillProgress * maxPieces), 1, maxPieces);
    }

    private static int GetVisibleWorkbenchFirewoodPieces(ItemSlot slot)
    {
        if (slot.Empty)
        {
            return 0;
        }

        // Counts pieces from the stack size rather than the capacity. For example, 1 log gives 1
        // piece and 100 logs give 10, which is capped at 6.
        return Math.Clamp((int)Math.Ceiling(slot.StackSize / (float)FirewoodLogsPerVisiblePiece), 1, MaxVisibleFirewoodPieces);
    }

    private static int GetVisibleWorkbenchGearPieces(ItemSlot slot)
    {
        if (slot.Empty)
        {
            return 0;
        }

        return Math.Clamp((int)Math.Ceiling(slot.StackSize / (float)GearsPerVisiblePiece), 1, MaxVisibleGears);
    }

    private Cuboidf GetNorthBoxForSlot(int slotIndex)
    {
        // Boxes are always given for a north-facing block, and callers rotate them by the facing.
        // Tool and drawer indices both end up at the default branch's resolver unless they match a
        // case above.
        WorkbenchSlotCategory category = GetSlotCategory(slotIndex);
        return category switch
        {
            WorkbenchSlotCategory.Firewood => BlockWorkbench.GetNorthFirewoodBox(),
            WorkbenchSlotCategory.Coal => BlockWorkbench.GetNorthCoalBox(slotIndex),
            WorkbenchSlotCategory.Gear => BlockWorkbench.GetNorthGearBox(slotIndex),
            WorkbenchSlotCategory.Tool => BlockWorkbench.GetNorthToolBox(slotIndex),
            _ => BlockWorkbench.GetNorthDrawerSectionBox(slotIndex)
        };
    }

    private static WorkbenchSlotCategory GetSlotCategory(int slotIndex)
    {
        // Categories are tested in a fixed order, and any index that matches none of the first
        // four is treated as a drawer. An index outside every range still ends up in the drawer
        // category.
        if (BlockWorkbench.IsFirewoodSlotIndex(slotIndex))
        {
            return WorkbenchSlotCategory.Firewood;
        }

        if (BlockWorkbench.IsCoalSlotIndex(slotIndex))
        {
            return WorkbenchSlotCategory.Coal;
        }

        if (BlockWorkbench.IsGearSlotIndex(slotIndex))
        {
            return WorkbenchSlotCategory.Gear;
        }

        return BlockWorkbench.IsToolSlotIndex(slotIndex) ? WorkbenchSlotCategory.Tool : WorkbenchSlotCategory.Drawer;
    }

    private static ShapeElement[]? FilterVisibleWorkbenchFirewoodElements(ShapeElement[] elements, int visiblePieces)
    {
        var visible = new List<ShapeElement>();
        // Keeps only the first visiblePieces root elements that have a face to draw, in shape
        // order. Each kept element is cloned so the loaded shape is left as it was.
        for (int i = 0; i < elements.Length && visible.Count < visiblePieces; i++)
        {
            ShapeElement candidate = elements[i];
            if (IsRenderableWorkbenchPiece(candidate))
            {
                visible.Add(candidate.Clone());
            }
        }

        // Null rather than an empty array is returned when no element qualifies.
        return visible.Count > 0 ? visible.ToArray() : null;
    }

    private static bool IsRenderableWorkbenchPiece(ShapeElement element)
    {
        // An element can be drawn if it has any resolved face, or failing that any enabled face
        // entry.
        if (element.FacesResolved != null)
        {
            for (int i = 0; i < element.FacesResolved.Length; i++)
            {
                if (element.FacesResolved[i] != null)
                {
                    return true;
                }
            }
        }

        if (element.Faces != null)
        {
            foreach (var face in element.Faces.Values)
            {
                if (face != null && face.Enabled)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public DisplayMeshBounds GetDrawerAlignmentBounds(int slotIndex)
    {
        // Any index that is not a drawer slot, or a missing inventory, gives empty bounds.
        if (inventory == null || !BlockWorkbench.IsDrawerSlotIndex(slotIndex))
        {
            return DisplayMeshBounds.Empty;
        }

        // Uses the bounds of the drawer mesh already uploaded, adjusted by the same drawer
        // transform used when building the mesh.
        DisplayMeshBounds bounds = GetUploadedDrawerMeshBounds(slotIndex);
        var appliedTransform = GetAppliedTransform(inventory[slotIndex], WorkbenchSlotCategory.Drawer);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, appliedTransform);
    }

    private enum WorkbenchSlotCategory
    {
        Firewood,
        Coal,
        Gear,
        Tool,
        Drawer
    }
}
