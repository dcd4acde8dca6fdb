/*
 * Stores small items in three compartments of three inventory slots each, and draws each
 * compartment's contents as small piles laid out around an anchor point. Server-side interaction
 * goes through CanAcceptInCompartment, TryPut and TryTake; each successful change recomputes the
 * combined light the stored items emit and marks the block for a client redraw. On the client,
 * OnTesselation adds the cached oak block mesh and then builds piles per compartment from that
 * compartment's first non-empty slot. Pile count, offsets and scales come from ClutterDebugState
 * through DebugProfile, whose preset callbacks fall back to the built-in defaults in this class.
 */
using System;
using System.Text;
using AlteVik.Core;
using AlteVik.Shared.Util;
using HarmonyLib;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.LittleThings;

/// <summary>
/// Valid compartment indexes are 0 to 2, and compartment N owns inventory slots N*3 to N*3+2; every
/// accessor below rejects other indexes before touching the inventory.
/// </summary>
public sealed class BlockEntityLittleThings : BlockEntityDisplay
{
    private const int SlotsPerCompartment = 3;
    /// <summary>
    /// Nine slots in total: three compartments times three slots.
    /// </summary>
    private const int InventorySlotCount = SlotsPerCompartment * 3;
    /// <summary>
    /// One visible pile is added per eight stored items, so pile size tracks the count rather than
    /// the stack layout.
    /// </summary>
    private const int ItemsPerVisualPile = 8;
    internal const int MaxDebugPiles = 10;
    private const int MaxVisualPiles = MaxDebugPiles;
    /// <summary>
    /// Small vertical lift that keeps pile meshes from sitting exactly on the compartment floor; it
    /// is also the full height a trailing pile rises as it fills.
    /// </summary>
    private const float FloorInset = 0.004f;

    private InventoryGeneric inventory;
    /// <summary>
    /// Set on Initialize and FromTreeAttributes so the next tesselation rebuilds the block mesh;
    /// item meshes are added afresh on every tesselation regardless of this flag.
    /// </summary>
    private bool meshesDirty = true;
    private MeshData blockMesh;
    /// <summary>
    /// Light last applied to the world at Pos, kept so RefreshLightState and OnBlockBroken know
    /// what to remove or whether anything changed; an all-zero array means unlit.
    /// </summary>
    private byte[] lastLightHsv = new byte[3];
    private readonly MellariaBlockVariantMeshCache blockVariantMesh = MellariaBlockVariantMeshCache.ForMaterial("oak");

    /// <summary>
    /// One anchor per box in BlockLittleThings.NorthBoxes, indexed by compartment number; anchors
    /// are for the north-facing layout and the block's facing rotation is applied when meshes are
    /// added.
    /// </summary>
    private static readonly CompartmentAnchor[] NorthAnchors = CreateAnchors(BlockLittleThings.NorthBoxes);
    /// <summary>
    /// Default pile placements: X, Y and Z offsets in block units and W as a yaw angle in degrees;
    /// indexes past the sixth entry are generated in GetDefaultPileOffsetForIndex.
    /// </summary>
    internal static readonly Vec4f[] DefaultPileOffsets =
    [
        new(0f, 0.002f, 0f, 9f),
        new(-0.022f, 0f, -0.016f, -31f),
        new(0.021f, 0.001f, -0.015f, 27f),
        new(-0.018f, 0.003f, 0.017f, -52f),
        new(0.020f, 0.004f, 0.018f, 44f),
        new(0.000f, 0.006f, -0.025f, 81f)
    ];
    /// <summary>
    /// Applied to pile X and Z offsets so the default layout is drawn at 72% of its listed spread
    /// before any per-item separation multiplier.
    /// </summary>
    private const float BasePileSpreadScale = 0.72f;
    /// <summary>
    /// Binds this block's preset lookups to the shared clutter debug tooling under the key
    /// "littlethings", so ClutterDebugState can answer per-item pile questions with presets or
    /// these defaults.
    /// </summary>
    internal static readonly ClutterDebugProfile DebugProfile = new()
    {
        Key = "littlethings",
        Title = "Little Things",
        MaxDebugPiles = MaxDebugPiles,
        DefaultOffsets = DefaultPileOffsets,
        GetDefaultOffsetForIndex = GetDefaultPileOffsetForIndex,
        GetPresetPileCount = GetPresetPileCount,
        GetPresetVisiblePileCountOverride = GetPresetVisiblePileCountOverride,
        GetPresetPileOffset = GetPresetPileOffset,
        GetPresetPileScale = GetPresetPileScale,
        GetPresetExtraScaleMultiplier = GetPresetExtraScaleMultiplier,
        GetPresetExtraSeparationMultiplier = GetPresetExtraSeparationMultiplier
    };

