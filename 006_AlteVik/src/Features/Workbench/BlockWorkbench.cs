/*
 * Builds the selection and collision shapes of a multiblock workbench from north-facing box
 * tables, rotates them to the block's facing, and slides drawer boxes by each drawer's current
 * travel. Clicks, hover help and tooltips all turn a hit into a SelectionTarget. They try the
 * reported selection box id first, then tool-row pairing, then a test of the hit point against the
 * north-frame boxes, and map the result into a fixed 31-slot layout handled by
 * BlockEntityWorkbench. Hits on boxes supplied by the display behavior go to
 * DisplayInteractionRouter instead. Multiblock part callbacks are forwarded to the controller
 * position through MultiblockInteractionRouter or an offset position.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.Workbench;

/// <summary>
/// Implements the multiblock interfaces so that every part block of the structure reports the
/// controller's boxes, interactions, colors and breaking, shifted by the part's offset.
/// </summary>
public sealed class BlockWorkbench : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
{
    /// <summary>
    /// Slot index layout: 0 firewood, 1-2 coal, 3-4 gears, 5-8 left tools, 9-26 drawer sections,
    /// 27-30 right tools. Because the right tools come after the drawers, tool slot indices are not
    /// contiguous, and TryGetToolSlotIndex bridges the gap.
    /// </summary>
    public const int FirewoodSlotOffset = 0;
    public const int FirewoodSlotCount = 1;
    public const int CoalSlotOffset = 1;
    public const int CoalSlotCount = 2;
    public const int GearSlotOffset = 3;
    public const int GearSlotCount = 2;
    public const int ToolSlotOffset = 5;
    public const int ToolSlotCount = 4;
    public const int DrawerSlotOffset = 9;
    /// <summary>
    /// Must equal DrawerCount times DrawerSectionsPerDrawer (3 x 6 = 18). The loops that add drawer
    /// section boxes index NorthDrawerSectionBoxes by drawer * 6 + section.
    /// </summary>
    public const int DrawerSlotCount = 18;
    public const int DrawerCount = 3;
    public const int DrawerSectionsPerDrawer = 6;
    public const int RightToolSlotOffset = DrawerSlotOffset + DrawerSlotCount;
    public const int RightToolSlotCount = 4;
    /// <summary>
    /// 27 + 4 = 31 slots. Tooltip resolution rejects any index outside 0..30.
    /// </summary>
    public const int SlotCount = RightToolSlotOffset + RightToolSlotCount;
    public const float MaxDrawerTravel = 0.75f;

    private const string BodySelectionId = "wbbody";

    /// <summary>
    /// The box tables are written in voxel coordinates of the north-facing model.
    /// GetNorthDrawerExtensionBox multiplies stored values by 16, so the tables hold block units.
    /// Coordinates below 0 or above 16 reach into neighbouring cells of the multiblock. Each id is
    /// a prefix plus a number that TryResolveBySelectionId parses back into a slot or drawer.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthFirewoodBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbfirewood0", -15f, 1f, 1f, 0f, 5f, 16f)
    ];

    internal static readonly CuboidfWithId[] NorthCoalBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbcoal0", 1f, 1f, 1f, 8f, 3f, 16f),
        BlockBoxUtil.VoxelBoxWithId("wbcoal1", 9f, 1f, 1f, 16f, 3f, 16f)
    ];

    internal static readonly CuboidfWithId[] NorthGearBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbgear0", 2f, 15f, 2.5f, 5f, 28f, 5.5f),
        BlockBoxUtil.VoxelBoxWithId("wbgear1", 11f, 15f, 2.5f, 14f, 28f, 5.5f)
    ];

    /// <summary>
    /// Tool shapes exposed through GetNorthToolBox. Hit testing does not use these; it uses
    /// NorthToolHitBoxes, which share the same ids but have different depths.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthToolBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbtool0", -16f, 26f, 15.5f, -8f, 29f, 17.0f),
        BlockBoxUtil.VoxelBoxWithId("wbtool1", -8f, 26f, 15.5f, 0f, 29f, 17.0f),
        BlockBoxUtil.VoxelBoxWithId("wbtool2", -16f, 18f, 13.5f, -8f, 21f, 15.0f),
        BlockBoxUtil.VoxelBoxWithId("wbtool3", -8f, 18f, 13.5f, 0f, 21f, 15.0f),
    ];

    internal static readonly CuboidfWithId[] NorthRightToolBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbtool4", 16f, 26f, 15.5f, 24f, 29f, 17.0f),
        BlockBoxUtil.VoxelBoxWithId("wbtool5", 24f, 26f, 15.5f, 32f, 29f, 17.0f),
        BlockBoxUtil.VoxelBoxWithId("wbtool6", 16f, 18f, 13.5f, 24f, 21f, 15.0f),
        BlockBoxUtil.VoxelBoxWithId("wbtool7", 24f, 18f, 13.5f, 32f, 21f, 15.0f)
    ];

    /// <summary>
    /// Live tool hit boxes used by hit testing and row splitting. SetToolSlotBoxesFromDebug changes
    /// their coordinates in place, so every reader sees edits at once.
    /// </summary>
    private static readonly CuboidfWithId[] NorthToolHitBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbtool0", -15.984f, 26f, 13.52f, -8f, 29f, 14.912f),
        BlockBoxUtil.VoxelBoxWithId("wbtool1", -8f, 26f, 13.52f, 0f, 29f, 14.912f),
        BlockBoxUtil.VoxelBoxWithId("wbtool2", -16f, 18f, 11.424f, -8f, 21f, 13.056f),
        BlockBoxUtil.VoxelBoxWithId("wbtool3", -8f, 18f, 11.424f, 0f, 20.976f, 13.056f)
    ];

    private static readonly CuboidfWithId[] NorthRightToolHitBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbtool4", 16f, 26f, 13.28f, 24f, 29f, 15.136f),
        BlockBoxUtil.VoxelBoxWithId("wbtool5", 24f, 26f, 13.52f, 32f, 29f, 14.912f),
        BlockBoxUtil.VoxelBoxWithId("wbtool6", 17.92f, 18f, 11.664f, 24f, 21f, 13.056f),
        BlockBoxUtil.VoxelBoxWithId("wbtool7", 24.192f, 18f, 11.664f, 32f, 21f, 13.056f)
    ];

    /// <summary>
    /// Static initializers run in text order, so these snapshots must stay below the arrays they
    /// clone. Placed above them, CloneBoxes would receive null during type initialization.
    /// </summary>
    private static readonly Cuboidf[] NorthToolHitBoxesDefault = CloneBoxes(NorthToolHitBoxes);
    private static readonly Cuboidf[] NorthRightToolHitBoxesDefault = CloneBoxes(NorthRightToolHitBoxes);

    /// <summary>
    /// One box per pair of tools, ids wbtoolrow0..3. These arrays stay unchanged; the row copies
    /// below are what selection uses and what the debug setters edit.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthToolSelectionBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbtoolrow0", -16f, 18f, 11.424f, 0f, 21f, 13.056f),
        BlockBoxUtil.VoxelBoxWithId("wbtoolrow1", -16f, 26f, 13.52f, 0f, 29f, 15.136f)
    ];

    internal static readonly CuboidfWithId[] NorthRightToolSelectionBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbtoolrow2", 16f, 18f, 11.424f, 32f, 21f, 13.056f),
        BlockBoxUtil.VoxelBoxWithId("wbtoolrow3", 16f, 26f, 13.52f, 32f, 29f, 14.912f)
    ];

    /// <summary>
    /// Separate instances, so debug edits to the rows leave NorthToolSelectionBoxes and the
    /// defaults untouched.
    /// </summary>
    private static readonly CuboidfWithId[] NorthToolSelectionRowBoxes = CloneBoxesWithIds(NorthToolSelectionBoxes);
    private static readonly CuboidfWithId[] NorthRightToolSelectionRowBoxes = CloneBoxesWithIds(NorthRightToolSelectionBoxes);
    private static readonly Cuboidf[] NorthToolSelectionRowBoxesDefault = CloneBoxes(NorthToolSelectionRowBoxes);
    private static readonly Cuboidf[] NorthRightToolSelectionRowBoxesDefault = CloneBoxes(NorthRightToolSelectionRowBoxes);

    /// <summary>
    /// Six sections per drawer, two across and three deep. Drawer d owns entries d*6..d*6+5; for
    /// example, drawer 1 uses wbdrawerslot6..11 at x 1.25..15.25. The boxes are shifted outward by
    /// the drawer's travel before use.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerSectionBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot0", -14.75f, 6.48f, 3f, -7.75f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot1", -7.75f, 6.48f, 3f, -0.75f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot2", -14.75f, 6.48f, 7f, -7.75f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot3", -7.75f, 6.48f, 7f, -0.75f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot4", -14.75f, 6.48f, 11f, -7.75f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot5", -7.75f, 6.48f, 11f, -0.75f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot6", 1.25f, 6.48f, 3f, 8.25f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot7", 8.25f, 6.48f, 3f, 15.25f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot8", 1.25f, 6.48f, 7f, 8.25f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot9", 8.25f, 6.48f, 7f, 15.25f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot10", 1.25f, 6.48f, 11f, 8.25f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot11", 8.25f, 6.48f, 11f, 15.25f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot12", 16.65f, 6.48f, 3f, 23.65f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot13", 23.65f, 6.48f, 3f, 30.65f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot14", 16.65f, 6.48f, 7f, 23.65f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot15", 23.65f, 6.48f, 7f, 30.65f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot16", 16.65f, 6.48f, 11f, 23.65f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerslot17", 23.65f, 6.48f, 11f, 30.65f, 8.48f, 15f)
    ];

    /// <summary>
    /// Thin fronts at z 15.5..16, one per drawer in drawer order. Index i must match drawer i
    /// because selection and collision look them up by drawer index.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerFrontBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("wbdrawerfront0", -15f, 6f, 15.5f, -0.25f, 10.5f, 16f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerfront1", 0.5f, 6f, 15.5f, 15.25f, 10.5f, 16f),
        BlockBoxUtil.VoxelBoxWithId("wbdrawerfront2", 16f, 6f, 15.5f, 30.75f, 10.5f, 16f)
    ];

    /// <summary>
    /// A single body box passed to BlockBoxUtil.Box, spanning x -1..2, y 0..2 and z 0..1. Drawer
    /// extension boxes are added to it per drawer.
    /// </summary>
    private static readonly Cuboidf[] NorthBodyCollisionBoxes =
    [
        BlockBoxUtil.Box(-1f, 0f, 0f, 2f, 2f, 1f)
    ];

    private enum SelectionTargetKind
    {
        None,
        DrawerFront,
        Slot
    }

    /// <summary>
    /// What a click or hover points at. DrawerIndex is meaningful only for DrawerFront and
    /// SlotIndex only for Slot; the other one is -1.
    /// </summary>
    private readonly struct SelectionTarget
    {
        private SelectionTarget(SelectionTargetKind kind, int drawerIndex, int slotIndex)
        {
            Kind = kind;
            DrawerIndex = drawerIndex;
            SlotIndex = slotIndex;
        }

        public SelectionTargetKind Kind { get; }
        public int DrawerIndex { get; }
        public int SlotIndex { get; }

        public static SelectionTarget ForDrawer(int drawerIndex) => new(SelectionTargetKind.DrawerFront, drawerIndex, -1);
        public static SelectionTarget ForSlot(int slotIndex) => new(SelectionTargetKind.Slot, -1, slotIndex);

        public static readonly SelectionTarget None = new(SelectionTargetKind.None, -1, -1);
    }

    /// <summary>
    /// Help arrays are filled only on the client in OnLoaded. On the server they stay null, so
    /// GetPlacedBlockInteractionHelp checks each one before returning it.
    /// </summary>
    private WorldInteraction[]? interactions;
    private WorldInteraction[]? drawerFrontInteractions;
    private WorldInteraction[]? drawerSlotInteractions;
    private WorldInteraction[]? firewoodSlotInteractions;
    private WorldInteraction[]? coalSlotInteractions;
    private WorldInteraction[]? gearSlotInteractions;
    private WorldInteraction[]? toolSlotInteractions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Set for both sides before the client-only branch, so the block's interaction handler is
        // preferred over the held item's on server and client alike.
        PlacedPriorityInteract = true;

        // Preview stacks and help arrays are only needed for client help display, so the server
        // skips scanning all collectibles.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        var domain = ModAssetDomain.GetDomain(this);
        var previewStacks = BuildAcceptedPreviewStacks(api);
        var firewoodPreview = BuildFirewoodPreviewStacks(api);
        var coalPreview = BuildCoalPreviewStacks(api);
        var gearPreview = BuildGearPreviewStacks(api);
        // The cache key depends only on the mod domain, so every workbench variant with the same
        // domain shares the array built by the first one loaded.
        interactions = ObjectCacheUtil.GetOrCreate<WorldInteraction[]>(api, domain + "-workbench-interactions", () => new[]
        {
            new WorldInteraction
            {
                ActionLangCode = domain + ":blockhelp-workbench-store",
                MouseButton = EnumMouseButton.Right,
                Itemstacks = previewStacks
            },
            new WorldInteraction
            {
                ActionLangCode = ModAssetDomain.GetLangCode(this, "blockhelp-addall"),
                MouseButton = EnumMouseButton.Right,
                HotKeyCodes = new[] { "shift", "ctrl" }
            }
        });

        // Each helper fetches or builds cached help for one slot group. Drawer sections and tools
        // pass no preview stacks, so their help shows no example items.
        drawerFrontInteractions = StorageInteractionUtil.GetOrCreateOpenCloseInteraction(
            api,
            this,
            "workbench-drawer");
        drawerSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "workbench-drawer-slot",
            null,
            StorageInteractionHelpKinds.AddAndTake);
        firewoodSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "workbench-firewood",
            firewoodPreview,
            StorageInteractionHelpKinds.AddAndTake);
        coalSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "workbench-fuel",
            coalPreview,
            StorageInteractionHelpKinds.AddAndTake);
        gearSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "workbench-gear",
            gearPreview,
            StorageInteractionHelpKinds.AddAndTake);
        toolSlotInteractions = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(
            api,
            this,
            "workbench-tool",
            null);
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer? forPlayer)
    {
        // Hovering a box that belongs to the display behavior shows no workbench help at all.
        if (selection != null && IsDisplaySelectionHit(selection))
        {
            return Array.Empty<WorldInteraction>();
        }

        // True only on the client, where OnLoaded filled at least one array. The per-kind checks
        // below use disjoint slot ranges, so at most one of them can match.
        if (selection != null && (drawerFrontInteractions != null || drawerSlotInteractions != null || firewoodSlotInteractions != null || coalSlotInteractions != null || gearSlotInteractions != null || toolSlotInteractions != null))
        {
            var target = ResolveInteractionHelpTarget(world, selection);
            if (target.Kind == BlockWorkbench.SelectionTargetKind.DrawerFront && drawerFrontInteractions != null)
            {
                return drawerFrontInteractions;
            }

            if (target.Kind == BlockWorkbench.SelectionTargetKind.Slot && IsFirewoodSlotIndex(target.SlotIndex) && firewoodSlotInteractions != null)
            {
                return firewoodSlotInteractions;
            }

            if (target.Kind == BlockWorkbench.SelectionTargetKind.Slot && IsCoalSlotIndex(target.SlotIndex) && coalSlotInteractions != null)
            {
                return coalSlotInteractions;
            }

            if (target.Kind == BlockWorkbench.SelectionTargetKind.Slot && IsGearSlotIndex(target.SlotIndex) && gearSlotInteractions != null)
            {
                return gearSlotInteractions;
            }

            if (target.Kind == BlockWorkbench.SelectionTargetKind.Slot && IsToolSlotIndex(target.SlotIndex) && toolSlotInteractions != null)
            {
                return toolSlotInteractions;
            }

            if (target.Kind == BlockWorkbench.SelectionTargetKind.Slot && IsDrawerSlotIndex(target.SlotIndex) && drawerSlotInteractions != null)
            {
                return drawerSlotInteractions;
            }
        }

        // Reached on the server, or when the hover resolves to no specific drawer or slot. The
        // generic store and add-all help is then prepended to the base help.
        if (interactions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        return ArrayExtensions.Append(interactions, base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    /// <summary>
    /// Makes the engine test each selection box separately, so BlockSelection carries the id or
    /// index of the box that was hit, which all target resolution depends on.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // With no block entity, the selection treats every drawer as closed with no sections
        // exposed.
        var be = blockAccessor.GetBlockEntity(pos) as BlockEntityWorkbench;
        return BuildSelectionBoxes(pos, be);
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var be = blockAccessor.GetBlockEntity(pos) as BlockEntityWorkbench;
        return BuildCollisionBoxes(be);
    }

    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        // offset leads from the part block to the controller, whose block entity holds drawer
        // state. The controller-relative boxes are then moved by the same offset.
        var worldPos = pos.AddCopy(offset);
        var be = blockAccessor.GetBlockEntity(worldPos) as BlockEntityWorkbench;
        return BlockBoxUtil.OffsetBoxes(BuildCollisionBoxes(be), offset);
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        var worldPos = pos.AddCopy(offset);
        var be = blockAccessor.GetBlockEntity(worldPos) as BlockEntityWorkbench;
        // Built for the controller position, then shifted so they line up when reported from a
        // part block.
        return BlockBoxUtil.OffsetBoxes(BuildSelectionBoxes(worldPos, be), offset);
    }

    public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset)
    {
        return true;
    }

    public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
    {
        return MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);
    }

    public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
    {
        return MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);
    }

    public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
    {
        MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);
    }

    public bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset)
    {
        return MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);
    }

    public ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
    {
        return MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);
    }

    public WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection blockSel, IPlayer forPlayer, Vec3i offset)
    {
        return MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(this, world, blockSel, forPlayer, offset);
    }

    public BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset)
    {
        return MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);
    }

    public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv)
    {
        // Colors are taken at the controller position, where the display block entity behavior
        // lives.
        return GetSafeMapColor(capi, pos.AddCopy(offsetInv), rndIndex);
    }

    public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer? byPlayer, float dropQuantityMultiplier = 1)
    {
        // Breaking any part breaks the controller. The guard in OnBlockBroken handles re-entry if
        // breaking the controller in turn reaches part blocks.
        var worldPos = pos.AddCopy(offsetInv);
        OnBlockBroken(world, worldPos, byPlayer, dropQuantityMultiplier);
    }

    public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
    {
        return GetSafeMapColor(capi, pos.AddCopy(offsetInv), 0);
    }

    public float MBOnGettingBroken(
        IPlayer player,
        BlockSelection blockSel,
        ItemSlot itemslot,
        float remainingResistance,
        float dt,
        int counter,
        Vec3i offsetInv)
    {
        return MultiblockInteractionRouter.OnGettingBroken(
            this,
            player,
            blockSel,
            itemslot,
            remainingResistance,
            dt,
            counter,
            offsetInv);
    }

    public override int GetColorWithoutTint(ICoreClientAPI capi, BlockPos pos)
    {
        // Passes 0 rather than -1, so this returns random color sample 0 of the texture rather
        // than the average color.
        return GetSafeMapColor(capi, pos, 0);
    }

    public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1)
    {
        return GetSafeMapColor(capi, pos, rndIndex);
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // Drops exactly the pick-block stack and ignores dropQuantityMultiplier. A null pick
        // result yields no drops.
        var stack = OnPickBlock(world, pos);
        return stack == null ? Array.Empty<ItemStack>() : new[] { stack };
    }

    public override void OnBlockBroken(
        IWorldAccessor world,
        BlockPos pos,
        IPlayer? byPlayer,
        float dropQuantityMultiplier = 1)
    {
        // When TryEnter refuses because this world and position are already being broken, the
        // nested call returns without doing anything.
        if (!MultiblockBreakGuard.TryEnter(world, pos))
        {
            return;
        }

        try
        {
            base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
        }
        finally
        {
            // Releases the guard even if base breaking throws, so later breaks of this position
            // are not skipped.
            MultiblockBreakGuard.Exit(world, pos);
        }
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        // No selection means nothing to route, so the interaction is not consumed.
        if (blockSel is null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityWorkbench;
        if (be is null)
        {
            // A workbench placed without a block entity gets one created on the server on first
            // use. It is marked dirty so clients receive it, then read back.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityWorkbench", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityWorkbench;
            }

            // On the client, or if spawning failed, the click is still consumed so no other
            // handler acts on it this time.
            if (be is null)
            {
                return true;
            }
        }

        var active = player.InventoryManager?.ActiveHotbarSlot;
        // Gear slots are checked first, with hit testing allowed even when the selection id
        // belongs to another box. A click that lands inside a gear box is therefore used for the
        // gear even if a display box reported the hit.
        var customTarget = ResolveCustomSelectionTarget(blockSel, be, allowHitTestWithForeignSelectionId: true);
        if (customTarget.Kind == SelectionTargetKind.Slot && IsGearSlotIndex(customTarget.SlotIndex))
        {
            return HandleSelectionTarget(world, player, be, customTarget, active);
        }

        // Display boxes take priority over all other workbench targets. A false from
        // TryHandleDisplayInteraction lets the click fall through to normal resolution.
        if (IsDisplaySelectionHit(blockSel) && TryHandleDisplayInteraction(world, player, blockSel, out var handledByDisplay))
        {
            return handledByDisplay;
        }

        var target = ResolveSelectionTarget(blockSel, be);
        if (target.Kind == SelectionTargetKind.None)
        {
            // A None target can still be a display hit that carries no usable id, such as one
            // found only by hit position. The display router gets a second chance before base
            // handling.
            if (TryHandleDisplayInteraction(world, player, blockSel, out var handled))
            {
                return handled;
            }

            return base.OnBlockInteractStart(world, player, blockSel);
        }

        return HandleSelectionTarget(world, player, be, target, active);
    }

    private bool HandleSelectionTarget(
        IWorldAccessor world,
        IPlayer player,
        BlockEntityWorkbench be,
        SelectionTarget target,
        ItemSlot? active)
    {
        // Drawers toggle only on the server, and the result reaches the client through block
        // entity sync. Both sides return true so the click is consumed.
        if (target.Kind == SelectionTargetKind.DrawerFront)
        {
            if (api.Side == EnumAppSide.Server)
            {
                // When the block entity refuses to close the drawer now, the click is consumed and
                // the drawer keeps its state.
                if (!be.CanCloseDrawerNow(target.DrawerIndex))
                {
                    return true;
                }

                be.ToggleDrawer(target.DrawerIndex);
            }

            return true;
        }

        // A Slot target built by ForDrawer, or any negative index, has nothing to act on.
        if (target.SlotIndex < 0)
        {
            return true;
        }

        // Tool slots accept a put from any non-empty hand. Firewood, coal, gear and drawer slots
        // need the put modifier, except that a gear held over a gear slot always puts. For
        // example, coal held over a coal slot without the modifier takes from the slot instead.
        var putIntent = InteractionControls.IsPutModifier(player);
        var gearSlot = IsGearSlotIndex(target.SlotIndex);
        var storageSlot = IsFirewoodSlotIndex(target.SlotIndex) || IsCoalSlotIndex(target.SlotIndex) || gearSlot || IsDrawerSlotIndex(target.SlotIndex);
        var gearInput = gearSlot && active != null && !active.Empty && active.Itemstack != null && BlockEntityWorkbench.IsGear(active.Itemstack);
        if (active != null && !active.Empty && (gearInput || !storageSlot || putIntent))
        {
            var carried = active;
            // The block entity may redirect the stack to another slot than the one clicked.
            // Validity is therefore checked against insertSlot, not target.SlotIndex.
            var insertSlot = be.ResolveInsertSlot(carried.Itemstack, target.SlotIndex);
            // Only the server moves items. The client only plays invalid feedback when the stack
            // would be rejected, so the player gets an immediate response.
            if (api.Side == EnumAppSide.Server)
            {
                be.TryPut(carried, insertSlot, StorageInteractionUtil.GetPutQuantity(player, carried));
            }
            else if (!be.CanAcceptInSlot(carried.Itemstack, insertSlot))
            {
                StorageInteractionUtil.TriggerInvalid(api, this, null);
            }
        }
        else if (api.Side == EnumAppSide.Server)
        {
            // An empty hand, or a storage slot without put intent, takes from the slot. The
            // quantity depends on the player's input and the slot's take stack size.
            be.TryTake(player, target.SlotIndex, StorageInteractionUtil.GetTakeQuantity(player, be.GetTakeStackSize(target.SlotIndex)));
        }

        return true;
    }

    /// <summary>
    /// These accessors index by slot minus group offset and do no range check. A slot outside the
    /// group throws IndexOutOfRangeException, except GetNorthToolBox, which treats any non-left
    /// slot as a right tool.
    /// </summary>
    internal static Cuboidf GetNorthFirewoodBox() => NorthFirewoodBoxes[0];
    internal static Cuboidf GetNorthCoalBox(int slotIndex) => NorthCoalBoxes[slotIndex - CoalSlotOffset];
    internal static Cuboidf GetNorthGearBox(int slotIndex) => NorthGearBoxes[slotIndex - GearSlotOffset];
    internal static Cuboidf GetNorthToolBox(int slotIndex) => IsLeftToolSlotIndex(slotIndex)
        ? NorthToolBoxes[slotIndex - ToolSlotOffset]
        : NorthRightToolBoxes[slotIndex - RightToolSlotOffset];
    internal static Cuboidf GetNorthDrawerSectionBox(int slotIndex) => NorthDrawerSectionBoxes[slotIndex - DrawerSlotOffset];

    /// <summary>
    /// Returns the four left hit boxes followed by the four right ones as clones, so callers can
    /// edit the result without moving the live boxes.
    /// </summary>
    internal static Cuboidf[] GetToolSlotBoxesForDebug()
    {
        var boxes = new Cuboidf[ToolSlotCount + RightToolSlotCount];
        for (var i = 0; i < ToolSlotCount; i++)
        {
            boxes[i] = NorthToolHitBoxes[i].Clone();
        }

        for (var i = 0; i < RightToolSlotCount; i++)
        {
            boxes[ToolSlotCount + i] = NorthRightToolHitBoxes[i].Clone();
        }

        return boxes;
    }

    internal static Cuboidf[] GetDefaultToolSlotBoxesForDebug()
    {
        var boxes = new Cuboidf[ToolSlotCount + RightToolSlotCount];
        for (var i = 0; i < ToolSlotCount; i++)
        {
            boxes[i] = NorthToolHitBoxesDefault[i].Clone();
        }

        for (var i = 0; i < RightToolSlotCount; i++)
        {
            boxes[ToolSlotCount + i] = NorthRightToolHitBoxesDefault[i].Clone();
        }

        return boxes;
    }

    /// <summary>
    /// Input is cloned, then copied coordinate by coordinate into the existing box objects, which
    /// keeps their ids and the array references. Entries missing from a short array fall back to
    /// defaults; null or empty input restores all eight.
    /// </summary>
    internal static void SetToolSlotBoxesFromDebug(Cuboidf[] boxes)
    {
        var safeBoxes = boxes == null || boxes.Length == 0 ? Array.Empty<Cuboidf>() : CloneBoxes(boxes);
        for (var i = 0; i < ToolSlotCount; i++)
        {
            var source = i < safeBoxes.Length ? safeBoxes[i] : NorthToolHitBoxesDefault[i];
            ApplyBoxValues(NorthToolHitBoxes[i], source);
        }

        for (var i = 0; i < RightToolSlotCount; i++)
        {
            var sourceIndex = ToolSlotCount + i;
            var source = sourceIndex < safeBoxes.Length ? safeBoxes[sourceIndex] : NorthRightToolHitBoxesDefault[i];
            ApplyBoxValues(NorthRightToolHitBoxes[i], source);
        }
    }

    /// <summary>
    /// Passes the default snapshots through the setter, so the live boxes keep their identities
    /// while regaining default coordinates.
    /// </summary>
    internal static void ResetToolSlotBoxesDebug()
    {
        SetToolSlotBoxesFromDebug(GetDefaultToolSlotBoxesForDebug());
    }

    /// <summary>
    /// Same layout as the tool hit boxes: two left rows, then two right rows, as clones.
    /// </summary>
    internal static Cuboidf[] GetToolSelectionRowBoxesForDebug()
    {
        var boxes = new Cuboidf[NorthToolSelectionRowBoxes.Length + NorthRightToolSelectionRowBoxes.Length];
        for (var i = 0; i < NorthToolSelectionRowBoxes.Length; i++)
        {
            boxes[i] = NorthToolSelectionRowBoxes[i].Clone();
        }

        for (var i = 0; i < NorthRightToolSelectionRowBoxes.Length; i++)
        {
            boxes[NorthToolSelectionRowBoxes.Length + i] = NorthRightToolSelectionRowBoxes[i].Clone();
        }

        return boxes;
    }

    internal static Cuboidf[] GetDefaultToolSelectionRowBoxesForDebug()
    {
        var boxes = new Cuboidf[NorthToolSelectionRowBoxesDefault.Length + NorthRightToolSelectionRowBoxesDefault.Length];
        for (var i = 0; i < NorthToolSelectionRowBoxesDefault.Length; i++)
        {
            boxes[i] = NorthToolSelectionRowBoxesDefault[i].Clone();
        }

        for (var i = 0; i < NorthRightToolSelectionRowBoxesDefault.Length; i++)
        {
            boxes[NorthToolSelectionRowBoxesDefault.Length + i] = NorthRightToolSelectionRowBoxesDefault[i].Clone();
        }

        return boxes;
    }

    /// <summary>
    /// Same copying and default rules as SetToolSlotBoxesFromDebug, applied to the four row boxes.
    /// </summary>
    internal static void SetToolSelectionRowBoxesFromDebug(Cuboidf[] boxes)
    {
        var safeBoxes = boxes == null || boxes.Length == 0 ? Array.Empty<Cuboidf>() : CloneBoxes(boxes);
        for (var i = 0; i < NorthToolSelectionRowBoxes.Length; i++)
        {
            var source = i < safeBoxes.Length ? safeBoxes[i] : NorthToolSelectionRowBoxesDefault[i];
            ApplyBoxValues(NorthToolSelectionRowBoxes[i], source);
        }

        for (var i = 0; i < NorthRightToolSelectionRowBoxes.Length; i++)
        {
            var sourceIndex = NorthToolSelectionRowBoxes.Length + i;
            var source = sourceIndex < safeBoxes.Length ? safeBoxes[sourceIndex] : NorthRightToolSelectionRowBoxesDefault[i];
            ApplyBoxValues(NorthRightToolSelectionRowBoxes[i], source);
        }
    }

    internal static void ResetToolSelectionRowBoxesDebug()
    {
        SetToolSelectionRowBoxesFromDebug(GetDefaultToolSelectionRowBoxesForDebug());
    }

    /// <summary>
    /// Box order matters: display boxes come first, so a SelectionBoxIndex below the display count
    /// identifies a display hit in IsDisplaySelectionHit and ResolveDisplayInteractionSelectionId.
    /// Firewood, coal, gear and tool rows follow, then for each drawer its front and, when exposed,
    /// its six sections.
    /// </summary>
    private Cuboidf[] BuildSelectionBoxes(BlockPos pos, BlockEntityWorkbench? be)
    {
        var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        // Tool rows get an extra half turn: (turns + 2) & 3, so 1 becomes 3 and 3 becomes 1.
        // TryResolveToolRowSelection pairs rows with tools accordingly.
        var toolSelectionQuarterTurns = (quarterTurns + 2) & 3;
        var boxes = new List<Cuboidf>();
        AddRotatedBoxes(boxes, GetDisplaySelectionBoxes(pos), quarterTurns, 0f);
        AddRotatedBoxes(boxes, NorthFirewoodBoxes, quarterTurns, 0f);
        AddRotatedBoxes(boxes, NorthCoalBoxes, quarterTurns, 0f);
        AddRotatedBoxes(boxes, NorthGearBoxes, quarterTurns, 0f);
        AddRotatedBoxes(boxes, NorthToolSelectionRowBoxes, toolSelectionQuarterTurns, 0f);
        AddRotatedBoxes(boxes, NorthRightToolSelectionRowBoxes, toolSelectionQuarterTurns, 0f);
        for (var i = 0; i < DrawerCount; i++)
        {
            // Travel slides the front and sections along north-frame z before rotation, so they
            // move out along the facing. A null block entity means travel 0.
            var drawerTravel = be?.GetDrawerSelectionTravel(i) ?? 0f;
            boxes.Add(RotateAndShift(NorthDrawerFrontBoxes[i], quarterTurns, drawerTravel));
            if (be != null && be.ShouldExposeDrawerSections(i))
            {
                // firstSlotIndex - DrawerSlotOffset equals i * 6. For drawer 2, that selects
                // section boxes 12..17, which are slots 21..26.
                var firstSlotIndex = DrawerSlotOffset + i * DrawerSectionsPerDrawer;
                for (var localSlot = 0; localSlot < DrawerSectionsPerDrawer; localSlot++)
                {
                    boxes.Add(RotateAndShift(NorthDrawerSectionBoxes[firstSlotIndex - DrawerSlotOffset + localSlot], quarterTurns, drawerTravel));
                }
            }
        }
        return boxes.ToArray();
    }

    private Cuboidf[] BuildCollisionBoxes(BlockEntityWorkbench? be)
    {
        var quarterTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        var boxes = new List<Cuboidf>();
        foreach (var box in NorthBodyCollisionBoxes)
        {
            boxes.Add(BlockBoxUtil.RotateBox(box, quarterTurns));
        }

        for (var i = 0; i < DrawerCount; i++)
        {
            // Negative travel is clamped to 0, so a drawer's collision box never shrinks below its
            // closed lip.
            var travel = Math.Max(0f, be?.GetDrawerTravel(i) ?? 0f);
            boxes.Add(BlockBoxUtil.RotateBox(GetNorthDrawerExtensionBox(i, travel), quarterTurns));
        }

        return boxes.ToArray();
    }

    /// <summary>
    /// Display hits never resolve to a workbench target here, and hit testing is limited to
    /// selections without a foreign id.
    /// </summary>
    private SelectionTarget ResolveSelectionTarget(BlockSelection blockSel, BlockEntityWorkbench be)
    {
        if (IsDisplaySelectionHit(blockSel))
        {
            return SelectionTarget.None;
        }

        return ResolveCustomSelectionTarget(blockSel, be, allowHitTestWithForeignSelectionId: false);
    }

    private SelectionTarget ResolveCustomSelectionTarget(BlockSelection blockSel, BlockEntityWorkbench be, bool allowHitTestWithForeignSelectionId)
    {
        var selectionId = blockSel.SelectionBoxId;
        // A valid workbench id decides directly without looking at the hit position. Tool-row ids
        // fail this parse because their suffix is not a number after "wbtool".
        if (TryResolveBySelectionId(selectionId, out var target))
        {
            return target;
        }

        if (TryResolveToolRowSelection(blockSel, out target))
        {
            return target;
        }

        // A nonblank id that is neither a parsed workbench id nor a tool-row id stops here unless
        // the caller allows hit testing past it. Tool-row ids with an out-of-range row number
        // still reach the hit test.
        if (!allowHitTestWithForeignSelectionId && !IsToolRowSelectionId(selectionId) && !string.IsNullOrWhiteSpace(selectionId))
        {
            return SelectionTarget.None;
        }

        if (blockSel.HitPosition == null)
        {
            return SelectionTarget.None;
        }

        var facingTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        // The hit point is rotated back into the north frame, so the unrotated north tables can be
        // tested directly.
        var localHit = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, facingTurns);
        foreach (var candidate in EnumerateCustomBoxesForHitTest(be))
        {
            if (!BlockBoxUtil.Contains(candidate, localHit))
            {
                continue;
            }

            // Candidates come in the enumeration order, and the first containing box with a
            // parseable id wins, whether it is a drawer front or a slot.
            if (TryResolveBySelectionId(candidate.Id, out target))
            {
                return target;
            }
        }

        return SelectionTarget.None;
    }

    private SelectionTarget ResolveInteractionHelpTarget(
        IWorldAccessor world,
        BlockSelection blockSel)
    {
        // Id resolution needs no block entity, so help can still be chosen when the block entity
        // has not loaded.
        if (TryResolveBySelectionId(blockSel.SelectionBoxId, out var selectionTarget))
        {
            return selectionTarget;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityWorkbench;
        if (be != null)
        {
            return ResolveSelectionTarget(blockSel, be);
        }

        return SelectionTarget.None;
    }

    internal bool TryResolveTooltipSlotIndex(
        BlockSelection blockSel,
        BlockPos controllerPos,
        BlockEntityWorkbench be,
        out int slotIndex)
    {
        slotIndex = -1;

        // Moves the selection into controller-relative form. A null result means it could not be
        // related to this controller.
        var normalizedSel = SelectionTargetResolver.NormalizeToController(blockSel, controllerPos, 1);
        if (normalizedSel is null)
        {
            return false;
        }

        // Drawer-front ids are skipped rather than ending the search, so the tool-row and hit-test
        // steps can still find a slot. Each success must also fall inside 0..30.
        if (TryResolveBySelectionId(normalizedSel.SelectionBoxId, out var target) && target.Kind == SelectionTargetKind.Slot)
        {
            slotIndex = target.SlotIndex;
            return slotIndex >= 0 && slotIndex < SlotCount;
        }

        if (TryResolveToolRowSelection(normalizedSel, out target) && target.Kind == SelectionTargetKind.Slot)
        {
            slotIndex = target.SlotIndex;
            return slotIndex >= 0 && slotIndex < SlotCount;
        }

        if (normalizedSel.HitPosition == null)
        {
            return false;
        }

        var facingTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        var localHit = BlockBoxUtil.RotatePointToNorth(normalizedSel.HitPosition, facingTurns);
        foreach (var candidate in EnumerateCustomBoxesForHitTest(be))
        {
            if (!BlockBoxUtil.Contains(candidate, localHit))
            {
                continue;
            }

            // Unlike ResolveCustomSelectionTarget, non-slot candidates such as drawer fronts do
            // not stop the loop, so a section box behind a front can still match.
            if (TryResolveBySelectionId(candidate.Id, out target) && target.Kind == SelectionTargetKind.Slot)
            {
                slotIndex = target.SlotIndex;
                return slotIndex >= 0 && slotIndex < SlotCount;
            }
        }

        return false;
    }

    /// <summary>
    /// Splits a two-tool row selection into a single tool slot. The half turn added to row boxes
    /// pairs each row with tools on the opposite side. Row 0, listed at x -16..0, selects tools 6
    /// and 7, whose hit boxes sit at x 16..32.
    /// </summary>
    private bool TryResolveToolRowSelection(BlockSelection selection, out SelectionTarget target)
    {
        target = SelectionTarget.None;
        if (!TryParseToolRowSelection(selection.SelectionBoxId, out var rowIndex))
        {
            return false;
        }

        var leftIndex = rowIndex switch
        {
            0 => 6,
            1 => 4,
            2 => 2,
            3 => 0,
            _ => -1
        };

        if (leftIndex < 0)
        {
            return false;
        }

        var rightIndex = leftIndex + 1;
        // Tool indices 0-3 map to slots 5-8 and 4-7 to slots 27-30. Every mapped row yields a
        // valid pair, so this only guards the table.
        if (!TryGetToolSlotIndex(leftIndex, out var leftSlotIndex) || !TryGetToolSlotIndex(rightIndex, out var rightSlotIndex))
        {
            return false;
        }

        // Without a hit point, the first tool of the pair is chosen.
        if (selection.HitPosition == null)
        {
            target = SelectionTarget.ForSlot(leftSlotIndex);
            return true;
        }

        var northHit = BlockBoxUtil.RotatePointToNorth(selection.HitPosition, BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant()));
        var leftBox = GetToolHitBox(leftIndex);
        var rightBox = GetToolHitBox(rightIndex);
        // Uses the live hit boxes, so debug edits to tool boxes change how a row is split.
        if (BlockBoxUtil.Contains(leftBox, northHit))
        {
            target = SelectionTarget.ForSlot(leftSlotIndex);
            return true;
        }

        if (BlockBoxUtil.Contains(rightBox, northHit))
        {
            target = SelectionTarget.ForSlot(rightSlotIndex);
            return true;
        }

        // When the hit lies in neither box, the nearer center along the axis where the two centers
        // are further apart wins. For row 3, the tools have centers x -11.992 and -4 with equal z.
        // A hit at x -6 is 2 from the right center and 5.992 from the left, giving slot 6. Ties go
        // to the left tool.
        var leftCenterX = (leftBox.X1 + leftBox.X2) * 0.5f;
        var leftCenterZ = (leftBox.Z1 + leftBox.Z2) * 0.5f;
        var rightCenterX = (rightBox.X1 + rightBox.X2) * 0.5f;
        var rightCenterZ = (rightBox.Z1 + rightBox.Z2) * 0.5f;
        var xDelta = System.Math.Abs(rightCenterX - leftCenterX);
        var zDelta = System.Math.Abs(rightCenterZ - leftCenterZ);
        var preferRight = xDelta >= zDelta
            ? System.Math.Abs((float)northHit.X - rightCenterX) < System.Math.Abs((float)northHit.X - leftCenterX)
            : System.Math.Abs((float)northHit.Z - rightCenterZ) < System.Math.Abs((float)northHit.Z - leftCenterZ);
        target = SelectionTarget.ForSlot(preferRight ? rightSlotIndex : leftSlotIndex);
        return true;
    }

    /// <summary>
    /// North-frame candidates in priority order for point hit tests: firewood, coal, gears, left
    /// and right tool hit boxes, then per drawer its shifted front and, when exposed, its sections.
    /// </summary>
    private static IEnumerable<CuboidfWithId> EnumerateCustomBoxesForHitTest(BlockEntityWorkbench be)
    {
        foreach (var box in NorthFirewoodBoxes)
        {
            yield return box;
        }

        foreach (var box in NorthCoalBoxes)
        {
            yield return box;
        }

        foreach (var box in NorthGearBoxes)
        {
            yield return box;
        }

        foreach (var box in NorthToolHitBoxes)
        {
            yield return box;
        }

        foreach (var box in NorthRightToolHitBoxes)
        {
            yield return box;
        }

        for (var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            // Uses selection travel, the same value BuildSelectionBoxes uses, so hit tests match
            // the shown boxes rather than the collision extension.
            var travel = be.GetDrawerSelectionTravel(drawerIndex);
            yield return BlockBoxUtil.ShiftBox(NorthDrawerFrontBoxes[drawerIndex], travel);
            if (!be.ShouldExposeDrawerSections(drawerIndex))
            {
                continue;
            }

            var firstSlotIndex = DrawerSlotOffset + drawerIndex * DrawerSectionsPerDrawer;
            for (var localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++)
            {
                yield return BlockBoxUtil.ShiftBox(NorthDrawerSectionBoxes[firstSlotIndex - DrawerSlotOffset + localIndex], travel);
            }
        }
    }

    private bool TryResolveBySelectionId(string? selectionId, out SelectionTarget target)
    {
        target = SelectionTarget.None;
        // Any id without the "wb" prefix is treated as foreign, for example a display box, and
        // resolves to nothing here.
        if (string.IsNullOrWhiteSpace(selectionId) || !selectionId.StartsWith("wb", StringComparison.Ordinal))
        {
            return false;
        }

        // Each branch checks a prefix, parses the remainder with int.TryParse, and range-checks
        // it. int.TryParse accepts a sign or surrounding spaces, so the range checks are what keep
        // indices valid.
        if (selectionId.StartsWith("wbdrawerfront", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "wbdrawerfront", out var drawerIndex) &&
            drawerIndex >= 0 && drawerIndex < DrawerCount)
        {
            target = SelectionTarget.ForDrawer(drawerIndex);
            return true;
        }

        if (selectionId.StartsWith("wbfirewood", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "wbfirewood", out var firewoodIndex) &&
            firewoodIndex == 0)
        {
            target = SelectionTarget.ForSlot(FirewoodSlotOffset);
            return true;
        }

        if (selectionId.StartsWith("wbcoal", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "wbcoal", out var coalIndex) &&
            coalIndex >= 0 && coalIndex < CoalSlotCount)
        {
            target = SelectionTarget.ForSlot(CoalSlotOffset + coalIndex);
            return true;
        }

        if (selectionId.StartsWith("wbgear", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "wbgear", out var gearIndex) &&
            gearIndex >= 0 && gearIndex < GearSlotCount)
        {
            target = SelectionTarget.ForSlot(GearSlotOffset + gearIndex);
            return true;
        }

        // "wbtoolrow" ids also start with "wbtool", but "row0" is not a number, so they fall past
        // this branch and the method returns false.
        if (selectionId.StartsWith("wbtool", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "wbtool", out var toolIndex) &&
            TryGetToolSlotIndex(toolIndex, out var toolSlotIndex))
        {
            target = SelectionTarget.ForSlot(toolSlotIndex);
            return true;
        }

        // Section ids count 0..17 across all drawers, so slot = 9 + section. For example,
        // wbdrawerslot13 maps to slot 22.
        if (selectionId.StartsWith("wbdrawerslot", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "wbdrawerslot", out var sectionIndex) &&
            sectionIndex >= 0 && sectionIndex < DrawerSlotCount)
        {
            target = SelectionTarget.ForSlot(DrawerSlotOffset + sectionIndex);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only boxes that carry a nonblank id are kept. The count of this list is what index-based
    /// display checks compare against, and it becomes the leading part of BuildSelectionBoxes.
    /// </summary>
    private CuboidfWithId[] GetDisplaySelectionBoxes(BlockPos pos)
    {
        var behavior = GetBehavior<BlockBehaviorDisplay>();
        if (behavior?.SelectionBoxes == null)
        {
            return Array.Empty<CuboidfWithId>();
        }

        var boxes = new List<CuboidfWithId>();
        foreach (var box in behavior.SelectionBoxes)
        {
            if (box is CuboidfWithId typed && !string.IsNullOrWhiteSpace(typed.Id))
            {
                boxes.Add(BlockBoxUtil.CloneBox(typed));
            }
        }

        return boxes.ToArray();
    }

    /// <summary>
    /// A nonblank id decides by prefix alone. Without an id, the hit counts as a display hit when
    /// its box index falls among the leading display boxes.
    /// </summary>
    private bool IsDisplaySelectionHit(BlockSelection blockSel)
    {
        var selectionId = blockSel.SelectionBoxId;
        if (!string.IsNullOrWhiteSpace(selectionId))
        {
            return !selectionId.StartsWith("wb", StringComparison.Ordinal);
        }

        var index = blockSel.SelectionBoxIndex;
        if (index < 0)
        {
            return false;
        }

        var displayBoxes = GetDisplaySelectionBoxes(blockSel.Position);
        return index < displayBoxes.Length;
    }

    /// <summary>
    /// closeOnEmpty is passed through to the router unchanged. The router receives
    /// ResolveDisplayInteractionSelectionId to name the display box that was hit.
    /// </summary>
    private bool TryHandleDisplayInteraction(IWorldAccessor world, IPlayer player, BlockSelection blockSel, out bool result)
    {
        return DisplayInteractionRouter.TryHandleDisplayInteraction(
            this.api,
            world,
            player,
            blockSel,
            ResolveDisplayInteractionSelectionId,
            out result,
            closeOnEmpty: true);
    }

    private string? ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
    {
        var selectionId = blockSel.SelectionBoxId;
        if (!string.IsNullOrWhiteSpace(selectionId))
        {
            // Workbench ids yield null, so the display router does not act on a workbench part.
            return selectionId.StartsWith("wb", StringComparison.Ordinal) ? null : selectionId;
        }

        var displayBoxes = GetDisplaySelectionBoxes(blockSel.Position);
        var index = blockSel.SelectionBoxIndex;
        if (index >= 0 && index < displayBoxes.Length)
        {
            return displayBoxes[index].Id;
        }

        // Last resort when neither id nor index identifies a display box: test the raw hit
        // position against the rotated display boxes.
        return ResolveDisplaySelectionId(blockSel.Position, blockSel.HitPosition);
    }

    private string? ResolveDisplaySelectionId(BlockPos pos, Vec3d? hitPosition)
    {
        if (hitPosition == null)
        {
            return null;
        }

        var facingTurns = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        foreach (var candidate in GetDisplaySelectionBoxes(pos))
        {
            // This test rotates the boxes into the facing instead of rotating the point to north
            // as the workbench hit tests do. It returns the first box that contains the hit.
            var worldBox = RotateAndShift(candidate, facingTurns, 0f);
            if (BlockBoxUtil.Contains(worldBox, hitPosition))
            {
                return worldBox.Id;
            }
        }

        return null;
    }

    /// <summary>
    /// Scans every registered collectible, wraps each item or block in a one-count stack, and keeps
    /// up to 40 that pass the workbench filter, for help previews.
    /// </summary>
    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (stack != null && BlockEntityWorkbench.IsAcceptedWorkbenchItem(stack))
            {
                stacks.Add(stack);
                // Capping at 40 ends the scan early, so with many matches only the first 40 in
                // collectible order are shown.
                if (stacks.Count >= 40)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    private static ItemStack[] BuildFirewoodPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (stack != null && BlockEntityWorkbench.IsFirewood(stack))
            {
                stacks.Add(stack);
                if (stacks.Count >= 40)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    private static ItemStack[] BuildCoalPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            // Matches only a code path exactly equal to "coal", ignoring case, rather than using a
            // block entity predicate like the other builders.
            var path = stack?.Collectible?.Code?.Path?.ToLowerInvariant() ?? string.Empty;
            if (stack != null && path == "coal")
            {
                stacks.Add(stack);
                if (stacks.Count >= 40)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    private static ItemStack[] BuildDrawerSupplyPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (stack != null && BlockEntityWorkbench.IsDrawerSupply(stack))
            {
                stacks.Add(stack);
                if (stacks.Count >= 40)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    private static ItemStack[] BuildGearPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (stack != null && BlockEntityWorkbench.IsGear(stack))
            {
                stacks.Add(stack);
                if (stacks.Count >= 40)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    private static void AddRotatedBoxes(List<Cuboidf> target, CuboidfWithId[] source, int quarterTurnsClockwise, float zOffset)
    {
        foreach (var box in source)
        {
            // Shifts before rotating, so the z offset is along the north frame and ends up along
            // the block's facing after rotation.
            var shifted = BlockBoxUtil.ShiftBox(box, zOffset);
            var rotated = BlockBoxUtil.RotateBox(shifted, quarterTurnsClockwise);
            target.Add(rotated);
        }
    }

    private static CuboidfWithId RotateAndShift(CuboidfWithId source, int quarterTurnsClockwise, float zOffset)
    {
        return BlockBoxUtil.RotateBox(BlockBoxUtil.ShiftBox(source, zOffset), quarterTurnsClockwise);
    }

    /// <summary>
    /// Builds a drawer's collision from its front's x and y extent, starting at the front face z 16
    /// voxels. For travel 0, z2 is 17, a one-voxel lip. Travel 0.5 gives 25, and 0.75 gives 29. The
    /// cap of 32 is reached at travel 0.9375.
    /// </summary>
    private static Cuboidf GetNorthDrawerExtensionBox(int drawerIndex, float drawerTravel)
    {
        var front = NorthDrawerFrontBoxes[drawerIndex];
        var x1 = front.X1 * 16f;
        var y1 = front.Y1 * 16f;
        var x2 = front.X2 * 16f;
        var y2 = front.Y2 * 16f;
        var z2 = Math.Min(32f, 17f + drawerTravel * 16f);
        return BlockBoxUtil.VoxelBox(x1, y1, 16f, x2, y2, z2);
    }

    /// <summary>
    /// Prefers the display behavior's particle texture and falls back to the block's own color
    /// texture. A negative rndIndex asks for the average color, and any other value asks for that
    /// random sample.
    /// </summary>
    private int GetSafeMapColor(ICoreClientAPI capi, BlockPos pos, int rndIndex)
    {
        var display = GetBEBehavior<BEBehaviorDisplay>(pos);
        if (display != null)
        {
            var textureSubId = display.GetParticleColorTextureSubId();
            // OR-ing 0xff000000 sets the top byte so the returned color is fully opaque.
            return rndIndex < 0
                ? capi.BlockTextureAtlas.GetAverageColor(textureSubId) | unchecked((int)0xff000000)
                : capi.BlockTextureAtlas.GetRandomColor(textureSubId, rndIndex) | unchecked((int)0xff000000);
        }

        // Without a display behavior and without a color texture id, this returns -1.
        return TextureSubIdForBlockColor >= 0
            ? rndIndex < 0
                ? capi.BlockTextureAtlas.GetAverageColor(TextureSubIdForBlockColor) | unchecked((int)0xff000000)
                : capi.BlockTextureAtlas.GetRandomColor(TextureSubIdForBlockColor, rndIndex) | unchecked((int)0xff000000)
            : -1;
    }

    private static bool TryParseSuffix(string value, string prefix, out int result)
    {
        // Takes everything after the prefix. Callers check StartsWith first; a value shorter than
        // the prefix would throw.
        return int.TryParse(value[prefix.Length..], out result);
    }

    private static Cuboidf[] CloneBoxes(Cuboidf[] source)
    {
        var clone = new Cuboidf[source.Length];
        for (var i = 0; i < source.Length; i++)
        {
            clone[i] = source[i].Clone();
        }

        return clone;
    }

    /// <summary>
    /// Copies coordinates and Id into new objects, so row copies can be edited without touching
    /// their source table.
    /// </summary>
    private static CuboidfWithId[] CloneBoxesWithIds(CuboidfWithId[] source)
    {
        var clone = new CuboidfWithId[source.Length];
        for (var i = 0; i < source.Length; i++)
        {
            var box = source[i];
            clone[i] = new CuboidfWithId(
                box.X1,
                box.Y1,
                box.Z1,
                box.X2,
                box.Y2,
                box.Z2)
            {
                Id = box.Id
            };
        }

        return clone;
    }

    /// <summary>
    /// Copies coordinates into an existing box and leaves its identity and Id alone, so references
    /// held elsewhere see the new values.
    /// </summary>
    private static void ApplyBoxValues(Cuboidf target, Cuboidf source)
    {
        target.X1 = source.X1;
        target.Y1 = source.Y1;
        target.Z1 = source.Z1;
        target.X2 = source.X2;
        target.Y2 = source.Y2;
        target.Z2 = source.Z2;
    }

    private static bool IsToolRowSelectionId(string? selectionId)
    {
        return !string.IsNullOrWhiteSpace(selectionId)
               && selectionId.StartsWith("wbtoolrow", StringComparison.Ordinal);
    }

    /// <summary>
    /// Accepts only rows 0..3, the four row boxes defined above.
    /// </summary>
    private static bool TryParseToolRowSelection(string? selectionId, out int rowIndex)
    {
        rowIndex = -1;
        return !string.IsNullOrWhiteSpace(selectionId)
               && selectionId.StartsWith("wbtoolrow", StringComparison.Ordinal)
               && TryParseSuffix(selectionId, "wbtoolrow", out rowIndex)
               && rowIndex >= 0
               && rowIndex < 4;
    }

    /// <summary>
    /// Tool indices 0-3 read the left hit boxes and 4-7 the right ones. Larger indices are not
    /// range-checked.
    /// </summary>
    private static Cuboidf GetToolHitBox(int toolIndex)
    {
        return toolIndex < ToolSlotCount
            ? NorthToolHitBoxes[toolIndex]
            : NorthRightToolHitBoxes[toolIndex - ToolSlotCount];
    }

    /// <summary>
    /// Each predicate tests one group's half-open range [offset, offset + count). The groups do not
    /// overlap, so any slot matches at most one.
    /// </summary>
    internal static bool IsFirewoodSlotIndex(int slotIndex) => slotIndex == FirewoodSlotOffset;
    internal static bool IsCoalSlotIndex(int slotIndex) => slotIndex >= CoalSlotOffset && slotIndex < CoalSlotOffset + CoalSlotCount;
    internal static bool IsGearSlotIndex(int slotIndex) => slotIndex >= GearSlotOffset && slotIndex < GearSlotOffset + GearSlotCount;
    internal static bool IsLeftToolSlotIndex(int slotIndex) => slotIndex >= ToolSlotOffset && slotIndex < ToolSlotOffset + ToolSlotCount;
    internal static bool IsRightToolSlotIndex(int slotIndex) => slotIndex >= RightToolSlotOffset && slotIndex < RightToolSlotOffset + RightToolSlotCount;
    internal static bool IsToolSlotIndex(int slotIndex) => IsLeftToolSlotIndex(slotIndex) || IsRightToolSlotIndex(slotIndex);
    internal static bool IsDrawerSlotIndex(int slotIndex) => slotIndex >= DrawerSlotOffset && slotIndex < DrawerSlotOffset + DrawerSlotCount;

    /// <summary>
    /// Converts a tool index 0-7 into a slot index. For example, 2 gives 7, and 5 gives 27 + 1 =
    /// 28. Negative or larger values return false with slotIndex -1.
    /// </summary>
    internal static bool TryGetToolSlotIndex(int toolSelectionIndex, out int slotIndex)
    {
        slotIndex = -1;
        if (toolSelectionIndex < 0)
        {
            return false;
        }

        if (toolSelectionIndex < ToolSlotCount)
        {
            slotIndex = ToolSlotOffset + toolSelectionIndex;
            return true;
        }

        var rightToolIndex = toolSelectionIndex - ToolSlotCount;
        if (rightToolIndex >= 0 && rightToolIndex < RightToolSlotCount)
        {
            slotIndex = RightToolSlotOffset + rightToolIndex;
            return true;
        }

        return false;
    }
}
