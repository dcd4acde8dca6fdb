/*
 * Defines a two-block bench with two sliding drawers of six storage sections each, plus display
 * selection boxes taken from a display behavior. All drawer geometry is written once in
 * north-facing block space. Each request shifts it along z by the block entity's drawer travel and
 * rotates it by the quarter turns read from the block code's last variant. A click first goes to a
 * shared display router for display boxes. Otherwise it is mapped to a drawer front or slot,
 * either from its "bb" id or by hit-testing the hit point turned back to north, and the work is
 * passed to BlockEntityBasicBench. Calls on the secondary part are offset to the controller
 * position and mostly forwarded to MultiblockInteractionRouter.
 */
using System;
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.BasicBench;

/// <summary>
/// Implements the multiblock selection, interaction and breaking interfaces so the neighbouring
/// part answers with the controller's geometry, actions and colors.
/// </summary>
public sealed class BlockBasicBench : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
{
    /// <summary>
    /// Gives the quarter-turn count for a variant and the rotated body boxes; every geometry path
    /// here reads the rotation through it from Code.EndVariant().
    /// </summary>
    private static readonly MultiblockRotationPreset MultiblockPreset = MultiblockRotationUtil.multi1X2;
    public const int DrawerSlotOffset = 0;
    public const int DrawerSlotCount = 12;
    public const int DrawerCount = 2;
    /// <summary>
    /// 12 / 2 = 6 sections per drawer, and slot index = drawerIndex * 6 + local index, so drawer 0
    /// owns slots 0–5 and drawer 1 owns slots 6–11.
    /// </summary>
    public const int DrawerSectionsPerDrawer = DrawerSlotCount / DrawerCount;
    /// <summary>
    /// TryResolveBySelectionId accepts slot numbers from 0 to SlotCount − 1.
    /// </summary>
    public const int SlotCount = DrawerSlotCount;
    public const float MaxDrawerTravel = 0.75f;

    /// <summary>
    /// Zero-height pads at y 0.4675 in north-facing block units, one per slot, listed in slot order
    /// so entry i carries id suffix i. x 0.078–0.953 belongs to drawer 0 and 1.04–1.92 to drawer 1.
    /// Within a drawer the order snakes across three z rows of 0.25 each, from back to front.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerSectionBoxes =
    {
        BlockBoxUtil.BoxWithId("bbdrawerslot0", 0.078125f, 0.4675f, 0.1875f, 0.515625f, 0.4675f, 0.4375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot1", 0.515625f, 0.4675f, 0.1875f, 0.953125f, 0.4675f, 0.4375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot2", 0.515625f, 0.4675f, 0.4375f, 0.953125f, 0.4675f, 0.6875f),
        BlockBoxUtil.BoxWithId("bbdrawerslot3", 0.078125f, 0.4675f, 0.4375f, 0.515625f, 0.4675f, 0.6875f),
        BlockBoxUtil.BoxWithId("bbdrawerslot4", 0.078125f, 0.4675f, 0.6875f, 0.515625f, 0.4675f, 0.9375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot5", 0.515625f, 0.4675f, 0.6875f, 0.953125f, 0.4675f, 0.9375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot6", 1.040625f, 0.4675f, 0.1875f, 1.478125f, 0.4675f, 0.4375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot7", 1.478125f, 0.4675f, 0.1875f, 1.915625f, 0.4675f, 0.4375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot8", 1.478125f, 0.4675f, 0.4375f, 1.915625f, 0.4675f, 0.6875f),
        BlockBoxUtil.BoxWithId("bbdrawerslot9", 1.040625f, 0.4675f, 0.4375f, 1.478125f, 0.4675f, 0.6875f),
        BlockBoxUtil.BoxWithId("bbdrawerslot10", 1.040625f, 0.4675f, 0.6875f, 1.478125f, 0.4675f, 0.9375f),
        BlockBoxUtil.BoxWithId("bbdrawerslot11", 1.478125f, 0.4675f, 0.6875f, 1.915625f, 0.4675f, 0.9375f)
    };

    /// <summary>
    /// Thin panels at z 0.9375–0.984 across each drawer's x span; the index matches the drawer
    /// index and the id suffix, and selection shifts them along +z by that drawer's travel.
    /// </summary>
    internal static readonly CuboidfWithId[] NorthDrawerFrontBoxes =
    {
        BlockBoxUtil.BoxWithId("bbdrawerfront0", 0.065625f, 0.4375f, 0.9375f, 1.0f, 0.640625f, 0.984375f),
        BlockBoxUtil.BoxWithId("bbdrawerfront1", 1.003125f, 0.4375f, 0.9375f, 1.9375f, 0.640625f, 0.984375f)
    };

