/*
 * Stores produce in eight baskets of three inventory slots each, and draws each basket's contents
 * as small piles of the item's mesh at fixed anchor points on the rack. TryPut and TryTake move
 * stacks through StorageTransferUtil. After each change they re-average perish state where that
 * applies and flag the meshes for a rebuild, and OnTesselation then redraws every basket through
 * AddBasketMeshes. Pile layout comes from, in order of precedence, live ClutterDebugState edits,
 * an auto-pile profile (read from ProduceAutoPileProfileRegistry or from item attributes and
 * parsed from JSON), and built-in default offsets. Parsed profiles are cached per item code in a
 * process-wide dictionary keyed to the last ICoreAPI seen in Initialize, and DebugProfile exposes
 * the same presets to the debug tooling through delegates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using AlteVik.Core;
using AlteVik.Shared.Config;
using AlteVik.Shared.Util;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace AlteVik.Features.VeggieBasketRack;

public sealed class BlockEntityVeggieBasketRack : BlockEntityDisplay
{
    /// <summary>
    /// Baskets are numbered 0 to 7; basket b owns slots b*3 through b*3+2, so the inventory size
    /// below must equal BasketCount * SlotsPerBasket.
    /// </summary>
    private const int BasketCount = 8;
    private const int SlotsPerBasket = 3;
    private const int InventorySlotCount = 24;
    /// <summary>
    /// One visible pile stands for up to five items, so 12 items show as three piles.
    /// MaxVisualPiles caps the count at ten, which is reached at 50 items or more.
    /// </summary>
    private const int ItemsPerVisualPile = 5;
    internal const int MaxDebugPiles = 10;
    private const int MaxVisualPiles = 10;
    /// <summary>
    /// Lifts piles slightly above the basket's bottom face. It is added once to the anchor height
    /// and again, scaled by fill progress, inside each pile's local Y.
    /// </summary>
    private const float BasketFloorInset = 0.012f;
    private const float BasePileSpreadScale = 1.0f;
    /// <summary>
    /// Limit for each pile's local X and Z after separation and whole-pile shifts are applied, so a
    /// pile cannot be pushed outside its basket footprint.
    /// </summary>
    private const float MaxPileLocalOffset = 0.1875f;
    private const float MaxConfiguredBaseScale = 1.6f;
    private const float DefaultAutoPileSurfacePitchDeg = 0f;
    private const float DefaultAutoPileYOffset = 0f;
    /// <summary>
    /// Item attribute key holding a pile profile; the legacy key below is consulted only when this
    /// one is absent.
    /// </summary>
    private const string RackAutoPileProfileAttributeKey = "onProduceRackAutoPileProfile";
    private const string LegacyRackPileProfileAttributeKey = "onProduceRackPileProfile";

    /// <summary>
    /// Built once per process with defaults filled in, and shared by every rack for the item and
    /// global scale multipliers.
    /// </summary>
    private static readonly VeggieBasketRackRenderConfig VisualConfig = CreateVisualConfig();
    /// <summary>
    /// One anchor per box in BlockVeggieBasketRack.NorthBoxes, looked up by basket index. The
    /// block's facing rotation is applied at placement time rather than here.
    /// </summary>
    private static readonly BasketAnchor[] NorthAnchors = CreateAnchors(BlockVeggieBasketRack.NorthBoxes);
    /// <summary>
    /// Static, so every rack in the process shares the API instance used for registry and item
    /// lookups by the static profile methods.
    /// </summary>
    private static ICoreAPI? sharedApi;
    private static float autoPileSurfacePitchDegForDebug = DefaultAutoPileSurfacePitchDeg;
    private static float autoPileYOffsetForDebug = DefaultAutoPileYOffset;
    /// <summary>
    /// Starts true. It is read and written only through the DebugProfile delegates.
    /// </summary>
    private static bool customProfilesDisabledForDebug = true;

    /// <summary>
    /// Hand-placed layouts for the first six piles: X, Y and Z offsets in block units, plus a yaw
    /// in degrees in W.
    /// </summary>
    internal static readonly Vec4f[] DefaultPileOffsets =
    {
        new(0.000f,  0.100f,  0.000f, 11f),
        new(-0.044f, 0.000f, -0.026f, -27f),
        new(0.042f,  0.002f, -0.024f, 34f),
        new(-0.034f, 0.008f,  0.030f, -52f),
        new(0.038f,  0.010f,  0.028f, 19f),
        new(0.006f,  0.004f, -0.050f, 63f)
    };

    /// <summary>
    /// Returns the preset for indices 0 to 5 as a fresh Vec4f, so callers can change it without
    /// touching the shared array. Later indices are placed on a ring.
    /// </summary>
    internal static Vec4f GetDefaultPileOffsetForIndex(int index)
    {
        if (index < DefaultPileOffsets.Length)
        {
            var preset = DefaultPileOffsets[index];
            return new Vec4f(preset.X, preset.Y, preset.Z, preset.W);
        }

        var extraIndex = index - DefaultPileOffsets.Length;
        // Each extra pile steps 72 degrees around the ring starting at -90. Index 6 gives
        // extraIndex 0, yaw -90, radius 0.048 and y 0.004, which is roughly (0, 0.004, -0.048)
        // with a yaw of 90. Index 7 gives yaw -18, radius 0.054 and y 0.014.
        var yawDeg = (-90f + (extraIndex * 72f));
        var yaw = yawDeg * GameMath.DEG2RAD;
        var radius = 0.048f + (0.006f * (extraIndex % 2));
        var yOffset = 0.004f + (0.010f * (extraIndex % 3));
        return new Vec4f(
            GameMath.Cos(yaw) * radius,
            yOffset,
            GameMath.Sin(yaw) * radius,
            yawDeg + 180f
        );
    }

    /// <summary>
    /// Delegate table through which ClutterDebugState reads this rack's presets and reads or sets
    /// its global debug values under the key "producerack".
    /// </summary>
    internal static readonly ClutterDebugProfile DebugProfile = new()
    {
        Key = "producerack",
        Title = "Produce Rack",
        MaxDebugPiles = MaxDebugPiles,
        DefaultOffsets = DefaultPileOffsets,
        GetDefaultOffsetForIndex = GetDefaultPileOffsetForIndex,
        GetPresetPileCount = GetPresetPileCount,
        GetPresetVisiblePileCountOverride = GetPresetMaxVisiblePiles,
        GetPresetPileOffset = GetPresetPileOffset,
        GetPresetPileScale = GetPresetPileScale,
        GetPresetPileRotationX = GetPresetPileRotationX,
        GetPresetPileRotationZ = GetPresetPileRotationZ,
        GetPresetExtraScaleMultiplier = GetPresetExtraScaleMultiplier,
        GetPresetExtraSeparationMultiplier = GetPresetExtraSeparationMultiplier,
        GetPresetSurfacePitchDeg = GetPresetSurfacePitchDeg,
        GetPresetWholePileYOffset = GetPresetWholePileYOffset,
        GetSurfacePitchDeg = GetAutoPileSurfacePitchDegForDebug,
        SetSurfacePitchDeg = SetAutoPileSurfacePitchDegForDebug,
        GetWholePileYOffset = GetAutoPileYOffsetForDebug,
        SetWholePileYOffset = SetAutoPileYOffsetForDebug,
        GetCustomProfilesDisabled = GetCustomProfilesDisabledForDebug,
        SetCustomProfilesDisabled = SetCustomProfilesDisabledForDebug
    };

    /// <summary>
    /// Number of authored offsets in the item's profile, capped at MaxDebugPiles. Returns 0 when
    /// the code has no profile.
    /// </summary>
    internal static int GetPresetPileCount(string code)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile)
            ? Math.Min(MaxDebugPiles, autoProfile.PileOffsets.Length)
            : 0;
    }

    internal static int GetPresetMaxVisiblePiles(string code)
    {
        if (!TryGetRackAutoPileProfile(code, out var autoProfile))
        {
            return 0;
        }

        // A positive VisiblePileCountOverride wins over MaxVisiblePileCount; the result is clamped
        // to 0 through 10.
        var maxVisible = autoProfile.VisiblePileCountOverride > 0
            ? autoProfile.VisiblePileCountOverride
            : autoProfile.MaxVisiblePileCount;
        return Math.Clamp(maxVisible, 0, MaxDebugPiles);
    }

    internal static float GetPresetExtraScaleMultiplier(string code)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile)
            ? autoProfile.ExtraScaleMultiplier
            : 1.0f;
    }

    internal static float GetPresetExtraSeparationMultiplier(string code)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile)
            ? autoProfile.ExtraSeparationMultiplier
            : 1.0f;
    }

    internal static float? GetPresetSurfacePitchDeg(string code)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile)
            ? autoProfile.SurfacePitchDeg
            : null;
    }

    internal static float? GetPresetWholePileYOffset(string code)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile)
            ? autoProfile.WholePileYOffset
            : null;
    }

    /// <summary>
    /// When the profile is not an authored layout, or has no offsets, this falls back to the
    /// default offset for the index. Otherwise the index is clamped to the last authored entry, so
    /// asking for index 9 of a three-entry profile returns entry 2, with RotY carried in W.
    /// </summary>
    internal static Vec4f GetPresetPileOffset(string code, int index)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile) && autoProfile.PileOffsets.Length > 0
            ? (!IsAuthoredLayout(autoProfile)
            ? GetDefaultPileOffsetForIndex(index)
            : new Vec4f(
                autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].X,
                autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].Y,
                autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].Z,
                autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].RotY))
            : GetDefaultPileOffsetForIndex(index);
    }

    /// <summary>
    /// Same clamping as GetPresetPileOffset. Non-positive authored scales come back as 1.
    /// </summary>
    internal static float GetPresetPileScale(string code, int index)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile) && autoProfile.PileOffsets.Length > 0
            ? (!IsAuthoredLayout(autoProfile)
            ? 1.0f
            : (autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].Scale > 0
                ? autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].Scale
                : 1.0f))
            : 1.0f;
    }

    /// <summary>
    /// Per-pile tilts exist only in authored layouts; default layouts report 0 for both axes.
    /// </summary>
    internal static float GetPresetPileRotationX(string code, int index)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile) && autoProfile.PileOffsets.Length > 0
            ? (!IsAuthoredLayout(autoProfile)
                ? 0.0f
                : autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].RotX)
            : 0.0f;
    }

    internal static float GetPresetPileRotationZ(string code, int index)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile) && autoProfile.PileOffsets.Length > 0
            ? (!IsAuthoredLayout(autoProfile)
                ? 0.0f
                : autoProfile.PileOffsets[GameMath.Clamp(index, 0, autoProfile.PileOffsets.Length - 1)].RotZ)
            : 0.0f;
    }

    public override InventoryBase Inventory => inventory;
    public override string InventoryClassName => "veggiebasketrack";
    public override string AttributeTransformCode => "onProduceRackTransform";
    /// <summary>
    /// Falls back to the fixed slot count while the inventory is null.
    /// </summary>
    public override int DisplayedItems => inventory?.Count ?? InventorySlotCount;

    private InventoryGeneric inventory;
    private MeshData blockMesh;
    /// <summary>
    /// Draws and persists the rack's own block mesh, using oak as its material.
    /// </summary>
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");
    /// <summary>
    /// Starts true so the first tesselation builds blockMesh. MarkVisualDirty, Initialize and
    /// FromTreeAttributes set it again to force a rebuild.
    /// </summary>
    private bool meshesDirty = true;

    public BlockEntityVeggieBasketRack()
    {
        inventory = new InventoryGeneric(InventorySlotCount, "veggiebasketrack-0", null, null);
    }

    /// <summary>
    /// EnsureInventory runs before base.Initialize so the base class sees a non-null inventory.
    /// </summary>
    public override void Initialize(ICoreAPI api)
    {
        EnsureInventory();

        lock (AttributeDrivenAutoProfilesLock)
        {
            // The profile cache is shared by every rack. When a different API instance initializes
            // a rack, cached profiles resolved against the previous instance are discarded, and
            // later lookups go through the new sharedApi.
            if (!ReferenceEquals(sharedApi, api))
            {
                sharedApi = api;
                AttributeDrivenAutoProfiles.Clear();
            }
        }

        base.Initialize(api);
        // Hooks the perish-speed callback so stored food spoils at this rack's rate.
        InventoryLifecycleHelper.AttachTransitionSpeed(inventory, Inventory_OnAcquireTransitionSpeed);
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
    {
        EnsureInventory();
        // The inventory must exist before the base call loads slot contents into it.
        base.FromTreeAttributes(tree, worldAccessForResolve);
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        // Forces OnTesselation to rebuild the block mesh from the freshly loaded variant data.
        meshesDirty = true;
        RedrawAfterReceivingTreeAttributes(worldAccessForResolve);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Writes the block variant's mesh data alongside the inventory so FromTreeAttributes can
        // restore it.
        blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override void OnBlockBroken(IPlayer? byPlayer = null)
    {
        // Drops happen only on the server, from just above the centre of the block.
        if (inventory != null && Api?.Side == EnumAppSide.Server)
        {
            DropContents(Pos.ToVec3d().Add(0.5, 0.35, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(inventory, Api!, atPos);
    }

    /// <summary>
    /// Rejects baskets outside 0 to 7, items the produce rules don't allow, and items that differ
    /// from what the basket already holds (ignoring GlobalConstants.IgnoredStackAttributes), so
    /// each basket holds one kind.
    /// </summary>
    public bool CanAcceptIntoBasket(ItemStack? stack, int basketIndex)
    {
        if (stack == null || Api == null || basketIndex is < 0 or >= BasketCount)
        {
            return false;
        }

        if (!ProduceStorageRules.FitsProduceRackBasket(Api.World, stack))
        {
            return false;
        }

        var representative = GetRepresentativeStack(basketIndex);
        if (representative is not null && !representative.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
        {
            return false;
        }

        // Capacity depends on the item's max stack size, with 64 used when there is no collectible
        // and at least 1. It returns false once the basket's total count reaches that capacity.
        var maxStackUnit = Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);
        var capacity = GetBasketCapacity(maxStackUnit);
        return GetBasketTotalCount(basketIndex) < capacity;
    }

    /// <summary>
    /// Moves up to quantity items from sourceSlot into the basket's three slots, bounded by the
    /// capacity for this item and the basket's current total. It returns false when nothing moves.
    /// </summary>
    public bool TryPut(ItemSlot sourceSlot, int basketIndex, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (sourceSlot.Empty || sourceSlot.Itemstack == null)
        {
            return false;
        }

        if (basketIndex is < 0 or >= BasketCount)
        {
            return false;
        }

        if (quantity <= 0 || !CanAcceptIntoBasket(sourceSlot.Itemstack, basketIndex))
        {
            return false;
        }

        var sourceStack = sourceSlot.Itemstack;
        var maxStackUnit = Math.Max(1, sourceStack.Collectible?.MaxStackSize ?? 64);
        var capacity = GetBasketCapacity(maxStackUnit);
        var firstSlot = GetBasketFirstSlot(basketIndex);

        // The basket's slot range is passed for both slot parameters, together with capacity and
        // the current count, so the transfer can stop once the basket is full.
        var moved = StorageTransferUtil.TryPutIntoInventory(
            Api.World,
            sourceSlot,
            StorageTransferUtil.Slots(inventory, firstSlot, SlotsPerBasket),
            StorageTransferUtil.Slots(inventory, firstSlot, SlotsPerBasket),
            quantity,
            capacity,
            GetBasketTotalCount(basketIndex));
        if (moved <= 0)
        {
            return false;
        }

        // Newly added produce may have a different freshness, so the basket's perish state is
        // re-averaged before the redraw.
        NormalizeBasketPerishState(basketIndex);
        MarkVisualDirty();
        return true;
    }

    public bool TryTake(IPlayer? byPlayer, int basketIndex, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (basketIndex is < 0 or >= BasketCount)
        {
            return false;
        }

        if (quantity <= 0)
        {
            return false;
        }

        var firstSlot = GetBasketFirstSlot(basketIndex);
        // The flag on Slots differs from TryPut's call. Items that can't reach the player are
        // handled inside TryTakeFromInventory, with the block centre offset given as the spawn
        // point.
        if (!StorageTransferUtil.TryTakeFromInventory(Api, Pos, byPlayer, StorageTransferUtil.Slots(inventory, firstSlot, SlotsPerBasket, true), quantity, new Vec3d(0.5, 0.35, 0.5)))
        {
            return false;
        }

        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Scans the basket from its last slot backwards and returns that stack's max stack size. It
    /// returns 1 for an empty or invalid basket.
    /// </summary>
    public int GetTakeStackSize(int basketIndex)
    {
        if (inventory == null || basketIndex is < 0 or >= BasketCount)
        {
            return 1;
        }

        var firstSlot = GetBasketFirstSlot(basketIndex);
        for (var i = SlotsPerBasket - 1; i >= 0; i--)
        {
            var slot = inventory[firstSlot + i];
            if (!slot.Empty && slot.Itemstack != null)
            {
                return Math.Max(1, slot.Itemstack.Collectible?.MaxStackSize ?? 64);
            }
        }

        return 1;
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // Selection boxes 0 to 7 map directly to baskets. Any other box, or no selection, shows
        // only the rack-wide perish rate.
        var selectionIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex ?? -1;
        if (selectionIndex >= 0 && selectionIndex < BasketCount)
        {
            var representative = GetRepresentativeStack(selectionIndex);
            if (representative == null)
            {
                sb.AppendLine(Lang.Get("Empty"));
            }
            else
            {
                // Shows the summed count across the basket's three slots, with the name taken from
                // its first non-empty slot.
                sb.AppendLine($"{GetBasketTotalCount(selectionIndex)}x {representative.GetName()}");
                AppendBasketFreshnessInfo(sb, selectionIndex);
            }
        }

        AppendPerishRateInfo(sb);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        if (Api?.Side != EnumAppSide.Client)
        {
            return true;
        }

        // Item meshes need the client API. On the server, or before the block and inventory exist,
        // it returns true without adding anything.
        if (Api is not ICoreClientAPI capi || Block == null || inventory == null)
        {
            return true;
        }

        // Stacks loaded from attributes may not yet have their collectible resolved. Mesh building
        // and profile lookups read stack.Collectible, so this runs first.
        Inventory.ResolveBlocksOrItems();

        if (meshesDirty || blockMesh == null)
        {
            // Rebuilds only when flagged dirty or not yet built, and forceRebuild makes the
            // variant cache discard its stored mesh.
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, forceRebuild: meshesDirty);
            meshesDirty = false;
        }

        if (blockMesh != null)
        {
            mesher.AddMeshData(blockMesh);
        }

        for (var b = 0; b < BasketCount; b++)
        {
            // Each basket is tesselated separately, so one item whose mesh or profile fails is
            // logged and skipped while the other baskets still render.
            try
            {
                AddBasketMeshes(mesher, b);
            }
            catch (Exception ex)
            {
                var stackCode = GetRepresentativeStack(b)?.Collectible?.Code?.ToString() ?? "(empty)";
                Api.World.Logger.Warning(
                    "Veggie basket rack mesh skipped for basket {0} stack {1}: {2}",
                    b,
                    stackCode,
                    ex.Message);
            }
        }

        return true;
    }

    /// <summary>
    /// OnTesselation places every item mesh itself through AddBasketMeshes, so no per-slot
    /// transformation matrices are supplied.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        return Array.Empty<float[]>();
    }

    public static bool IsAcceptedContent(IWorldAccessor? world, ItemStack? stack)
    {
        return ProduceStorageRules.FitsProduceRackBasket(world, stack);
    }

    /// <summary>
    /// Draws one basket. It picks the layout source, works out how many piles are visible and their
    /// scale, then places each pile relative to the basket anchor, turned by the block's facing.
    /// </summary>
    private void AddBasketMeshes(ITerrainMeshPool mesher, int basketIndex)
    {
        var representativeSlot = GetRepresentativeSlot(basketIndex);
        var representative = representativeSlot?.Itemstack;
        if (representativeSlot == null || representative == null)
        {
            return;
        }

        var autoProfile = GetRackAutoPileProfileOverride(representative);
        var debugItemCode = GetDebugItemCode(representative);
        // When this is true for the item, whole-pile values come from ClutterDebugState instead of
        // the profile. Per-pile values are taken from ClutterDebugState only when manual edits
        // also exist.
        var customProfilesDisabled = ClutterDebugState.IsEditableOverride(DebugProfile, debugItemCode);
        var hasManualPileEdits = customProfilesDisabled && ClutterDebugState.HasManualPileEdits(DebugProfile, debugItemCode);
        var actualCount = GetBasketTotalCount(basketIndex);
        var visibleCount = GetVisiblePileCount(representative, actualCount, autoProfile);
        if (visibleCount <= 0)
        {
            return;
        }

        var authoredPileLayout = IsAuthoredLayout(autoProfile);
        // Authored layouts never show more piles than they define (at most ten), unless manual
        // debug edits are present.
        if (autoProfile is not null && authoredPileLayout && !hasManualPileEdits)
        {
            var authoredPileCount = Math.Min(autoProfile.PileOffsets?.Length ?? 0, MaxVisualPiles);
            visibleCount = Math.Min(visibleCount, authoredPileCount);
            if (visibleCount <= 0)
            {
                return;
            }
        }

        var anchor = NorthAnchors[basketIndex];
        var rotY = BlockBoxUtil.GetFacingYRotationDeg(Block);
        var baseMesh = getOrCreateMesh(representativeSlot, basketIndex);
        if (baseMesh == null)
        {
            return;
        }

        var bounds = DisplayMeshLayout.Measure(baseMesh);
        var baseScale = GetBaseScale(representative, bounds, autoProfile, customProfilesDisabled);
        var separationMultiplier = GetConfiguredSeparationMultiplier(representative, autoProfile, customProfilesDisabled);
        var trailingProgress = GetTrailingPileProgress(actualCount);
        // The transform is applied to a clone, so baseMesh, which comes from MeshCache, keeps its
        // shape. Scale is measured from the untransformed mesh, while alignment bounds are taken
        // from the transformed one.
        var transformedMesh = baseMesh.Clone();
        ApplyProduceRackDisplayTransform(representative, transformedMesh);
        var alignedBounds = GetAlignmentBounds(
            representative,
            DisplayMeshLayout.Measure(transformedMesh));
        // Each whole-pile value follows the same fallback: debug state when customProfilesDisabled
        // is true, otherwise the profile value, otherwise a default. Y offset and pitch default to
        // the static debug values; X and Z offsets and all rotations default to 0.
        var wholePileYOffset = customProfilesDisabled
            ? ClutterDebugState.GetWholePileYOffset(DebugProfile, debugItemCode)
            : autoProfile?.WholePileYOffset ?? GetAutoPileYOffsetForDebug();
        var pileSurfacePitchDeg = customProfilesDisabled
            ? ClutterDebugState.GetSurfacePitchDeg(DebugProfile, debugItemCode)
            : autoProfile?.SurfacePitchDeg ?? GetAutoPileSurfacePitchDegForDebug();
        var wholePileXOffset = customProfilesDisabled
            ? ClutterDebugState.GetWholePileXOffset(DebugProfile, debugItemCode)
            : autoProfile?.WholePileXOffset ?? 0f;
        var wholePileZOffset = customProfilesDisabled
            ? ClutterDebugState.GetWholePileZOffset(DebugProfile, debugItemCode)
            : autoProfile?.WholePileZOffset ?? 0f;
        var wholePileRotX = customProfilesDisabled
            ? ClutterDebugState.GetWholePileRotationX(DebugProfile, debugItemCode)
            : autoProfile?.WholePileRotX ?? 0f;
        var wholePileRotY = customProfilesDisabled
            ? ClutterDebugState.GetWholePileRotationY(DebugProfile, debugItemCode)
            : autoProfile?.WholePileRotY ?? 0f;
        var wholePileRotZ = customProfilesDisabled
            ? ClutterDebugState.GetWholePileRotationZ(DebugProfile, debugItemCode)
            : autoProfile?.WholePileRotZ ?? 0f;

        // In authored layouts, manual debug edits are added on top of the profile's offsets rather
        // than replacing them. A pile index beyond the authored entries gets the neutral offset.
        if (authoredPileLayout)
        {
            for (var pileIndex = 0; pileIndex < visibleCount; pileIndex++)
            {
                var autoOffset = GetAutoPileOffset(autoProfile, pileIndex);
                var pileOffset = hasManualPileEdits ? ClutterDebugState.GetPileOffset(DebugProfile, debugItemCode, pileIndex) : new Vec4f(0f, 0f, 0f, 0f);
                var pileRotationX = hasManualPileEdits ? ClutterDebugState.GetPileRotationX(DebugProfile, debugItemCode, pileIndex) : 0f;
                var pileRotationZ = hasManualPileEdits ? ClutterDebugState.GetPileRotationZ(DebugProfile, debugItemCode, pileIndex) : 0f;
                // Only the last pile shrinks with partial fill. With 12 items, trailingProgress is
                // 0.4, so that pile's scale factor is 0.74 + 0.26 * 0.4 = 0.844 while the others
                // use 1.0.
                var pileProgress = pileIndex == visibleCount - 1 ? trailingProgress : 1f;
                var localScale = baseScale * (0.74f + (0.26f * pileProgress)) * autoOffset.Scale * (hasManualPileEdits ? ClutterDebugState.GetPileScale(DebugProfile, debugItemCode, pileIndex) : 1f);
                // Each later pile sits 0.004 higher than the one before, so overlapping piles
                // stack instead of sharing a plane. Partly filled piles sink toward the basket
                // floor.
                var localY = BasketFloorInset * pileProgress + (0.004f * pileIndex);
                var localX = ClampPileLocalOffset((autoOffset.X + pileOffset.X) * separationMultiplier + wholePileXOffset);
                var localZ = ClampPileLocalOffset((autoOffset.Z + pileOffset.Z) * separationMultiplier + wholePileZOffset);

                DisplayMeshLayout.AddAnchoredMesh(
                    mesher,
                    transformedMesh,
                    alignedBounds,
                    rotY,
                    anchor.X,
                    anchor.Y + BasketFloorInset,
                    anchor.Z,
                    localX,
                    autoOffset.Y + pileOffset.Y + localY + wholePileYOffset + GetSurfaceSlopeYOffset(localZ, pileSurfacePitchDeg),
                    localZ,
                    autoOffset.RotY + pileOffset.W + wholePileRotY,
                    autoOffset.RotX + pileRotationX + wholePileRotX,
                    autoOffset.RotZ + pileRotationZ + wholePileRotZ,
                    localScale);
            }

            return;
        }

        // Default layout: manual debug offsets replace the built-in offsets entirely, and W
        // carries the pile's yaw.
        for (var pileIndex = 0; pileIndex < visibleCount; pileIndex++)
        {
            var pileOffset = hasManualPileEdits ? ClutterDebugState.GetPileOffset(DebugProfile, debugItemCode, pileIndex) : GetDefaultPileOffsetForIndex(pileIndex);
            var pileRotationX = hasManualPileEdits ? ClutterDebugState.GetPileRotationX(DebugProfile, debugItemCode, pileIndex) : 0f;
            var pileRotationZ = hasManualPileEdits ? ClutterDebugState.GetPileRotationZ(DebugProfile, debugItemCode, pileIndex) : 0f;
            var pileProgress = pileIndex == visibleCount - 1 ? trailingProgress : 1f;
            var extraPileScale = hasManualPileEdits ? ClutterDebugState.GetPileScale(DebugProfile, debugItemCode, pileIndex) : 1f;
            var localScale = baseScale * (0.74f + (0.26f * pileProgress)) * extraPileScale;
            var localY = BasketFloorInset * pileProgress + (0.004f * pileIndex);
            var localX = ClampPileLocalOffset(pileOffset.X * separationMultiplier + wholePileXOffset);
            var localZ = ClampPileLocalOffset(pileOffset.Z * separationMultiplier + wholePileZOffset);

            DisplayMeshLayout.AddAnchoredMesh(
                mesher,
                transformedMesh,
                alignedBounds,
                rotY,
                anchor.X,
                anchor.Y + BasketFloorInset,
                anchor.Z,
                localX,
                pileOffset.Y + localY + wholePileYOffset + GetSurfaceSlopeYOffset(localZ, pileSurfacePitchDeg),
                localZ,
                pileOffset.W + wholePileRotY,
                pileRotationX + wholePileRotX,
                pileRotationZ + wholePileRotZ,
                localScale);
        }
    }

    /// <summary>
    /// Builds or reuses the cached item mesh for the slot. Flat sprite items are laid flat before
    /// the mesh is cached, so every later measure and clone starts from that adjusted shape.
    /// </summary>
    protected override MeshData? getOrCreateMesh(ItemSlot slot, int index)
    {
        var meshKey = getMeshCacheKey(slot);
        return DisplayMeshFactory.GetOrCreate(
            capi,
            Block,
            Pos,
            MeshCache,
            slot,
            index,
            meshKey,
            "displayed item shape",
            adjustRotationAndOrigin: null,
            adjustMesh: (itemSlot, mesh) =>
            {
                if (itemSlot.Itemstack != null)
                {
                    ApplyProduceRackBaseAdjustments(itemSlot.Itemstack, mesh);
                }
            });
    }

    /// <summary>
    /// The first non-empty slot of the basket decides the item shown and its profile. Since a
    /// basket holds one kind, any filled slot would match.
    /// </summary>
    private ItemSlot? GetRepresentativeSlot(int basketIndex)
    {
        if (inventory == null || basketIndex is < 0 or >= BasketCount)
        {
            return null;
        }

        var firstSlot = GetBasketFirstSlot(basketIndex);
        for (var i = 0; i < SlotsPerBasket; i++)
        {
            var slot = inventory[firstSlot + i];
            if (!slot.Empty)
            {
                return slot;
            }
        }

        return null;
    }

    private ItemStack? GetRepresentativeStack(int basketIndex)
    {
        return GetRepresentativeSlot(basketIndex)?.Itemstack;
    }

    /// <summary>
    /// Sums StackSize over all three slots, so a basket split across slots reports its full
    /// contents.
    /// </summary>
    private int GetBasketTotalCount(int basketIndex)
    {
        if (inventory == null || basketIndex is < 0 or >= BasketCount)
        {
            return 0;
        }

        var total = 0;
        var firstSlot = GetBasketFirstSlot(basketIndex);
        for (var i = 0; i < SlotsPerBasket; i++)
        {
            total += inventory[firstSlot + i].StackSize;
        }

        return total;
    }

    private float GetFillRatio(int basketIndex, ItemStack representative)
    {
        var maxStackUnit = Math.Max(1, representative.Collectible?.MaxStackSize ?? 64);
        var capacity = GetBasketCapacity(maxStackUnit);
        return GameMath.Clamp(
            GetBasketTotalCount(basketIndex) / (float)capacity,
            0f,
            1f);
    }

    /// <summary>
    /// A positive debug override wins outright, even for an empty basket. Otherwise the count is
    /// ceil(count / 5) clamped to 1 through 10, then capped by the profile's
    /// VisiblePileCountOverride or, failing that, its MaxVisiblePileCount.
    /// </summary>
    private static int GetVisiblePileCount(ItemStack stack, int actualCount, RackAutoPileProfileOverride? autoProfile)
    {
        var itemCode = GetDebugItemCode(stack);
        var visibleOverride = ClutterDebugState.GetVisiblePileCountOverride(DebugProfile, itemCode);
        if (visibleOverride > 0)
        {
            return Math.Clamp(visibleOverride, 1, MaxVisualPiles);
        }

        if (actualCount <= 0)
        {
            return 0;
        }

        // Rounds up: 1 to 5 items give one pile, 6 gives two, and 60 gives 12, which is clamped to
        // 10.
        var autoVisibleCount = Math.Clamp((actualCount + ItemsPerVisualPile - 1) / ItemsPerVisualPile, 1, MaxVisualPiles);
        if (autoProfile is not null && autoProfile.VisiblePileCountOverride > 0)
        {
            var manual = Math.Clamp(autoProfile.VisiblePileCountOverride, 1, MaxVisualPiles);
            return Math.Min(autoVisibleCount, manual);
        }

        if (autoProfile is not null && autoProfile.MaxVisiblePileCount > 0)
        {
            return Math.Min(autoVisibleCount, Math.Clamp(autoProfile.MaxVisiblePileCount, 1, MaxVisualPiles));
        }

        return autoVisibleCount;
    }

    /// <summary>
    /// Fill fraction of the last visible pile. With 12 items, 12 % 5 = 2 gives 0.4; exact multiples
    /// such as 10 give 1. At 50 or more the last pile is always full, because overflow beyond ten
    /// piles is not shown.
    /// </summary>
    private static float GetTrailingPileProgress(int actualCount)
    {
        if (actualCount <= 0)
        {
            return 0f;
        }

        if (actualCount >= MaxVisualPiles * ItemsPerVisualPile)
        {
            return 1f;
        }

        var trailing = actualCount % ItemsPerVisualPile;
        if (trailing == 0)
        {
            trailing = ItemsPerVisualPile;
        }

        return trailing / (float)ItemsPerVisualPile;
    }

    /// <summary>
    /// Fits the mesh bounds to target sizes for its largest, middle and smallest extents, then
    /// applies the configured multipliers. The target set is chosen by checking the block class
    /// first, then "mushroom" in the code path, then a code path of exactly "rot"; a later match
    /// replaces an earlier one.
    /// </summary>
    private static float GetBaseScale(
        ItemStack? stack,
        DisplayMeshBounds bounds,
        RackAutoPileProfileOverride? autoProfile,
        bool useDebugOverride = false)
    {
        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;

        var targetLargest = 0.16f;
        var targetMiddle = 0.10f;
        var targetSmallest = 0.16f;

        if (stack.Class == EnumItemClass.Block)
        {
            targetLargest = 0.145f;
            targetMiddle = 0.090f;
            targetSmallest = 0.145f;
        }

        if (code.Contains("mushroom", StringComparison.Ordinal))
        {
            targetLargest = 0.130f;
            targetMiddle = 0.082f;
            targetSmallest = 0.130f;
        }

        var rotten = code.Equals("rot", StringComparison.Ordinal);
        if (rotten)
        {
            targetLargest = 0.095f;
            targetMiddle = 0.060f;
            targetSmallest = 0.095f;
        }

        var baseScale = DisplayMeshLayout.UniformScaleToFit(bounds, targetLargest, targetMiddle, targetSmallest);
        var configuredMultiplier = GetConfiguredScaleMultiplier(stack, autoProfile, useDebugOverride);
        baseScale *= configuredMultiplier;
        // With a profile the result is only floored at 0.001, so the profile's multipliers can
        // push it past MaxConfiguredBaseScale. Without one it is clamped to 1.6, or 0.9 for the
        // "rot" path.
        if (autoProfile is not null)
        {
            return Math.Max(baseScale, 0.001f);
        }

        var maxBaseScale = rotten ? 0.90f : MaxConfiguredBaseScale;
        return Math.Clamp(baseScale, 0.001f, maxBaseScale);
    }

    private static void ApplyProduceRackBaseAdjustments(ItemStack stack, MeshData mesh)
    {
        if (stack.Class == EnumItemClass.Block)
        {
            return;
        }

        // Items without a shape, or with a voxelized texture, are turned 90 degrees about X so the
        // sprite lies horizontal, then shrunk to a third and lowered by 0.46875.
        if (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture)
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private static void ApplyProduceRackDisplayTransform(ItemStack stack, MeshData mesh)
    {
        DisplayMeshLayout.ApplyModelTransform(mesh, GetProduceRackTransform(stack));

    }

    /// <summary>
    /// Uses the item's produce-rack transform if it has one, otherwise its display transform,
    /// otherwise the ground-storage or ground transform.
    /// </summary>
    private static ModelTransform GetProduceRackTransform(ItemStack stack)
    {
        return GetStackModelTransform(stack, "onProduceRackTransform")
               ?? GetStackModelTransform(stack, "onDisplayTransform")
               ?? DisplayMeshLayout.GetGroundStorageOrGroundTransform(stack);
    }

    private static ModelTransform? GetStackModelTransform(ItemStack stack, string attributeKey)
    {
        var json = GetStackAttribute(stack, attributeKey);
        return json is null || !json.Exists ? null : json.AsObject<ModelTransform>(null!);
    }

    /// <summary>
    /// Uses the same transform chain as ApplyProduceRackDisplayTransform, so the bounds used for
    /// placement match the transformed mesh.
    /// </summary>
    private static DisplayMeshBounds GetAlignmentBounds(ItemStack stack, DisplayMeshBounds bounds)
    {
        var transform = GetProduceRackTransform(stack);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, transform);
    }

    private static int GetBasketFirstSlot(int basketIndex)
    {
        return basketIndex * SlotsPerBasket;
    }

    /// <summary>
    /// Only perishing is slowed or sped up here; every other transition type runs at normal speed.
    /// </summary>
    private float Inventory_OnAcquireTransitionSpeed(EnumTransitionType transType, ItemStack stack, float baseMul)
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

    /// <summary>
    /// Weighted by stack size across the basket. If any slot has started spoiling, the average
    /// spoil level is shown as a percentage over all counted items. Otherwise the average fresh
    /// hours, corrected by each slot's rate multiplier, are shown in years, days or hours.
    /// </summary>
    private void AppendBasketFreshnessInfo(StringBuilder sb, int basketIndex)
    {
        if (Api == null || inventory == null)
        {
            return;
        }

        var foundPerishable = false;
        var allFresh = false;
        var totalFreshHours = 0f;
        var totalSpoilState = 0f;
        var totalCount = 0;

        foreach (var slot in EnumerateBasketSlots(basketIndex))
        {
            if (slot.Empty || slot.Itemstack?.Collectible == null)
            {
                continue;
            }

            var transitionState = slot.Itemstack.Collectible.UpdateAndGetTransitionState(Api.World, slot, EnumTransitionType.Perish);
            if (transitionState == null)
            {
                continue;
            }

            foundPerishable = true;
            var stackCount = Math.Max(1, slot.StackSize);
            totalCount += stackCount;
            // A positive TransitionLevel selects the spoiling message. With 4 items at level 0.5
            // and 4 fresh items, the result is 2 / 8 = 0.25, shown as 25.
            if (transitionState.TransitionLevel > 0)
            {
                allFresh = true;
                totalSpoilState += transitionState.TransitionLevel * stackCount;
                continue;
            }

            var transitionRateMul = slot.Itemstack.Collectible.GetTransitionRateMul(Api.World, slot, EnumTransitionType.Perish);
            // Slots whose perish rate is zero still count in totalCount but add no fresh hours,
            // which lowers the average.
            if (transitionRateMul <= 0f)
            {
                continue;
            }

            totalFreshHours += transitionState.FreshHoursLeft / transitionRateMul * stackCount;
        }

        if (!foundPerishable || totalCount <= 0)
        {
            return;
        }

        if (allFresh)
        {
            var spoilState = (int)Math.Round((totalSpoilState / totalCount) * 100f);
            sb.AppendLine(Lang.Get("itemstack-perishable-spoiling", spoilState));
            return;
        }

        var averageFreshHours = totalFreshHours / totalCount;
        var hoursPerDay = Api.World.Calendar.HoursPerDay;
        var daysPerYear = Api.World.Calendar.DaysPerYear;
        // Uses the world calendar's own hours per day and days per year. Values up to 1.05 years
        // show the single-year message; larger ones are rounded to one decimal.
        if (averageFreshHours / hoursPerDay >= daysPerYear)
        {
            var years = averageFreshHours / hoursPerDay / daysPerYear;
            if (years <= 1.05f)
            {
                sb.AppendLine(Lang.Get("itemstack-perishable-fresh-one-year"));
                return;
            }

            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-years", Math.Round(years, 1)));
            return;
        }

        if (averageFreshHours > hoursPerDay)
        {
            sb.AppendLine(Lang.Get("itemstack-perishable-fresh-days", Math.Round(averageFreshHours / hoursPerDay, 1)));
            return;
        }

        sb.AppendLine(Lang.Get("itemstack-perishable-fresh-hours", Math.Round(averageFreshHours, 1)));
    }

    /// <summary>
    /// Product of three factors: the debug state's extra multiplier for the code, the profile's
    /// positive ExtraScaleMultiplier (skipped when the debug override is active), and the render
    /// config's item-and-global multiplier, which applies only when there is no profile at all.
    /// </summary>
    private static float GetConfiguredScaleMultiplier(ItemStack stack, RackAutoPileProfileOverride? autoProfile, bool useDebugOverride = false)
    {
        var code = stack.Collectible?.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
        var itemScaleMultiplier = ClutterDebugState.GetExtraScaleMultiplier(DebugProfile, code);
        var manualProfileMultiplier = !useDebugOverride && autoProfile is not null && autoProfile.ExtraScaleMultiplier > 0f ? autoProfile.ExtraScaleMultiplier : 1f;
        var autoItemMultiplier = autoProfile is null ? GetAutoItemScaleMultiplier(stack) : 1f;
        return autoItemMultiplier * manualProfileMultiplier * itemScaleMultiplier;
    }

    /// <summary>
    /// An item entry must be positive to count. For example, an item entry of 1.2 with a global of
    /// 0.9 gives 1.08; without an entry the result is just the global 0.9.
    /// </summary>
    internal static float GetAutoItemScaleMultiplier(ItemStack stack)
    {
        var config = VisualConfig;
        var code = stack.Collectible?.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
        return config.ItemScaleMultipliers.TryGetValue(code, out var itemScaleMultiplier) && itemScaleMultiplier > 0f
            ? itemScaleMultiplier * config.GlobalScaleMultiplier
            : config.GlobalScaleMultiplier;
    }

    private static float GetCategoryScaleMultiplier(ItemStack stack)
    {
        var config = VisualConfig;
        return GetContentCategory(stack) switch
        {
            BasketContentCategory.Fruit => config.FruitScaleMultiplier,
            BasketContentCategory.Mushroom => config.MushroomScaleMultiplier,
            _ => config.VegetableScaleMultiplier
        };
    }

    /// <summary>
    /// Scales every pile's X and Z offset from the basket centre. It multiplies the base spread,
    /// the profile's positive ExtraSeparationMultiplier (ignored under the debug override) and the
    /// debug state's per-code multiplier.
    /// </summary>
    private static float GetConfiguredSeparationMultiplier(ItemStack stack, RackAutoPileProfileOverride? autoProfile, bool useDebugOverride = false)
    {
        var code = stack.Collectible?.Code?.ToString()?.ToLowerInvariant() ?? string.Empty;
        var itemSeparationMultiplier = ClutterDebugState.GetExtraSeparationMultiplier(DebugProfile, code);
        var manualProfileMultiplier = !useDebugOverride && autoProfile is not null && autoProfile.ExtraSeparationMultiplier > 0f ? autoProfile.ExtraSeparationMultiplier : 1f;
        return BasePileSpreadScale * manualProfileMultiplier * itemSeparationMultiplier;
    }

    private static float ClampPileLocalOffset(float value) => Math.Clamp(value, -MaxPileLocalOffset, MaxPileLocalOffset);

    /// <summary>
    /// Lower-cased full code, used as the key for every ClutterDebugState lookup, so the debug
    /// edits and profile cache match the same item regardless of case.
    /// </summary>
    private static string? GetDebugItemCode(ItemStack? stack)
    {
        return stack?.Collectible?.Code?.ToString()?.ToLowerInvariant();
    }

    /// <summary>
    /// Lookup order: the stack's ItemAttributes, then the collectible's own attributes, then a
    /// matching entry under attributesByType.
    /// </summary>
    private static JsonObject? GetStackAttribute(ItemStack? stack, string attributeKey)
    {
        if (stack?.Collectible == null)
        {
            return null;
        }

        var stackAttr = stack.ItemAttributes?[attributeKey];
        if (HasJsonAttribute(stackAttr))
        {
            return stackAttr;
        }

        return GetCollectibleAttributeForCode(stack.Collectible, stack.Collectible.Code, attributeKey);
    }

    private static JsonObject? GetCollectibleAttributeForCode(CollectibleObject? collectible, AssetLocation? code, string attributeKey)
    {
        if (collectible == null)
        {
            return null;
        }

        var attr = collectible.Attributes?[attributeKey];
        if (HasJsonAttribute(attr))
        {
            return attr;
        }

        return GetAttributeByType(collectible.Attributes?["attributesByType"], code ?? collectible.Code, attributeKey);
    }

    /// <summary>
    /// Checks every property of attributesByType against the code, without stopping at the first
    /// match. The last matching pattern that defines the key wins.
    /// </summary>
    private static JsonObject? GetAttributeByType(JsonObject? attributesByType, AssetLocation? code, string attributeKey)
    {
        if (!HasJsonAttribute(attributesByType) || code == null)
        {
            return null;
        }

        if (attributesByType!.Token is not JObject token)
        {
            return null;
        }

        var codePath = code.Path;
        var fullCode = code.ToString();
        JsonObject? matched = null;

        foreach (var property in token.Properties())
        {
            if (!MatchesAttributesByTypePattern(property.Name, codePath, fullCode))
            {
                continue;
            }

            var typeAttributes = new JsonObject(property.Value);
            var value = typeAttributes[attributeKey];
            if (HasJsonAttribute(value))
            {
                matched = value;
            }
        }

        return matched;
    }

    private static bool HasJsonAttribute(JsonObject? attribute)
    {
        return attribute is not null && attribute.Exists;
    }

    /// <summary>
    /// "*" matches everything. A leading "@" makes the rest a regular expression. Any other "*"
    /// acts as a wildcard. Plain patterns compare case-insensitively. Each form is tried against
    /// both the path and the full domain:path code.
    /// </summary>
    private static bool MatchesAttributesByTypePattern(string pattern, string codePath, string fullCode)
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
            var regex = pattern[1..];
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
        // Escapes everything, then turns each escaped star back into ".*" and anchors both ends.
        // For example, "carrot-*" becomes "^carrot-.*$".
        var regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal) + "$";
        return RegexMatches(value, regex);
    }

    private static bool RegexMatches(string value, string regex)
    {
        try
        {
            // Matching ignores case. A malformed pattern throws ArgumentException, which is
            // treated as no match instead of breaking tesselation.
            return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static bool HasAuthoredPileLayout(string code)
    {
        return TryGetRackAutoPileProfile(code, out var autoProfile) && IsAuthoredLayout(autoProfile);
    }

    private static bool GetCustomProfilesDisabledForDebug() => customProfilesDisabledForDebug;

    private static void SetCustomProfilesDisabledForDebug(bool disabled)
    {
        customProfilesDisabledForDebug = disabled;
    }

    private static float GetAutoPileSurfacePitchDegForDebug()
    {
        return autoPileSurfacePitchDegForDebug;
    }

    private static void SetAutoPileSurfacePitchDegForDebug(float value)
    {
        // Keeps the debug surface pitch within plus or minus 45 degrees, so the tangent in
        // GetSurfaceSlopeYOffset stays between -1 and 1.
        autoPileSurfacePitchDegForDebug = Math.Clamp(value, -45f, 45f);
    }

    private static float GetAutoPileYOffsetForDebug()
    {
        return autoPileYOffsetForDebug;
    }

    private static void SetAutoPileYOffsetForDebug(float value)
    {
        autoPileYOffsetForDebug = Math.Clamp(value, -0.5f, 0.5f);
    }

    /// <summary>
    /// Per-stack lookup for rendering, not cached. The registry entry wins, then the stack's
    /// current attribute key, then the legacy key.
    /// </summary>
    private static RackAutoPileProfileOverride? GetRackAutoPileProfileOverride(ItemStack stack)
    {
        var itemCode = stack.Collectible?.Code?.ToString();
        var registryProfile = ParseRackAutoPileProfile(ProduceAutoPileProfileRegistry.GetProfile(sharedApi, DebugProfile.Key, itemCode));
        if (registryProfile is not null)
        {
            return registryProfile;
        }

        return ParseRackAutoPileProfile(GetStackAttribute(stack, RackAutoPileProfileAttributeKey))
               ?? ParseRackAutoPileProfile(GetStackAttribute(stack, LegacyRackPileProfileAttributeKey));
    }

    /// <summary>
    /// Cached lookup by lower-cased code. A null result is cached too, so codes without a profile
    /// are not reloaded. The load itself runs outside the lock, so two threads may both load the
    /// same code, and the later store replaces the earlier.
    /// </summary>
    private static bool TryGetRackAutoPileProfile(string code, out RackAutoPileProfileOverride profile)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            profile = null!;
            return false;
        }

        var normalized = code.ToLowerInvariant();
        RackAutoPileProfileOverride? attributeProfile;
        bool cached;
        lock (AttributeDrivenAutoProfilesLock)
        {
            cached = AttributeDrivenAutoProfiles.TryGetValue(normalized, out attributeProfile);
        }

        if (cached)
        {
            if (attributeProfile is not null)
            {
                profile = attributeProfile;
                return true;
            }

            profile = null!;
            return false;
        }

        var loadedProfile = LoadRackAutoPileProfile(normalized);
        lock (AttributeDrivenAutoProfilesLock)
        {
            AttributeDrivenAutoProfiles[normalized] = loadedProfile;
        }
        if (loadedProfile is not null)
        {
            profile = loadedProfile;
            return true;
        }

        profile = null!;
        return false;
    }

    /// <summary>
    /// Resolves an item code string to a profile. It tries the registry first, then resolves the
    /// code as an item and, failing that, as a block, and reads either attribute key from that
    /// collectible.
    /// </summary>
    private static RackAutoPileProfileOverride? LoadRackAutoPileProfile(string code)
    {
        var pipeProfile = ParseRackAutoPileProfile(ProduceAutoPileProfileRegistry.GetProfile(sharedApi, DebugProfile.Key, code));
        if (pipeProfile is not null)
        {
            return pipeProfile;
        }

        var itemAssetCode = AssetLocation.CreateOrNull(code);
        if (itemAssetCode == null || sharedApi?.World == null)
        {
            return null;
        }

        var collectible = (CollectibleObject?)sharedApi.World.GetItem(itemAssetCode)
                          ?? sharedApi.World.GetBlock(itemAssetCode);

        var profileJson = GetCollectibleAttributeForCode(collectible, itemAssetCode, RackAutoPileProfileAttributeKey)
                          ?? GetCollectibleAttributeForCode(collectible, itemAssetCode, LegacyRackPileProfileAttributeKey);
        if (profileJson == null || !profileJson.Exists)
        {
            return null;
        }

        var preset = ParseRackAutoPileProfile(profileJson);
        return preset ?? null;
    }

    private static RackAutoPileProfileOverride? ParseRackAutoPileProfile(JsonObject? profileJson)
    {
        if (profileJson == null || !profileJson.Exists)
        {
            return null;
        }

        // The whole object is deserialized once to serve as defaults. Each field is then read
        // explicitly, so a key present in the JSON overrides the deserialized value.
        var preset = profileJson.AsObject<RackAutoPileProfileOverride>(null!);
        // An explicitly parsed pileOffsets list takes precedence; the deserialized array is used
        // only when explicit parsing finds nothing.
        var pileOffsets = ParseRackPileOffsets(profileJson["pileOffsets"]);
        if (pileOffsets.Length == 0)
        {
            pileOffsets = preset?.PileOffsets ?? Array.Empty<RackPileOffsetOverride>();
        }

        return new RackAutoPileProfileOverride
        {
            Group = ReadString(profileJson, "group", preset?.Group),
            LayoutMode = ReadString(profileJson, "layoutMode", preset?.LayoutMode),
            ExtraScaleMultiplier = ReadFloat(profileJson, "extraScaleMultiplier", preset?.ExtraScaleMultiplier ?? 1f),
            ExtraSeparationMultiplier = ReadFloat(profileJson, "extraSeparationMultiplier", preset?.ExtraSeparationMultiplier ?? 1f),
            SurfacePitchDeg = ReadOptionalFloat(profileJson, "surfacePitchDeg", preset?.SurfacePitchDeg),
            WholePileYOffset = ReadOptionalFloat(profileJson, "wholePileYOffset", preset?.WholePileYOffset),
            WholePileXOffset = ReadOptionalFloat(profileJson, "wholePileXOffset", preset?.WholePileXOffset),
            WholePileZOffset = ReadOptionalFloat(profileJson, "wholePileZOffset", preset?.WholePileZOffset),
            WholePileRotX = ReadOptionalFloat(profileJson, "wholePileRotX", preset?.WholePileRotX),
            WholePileRotY = ReadOptionalFloat(profileJson, "wholePileRotY", preset?.WholePileRotY),
            WholePileRotZ = ReadOptionalFloat(profileJson, "wholePileRotZ", preset?.WholePileRotZ),
            VisiblePileCountOverride = ReadInt(profileJson, "visiblePileCountOverride", preset?.VisiblePileCountOverride ?? 0),
            MaxVisiblePileCount = ReadInt(profileJson, "maxVisiblePileCount", preset?.MaxVisiblePileCount ?? 0),
            PileOffsets = pileOffsets
        };
    }

    /// <summary>
    /// Accepts either a JSON array or an object keyed by index strings such as "0" and "1". Object
    /// entries are sorted by numeric key, and keys that aren't numbers sort last. List.Sort is not
    /// stable, so the order among ties is not guaranteed.
    /// </summary>
    private static RackPileOffsetOverride[] ParseRackPileOffsets(JsonObject? offsetsJson)
    {
        if (offsetsJson == null || !offsetsJson.Exists)
        {
            return Array.Empty<RackPileOffsetOverride>();
        }

        var parsed = new List<RackPileOffsetOverride>();

        var arr = offsetsJson.AsArray();
        if (arr is not null && arr.Length > 0)
        {
            for (var i = 0; i < arr.Length; i++)
            {
                var entry = arr[i];
                if (entry is not null && entry.Exists)
                {
                    parsed.Add(ParseRackPileOffsetEntry(entry));
                }
            }
        }

        if (parsed.Count == 0 && offsetsJson.Token is JObject jObject)
        {
            var entries = new List<(int index, RackPileOffsetOverride value)>();
            foreach (var property in jObject.Properties())
            {
                var entryJson = new JsonObject(property.Value);
                if (!entryJson.Exists)
                {
                    continue;
                }

                var order = int.TryParse(property.Name, out var parsedIndex) ? parsedIndex : int.MaxValue;
                entries.Add((order, ParseRackPileOffsetEntry(entryJson)));
            }

            entries.Sort((a, b) => a.index.CompareTo(b.index));
            for (var i = 0; i < entries.Count; i++)
            {
                parsed.Add(entries[i].value);
            }
        }

        return parsed.ToArray();
    }

    private static RackPileOffsetOverride ParseRackPileOffsetEntry(JsonObject entryJson)
    {
        return new RackPileOffsetOverride
        {
            X = ReadFloat(entryJson, "x", 0f),
            Y = ReadFloat(entryJson, "y", 0f),
            Z = ReadFloat(entryJson, "z", 0f),
            RotY = ReadFloat(entryJson, "rotY", 0f),
            RotX = ReadFloat(entryJson, "rotX", 0f),
            RotZ = ReadFloat(entryJson, "rotZ", 0f),
            Scale = ReadFloat(entryJson, "scale", 1f)
        };
    }

    /// <summary>
    /// A missing key yields the default; a present but unreadable value falls back to the same
    /// default through AsFloat.
    /// </summary>
    private static float ReadFloat(JsonObject parent, string key, float defaultValue)
    {
        var json = parent[key];
        return json is null || !json.Exists ? defaultValue : json.AsFloat(defaultValue);
    }

    private static float? ReadOptionalFloat(JsonObject parent, string key, float? defaultValue)
    {
        var json = parent[key];
        // A present key without a usable float becomes 0 rather than null when no default was
        // given, because GetValueOrDefault turns a null default into 0.
        return json is null || !json.Exists ? defaultValue : json.AsFloat(defaultValue.GetValueOrDefault());
    }

    private static int ReadInt(JsonObject parent, string key, int defaultValue)
    {
        var json = parent[key];
        return json is null || !json.Exists ? defaultValue : json.AsInt(defaultValue);
    }

    private static string? ReadString(JsonObject parent, string key, string? defaultValue)
    {
        var json = parent[key];
        return json is null || !json.Exists ? defaultValue : json.AsString(defaultValue);
    }

    /// <summary>
    /// Parsed profile for one item. Nullable whole-pile values mean "not set", so the renderer can
    /// fall back to debug globals or zero.
    /// </summary>
    private sealed class RackAutoPileProfileOverride
    {
        public string? Group { get; set; }
        public string? LayoutMode { get; set; }
        public float ExtraScaleMultiplier { get; set; } = 1f;
        public float ExtraSeparationMultiplier { get; set; } = 1f;
        public float? SurfacePitchDeg { get; set; }
        public float? WholePileYOffset { get; set; }
        public float? WholePileXOffset { get; set; }
        public float? WholePileZOffset { get; set; }
        public float? WholePileRotX { get; set; }
        public float? WholePileRotY { get; set; }
        public float? WholePileRotZ { get; set; }
        public int VisiblePileCountOverride { get; set; }
        public int MaxVisiblePileCount { get; set; }
        public RackPileOffsetOverride[] PileOffsets { get; set; } = Array.Empty<RackPileOffsetOverride>();
    }

    /// <summary>
    /// One authored pile: position, rotations in degrees and scale. Scale defaults to 1, so a
    /// missing value leaves the pile at full size.
    /// </summary>
    private sealed class RackPileOffsetOverride
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public float RotY { get; set; }
        public float RotX { get; set; }
        public float RotZ { get; set; }
        public float Scale { get; set; } = 1f;
    }

    /// <summary>
    /// A profile counts as authored when its layoutMode is "authored" or "fixed" in any case, or
    /// when any pile entry differs from neutral. An all-zero list with scale 1 therefore still uses
    /// the default layout.
    /// </summary>
    private static bool IsAuthoredLayout(RackAutoPileProfileOverride? autoProfile)
    {
        var layoutMode = autoProfile?.LayoutMode;
        return string.Equals(layoutMode, "authored", StringComparison.OrdinalIgnoreCase)
               || string.Equals(layoutMode, "fixed", StringComparison.OrdinalIgnoreCase)
               || HasNonNeutralPileOffsets(autoProfile);
    }

    private static bool HasNonNeutralPileOffsets(RackAutoPileProfileOverride? autoProfile)
    {
        if (autoProfile?.PileOffsets == null || autoProfile.PileOffsets.Length == 0)
        {
            return false;
        }

        foreach (var offset in autoProfile.PileOffsets)
        {
            // Uses a 0.0001 tolerance so values like 0.00001 from float parsing still count as
            // neutral.
            if (MathF.Abs(offset.X) > 0.0001f
                || MathF.Abs(offset.Y) > 0.0001f
                || MathF.Abs(offset.Z) > 0.0001f
                || MathF.Abs(offset.RotY) > 0.0001f
                || MathF.Abs(offset.RotX) > 0.0001f
                || MathF.Abs(offset.RotZ) > 0.0001f
                || MathF.Abs(offset.Scale - 1f) > 0.0001f)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Out-of-range indices get the shared neutral offset. Entries with non-positive scale are
    /// copied with scale 1, so the stored profile is never changed.
    /// </summary>
    private static RackPileOffsetOverride GetAutoPileOffset(RackAutoPileProfileOverride? autoProfile, int index)
    {
        if (autoProfile?.PileOffsets == null || index < 0 || index >= autoProfile.PileOffsets.Length)
        {
            return NeutralRackPileOffset;
        }

        var sourceOffset = autoProfile.PileOffsets[index];
        return sourceOffset.Scale > 0f
            ? sourceOffset
            : new RackPileOffsetOverride
            {
                X = sourceOffset.X,
                Y = sourceOffset.Y,
                Z = sourceOffset.Z,
                RotY = sourceOffset.RotY,
                RotX = sourceOffset.RotX,
                RotZ = sourceOffset.RotZ,
                Scale = 1f
            };
    }

    /// <summary>
    /// Shared instance returned by GetAutoPileOffset, and read but never written by the render
    /// loop.
    /// </summary>
    private static readonly RackPileOffsetOverride NeutralRackPileOffset = new()
    {
        Scale = 1f
    };

    /// <summary>
    /// Maps a lower-cased item code to a parsed profile, or to null when the code has none. It is
    /// guarded by the lock below and cleared in Initialize when the API instance changes.
    /// </summary>
    private static readonly Dictionary<string, RackAutoPileProfileOverride?> AttributeDrivenAutoProfiles =
        new(StringComparer.OrdinalIgnoreCase);

    private static readonly object AttributeDrivenAutoProfilesLock = new();

    private static float GetSurfaceSlopeYOffset(float localZOffset, float surfaceSlopeDeg)
    {
        // Treats the basket floor as tilted about X, so piles further along Z rise or sink in
        // proportion to the tangent of the pitch.
        return localZOffset * MathF.Tan(surfaceSlopeDeg * GameMath.DEG2RAD);
    }

    /// <summary>
    /// A patched rack category wins. Otherwise "mushroom" in the code path, then a fruit food
    /// category from the nutrition properties, and everything else counts as vegetable.
    /// </summary>
    private static BasketContentCategory GetContentCategory(ItemStack stack)
    {
        if (ProduceStorageRules.TryGetPatchedRackCategory(stack, out var patchedCategory))
        {
            return patchedCategory switch
            {
                "fruit" => BasketContentCategory.Fruit,
                "mushroom" => BasketContentCategory.Mushroom,
                _ => BasketContentCategory.Vegetable
            };
        }

        var code = stack.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;

        if (code.Contains("mushroom", StringComparison.Ordinal))
        {
            return BasketContentCategory.Mushroom;
        }

        var props = stack.Collectible?.GetNutritionProperties(null, stack, null);
        if (props?.FoodCategory == EnumFoodCategory.Fruit)
        {
            return BasketContentCategory.Fruit;
        }

        return BasketContentCategory.Vegetable;
    }

    /// <summary>
    /// Averages perish timing across the basket after an insert. It gives up if any slot is not
    /// perishable or has begun spoiling. When two or more stacks remain, each one's transition
    /// state is set to its FreshHours minus the count-weighted average of FreshHoursLeft, floored
    /// at 0.
    /// </summary>
    private void NormalizeBasketPerishState(int basketIndex)
    {
        if (Api == null || inventory == null || basketIndex is < 0 or >= BasketCount)
        {
            return;
        }

        var perishableSlots = new List<(ItemSlot slot, TransitionState state)>();
        var totalFreshHours = 0f;
        var totalCount = 0;

        foreach (var slot in EnumerateBasketSlots(basketIndex))
        {
            if (slot.Empty || slot.Itemstack?.Collectible == null)
            {
                continue;
            }

            var state = slot.Itemstack.Collectible.UpdateAndGetTransitionState(Api.World, slot, EnumTransitionType.Perish);
            if (state == null || state.TransitionLevel > 0f)
            {
                return;
            }

            perishableSlots.Add((slot, state));
            var stackCount = Math.Max(1, slot.StackSize);
            totalCount += stackCount;
            totalFreshHours += state.FreshHoursLeft * stackCount;
        }

        if (perishableSlots.Count <= 1 || totalCount <= 0)
        {
            return;
        }

        // For example, 10 items with 48 hours left and 5 items with 24 hours left average (480 +
        // 120) / 15 = 40 hours.
        var averageFreshHours = totalFreshHours / totalCount;
        foreach (var entry in perishableSlots)
        {
            var slot = entry.slot;
            var state = entry.state;
            var freshHours = Math.Max(0f, state.FreshHours - averageFreshHours);
            slot.Itemstack.Collectible.SetTransitionState(slot.Itemstack, EnumTransitionType.Perish, freshHours);
            // Marks each changed slot so the new transition state is synced.
            slot.MarkDirty();
        }
    }

    private IEnumerable<ItemSlot> EnumerateBasketSlots(int basketIndex)
    {
        if (inventory == null || basketIndex is < 0 or >= BasketCount)
        {
            yield break;
        }

        var firstSlot = GetBasketFirstSlot(basketIndex);
        for (var i = 0; i < SlotsPerBasket; i++)
        {
            yield return inventory[firstSlot + i];
        }
    }

    private void EnsureInventory()
    {
        // Creates the inventory only if it is missing, using the same size and id as the
        // constructor.
        InventoryLifecycleHelper.Ensure(
            ref inventory,
            () => new InventoryGeneric(InventorySlotCount, "veggiebasketrack-0", null, null));
    }

    private void MarkVisualDirty()
    {
        meshesDirty = true;
        // Sets the mesh flag and calls MarkDirty(true), so the block entity is resent and
        // re-rendered.
        MarkDirty(true);
    }

    private static BasketAnchor[] CreateAnchors(Cuboidf[] boxes)
    {
        var anchors = new BasketAnchor[boxes.Length];
        for (var i = 0; i < boxes.Length; i++)
        {
            var box = boxes[i];
            // Anchor is the box's centre on X and Z at its bottom face, so pile Y offsets are
            // measured up from the basket floor.
            anchors[i] = new BasketAnchor((box.X1 + box.X2) * 0.5f, box.Y1, (box.Z1 + box.Z2) * 0.5f);
        }

        return anchors;
    }

    /// <summary>
    /// Perish rate shown to players and applied to stored food. Without an API it is derived from
    /// the server config alone; with one, the container perish rate at this position is multiplied
    /// by the configured factor.
    /// </summary>
    private float GetTargetPerishRate()
    {
        var multiplierConfig = CoreModSystem.ServerConfig.ProduceRackPerishMultiplier;
        if (Api == null)
        {
            return AlteVik.Shared.Config.ProduceStoragePerishDefaults.ToFinalPerishRateFromConfig(multiplierConfig);
        }

        var configMultiplier = AlteVik.Shared.Config.ProduceStoragePerishDefaults.GetMultiplierFromConfig(multiplierConfig);
        return VanillaContainerPerishRateUtil.GetPerishRate(Api, Pos) * configMultiplier;
    }

    private readonly struct BasketAnchor
    {
        public readonly float X;
        public readonly float Y;
        public readonly float Z;

        public BasketAnchor(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    private enum BasketContentCategory
    {
        Vegetable,
        Fruit,
        Mushroom
    }

    /// <summary>
    /// Capacity in items for one basket, derived from the item's stack size and the configured
    /// number of stacks the rack stores.
    /// </summary>
    private static int GetBasketCapacity(int stackUnit)
    {
        return ConfiguredStorageCapacity.ForStacks(stackUnit, CoreModSystem.ServerConfig.ProduceRackStoredStacks);
    }

    private static VeggieBasketRackRenderConfig CreateVisualConfig()
    {
        var config = new VeggieBasketRackRenderConfig();
        config.EnsureDefaults();
        return config;
    }
}