    public override InventoryBase Inventory => inventory;

    public override string InventoryClassName => "littlethings";

    public override string AttributeTransformCode => "onLittleThingsTransform";

    /// <summary>
    /// Falls back to nine when no inventory exists yet.
    /// </summary>
    public override int DisplayedItems => inventory?.Count ?? InventorySlotCount;

    public BlockEntityLittleThings()
    {
        inventory = new InventoryGeneric(InventorySlotCount, "littlethings-0", null, null);
    }

    public override void Initialize(ICoreAPI api)
    {
        // The inventory must exist before the base class initializes, since the base class works
        // with it.
        EnsureInventory();
        base.Initialize(api);
        // Records the current item light as already applied, so the first later RefreshLightState
        // only acts on a real change.
        SyncStoredLightFromInventory();
        meshesDirty = true;
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        // Created first so the base class has an inventory to load the saved slots into.
        EnsureInventory();
        base.FromTreeAttributes(tree, worldForResolving);
        // Restores the block mesh variant from the same tree, and the light snapshot is rebuilt
        // from the freshly loaded items.
        blockVariantMesh.UpdateFromTreeAttributes(tree);
        SyncStoredLightFromInventory();
        meshesDirty = true;

        RedrawAfterReceivingTreeAttributes(worldForResolving);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // Writes the mesh variant data after the base class has written the inventory, keeping
        // both in one tree.
        blockVariantMesh.EnsureTreeAttributes(tree);
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        // Light is removed before the contents drop so the world does not keep light from items
        // that are no longer stored.
        if (Api is { Side: EnumAppSide.Server } && IsLit(lastLightHsv))
        {
            Api.World.BlockAccessor.RemoveBlockLight((byte[])lastLightHsv.Clone(), Pos);
            lastLightHsv = new byte[3];
        }

        if (inventory != null && Api is { Side: EnumAppSide.Server })
        {
            // Items spawn at the block's horizontal centre, 0.35 blocks above its base.
            DropContents(Pos.ToVec3d().Add(0.5, 0.35, 0.5));
        }

        base.OnBlockBroken(byPlayer);
    }

    public override void DropContents(Vec3d atPos)
    {
        StorageTransferUtil.SpawnAllContents(inventory, Api, atPos);
    }