    /// <summary>
    /// The arguments span 0–32 along x, the width of both parts. Between x 17 and 31 only a floor
    /// piece (y 0–1) and a top piece (y 6–12) are listed, which leaves that stretch open between y
    /// 1 and 6. The preset rotates these boxes per facing, and drawer collision is added
    /// separately.
    /// </summary>
    private static readonly Cuboidf[] NorthBodyCollisionBoxes =
    {
        BlockBoxUtil.VoxelBox(0f, 0f, 1f, 16f, 12f, 16f),
        BlockBoxUtil.VoxelBox(16f, 0f, 1f, 17f, 12f, 16f),
        BlockBoxUtil.VoxelBox(31f, 0f, 1f, 32f, 12f, 16f),
        BlockBoxUtil.VoxelBox(17f, 0f, 1f, 31f, 1f, 16f),
        BlockBoxUtil.VoxelBox(17f, 6f, 1f, 31f, 12f, 16f),
        BlockBoxUtil.VoxelBox(0f, 0f, -1f, 32f, 16f, 1.5f)
    };

    /// <summary>
    /// Built only on the client in OnLoaded, so they stay null on the server;
    /// GetPlacedBlockInteractionHelp falls back to base help when they are null.
    /// </summary>
    private WorldInteraction[]? displayInteractions;
    private WorldInteraction[]? drawerFrontInteractions;
    private WorldInteraction[]? drawerSlotInteractions;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Lets this block's interaction run before the held item's use when the placed bench is
        // right-clicked.
        PlacedPriorityInteract = true;

