/*
 * Turns a two-block gardener bench into interactive geometry: 24 seed slots, two sliding drawers,
 * and any boxes added by the display behavior. Every box is authored facing north and rotated by
 * the facing variant at the end of the block code. Selection boxes are rebuilt from drawer travel
 * held on BlockEntityGardenerBench, and collision boxes likewise. Interactions are resolved to a
 * SelectionTarget (drawer front or slot) first by the "gb"-prefixed box id and, failing that, by
 * testing the hit point against the north boxes. Display-box hits are handed to
 * DisplayInteractionRouter. Multiblock part callbacks add their offset to reach the controller
 * position and run the same code there.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.GardenerBench;

public sealed class BlockGardenerBench : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
{
    // Total capacity of 36 slots is split into 24 seed slots and 12 slots per drawer (x2).
    public const int SeedSlotOffset = 0;
    public const int SeedSlotCount = 24;
    public const int DrawerSlotOffset = 24;
    public const int DrawerSlotCount = 12;
    public const int DrawerCount = 2;
    public const int DrawerSectionsPerDrawer = 6;
    /// <summary>
    /// Not read anywhere in this class. Travel values used below come from the block entity.
    /// </summary>
    public const float MaxDrawerTravel = 0.75f;
    /// <summary>
    /// Works out to 24 + 12 * 2 = 48. Selection ids reach only slots 0–35: seeds 0–23, then drawer
    /// sections 24–35.
    /// </summary>
    public const int SlotCount = SeedSlotCount + DrawerSlotCount * DrawerCount;

    /// <summary>
    /// Authored in block units for the north-facing bench. A box's position in this array, not its
    /// place on the model, becomes its gbseed index, so reordering rows changes which inventory
    /// slot a box maps to.
    /// </summary>
    private static readonly float[][] NorthSeedSelectionBoxes =
    [
        [0.031875f, 1.5375f, 0.115625f, 0.238125f, 1.78125f, 0.371875f],
        [0.2625f, 1.5375f, 0.115625f, 0.46875f, 1.78125f, 0.371875f],
        [0.531875f, 1.5375f, 0.115625f, 0.738125f, 1.78125f, 0.371875f],
        [1.031875f, 1.5375f, 0.115625f, 1.238125f, 1.78125f, 0.371875f],
        [0.7625f, 1.5375f, 0.115625f, 0.96875f, 1.78125f, 0.371875f],
        [1.2625f, 1.5375f, 0.115625f, 1.46875f, 1.78125f, 0.371875f],
        [1.7625f, 1.5375f, 0.115625f, 1.96875f, 1.78125f, 0.371875f],
        [1.7625f, 1.26875f, 0.115625f, 1.96875f, 1.5125f, 0.371875f],
        [1.2625f, 1.26875f, 0.115625f, 1.46875f, 1.5125f, 0.371875f],
        [0.7625f, 1.26875f, 0.115625f, 0.96875f, 1.5125f, 0.371875f],
        [0.2625f, 1.26875f, 0.115625f, 0.46875f, 1.5125f, 0.371875f],
        [0.2625f, 0.96875f, 0.115625f, 0.46875f, 1.23125f, 0.371875f],
        [0.7625f, 0.96875f, 0.115625f, 0.96875f, 1.23125f, 0.371875f],
        [1.2625f, 0.96875f, 0.115625f, 1.46875f, 1.23125f, 0.371875f],
        [1.7625f, 0.96875f, 0.115625f, 1.96875f, 1.23125f, 0.371875f],
        [0.031875f, 1.26875f, 0.115625f, 0.238125f, 1.5125f, 0.371875f],
        [0.531875f, 1.26875f, 0.115625f, 0.738125f, 1.5125f, 0.371875f],
        [1.031875f, 1.26875f, 0.115625f, 1.238125f, 1.5125f, 0.371875f],
        [1.531875f, 1.26875f, 0.115625f, 1.738125f, 1.5125f, 0.371875f],
        [1.531875f, 1.5375f, 0.115625f, 1.738125f, 1.78125f, 0.371875f],
        [0.031875f, 0.96875f, 0.115625f, 0.238125f, 1.23125f, 0.371875f],
        [0.531875f, 0.96875f, 0.115625f, 0.738125f, 1.23125f, 0.371875f],
        [1.031875f, 0.96875f, 0.115625f, 1.238125f, 1.23125f, 0.371875f],
        [1.531875f, 0.96875f, 0.115625f, 1.738125f, 1.23125f, 0.371875f]
    ];

    /// <summary>
    /// Built eagerly from NorthSeedSelectionBoxes. That array is declared above, so it is already
    /// set when this initializer runs.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthSeedBoxes = BuildNorthSeedBoxes();
    /// <summary>
    /// Index i here is drawer slot 24 + i. Entries 0–5 belong to drawer 0 and entries 6–11 to
    /// drawer 1. This matches firstSlotIndex = 24 + drawerIndex * 6 in the builders.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerSectionBoxes =
    [
        // Left drawer inner sections. Keep separate from the outer front face so sections
        // can disappear at (or beyond) the closed part of each drawer independently.
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot0", 1.25f, 6.48f, 3f, 8.25f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot1", 8.25f, 6.48f, 3f, 15.25f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot2", 1.25f, 6.48f, 7f, 8.25f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot3", 8.25f, 6.48f, 7f, 15.25f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot4", 1.25f, 6.48f, 11f, 8.25f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot5", 8.25f, 6.48f, 11f, 15.25f, 8.48f, 15f),

        // Right drawer inner sections.
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot6", 16.65f, 6.48f, 3f, 23.65f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot7", 23.65f, 6.48f, 3f, 30.65f, 8.48f, 7f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot8", 16.65f, 6.48f, 7f, 23.65f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot9", 23.65f, 6.48f, 7f, 30.65f, 8.48f, 11f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot10", 16.65f, 6.48f, 11f, 23.65f, 8.48f, 15f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerslot11", 23.65f, 6.48f, 11f, 30.65f, 8.48f, 15f)
    ];

    /// <summary>
    /// One front per drawer, indexed by drawer number. The fronts also set the footprint of the
    /// collision extension in GetNorthDrawerExtensionBox.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerFrontBoxes =
    [
        BlockBoxUtil.VoxelBoxWithId("gbdrawerfront0", 0.5f, 6f, 15f, 15.75f, 10.5f, 15.5f),
        BlockBoxUtil.VoxelBoxWithId("gbdrawerfront1", 15.85f, 6f, 15f, 31.5f, 10.5f, 15.5f)
    ];

    /// <summary>
    /// The fixed body: two blocks wide, two tall and one deep in the north frame. Drawer extensions
    /// are added to it per call.
    /// </summary>
    private static readonly Cuboidf[] NorthBodyCollisionBoxes =
    [
        BlockBoxUtil.Box(0f, 0f, 0f, 2f, 2f, 1f)
    ];

    /// <summary>
    /// General help shown when nothing more specific is targeted. The three arrays below are chosen
    /// per target. All four are filled only on the client, so they stay null on the server.
    /// </summary>
    private WorldInteraction[] interactions;
    private WorldInteraction[] seedSlotInteractions;
    private WorldInteraction[] drawerFrontInteractions;
    private WorldInteraction[] drawerSlotInteractions;

    /// <summary>
    /// PlacedPriorityInteract is set on both sides. The help arrays are built only on the client,
    /// and are cached per mod domain through ObjectCacheUtil so that all loaded variants share
    /// them.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        PlacedPriorityInteract = true;
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        var domain = ModAssetDomain.GetDomain(this);
        // Both preview lists scan every collectible in the world. They are computed before the
        // cache lookup, so the scans run each time OnLoaded runs, even when the cache already
        // holds the result.
        var previewStacks = BuildAcceptedPreviewStacks(api);
        var seedPreviewStacks = BuildSeedPreviewStacks(api);
        interactions = ObjectCacheUtil.GetOrCreate(api, domain + "-gardenerbench-interactions", () =>
        {
            WorldInteraction[] values = [
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-gardenerbench-store",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = previewStacks
                },
                null
            ];

            values[1] = new WorldInteraction
            {
                ActionLangCode = ModAssetDomain.GetLangCode(this, "blockhelp-addall"),
                MouseButton = EnumMouseButton.Right,
                HotKeyCodes = ["shift", "ctrl"]
            };

            return values;
        });
        seedSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "gardenerbench-seed",
            seedPreviewStacks);
        drawerFrontInteractions = StorageInteractionUtil.GetOrCreateOpenCloseInteraction(api, this, "gardenerbench-drawer");
        drawerSlotInteractions = StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "gardenerbench-drawer-slot");
    }

    /// <summary>
    /// Display-box hits get no help from this block. A resolved drawer front or slot gets its own
    /// help array. Everything else falls through to the general store/add-all help, followed by
    /// whatever the base class returns.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (selection != null)
        {
            if (IsDisplaySelectionHit(selection))
            {
                return [];
            }

            if (drawerFrontInteractions != null || drawerSlotInteractions != null || seedSlotInteractions != null)
            {
                var target = ResolveInteractionHelpTarget(world, selection);
                if (target.Kind == SelectionTargetKind.DrawerFront && drawerFrontInteractions != null)
                {
                    return drawerFrontInteractions;
                }

                if (target.Kind == SelectionTargetKind.Slot && IsSeedSlotIndex(target.SlotIndex) && seedSlotInteractions != null)
                {
                    return seedSlotInteractions;
                }

                // Seed slots were handled just above, so any slot index from 24 upward counts as a
                // drawer slot here.
                if (target.Kind == SelectionTargetKind.Slot && target.SlotIndex >= DrawerSlotOffset && drawerSlotInteractions != null)
                {
                    return drawerSlotInteractions;
                }
            }
        }

        return interactions == null
            ? base.GetPlacedBlockInteractionHelp(world, selection, forPlayer)
            : interactions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    /// <summary>
    /// Returning true makes the engine report which individual box was hit
    /// (SelectionBoxId/SelectionBoxIndex). All target resolution in this class depends on that.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var be = blockAccessor.GetBlockEntity(pos) as BlockEntityGardenerBench;
        return BuildSelectionBoxes(pos, be);
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        var be = blockAccessor.GetBlockEntity(pos) as BlockEntityGardenerBench;
        return BuildCollisionBoxes(be);
    }

    /// <summary>
    /// The offset leads from the part to the controller. Boxes are built in controller space and
    /// then moved by the same offset, so a part shows the whole bench's shape relative to itself.
    /// </summary>
    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        var controllerPos = pos.AddCopy(offset);
        var be = blockAccessor.GetBlockEntity(controllerPos) as BlockEntityGardenerBench;
        return BlockBoxUtil.OffsetBoxes(BuildCollisionBoxes(be), offset);
    }

    /// <summary>
    /// Selection boxes need the controller position as well as the entity, because display boxes
    /// are looked up by position.
    /// </summary>
    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        var controllerPos = pos.AddCopy(offset);
        var be = blockAccessor.GetBlockEntity(controllerPos) as BlockEntityGardenerBench;
        return BlockBoxUtil.OffsetBoxes(BuildSelectionBoxes(controllerPos, be), offset);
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

    /// <summary>
    /// offsetInv leads from the part back to the controller. Map colors are therefore always
    /// sampled at the controller, where the display behavior lives.
    /// </summary>
    public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv)
    {
        return GetSafeMapColor(capi, pos.AddCopy(offsetInv), rndIndex);
    }

    /// <summary>
    /// Breaking any part breaks the controller, which then passes through the reentrancy guard in
    /// OnBlockBroken.
    /// </summary>
    public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        OnBlockBroken(world, pos.AddCopy(offsetInv), byPlayer, dropQuantityMultiplier);
    }

    public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
    {
        return GetSafeMapColor(capi, pos.AddCopy(offsetInv), 0);
    }

    public float MBOnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv)
    {
        return MultiblockInteractionRouter.OnGettingBroken(this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);
    }

    public override int GetColorWithoutTint(ICoreClientAPI capi, BlockPos pos)
    {
        return GetSafeMapColor(capi, pos, 0);
    }

    public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1)
    {
        return GetSafeMapColor(capi, pos, rndIndex);
    }

    /// <summary>
    /// The drop list holds only what OnPickBlock returns, or nothing when that is null.
    /// </summary>
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        var pickedBlock = OnPickBlock(world, pos);
        return pickedBlock == null ? [] : [pickedBlock];
    }

    /// <summary>
    /// If the guard refuses entry for this position, nothing happens. The finally block releases
    /// the position even when base breaking throws, so a failed break doesn't leave it blocked.
    /// </summary>
    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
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
            MultiblockBreakGuard.Exit(world, pos);
        }
    }

    /// <summary>
    /// Order matters here. First make sure a block entity exists. Then give direct display hits to
    /// the display router. Then resolve a bench target, and only when none resolves try the display
    /// router again before falling back to the base class.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGardenerBench;
        if (be == null)
        {
            // Only the server creates a missing block entity. The client can't create one, so it
            // simply claims the interaction and waits for the server's state.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityGardenerBench), blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGardenerBench;
            }

            if (be == null)
            {
                return true;
            }
        }

        // The display router may decline even a display hit. Returning false from it leads on into
        // normal target resolution.
        if (IsDisplaySelectionHit(blockSel) &&
            TryHandleDisplayInteraction(world, player, blockSel, out var displayResult))
        {
            return displayResult;
        }

        var target = ResolveSelectionTarget(blockSel, be);

        if (target.Kind == SelectionTargetKind.None)
        {
            if (TryHandleDisplayInteraction(world, player, blockSel, out var fallbackDisplayResult))
            {
                return fallbackDisplayResult;
            }

            return base.OnBlockInteractStart(world, player, blockSel);
        }

        if (target.Kind == SelectionTargetKind.DrawerFront)
        {
            // Drawers are toggled only on the server, and the client just reports the interaction
            // as handled. When CanCloseDrawerNow says no, the press is swallowed without changing
            // anything.
            if (api.Side == EnumAppSide.Server)
            {
                if (!be.CanCloseDrawerNow(target.DrawerIndex))
                {
                    return true;
                }

                be.ToggleDrawer(target.DrawerIndex);
            }

            return true;
        }

        if (target.SlotIndex < 0)
        {
            return true;
        }

        // Puts are routed through ResolveInsertSlot. The acceptance check uses the same resolved
        // slot, so it tests the slot the item will really land in. Takes and take-size use the
        // clicked slot as it is.
        var activeHotbarSlot = player.InventoryManager?.ActiveHotbarSlot;
        return StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            activeHotbarSlot,
            stack => be.CanAcceptInSlot(stack, be.ResolveInsertSlot(stack, target.SlotIndex)),
            (slot, quantity) => be.TryPut(slot, be.ResolveInsertSlot(slot.Itemstack, target.SlotIndex), quantity),
            quantity => be.TryTake(player, target.SlotIndex, quantity),
            () => be.GetTakeStackSize(target.SlotIndex));
    }

    /// <summary>
    /// Expects a seed slot from 0 to 23. The array index is used directly, so the range isn't
    /// checked here.
    /// </summary>
    internal static Cuboidf GetNorthSeedBox(int slotIndex)
    {
        return NorthSeedBoxes[slotIndex];
    }

    /// <summary>
    /// Expects a drawer slot from 24 to 35. For example, slot 30 maps to entry 6 (gbdrawerslot6),
    /// the first section of drawer 1.
    /// </summary>
    internal static Cuboidf GetNorthDrawerSectionBox(int slotIndex)
    {
        return NorthDrawerSectionBoxes[slotIndex - DrawerSlotOffset];
    }

    internal static bool IsSeedSlotIndex(int slotIndex)
    {
        return slotIndex >= SeedSlotOffset && slotIndex < SeedSlotOffset + SeedSlotCount;
    }

    /// <summary>
    /// Gives a slot only when the selection resolves to a slot target; drawer fronts and display
    /// boxes give false. The selection is first moved into controller space so that part blocks
    /// resolve the same way the controller does.
    /// </summary>
    internal bool TryResolveTooltipSlotIndex(
        BlockSelection blockSel,
        BlockPos controllerPos,
        BlockEntityGardenerBench be,
        out int slotIndex)
    {
        slotIndex = -1;
        var normalized = SelectionTargetResolver.NormalizeToController(blockSel, controllerPos);
        if (normalized == null)
        {
            return false;
        }

        if (TryResolveBySelectionId(normalized.SelectionBoxId, out var target) && target.Kind == SelectionTargetKind.Slot)
        {
            slotIndex = target.SlotIndex;
            return slotIndex >= 0 && slotIndex < SlotCount;
        }

        if (normalized.HitPosition == null)
        {
            return false;
        }

        // The hit point is turned back into the north frame instead of rotating every box forward.
        // The hit test then reads drawer state from be, so this path needs a block entity.
        var controllerHitPosition = BlockBoxUtil.RotatePointToNorth(
            normalized.HitPosition,
            BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant()));
        foreach (var box in EnumerateCustomBoxesForHitTest(be))
        {
            if (!BlockBoxUtil.Contains(box, controllerHitPosition))
            {
                continue;
            }

            if (TryResolveBySelectionId(box.Id, out target) && target.Kind == SelectionTargetKind.Slot)
            {
                slotIndex = target.SlotIndex;
                return slotIndex >= 0 && slotIndex < SlotCount;
            }
        }

        return false;
    }

    /// <summary>
    /// Display boxes must come first in this list. IsDisplaySelectionHit and
    /// ResolveDisplayInteractionSelectionId treat any SelectionBoxIndex below the display-box count
    /// as a display box, so adding boxes before them would break that mapping.
    /// </summary>
    private Cuboidf[] BuildSelectionBoxes(BlockPos pos, BlockEntityGardenerBench be)
    {
        var quarterTurnsClockwise = BlockBoxUtil.FacingQuarterTurnsClockwise(this.Code.EndVariant());
        var boxes = new List<Cuboidf>();

        AddRotatedBoxes(boxes, GetDisplaySelectionBoxes(pos), quarterTurnsClockwise, 0f);
        AddRotatedBoxes(boxes, NorthSeedBoxes, quarterTurnsClockwise, 0f);

        for (var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            // Without a block entity, drawer fronts sit at zero travel and no sections are
            // exposed.
            var drawerTravel = be?.GetDrawerSelectionTravel(drawerIndex) ?? 0f;

            boxes.Add(RotateAndShift(NorthDrawerFrontBoxes[drawerIndex], quarterTurnsClockwise, drawerTravel));

            if (be != null && be.ShouldExposeDrawerSections(drawerIndex))
            {
                // Sections follow their drawer front, shifted by the same selection travel, so
                // they slide out with the drawer.
                var firstSlotIndex = DrawerSlotOffset + drawerIndex * DrawerSectionsPerDrawer;
                for (var localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++)
                {
                    boxes.Add(RotateAndShift(NorthDrawerSectionBoxes[firstSlotIndex - DrawerSlotOffset + localIndex], quarterTurnsClockwise, drawerTravel));
                }
            }
        }

        return boxes.ToArray();
    }

    /// <summary>
    /// Collision follows GetDrawerTravel, not the selection travel, and negative values are clamped
    /// to 0. A closed drawer therefore never pulls its box inside the body.
    /// </summary>
    private Cuboidf[] BuildCollisionBoxes(BlockEntityGardenerBench be)
    {
        var quarterTurnsClockwise = BlockBoxUtil.FacingQuarterTurnsClockwise(this.Code.EndVariant());
        var boxes = new List<Cuboidf>();

        foreach (var box in NorthBodyCollisionBoxes)
        {
            boxes.Add(BlockBoxUtil.RotateBox(box, quarterTurnsClockwise));
        }

        for (var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            var drawerTravel = Math.Max(0f, be?.GetDrawerTravel(drawerIndex) ?? 0f);
            boxes.Add(BlockBoxUtil.RotateBox(GetNorthDrawerExtensionBox(drawerIndex, drawerTravel), quarterTurnsClockwise));
        }

        return boxes.ToArray();
    }

    /// <summary>
    /// A non-blank id that isn't a bench id counts as a miss; no hit test runs for it. Geometry is
    /// tried only when the engine gave no id at all.
    /// </summary>
    private SelectionTarget ResolveSelectionTarget(BlockSelection blockSel, BlockEntityGardenerBench be)
    {
        if (IsDisplaySelectionHit(blockSel))
        {
            return SelectionTarget.None;
        }

        if (TryResolveBySelectionId(blockSel.SelectionBoxId, out var target))
        {
            return target;
        }

        if (!string.IsNullOrWhiteSpace(blockSel.SelectionBoxId))
        {
            return SelectionTarget.None;
        }

        if (blockSel.HitPosition == null)
        {
            return SelectionTarget.None;
        }

        var quarterTurnsClockwise = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        var controllerHitPosition = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, quarterTurnsClockwise);
        foreach (var box in EnumerateCustomBoxesForHitTest(be))
        {
            if (!BlockBoxUtil.Contains(box, controllerHitPosition))
            {
                continue;
            }

            if (TryResolveBySelectionId(box.Id, out target))
            {
                return target;
            }
        }

        return SelectionTarget.None;
    }

    /// <summary>
    /// A bench id can be resolved without a block entity. Geometric fallback needs one, so without
    /// it the result is None.
    /// </summary>
    private SelectionTarget ResolveInteractionHelpTarget(IWorldAccessor world, BlockSelection blockSel)
    {
        if (TryResolveBySelectionId(blockSel.SelectionBoxId, out var target))
        {
            return target;
        }

        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityGardenerBench be)
        {
            return ResolveSelectionTarget(blockSel, be);
        }

        return SelectionTarget.None;
    }

    /// <summary>
    /// Yields boxes in the north frame, shifted by drawer travel but not rotated, for comparison
    /// with a hit point already rotated to north. Seeds come first, then each drawer front followed
    /// by its exposed sections, and callers take the first box that contains the hit. be must not
    /// be null.
    /// </summary>
    private static IEnumerable<CuboidfWithId> EnumerateCustomBoxesForHitTest(BlockEntityGardenerBench be)
    {
        foreach (var box in NorthSeedBoxes)
        {
            yield return box;
        }

        for (var drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            var drawerTravel = be.GetDrawerSelectionTravel(drawerIndex);
            yield return BlockBoxUtil.ShiftBox(
                NorthDrawerFrontBoxes[drawerIndex],
                drawerTravel);

            if (!be.ShouldExposeDrawerSections(drawerIndex))
            {
                continue;
            }

            var firstSlotIndex = DrawerSlotOffset + drawerIndex * DrawerSectionsPerDrawer;
            for (var localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++)
            {
                yield return BlockBoxUtil.ShiftBox(
                    NorthDrawerSectionBoxes[firstSlotIndex - DrawerSlotOffset + localIndex],
                    drawerTravel);
            }
        }
    }

    /// <summary>
    /// Ids map as follows: "gbdrawerfrontN" gives drawer N (0–1), "gbseedN" gives slot N (0–23),
    /// and "gbdrawerslotN" gives slot 24 + N (N from 0 to 11). For example, "gbdrawerslot7" gives
    /// slot 31. Suffixes that fail to parse or fall out of range give false.
    /// </summary>
    private bool TryResolveBySelectionId(string selectionId, out SelectionTarget target)
    {
        target = SelectionTarget.None;
        if (string.IsNullOrWhiteSpace(selectionId) || !selectionId.StartsWith("gb", StringComparison.Ordinal))
        {
            return false;
        }

        if (selectionId.StartsWith("gbdrawerfront", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "gbdrawerfront", out var drawerIndex) &&
            drawerIndex >= 0 && drawerIndex < DrawerCount)
        {
            target = SelectionTarget.ForDrawer(drawerIndex);
            return true;
        }

        if (selectionId.StartsWith("gbseed", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "gbseed", out var seedSlotIndex) &&
            seedSlotIndex >= 0 && seedSlotIndex < SeedSlotCount)
        {
            target = SelectionTarget.ForSlot(SeedSlotOffset + seedSlotIndex);
            return true;
        }

        if (selectionId.StartsWith("gbdrawerslot", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "gbdrawerslot", out var drawerSlotIndex) &&
            drawerSlotIndex >= 0 && drawerSlotIndex < DrawerSlotCount)
        {
            target = SelectionTarget.ForSlot(DrawerSlotOffset + drawerSlotIndex);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only boxes with a non-blank Id are kept, each passed through CloneBox. With no display
    /// behavior or no boxes the result is empty, so display hits can't be detected by index.
    /// </summary>
    private CuboidfWithId[] GetDisplaySelectionBoxes(BlockPos pos)
    {
        var displayBehavior = GetBehavior<BlockBehaviorDisplay>();
        if (displayBehavior?.SelectionBoxes == null)
        {
            return [];
        }

        var result = new List<CuboidfWithId>();
        foreach (var box in displayBehavior.SelectionBoxes)
        {
            if (box is not CuboidfWithId displayBox || string.IsNullOrWhiteSpace(displayBox.Id))
            {
                continue;
            }

            result.Add(BlockBoxUtil.CloneBox(displayBox));
        }

        return result.ToArray();
    }

    /// <summary>
    /// A non-blank id counts as a display hit exactly when it lacks the bench's "gb" prefix.
    /// Without an id, the index is compared against the display-box count, which works because
    /// BuildSelectionBoxes lists the display boxes first.
    /// </summary>
    private bool IsDisplaySelectionHit(BlockSelection blockSel)
    {
        var selectionId = blockSel.SelectionBoxId;
        if (!string.IsNullOrWhiteSpace(selectionId))
        {
            return !selectionId.StartsWith("gb", StringComparison.Ordinal);
        }

        var selectionBoxIndex = blockSel.SelectionBoxIndex;
        if (selectionBoxIndex < 0)
        {
            return false;
        }

        return selectionBoxIndex < GetDisplaySelectionBoxes(blockSel.Position).Length;
    }

    private bool TryHandleDisplayInteraction(
        IWorldAccessor world,
        IPlayer player,
        BlockSelection blockSel,
        out bool result)
    {
        return DisplayInteractionRouter.TryHandleDisplayInteraction(
            api,
            world,
            player,
            blockSel,
            ResolveDisplayInteractionSelectionId,
            out result);
    }

    /// <summary>
    /// Returns null for bench ids so that the display router ignores them. Otherwise it tries the
    /// reported id, then the box index, then a geometric lookup.
    /// </summary>
    private string ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
    {
        var selectionId = blockSel.SelectionBoxId;
        if (!string.IsNullOrWhiteSpace(selectionId))
        {
            return selectionId.StartsWith("gb", StringComparison.Ordinal) ? null : selectionId;
        }

        var displayBoxes = GetDisplaySelectionBoxes(blockSel.Position);
        var selectionBoxIndex = blockSel.SelectionBoxIndex;
        if (selectionBoxIndex >= 0 && selectionBoxIndex < displayBoxes.Length)
        {
            return displayBoxes[selectionBoxIndex].Id;
        }

        return ResolveDisplaySelectionId(blockSel.Position, blockSel.HitPosition);
    }

    /// <summary>
    /// Unlike the slot hit test, this rotates each display box into world orientation and tests the
    /// raw hit position against it. The first box containing the point wins, and no match or no hit
    /// position gives null.
    /// </summary>
    private string ResolveDisplaySelectionId(BlockPos pos, Vec3d hitPosition)
    {
        if (hitPosition == null)
        {
            return null;
        }

        var quarterTurnsClockwise = BlockBoxUtil.FacingQuarterTurnsClockwise(Code.EndVariant());
        var displayBoxes = GetDisplaySelectionBoxes(pos);
        foreach (var displayBox in displayBoxes)
        {
            var rotatedBox = RotateAndShift(displayBox, quarterTurnsClockwise, 0f);
            if (BlockBoxUtil.Contains(rotatedBox, hitPosition))
            {
                return rotatedBox.Id;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops at the first 40 accepted collectibles, in world collectible order, to keep the help
    /// preview short.
    /// </summary>
    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var preview = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            var stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };
            if (stack == null || !BlockEntityGardenerBench.IsAcceptedGardenerBenchItem(stack))
            {
                continue;
            }

            preview.Add(stack);
            if (preview.Count >= 40)
            {
                break;
            }
        }

        return preview.ToArray();
    }

    /// <summary>
    /// Looks only at items, not blocks, and stops once there is one preview per seed slot (24).
    /// </summary>
    private static ItemStack[] BuildSeedPreviewStacks(ICoreAPI api)
    {
        var preview = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            if (collectible is not Item item)
            {
                continue;
            }

            var stack = new ItemStack(item);
            if (!BlockEntityGardenerBench.IsSeed(stack))
            {
                continue;
            }

            preview.Add(stack);
            if (preview.Count >= SeedSlotCount)
            {
                break;
            }
        }

        return preview.ToArray();
    }

    /// <summary>
    /// Capped at 24 stacks, one per drawer section. Nothing in this class calls it.
    /// </summary>
    private static ItemStack[] BuildDrawerSupplyPreviewStacks(ICoreAPI api)
    {
        var preview = new List<ItemStack>();
        foreach (var collectible in api.World.Collectibles)
        {
            var stack = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };
            if (stack == null || !BlockEntityGardenerBench.IsDrawerSupply(stack))
            {
                continue;
            }

            preview.Add(stack);
            if (preview.Count >= DrawerSlotCount * DrawerCount)
            {
                break;
            }
        }

        return preview.ToArray();
    }

    /// <summary>
    /// Copies the raw rows into id-tagged boxes. Row i gets id "gbseed{i}", which
    /// TryResolveBySelectionId turns back into slot i.
    /// </summary>
    private static CuboidfWithId[] BuildNorthSeedBoxes()
    {
        var boxes = new CuboidfWithId[SeedSlotCount];
        for (var index = 0; index < SeedSlotCount; index++)
        {
            var values = NorthSeedSelectionBoxes[index];
            boxes[index] = new CuboidfWithId(
                values[0],
                values[1],
                values[2],
                values[3],
                values[4],
                values[5])
            {
                Id = $"gbseed{index}"
            };
        }

        return boxes;
    }

    private static void AddRotatedBoxes(List<Cuboidf> target, CuboidfWithId[] source, int quarterTurnsClockwise, float zOffset)
    {
        foreach (var box in source)
        {
            target.Add(RotateAndShift(box, quarterTurnsClockwise, zOffset));
        }
    }

    /// <summary>
    /// The shift is applied in the north frame before rotating, so a positive offset always moves
    /// the box out along the bench's own front direction, whatever the facing.
    /// </summary>
    private static CuboidfWithId RotateAndShift(CuboidfWithId source, int quarterTurnsClockwise, float zOffset)
    {
        return BlockBoxUtil.RotateBox(BlockBoxUtil.ShiftBox(source, zOffset), quarterTurnsClockwise);
    }

    /// <summary>
    /// VoxelBox takes sixteenths, so the front's block-unit X and Y are scaled back by 16. The box
    /// runs from the body's back face at 16 to 17 + travel * 16, capped at 32. For example, travel
    /// 0 gives depth 16–17 and travel 0.75 gives 16–29.
    /// </summary>
    private static Cuboidf GetNorthDrawerExtensionBox(int drawerIndex, float drawerTravel)
    {
        var faceBox = NorthDrawerFrontBoxes[drawerIndex];
        return BlockBoxUtil.VoxelBox(
            faceBox.X1 * 16f,
            faceBox.Y1 * 16f,
            16f,
            faceBox.X2 * 16f,
            faceBox.Y2 * 16f,
            Math.Min(32f, 16f + 1f + drawerTravel * 16f));
    }

    /// <summary>
    /// A display behavior's particle texture takes priority over the block's own texture. OR-ing
    /// with 255 &lt;&lt; 24 forces the top byte to 255. A negative rndIndex picks the average color
    /// instead of a random sample. With no usable texture the result is -1, with every bit set.
    /// </summary>
    private int GetSafeMapColor(ICoreClientAPI capi, BlockPos pos, int rndIndex)
    {
        var displayBehavior = GetBEBehavior<BEBehaviorDisplay>(pos);
        if (displayBehavior != null)
        {
            var displayTextureSubId = displayBehavior.GetParticleColorTextureSubId();
            return rndIndex >= 0
                ? capi.BlockTextureAtlas.GetRandomColor(displayTextureSubId, rndIndex) | (255 << 24)
                : capi.BlockTextureAtlas.GetAverageColor(displayTextureSubId) | (255 << 24);
        }

        if (TextureSubIdForBlockColor >= 0)
        {
            return rndIndex >= 0
                ? capi.BlockTextureAtlas.GetRandomColor(TextureSubIdForBlockColor, rndIndex) | (255 << 24)
                : capi.BlockTextureAtlas.GetAverageColor(TextureSubIdForBlockColor) | (255 << 24);
        }

        return -1;
    }

    /// <summary>
    /// Assumes value starts with prefix; a shorter string would throw on the slice. int.TryParse
    /// also accepts a sign, so "gbseed-1" parses to -1. That is why every caller checks the range.
    /// </summary>
    private static bool TryParseSuffix(string value, string prefix, out int result)
    {
        return int.TryParse(value[prefix.Length..], out result);
    }

    /// <summary>
    /// Only one index is meaningful per kind: DrawerIndex for DrawerFront and SlotIndex for Slot.
    /// The unused one is left at -1, and None sets both to -1.
    /// </summary>
    private readonly struct SelectionTarget
    {
        public static readonly SelectionTarget None = new(SelectionTargetKind.None, -1, -1);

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
    }

    private enum SelectionTargetKind
    {
        None,
        DrawerFront,
        Slot
    }
}