    /// <summary>
    /// Returns true if a stack can be inserted into the given compartment.
    /// Empty compartments accept any accepted content; occupied compartments
    /// only accept the same item.
    /// </summary>
    public bool CanAcceptInCompartment(ItemStack stack, int compartmentIndex)
    {
        if (inventory == null || Api == null)
        {
            return false;
        }

        if (compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            return false;
        }

        if (!IsAcceptedContent(stack))
        {
            return false;
        }

        var representative = GetRepresentativeStack(compartmentIndex);
        // Matching ignores the attributes in GlobalConstants.IgnoredStackAttributes, so stacks
        // differing only in those still merge into one compartment.
        if (representative != null && !representative.Equals(Api.World, stack, GlobalConstants.IgnoredStackAttributes))
        {
            return false;
        }

        // The item's max stack size is the unit capacity is measured in; IsAcceptedContent has
        // already ensured a collectible exists, so the 64 fallback is not reached here.
        int unit = Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);
        int currentCount = GetCompartmentTotalCount(compartmentIndex);
        // Accepts while at least one item of room remains; the actual amount moved is decided in
        // TryPut.
        return currentCount < GetCompartmentCapacity(unit);
    }

    /// <summary>
    /// Insert up to the requested quantity from a source slot into the given compartment.
    /// Returns true if at least one item was consumed.
    /// </summary>
    public bool TryPut(ItemSlot sourceSlot, int compartmentIndex, int quantity)
    {
        // CanAcceptInCompartment is called below, so its index, content and match checks also
        // apply here.
        if (Api == null || inventory == null || sourceSlot.Empty || sourceSlot.Itemstack == null)
        {
            return false;
        }

        if (quantity <= 0 || !CanAcceptInCompartment(sourceSlot.Itemstack, compartmentIndex))
        {
            return false;
        }

        ItemStack stack = sourceSlot.Itemstack;
        int stackUnit = Math.Max(1, stack.Collectible?.MaxStackSize ?? 64);
        int compartmentCapacity = GetCompartmentCapacity(stackUnit);

        int firstSlot = GetCompartmentFirstSlot(compartmentIndex);
        int currentCount = GetCompartmentTotalCount(compartmentIndex);
        // The compartment's three slots are passed as both the merge and placement ranges,
        // together with its capacity and current total so the transfer stays within the configured
        // limit.
        int targetSpace = StorageTransferUtil.TryPutIntoInventory(
            Api.World,
            sourceSlot,
            StorageTransferUtil.Slots(inventory, firstSlot, SlotsPerCompartment),
            StorageTransferUtil.Slots(inventory, firstSlot, SlotsPerCompartment),
            quantity,
            compartmentCapacity,
            currentCount);
        // A non-positive result is treated as nothing having moved, so light and visuals are left
        // untouched.
        if (targetSpace <= 0)
        {
            return false;
        }

        // Light is refreshed before the redraw mark so a newly stored glowing item lights the
        // block in the same change.
        RefreshLightState();
        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Remove items from a specific compartment and give them to the player.
    /// </summary>
    public bool TryTake(IPlayer byPlayer, int compartmentIndex, int quantity)
    {
        if (Api == null || inventory == null)
        {
            return false;
        }

        if (compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            return false;
        }

        if (quantity <= 0)
        {
            return false;
        }

        // Taking from the last occupied slot leaves the first non-empty slot, which drives display
        // and matching, in place for as long as possible.
        ItemSlot extractSlot = GetLastOccupiedSlot(compartmentIndex);
        if (extractSlot == null || extractSlot.Empty)
        {
            return false;
        }

        // The vector is the drop point relative to the block, the same centre point used when the
        // block is broken.
        if (!StorageTransferUtil.TryTakeFromSlot(
                Api,
                Pos,
                byPlayer,
                extractSlot,
                quantity,
                new Vec3d(0.5, 0.35, 0.5)))
        {
            return false;
        }

        RefreshLightState();
        MarkVisualDirty();
        return true;
    }

    /// <summary>
    /// Returns the representative stack size for a compartment, used to determine
    /// how many items to extract per take operation.
    /// </summary>
    public int GetTakeStackSize(int compartmentIndex)
    {
        if (inventory == null || compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            return 1;
        }

        // Returns the item's max stack size, so one take can empty a full slot; an empty or
        // invalid compartment yields 1.
        ItemStack stack = GetLastOccupiedSlot(compartmentIndex)?.Itemstack;
        return Math.Max(1, stack?.Collectible?.MaxStackSize ?? 1);
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder sb)
    {
        // The hovered selection box index doubles as the compartment index; any other box, or no
        // selection, shows the summary line instead.
        int? selectionBoxIndex = forPlayer?.CurrentBlockSelection?.SelectionBoxIndex;
        int compartmentIndex = selectionBoxIndex ?? -1;
        if (compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            sb.AppendLine($"Occupied Compartments: {GetOccupiedCompartmentCount()}/{SlotsPerCompartment}");
            return;
        }

        ItemStack representative = GetRepresentativeStack(compartmentIndex);
        if (representative == null)
        {
            sb.AppendLine(Lang.Get("Empty"));
            return;
        }

        // Shows the compartment's total across all three slots, for example 70x for slots holding
        // 64 and 6.
        sb.AppendLine($"{GetCompartmentTotalCount(compartmentIndex)}x {representative.GetName()}");
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
    {
        // Meshes are built only on the client; returning true still keeps the engine from adding
        // the default block mesh.
        if (Api is not { Side: EnumAppSide.Client })
        {
            return true;
        }

        if (Api is not ICoreClientAPI capi || Block == null || inventory == null)
        {
            return true;
        }

        _ = tesselator;
        // Resolves stacks to their collectibles before meshing, since stacks loaded from
        // attributes may not yet be resolved.
        inventory.ResolveBlocksOrItems();

        if (meshesDirty || blockMesh == null)
        {
            // The dirty flag is passed through so the cache can rebuild rather than reuse its
            // stored mesh.
            blockMesh = blockVariantMesh.GetOrCreateBlockMesh(capi, Block, Pos, meshesDirty);
            meshesDirty = false;
        }

        if (blockMesh != null)
        {
            mesher.AddMeshData(blockMesh);
        }

        for (int compartment = 0; compartment < SlotsPerCompartment; compartment++)
        {
            // A failure in one compartment is logged with its item code and skipped, so the other
            // compartments and the block mesh are still drawn.
            try
            {
                AddCompartmentMeshes(mesher, compartment);
            }
            catch (Exception ex)
            {
                string failingStack = GetRepresentativeStack(compartment)?.Collectible?.Code?.ToString() ?? "(empty)";
                Api.World.Logger.Warning(
                    "Little things mesh skipped for compartment {0} stack {1}: {2}",
                    compartment,
                    failingStack,
                    ex.Message);
            }
        }

        return true;
    }

    /// <summary>
    /// The piles are placed by AddCompartmentMeshes instead of through the base display's per-slot
    /// matrices, so this returns an empty array.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        // Custom tesselation adds individual items directly.
        return [];
    }

    public static bool IsAcceptedContent(ItemStack stack)
    {
        if (stack?.Collectible == null)
        {
            return false;
        }

        // Accepted when the stack or its collectible sets inLittleThings to true, or when the
        // patchable restriction registry lists it under "littlethings".
        return
            HasLittleThingsOverride(stack) ||
            PatchableRestrictionRegistry.Matches(stack, "littlethings");
    }

    private void AddCompartmentMeshes(ITerrainMeshPool mesher, int compartmentIndex)
    {
        ItemSlot representativeSlot = GetRepresentativeSlot(compartmentIndex);
        ItemStack representative = representativeSlot?.Itemstack;
        if (representativeSlot == null || representative == null)
        {
            return;
        }

        int actualCount = GetCompartmentTotalCount(compartmentIndex);
        // A debug override can return piles even when actualCount is zero; the representative
        // check above still stops empty compartments from drawing.
        int visiblePileCount = GetVisiblePileCount(representative, actualCount);
        if (visiblePileCount <= 0)
        {
            return;
        }

        // The source mesh already carries ApplyLittleThingsBaseAdjustments from the mesh factory
        // callback in getOrCreateMesh.
        MeshData sourceMesh = getOrCreateMesh(representativeSlot, GetCompartmentFirstSlot(compartmentIndex));
        if (sourceMesh == null)
        {
            return;
        }

        DisplayMeshBounds sourceBounds = DisplayMeshLayout.Measure(sourceMesh);
        // Scale is fitted from the unadjusted source bounds, while alignment uses the bounds after
        // the display transform.
        float baseScale = GetBaseScale(representative, sourceBounds);
        // Multiplier applied only to horizontal spread, for example 0.72 times a per-item value of
        // 1.5 gives 1.08.
        float pileSpreadScale = GetConfiguredSeparationMultiplier(representative);

        // Partial last pile fills all the way from 0 to the next full threshold.
        // At exactly a multiple of items per pile, the last pile is at full scale.
        float trailingProgress = GetTrailingPileProgress(actualCount);

        // ApplyLittleThingsDisplayTransform mutates its mesh argument, so the transform is applied to a clone
        // that is measured for alignment and added for every pile.
        MeshData boundsProbe = sourceMesh.Clone();
        ApplyLittleThingsDisplayTransform(representative, boundsProbe);
        DisplayMeshBounds alignmentBounds = GetAlignmentBounds(representative, DisplayMeshLayout.Measure(boundsProbe));

        CompartmentAnchor anchor = NorthAnchors[compartmentIndex];
        float facingYRotationDeg = BlockBoxUtil.GetFacingYRotationDeg(Block);
        string debugItemCode = GetDebugItemCode(representative);

        for (int pileIndex = 0; pileIndex < visiblePileCount; pileIndex++)
        {
            // All per-pile values come from ClutterDebugState for this item code, which draws on
            // presets or the defaults through DebugProfile.
            Vec4f defaultOffset = ClutterDebugState.GetPileOffset(DebugProfile, debugItemCode, pileIndex);
            float rotationXDeg = ClutterDebugState.GetPileRotationX(DebugProfile, debugItemCode, pileIndex);
            float rotationZDeg = ClutterDebugState.GetPileRotationZ(DebugProfile, debugItemCode, pileIndex);
            // Only the last visible pile is partial; every earlier pile is drawn full.
            float pileProgress = pileIndex == (visiblePileCount - 1) ? trailingProgress : 1f;
            float extraScaleMultiplier = ClutterDebugState.GetPileScale(DebugProfile, debugItemCode, pileIndex);
            // A pile shrinks to at most 78% of base scale: with 17 items the trailing progress is
            // 0.125, giving baseScale * 0.8075 * extraScaleMultiplier.
            float scale = baseScale * (0.78f + (0.22f * pileProgress)) * extraScaleMultiplier;

            // Each later pile sits 0.0025 higher so overlapping piles do not share a surface, and
            // a partial pile rises by up to one FloorInset as it fills.
            float y = (FloorInset * pileProgress) + (pileIndex * 0.0025f);
            DisplayMeshLayout.AddAnchoredMesh(
                mesher,
                boundsProbe,
                alignmentBounds,
                facingYRotationDeg,
                anchor.X,
                anchor.Y + FloorInset,
                anchor.Z,
                defaultOffset.X * pileSpreadScale,
                defaultOffset.Y + y,
                defaultOffset.Z * pileSpreadScale,
                defaultOffset.W,
                rotationXDeg,
                rotationZDeg,
                scale);
        }
    }

    protected override MeshData getOrCreateMesh(ItemSlot slot, int index)
    {
        string cacheKey = getMeshCacheKey(slot);

        // Meshes are cached by slot key in MeshCache; the callback runs when a mesh is made, so
        // the base adjustments happen once per cached mesh, not on every draw.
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
                    ApplyLittleThingsBaseAdjustments(itemSlot.Itemstack, mesh);
                }
            },
            null);
    }

    private static bool HasLittleThingsOverride(ItemStack stack)
    {
        // Either the stack's own attributes or the collectible's attributes may set the flag; a
        // missing attribute counts as false.
        return
            stack.ItemAttributes?["inLittleThings"].AsBool(false) == true ||
            stack.Collectible.Attributes?["inLittleThings"].AsBool(false) == true;
    }

    private static void ApplyLittleThingsBaseAdjustments(ItemStack stack, MeshData mesh)
    {
        // Items without a shape or with a voxelized texture are flat sprites; they are laid on
        // their side by a quarter turn about X, shrunk to a third and lowered by 0.46875 so they
        // rest on the floor.
        if (stack.Class == EnumItemClass.Item &&
            (stack.Item.Shape == null || stack.Item.Shape.VoxelizeTexture))
        {
            mesh.Rotate(GameMath.PIHALF, 0f, 0f);
            mesh.Scale(0.33f, 0.33f, 0.33f);
            mesh.Translate(0f, -0.46875f, 0f);
        }
    }

    private static void ApplyLittleThingsDisplayTransform(ItemStack stack, MeshData mesh)
    {
        DisplayMeshLayout.ApplyModelTransform(mesh, GetLittleThingsTransform(stack));
    }

    private static ModelTransform GetLittleThingsTransform(ItemStack stack)
    {
        // Stack attributes take precedence over collectible attributes, and within each the
        // little-things transform wins over the produce-rack one, which wins over the generic
        // display one; null when none is set.
        return
            stack.ItemAttributes?["onLittleThingsTransform"].AsObject<ModelTransform>() ??
            stack.ItemAttributes?["onProduceRackTransform"].AsObject<ModelTransform>() ??
            stack.ItemAttributes?["onDisplayTransform"].AsObject<ModelTransform>() ??
            stack.Collectible.Attributes?["onLittleThingsTransform"].AsObject<ModelTransform>() ??
            stack.Collectible.Attributes?["onProduceRackTransform"].AsObject<ModelTransform>() ??
            stack.Collectible.Attributes?["onDisplayTransform"].AsObject<ModelTransform>();
    }

    private static DisplayMeshBounds GetAlignmentBounds(ItemStack stack, DisplayMeshBounds bounds)
    {
        ModelTransform transform = GetLittleThingsTransform(stack);
        return DisplayMeshLayout.GetAlignmentBounds(bounds, transform);
    }

    private static float GetBaseScale(ItemStack stack, DisplayMeshBounds bounds)
    {
        // Fit limits in block units for a single pile; blocks get a slightly smaller box than
        // items.
        float maxWidth = 0.105f;
        float maxDepth = 0.075f;
        float maxHeight = 0.105f;
        if (stack.Class == EnumItemClass.Block)
        {
            maxWidth = 0.09f;
            maxDepth = 0.07f;
            maxHeight = 0.09f;
        }

        // UniformScaleToFit keeps proportions, so the tightest of the three limits decides the
        // scale before the configured per-item multiplier.
        return DisplayMeshLayout.UniformScaleToFit(bounds, maxWidth, maxDepth, maxHeight) *
               GetConfiguredScaleMultiplier(stack);
    }


    private float GetFillRatio(int compartmentIndex, ItemStack representative)
    {
        int stackUnit = Math.Max(1, representative.Collectible?.MaxStackSize ?? 64);
        int compartmentCapacity = GetCompartmentCapacity(stackUnit);
        return GameMath.Clamp(GetCompartmentTotalCount(compartmentIndex) / (float)compartmentCapacity, 0f, 1f);
    }

    internal static Vec4f GetDefaultPileOffsetForIndex(int index)
    {
        // Returns a fresh Vec4f, so changes by the caller do not touch the shared default array.
        if (index < DefaultPileOffsets.Length)
        {
            Vec4f baseOffset = DefaultPileOffsets[index];
            return new Vec4f(baseOffset.X, baseOffset.Y, baseOffset.Z, baseOffset.W);
        }

        // Past the six listed offsets, piles step around a ring in 72 degree increments starting
        // at -90; index 7 gives -18 degrees, a radius of 0.028 on the alternating 0.024 or 0.028
        // radius, a Y of 0.006 from the three-step height cycle, and a yaw of 162.
        float angleDeg = -90f + ((index - DefaultPileOffsets.Length) * 72f);
        float angleRad = angleDeg * GameMath.DEG2RAD;
        float radialOffset = 0.024f + (0.004f * ((index - DefaultPileOffsets.Length) % 2));
        return new Vec4f(
            GameMath.Cos(angleRad) * radialOffset,
            0.002f + (0.004f * ((index - DefaultPileOffsets.Length) % 3)),
            GameMath.Sin(angleRad) * radialOffset,
            angleDeg + 180f);
    }

    internal static int GetPresetPileCount(string code)
    {
        // The number of piles a preset defines offsets for, or zero when the item has no preset.
        return TryGetItemPreset(code, out LittleThingsItemPreset preset)
            ? preset.PileOffsets.Length
            : 0;
    }

    internal static int GetPresetMaxVisiblePiles(string code)
    {
        return TryGetItemPreset(code, out LittleThingsItemPreset preset)
            ? preset.MaxVisiblePiles
            : 0;
    }

    /// <summary>
    /// The preset's MaxVisiblePiles serves as the visible pile override; zero means no override.
    /// </summary>
    internal static int GetPresetVisiblePileCountOverride(string code)
    {
        return GetPresetMaxVisiblePiles(code);
    }

    internal static float GetPresetExtraScaleMultiplier(string code)
    {
        return TryGetItemPreset(code, out LittleThingsItemPreset preset)
            ? preset.ExtraScaleMultiplier
            : 1f;
    }

    internal static float GetPresetExtraSeparationMultiplier(string code)
    {
        return TryGetItemPreset(code, out LittleThingsItemPreset preset)
            ? preset.ExtraSeparationMultiplier
            : 1f;
    }

    internal static Vec4f GetPresetPileOffset(string code, int index)
    {
        // Indexes beyond the preset's own offsets fall back to the default layout rather than
        // failing.
        if (TryGetItemPreset(code, out LittleThingsItemPreset preset) && index < preset.PileOffsets.Length)
        {
            Vec4f presetOffset = preset.PileOffsets[index];
            return new Vec4f(presetOffset.X, presetOffset.Y, presetOffset.Z, presetOffset.W);
        }

        return GetDefaultPileOffsetForIndex(index);
    }

    internal static float GetPresetPileScale(string code, int index)
    {
        // Scales are per pile; missing entries and items without a preset use 1.
        if (TryGetItemPreset(code, out LittleThingsItemPreset preset) && index < preset.PileScales.Length)
        {
            return preset.PileScales[index];
        }

        return 1f;
    }

    private static int GetVisiblePileCount(ItemStack stack, int actualCount)
    {
        string debugItemCode = GetDebugItemCode(stack);
        int debugVisiblePileCountOverride = ClutterDebugState.GetVisiblePileCountOverride(DebugProfile, debugItemCode);
        // A positive debug override wins over the item count and is still held to 1 to 10 piles.
        if (debugVisiblePileCountOverride > 0)
        {
            return Math.Clamp(debugVisiblePileCountOverride, 1, MaxVisualPiles);
        }

        if (actualCount <= 0)
        {
            return 0;
        }

        // Every ItemsPerVisualPile items adds one more pile, up to the cap; the
        // last pile scales up between pile steps via GetTrailingPileProgress.
        return Math.Clamp((actualCount + ItemsPerVisualPile - 1) / ItemsPerVisualPile, 1, MaxVisualPiles);
    }

    private static float GetTrailingPileProgress(int actualCount)
    {
        if (actualCount <= 0)
        {
            return 0f;
        }

        // At or above the count that fills every pile the last pile is drawn full, even when the
        // count is not a multiple of eight.
        if (actualCount >= ItemsPerVisualPile * MaxVisualPiles)
        {
            return 1f;
        }

        // A remainder of zero means the last pile is exactly full: 16 items give 8/8, while 17
        // give 1/8.
        int remainder = actualCount % ItemsPerVisualPile;
        if (remainder == 0)
        {
            remainder = ItemsPerVisualPile;
        }

        return remainder / (float)ItemsPerVisualPile;
    }

    private static float GetConfiguredScaleMultiplier(ItemStack stack)
    {
        return ClutterDebugState.GetExtraScaleMultiplier(DebugProfile, GetDebugItemCode(stack));
    }

    private static float GetConfiguredSeparationMultiplier(ItemStack stack)
    {
        // Spread is the base 0.72 factor times the configured per-item separation multiplier.
        return BasePileSpreadScale * ClutterDebugState.GetExtraSeparationMultiplier(DebugProfile, GetDebugItemCode(stack));
    }


    public byte[] GetLightHsv()
    {
        if (Api?.World?.BlockAccessor == null || inventory == null)
        {
            return new byte[3];
        }

        // Merges the light of every glowing stored item, cloning the first so the collectible's
        // own array is never passed to the merge; with none lit the result is all zeros.
        byte[] combined = null;
        foreach (ItemSlot slot in inventory)
        {
            if (!slot.Empty && slot.Itemstack?.Collectible != null)
            {
                byte[] hsv = slot.Itemstack.Collectible.GetLightHsv(Api.World.BlockAccessor, null, slot.Itemstack);
                if (IsLit(hsv))
                {
                    combined = combined == null ? (byte[])hsv.Clone() : ColorUtil.MergeLightHSV(combined, hsv);
                }
            }
        }

        return combined ?? new byte[3];
    }

    private static bool IsLit(byte[] hsv)
    {
        // An HSV array counts as lit only when it has at least three entries and a brightness
        // value above zero.
        return hsv != null && hsv.Length > 2 && hsv[2] > 0;
    }

    /// <summary>
    /// Compares hue, saturation and brightness; arrays shorter than three entries never count as
    /// equal.
    /// </summary>
    private static bool LightEquals(byte[] left, byte[] right)
    {
        return
            left.Length > 2 &&
            right.Length > 2 &&
            left[0] == right[0] &&
            left[1] == right[1] &&
            left[2] == right[2];
    }

    private static string GetDebugItemCode(ItemStack stack)
    {
        // Lower-cased so debug and preset lookups match codes regardless of case; null when the
        // stack or its code is missing.
        return stack?.Collectible?.Code?.ToString()?.ToLowerInvariant();
    }

    private static bool TryGetItemPreset(string code, out LittleThingsItemPreset preset)
    {
        return LittleThingsPresetRegistry.TryGetItemPreset(code, out preset);
    }

    /// <summary>
    /// The first non-empty slot of a compartment stands for its content in matching, display and
    /// block info.
    /// </summary>
    private ItemSlot GetRepresentativeSlot(int compartmentIndex)
    {
        if (inventory == null || compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            return null;
        }

        int firstSlot = GetCompartmentFirstSlot(compartmentIndex);
        for (int i = 0; i < SlotsPerCompartment; i++)
        {
            ItemSlot slot = inventory[firstSlot + i];
            if (!slot.Empty)
            {
                return slot;
            }
        }

        return null;
    }

    private ItemSlot GetLastOccupiedSlot(int compartmentIndex)
    {
        if (inventory == null || compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            return null;
        }

        int firstSlot = GetCompartmentFirstSlot(compartmentIndex);
        for (int i = SlotsPerCompartment - 1; i >= 0; i--)
        {
            ItemSlot slot = inventory[firstSlot + i];
            if (!slot.Empty)
            {
                return slot;
            }
        }

        return null;
    }

    private ItemStack GetRepresentativeStack(int compartmentIndex)
    {
        return GetRepresentativeSlot(compartmentIndex)?.Itemstack;
    }

    /// <summary>
    /// Sums all three slots, where an empty slot contributes zero, so a compartment holding 64, 64
    /// and 6 reports 134.
    /// </summary>
    private int GetCompartmentTotalCount(int compartmentIndex)
    {
        if (inventory == null || compartmentIndex < 0 || compartmentIndex >= SlotsPerCompartment)
        {
            return 0;
        }

        int total = 0;
        int firstSlot = GetCompartmentFirstSlot(compartmentIndex);
        for (int i = 0; i < SlotsPerCompartment; i++)
        {
            total += inventory[firstSlot + i].StackSize;
        }
        return total;
    }

    private int GetOccupiedCompartmentCount()
    {
        int count = 0;
        for (int compartment = 0; compartment < SlotsPerCompartment; compartment++)
        {
            if (GetRepresentativeSlot(compartment) != null)
            {
                count++;
            }
        }

        return count;
    }

    private static int GetCompartmentFirstSlot(int compartmentIndex)
    {
        return compartmentIndex * SlotsPerCompartment;
    }

    private static int GetCompartmentCapacity(int stackUnit)
    {
        // Capacity scales with the item's stack size and the server's configured stored-stack
        // count, read at each call.
        return ConfiguredStorageCapacity.ForStacks(stackUnit, CoreModSystem.ServerConfig.LittleThingsStoredStacks);
    }

    private void EnsureInventory()
    {
        // The factory builds the same nine-slot inventory as the constructor.
        InventoryLifecycleHelper.Ensure(ref inventory, () => new InventoryGeneric(InventorySlotCount, "littlethings-0", null, null));
    }

    private void SyncStoredLightFromInventory()
    {
        lastLightHsv = GetLightHsv();
    }

    private void RefreshLightState()
    {
        // Only the server changes world light, and only once the block is known.
        if (Api is not { Side: EnumAppSide.Server } || Block == null)
        {
            return;
        }

        byte[] nextLightHsv = GetLightHsv();
        bool hadLight = IsLit(lastLightHsv);
        bool hasLight = IsLit(nextLightHsv);
        // Losing all light removes what was applied before; the stored array is copied before it
        // is handed to the block accessor.
        if (hadLight && !hasLight)
        {
            Api.World.BlockAccessor.RemoveBlockLight((byte[])lastLightHsv.Clone(), Pos);
        }
        else if (hasLight && !LightEquals(lastLightHsv, nextLightHsv))
        {
            // When light appears or changes, the block is exchanged with itself at the same
            // position while the block entity stays, so the world applies the new light value.
            Api.World.BlockAccessor.ExchangeBlock(Block.Id, Pos);
        }

        // Stored even when nothing was sent to the world, so the next comparison is against the
        // current items.
        lastLightHsv = nextLightHsv;
    }

    private void MarkVisualDirty()
    {
        // Saves the change and asks clients to redraw, which runs OnTesselation again with the new
        // contents.
        MarkDirty(redrawOnClient: true);
    }

    private static CompartmentAnchor[] CreateAnchors(Cuboidf[] boxes)
    {
        CompartmentAnchor[] anchors = new CompartmentAnchor[boxes.Length];
        for (int i = 0; i < boxes.Length; i++)
        {
            Cuboidf box = boxes[i];
            // Each anchor sits at the box's horizontal centre, just above its floor.
            anchors[i] = new CompartmentAnchor(
                (box.X1 + box.X2) * 0.5f,
                box.Y1 + FloorInset,
                (box.Z1 + box.Z2) * 0.5f);
        }

        return anchors;
    }

    private readonly struct CompartmentAnchor
    {
        public readonly float X;
        public readonly float Y;
        public readonly float Z;

        public CompartmentAnchor(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