        // The help arrays are only shown on clients, so the server skips building them.
        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        string domain = AlteVik.Shared.Util.ModAssetDomain.GetDomain(this);
        // Cached in the api object cache under a domain-keyed name, so all instances of this block
        // share one array, created on the first load.
        displayInteractions = ObjectCacheUtil.GetOrCreate(
            api,
            $"{domain}-basicbench-display-interactions",
            () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = $"{domain}:blockhelp-basicbench-store",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = AlteVik.Shared.Util.ModAssetDomain.GetLangCode(this, "blockhelp-addall"),
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCodes = new[] { "shift", "ctrl" }
                }
            });
        drawerFrontInteractions = AlteVik.Shared.Util.StorageInteractionUtil.GetOrCreateOpenCloseInteraction(
            api,
            this,
            "basicbench-drawer");
        drawerSlotInteractions = AlteVik.Shared.Util.StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "basicbench-drawer-slot");
    }

    /// <summary>
    /// Picks help by what the selection points at: nothing for a display box, open/close alone for
    /// a drawer front, add/take plus base help for a section, and otherwise the display
    /// store/add-all entries plus base help.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (selection != null && IsDisplaySelectionHit(selection))
        {
            return Array.Empty<WorldInteraction>();
        }

        if (selection != null)
        {
            SelectionTarget target = ResolveInteractionHelpTarget(world, selection);
            if (target.Kind == SelectionTargetKind.DrawerFront && drawerFrontInteractions != null)
            {
                // Drawer fronts show only the open/close entry, without base help appended.
                return drawerFrontInteractions;
            }

            if (target.Kind == SelectionTargetKind.Slot && drawerSlotInteractions != null)
            {
                return drawerSlotInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
            }
        }

        if (displayInteractions == null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        return displayInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
    }

    /// <summary>
    /// Makes the engine test each selection box separately and report which one was hit; the id and
    /// index checks below depend on that report.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos) => true;

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        // With no block entity, the drawers are laid out closed (travel 0) and no sections are
        // exposed.
        BlockEntityBasicBench? be = blockAccessor.GetBlockEntity(pos) as BlockEntityBasicBench;
        return BuildSelectionBoxes(pos, be);
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        BlockEntityBasicBench? be = blockAccessor.GetBlockEntity(pos) as BlockEntityBasicBench;
        return BuildCollisionBoxes(be);
    }

    /// <summary>
    /// Used for the other part of the multiblock. offset leads from pos to the controller, whose
    /// entity gives the drawer state, and the built boxes are then shifted by that same offset.
    /// </summary>
    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        BlockPos targetPos = pos.AddCopy(offset);
        BlockEntityBasicBench? be = blockAccessor.GetBlockEntity(targetPos) as BlockEntityBasicBench;
        return BuildCollisionBoxes(be).OffsetBoxes(offset);
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        BlockPos targetPos = pos.AddCopy(offset);
        BlockEntityBasicBench? be = blockAccessor.GetBlockEntity(targetPos) as BlockEntityBasicBench;
        return BuildSelectionBoxes(targetPos, be).OffsetBoxes(offset);
    }

    public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset) => true;

    /// <summary>
    /// Interaction, pick, sound and break-progress calls on the other part all go to the shared
    /// router together with the offset.
    /// </summary>
    public bool MBOnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractStart(this, world, byPlayer, blockSel, offset);

    public bool MBOnBlockInteractStep(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractStep(this, secondsUsed, world, byPlayer, blockSel, offset);

    public void MBOnBlockInteractStop(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractStop(this, secondsUsed, world, byPlayer, blockSel, offset);

    public bool MBOnBlockInteractCancel(float secondsUsed, IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, EnumItemUseCancelReason cancelReason, Vec3i offset)
        => MultiblockInteractionRouter.OnBlockInteractCancel(this, secondsUsed, world, byPlayer, blockSel, cancelReason, offset);

    public ItemStack MBOnPickBlock(IWorldAccessor world, BlockPos pos, Vec3i offset)
        => MultiblockInteractionRouter.OnPickBlock(this, world, pos, offset);

    public WorldInteraction[] MBGetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection blockSel, IPlayer forPlayer, Vec3i offset)
        => MultiblockInteractionRouter.GetPlacedBlockInteractionHelp(this, world, blockSel, forPlayer, offset);

    public BlockSounds MBGetSounds(IBlockAccessor blockAccessor, BlockSelection blockSel, ItemStack stack, Vec3i offset)
        => MultiblockInteractionRouter.GetSounds(this, blockAccessor, blockSel, stack, offset);

    /// <summary>
    /// offsetInv leads back to the controller, whose display behavior decides the color.
    /// </summary>
    public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv)
        => GetSafeMapColor(capi, pos.AddCopy(offsetInv), rndIndex);

    /// <summary>
    /// Breaking the other part breaks the controller, where OnBlockBroken's guard keeps a nested
    /// break of the same position from running again.
    /// </summary>
    public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        => OnBlockBroken(world, pos.AddCopy(offsetInv), byPlayer, dropQuantityMultiplier);

    public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
        => GetSafeMapColor(capi, pos.AddCopy(offsetInv), 0);

    public float MBOnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv)
        => MultiblockInteractionRouter.OnGettingBroken(this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);

    public override int GetColorWithoutTint(ICoreClientAPI capi, BlockPos pos)
        => GetSafeMapColor(capi, pos, 0);

    public override int GetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex = -1)
        => GetSafeMapColor(capi, pos, rndIndex);

    /// <summary>
    /// Drops at most one stack, the one pick-block yields; a null pick gives an empty array.
    /// </summary>
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer? byPlayer, float dropQuantityMultiplier = 1)
    {
        ItemStack? drop = OnPickBlock(world, pos);
        return drop == null ? Array.Empty<ItemStack>() : new[] { drop };
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
    {
        // The break only proceeds when the guard admits this world and position; otherwise it
        // returns without acting.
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
            // Runs in finally so the guard is released even if the base break throws, and later
            // breaks at this position are still admitted.
            MultiblockBreakGuard.Exit(world, pos);
        }
    }

    /// <summary>
    /// Checks run in a fixed order: a missing entity, then a display hit, then the resolved target
    /// (none, drawer front or slot), with each stage able to end the click.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection? blockSel)
    {
        if (blockSel == null)
        {
            // A click without a selection is reported as not handled.
            return false;
        }

        BlockEntityBasicBench? be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBasicBench;
        if (be == null)
        {
            // Only the server spawns the missing entity, and marks it dirty so it is synced. On
            // the client, or when spawning still yields nothing, the click counts as handled
            // without doing anything.
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityBasicBench", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityBasicBench;
            }

            if (be == null)
            {
                return true;
            }
        }

        // Display boxes are tried first; when the router declines the click, it goes on to the
        // bench targets.
        if (IsDisplaySelectionHit(blockSel) && TryHandleDisplayInteraction(world, player, blockSel, out bool displayHandled))
        {
            return displayHandled;
        }

        SelectionTarget target = ResolveSelectionTarget(blockSel, be);
        if (target.Kind == SelectionTargetKind.None)
        {
            // A click on no drawer or slot gets a second display attempt before the base block
            // behavior.
            if (TryHandleDisplayInteraction(world, player, blockSel, out bool emptyClickHandled))
            {
                return emptyClickHandled;
            }

            return base.OnBlockInteractStart(world, player, blockSel);
        }

        if (target.Kind == SelectionTargetKind.DrawerFront)
        {
            // Only the server changes drawer state; the client still returns true, so the click
            // counts as handled on both sides.
            if (api.Side == EnumAppSide.Server)
            {
                // When the entity won't close the drawer now, the click is used up with no change.
                if (!be.CanCloseDrawerNow(target.DrawerIndex))
                {
                    return true;
                }

                be.ToggleDrawer(target.DrawerIndex);
            }

            return true;
        }

        // A slot target always carries a non-negative index; anything else ends as handled without
        // storage work.
        if (target.SlotIndex < 0)
        {
            return true;
        }

        // The delegates let the shared add/take helper work against the bench. Acceptance and
        // insertion use the slot ResolveInsertSlot picks for the stack, starting from the clicked
        // section, while taking and its stack size read the clicked section itself.
        ItemSlot? activeHotbarSlot = player.InventoryManager?.ActiveHotbarSlot;
        return AlteVik.Shared.Util.StorageInteractionUtil.HandleAddTake(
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
    /// Returns the unrotated, unshifted north-facing pad; a slotIndex outside 0–11 throws from the
    /// array index.
    /// </summary>
    internal static Cuboidf GetNorthDrawerSectionBox(int slotIndex) => NorthDrawerSectionBoxes[slotIndex];

    /// <summary>
    /// Finds the section under a selection for tooltips. A slot id wins; otherwise the hit point is
    /// turned back to north and tested against the fronts and exposed sections. Boxes that aren't
    /// slots are skipped, so a point inside a drawer front keeps searching.
    /// </summary>
    internal bool TryResolveTooltipSlotIndex(BlockSelection blockSel, BlockPos controllerPos, BlockEntityBasicBench be, out int slotIndex)
    {
        slotIndex = -1;

        BlockSelection? localSelection = AlteVik.Shared.Util.SelectionTargetResolver.NormalizeToController(
            blockSel,
            controllerPos,
            flippable: true);
        // When the selection can't be normalized to the controller, slotIndex stays at -1.
        if (localSelection == null)
        {
            return false;
        }

        // A drawer-front id doesn't return here; it falls through to the hit-point test.
        if (TryResolveBySelectionId(localSelection.SelectionBoxId, out SelectionTarget resolvedTarget) &&
            resolvedTarget.Kind == SelectionTargetKind.Slot)
        {
            slotIndex = resolvedTarget.SlotIndex;
            // With offset 0 and count 12 this admits 0–11, the same range the id parser allows.
            return slotIndex >= DrawerSlotOffset && slotIndex < DrawerSlotOffset + DrawerSlotCount;
        }

        if (localSelection.HitPosition == null)
        {
            return false;
        }

        Vec3d rotatedHitPosition = localSelection.HitPosition.RotatePointToNorth(MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant()));
        foreach (CuboidfWithId box in EnumerateCustomBoxesForHitTest(be))
        {
            if (!box.Contains(rotatedHitPosition))
            {
                continue;
            }

            if (TryResolveBySelectionId(box.Id, out resolvedTarget) && resolvedTarget.Kind == SelectionTargetKind.Slot)
            {
                slotIndex = resolvedTarget.SlotIndex;
                return slotIndex >= DrawerSlotOffset && slotIndex < DrawerSlotOffset + DrawerSlotCount;
            }
        }

        return false;
    }

    /// <summary>
    /// Boxes are listed as the display boxes first, then for each drawer its front followed by its
    /// six sections when they are exposed. IsDisplaySelectionHit relies on this order. With 3
    /// display boxes, index 3 is drawer 0's front and indices 4–9 are its sections if exposed; if
    /// they are not exposed, index 4 is drawer 1's front.
    /// </summary>
    private Cuboidf[] BuildSelectionBoxes(BlockPos pos, BlockEntityBasicBench? be)
    {
        int rotation = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
        List<Cuboidf> boxes = new();

        // Display boxes never shift (zOffset 0) but do rotate with the facing.
        AddRotatedBoxes(boxes, GetDisplaySelectionBoxes(pos), rotation, 0f);

        for (int drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            // Selection uses the entity's selection travel, while collision uses GetDrawerTravel.
            float travel = be?.GetDrawerSelectionTravel(drawerIndex) ?? 0f;
            boxes.Add(RotateAndShift(NorthDrawerFrontBoxes[drawerIndex], rotation, travel));

            if (be?.ShouldExposeDrawerSections(drawerIndex) == true)
            {
                // Drawer 1 starts at 1 * 6 = 6.
                int firstSlotIndex = drawerIndex * DrawerSectionsPerDrawer;
                for (int localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++)
                {
                    boxes.Add(RotateAndShift(NorthDrawerSectionBoxes[firstSlotIndex + localIndex], rotation, travel));
                }
            }
        }

        return boxes.ToArray();
    }

    private Cuboidf[] BuildCollisionBoxes(BlockEntityBasicBench? be)
    {
        int rotation = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
        List<Cuboidf> boxes = new(MultiblockPreset.GetBoxesForQuarterTurns(NorthBodyCollisionBoxes, rotation));

        for (int drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            // Negative travel is clamped to 0, so maxZ is at least 1.0625 and the extension box
            // never ends below its start at z 1.
            float travel = Math.Max(0f, be?.GetDrawerTravel(drawerIndex) ?? 0f);
            boxes.Add(GetNorthDrawerExtensionBox(drawerIndex, travel).RotateBox(rotation));
        }

        return boxes.ToArray();
    }

    private SelectionTarget ResolveSelectionTarget(BlockSelection blockSel, BlockEntityBasicBench be)
    {
        if (IsDisplaySelectionHit(blockSel))
        {
            return SelectionTarget.None;
        }

        // A valid bench id resolves at once, without a hit test.
        if (TryResolveBySelectionId(blockSel.SelectionBoxId, out SelectionTarget fastTarget))
        {
            return fastTarget;
        }

        // Display ids were already caught above, so a non-blank id here starts with "bb" but
        // didn't parse (for example bbdrawerslot12). It resolves to none; only selections without
        // an id are hit-tested.
        if (!string.IsNullOrWhiteSpace(blockSel.SelectionBoxId))
        {
            return SelectionTarget.None;
        }

        if (blockSel.HitPosition == null)
        {
            return SelectionTarget.None;
        }

        // The hit point is turned back to the north frame so it can be compared with the unrotated
        // boxes; the first box containing it wins, and fronts are listed before sections.
        Vec3d rotatedHitPosition = blockSel.HitPosition.RotatePointToNorth(MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant()));
        foreach (CuboidfWithId box in EnumerateCustomBoxesForHitTest(be))
        {
            if (!box.Contains(rotatedHitPosition))
            {
                continue;
            }

            if (TryResolveBySelectionId(box.Id, out SelectionTarget target))
            {
                return target;
            }
        }

        return SelectionTarget.None;
    }

    private SelectionTarget ResolveInteractionHelpTarget(IWorldAccessor world, BlockSelection blockSel)
    {
        // A valid id resolves even without a block entity; the hit test needs the entity for
        // drawer travel and exposure.
        if (TryResolveBySelectionId(blockSel.SelectionBoxId, out SelectionTarget selectedTarget))
        {
            return selectedTarget;
        }

        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityBasicBench be)
        {
            return ResolveSelectionTarget(blockSel, be);
        }

        return SelectionTarget.None;
    }

    /// <summary>
    /// Yields boxes in the north frame, shifted by each drawer's selection travel but not rotated,
    /// since callers rotate the hit point instead. Each front comes before its drawer's sections,
    /// and sections of a drawer that isn't exposed are left out.
    /// </summary>
    private static IEnumerable<CuboidfWithId> EnumerateCustomBoxesForHitTest(BlockEntityBasicBench be)
    {
        for (int drawerIndex = 0; drawerIndex < DrawerCount; drawerIndex++)
        {
            float travel = be.GetDrawerSelectionTravel(drawerIndex);
            yield return NorthDrawerFrontBoxes[drawerIndex].ShiftBox(travel);

            if (!be.ShouldExposeDrawerSections(drawerIndex))
            {
                continue;
            }

            int firstSlotIndex = drawerIndex * DrawerSectionsPerDrawer;
            for (int localIndex = 0; localIndex < DrawerSectionsPerDrawer; localIndex++)
            {
                yield return NorthDrawerSectionBoxes[firstSlotIndex + localIndex].ShiftBox(travel);
            }
        }
    }

    /// <summary>
    /// bbdrawerfrontN gives drawer N for 0 ≤ N &lt; 2, and bbdrawerslotN gives slot N for 0 ≤ N
    /// &lt; 12. For example, bbdrawerslot7 gives slot 7, while bbdrawerfront2 or a bare
    /// bbdrawerslot returns false with target None.
    /// </summary>
    private bool TryResolveBySelectionId(string selectionId, out SelectionTarget target)
    {
        target = SelectionTarget.None;
        // The shared "bb" prefix rejects display ids before any parsing is done.
        if (string.IsNullOrWhiteSpace(selectionId) || !selectionId.StartsWith("bb", StringComparison.Ordinal))
        {
            return false;
        }

        if (selectionId.StartsWith("bbdrawerfront", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "bbdrawerfront", out int drawerIndex) &&
            drawerIndex >= 0 &&
            drawerIndex < DrawerCount)
        {
            target = SelectionTarget.ForDrawer(drawerIndex);
            return true;
        }

        if (selectionId.StartsWith("bbdrawerslot", StringComparison.Ordinal) &&
            TryParseSuffix(selectionId, "bbdrawerslot", out int slotIndex) &&
            slotIndex >= 0 &&
            slotIndex < SlotCount)
        {
            target = SelectionTarget.ForSlot(slotIndex);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps only the display behavior's boxes that carry a non-blank id, so boxes without an id
    /// are dropped and don't count toward the display range used by IsDisplaySelectionHit.
    /// </summary>
    private CuboidfWithId[] GetDisplaySelectionBoxes(BlockPos pos)
    {
        BlockBehaviorDisplay? displayBehavior = GetBehavior<BlockBehaviorDisplay>();
        if (displayBehavior?.SelectionBoxes == null)
        {
            return Array.Empty<CuboidfWithId>();
        }

        List<CuboidfWithId> normalizedBoxes = new();
        foreach (Cuboidf box in displayBehavior.SelectionBoxes)
        {
            if (box is CuboidfWithId identifiedBox && !string.IsNullOrWhiteSpace(identifiedBox.Id))
            {
                normalizedBoxes.Add(identifiedBox.CloneBox());
            }
        }

        return normalizedBoxes.ToArray();
    }
    /// <summary>
    /// A non-blank id decides by prefix: any id not starting with "bb" belongs to the display. With
    /// no id, the index decides, which works because BuildSelectionBoxes lists the display boxes
    /// first.
    /// </summary>
    private bool IsDisplaySelectionHit(BlockSelection blockSel)
    {
        string selectionId = blockSel.SelectionBoxId;
        if (!string.IsNullOrWhiteSpace(selectionId))
        {
            return !selectionId.StartsWith("bb", StringComparison.Ordinal);
        }

        int selectionIndex = blockSel.SelectionBoxIndex;
        if (selectionIndex < 0)
        {
            return false;
        }

        return selectionIndex < GetDisplaySelectionBoxes(blockSel.Position).Length;
    }
    /// <summary>
    /// Hands the click to the shared display router, with ResolveDisplayInteractionSelectionId as
    /// the way to name the display box hit; result holds the value OnBlockInteractStart returns
    /// when the router handles it.
    /// </summary>
    private bool TryHandleDisplayInteraction(IWorldAccessor world, IPlayer player, BlockSelection blockSel, out bool result)
    {
        return AlteVik.Shared.Util.DisplayInteractionRouter.TryHandleDisplayInteraction(
            api,
            world,
            player,
            blockSel,
            ResolveDisplayInteractionSelectionId,
            out result,
            allowPlainClickStorageFallback: true);
    }
    /// <summary>
    /// Names the display box for a selection by trying, in turn, its id (null for bench ids), its
    /// index within the display range, and finally the hit position.
    /// </summary>
    private string? ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
    {
        string selectionId = blockSel.SelectionBoxId;
        if (!string.IsNullOrWhiteSpace(selectionId))
        {
            return selectionId.StartsWith("bb", StringComparison.Ordinal) ? null : selectionId;
        }

        CuboidfWithId[] boxes = GetDisplaySelectionBoxes(blockSel.Position);
        int selectionIndex = blockSel.SelectionBoxIndex;
        if (selectionIndex >= 0 && selectionIndex < boxes.Length)
        {
            return boxes[selectionIndex].Id;
        }

        return ResolveDisplaySelectionId(blockSel.Position, blockSel.HitPosition);
    }
    /// <summary>
    /// Unlike the bench hit tests, this rotates each display box into the block's facing and tests
    /// the raw hit point; the first containing box wins, and a missing hit point gives null.
    /// </summary>
    private string? ResolveDisplaySelectionId(BlockPos pos, Vec3d? hitPosition)
    {
        if (hitPosition == null)
        {
            return null;
        }

        int rotation = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
        foreach (CuboidfWithId box in GetDisplaySelectionBoxes(pos))
        {
            CuboidfWithId rotatedBox = RotateAndShift(box, rotation, 0f);
            if (rotatedBox.Contains(hitPosition))
            {
                return rotatedBox.Id;
            }
        }

        return null;
    }
    private static void AddRotatedBoxes(
        List<Cuboidf> target,
        CuboidfWithId[] source,
        int quarterTurnsClockwise,
        float zOffset)
    {
        foreach (CuboidfWithId box in source)
        {
            target.Add(RotateAndShift(box, quarterTurnsClockwise, zOffset));
        }
    }

    /// <summary>
    /// Shifts along z in the north frame before rotating, so a drawer slides out of its front
    /// whatever the facing.
    /// </summary>
    private static CuboidfWithId RotateAndShift(CuboidfWithId source, int quarterTurnsClockwise, float zOffset)
        => source.ShiftBox(zOffset).RotateBox(quarterTurnsClockwise);

    /// <summary>
    /// Drawer collision runs from z 1 to 1.0625 + travel, capped at 2, over the front panel's x and
    /// y extent. Travel 0 gives 1.0625, travel 0.75 gives 1.8125, and any travel of 0.9375 or more
    /// stops at 2.
    /// </summary>
    private static Cuboidf GetNorthDrawerExtensionBox(int drawerIndex, float drawerTravel)
    {
        CuboidfWithId frontBox = NorthDrawerFrontBoxes[drawerIndex];
        float maxZ = Math.Min(2f, 1.0625f + drawerTravel);
        return new Cuboidf(frontBox.X1, frontBox.Y1, 1f, frontBox.X2, frontBox.Y2, maxZ);
    }

    /// <summary>
    /// Uses the texture sub id from the display entity behavior at pos when there is one, else the
    /// block's own color texture. An rndIndex below 0 asks for the average color rather than a
    /// random sample. OR-ing 0xFF000000 forces the top (alpha) byte to 0xFF. With neither source,
    /// it returns -1.
    /// </summary>
    private int GetSafeMapColor(ICoreClientAPI capi, BlockPos pos, int rndIndex)
    {
        BEBehaviorDisplay? displayBehavior = GetBEBehavior<BEBehaviorDisplay>(pos);
        if (displayBehavior != null)
        {
            int subId = displayBehavior.GetParticleColorTextureSubId();
            return rndIndex < 0 ? capi.BlockTextureAtlas.GetAverageColor(subId) | unchecked((int)0xFF000000) : capi.BlockTextureAtlas.GetRandomColor(subId, rndIndex) | unchecked((int)0xFF000000);
        }

        if (TextureSubIdForBlockColor >= 0)
        {
            return rndIndex < 0
                ? capi.BlockTextureAtlas.GetAverageColor(TextureSubIdForBlockColor) | unchecked((int)0xFF000000)
                : capi.BlockTextureAtlas.GetRandomColor(TextureSubIdForBlockColor, rndIndex) | unchecked((int)0xFF000000);
        }

        return -1;
    }

    /// <summary>
    /// Callers check StartsWith(prefix) first, so slicing past the prefix stays in range;
    /// int.TryParse fails on an empty suffix.
    /// </summary>
    private static bool TryParseSuffix(string value, string prefix, out int result)
        => int.TryParse(value[prefix.Length..], out result);

    /// <summary>
    /// The outcome of resolving a selection: a kind plus the index that applies to it, with the
    /// other index set to -1, and both set to -1 for None.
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

    private enum SelectionTargetKind
    {
        None,
        DrawerFront,
        Slot
    }
}
