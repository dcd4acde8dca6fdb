/*
 * Runs a wall-cabinet style multiblock with two hinged doors, a light switch and display slots,
 * all laid out in north-facing coordinates and rotated to the placed variant by one shared preset.
 * Each click or help request is sorted into a door, switch, display or no target. The sorting
 * first reads the selection box id, where the "cd" prefix marks door and switch boxes, and
 * otherwise rotates the hit point back into north space and tests it against the boxes. Door and
 * light toggles run on the server against BlockEntityCollectiblesDisplay, whose door and
 * accessibility state also decides which selection boxes exist. Display slot clicks go to
 * DisplayInteractionRouter, and calls on the other multiblock parts go to
 * MultiblockInteractionRouter or are shifted by their offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using AlteVik.Shared.Util;

namespace AlteVik.Features.Collectibles;

public sealed class BlockCollectiblesDisplay : BlockGeneric, IMultiBlockColSelBoxes, IMultiBlockInteract, IMultiBlockBlockBreaking
{
    /// <summary>
    /// Every rotation-dependent step uses this preset with Code.EndVariant(), both to rotate
    /// north-space boxes outward and to get the quarter-turn count used to rotate hit points back
    /// to north.
    /// </summary>
    private static readonly MultiblockRotationPreset MultiblockPreset = MultiblockRotationUtil.multi3X2;
    /// <summary>
    /// One north-space box from x -1 to 2, y 0 to 2, z 0 to 1 around the origin block: three blocks
    /// wide, two tall, one deep.
    /// </summary>
    private static readonly Cuboidf[] NorthCollisionBoxes = new[]
    {
        BlockBoxUtil.Box(-1f, 0f, 0f, 2f, 2f, 1f)
    };
    /// <summary>
    /// Door box ids are parsed by TryResolveBySelectionId, which maps the "right" suffix to index 1
    /// and anything else to 0. Closed boxes sit in the thin front slab at z 0.9375 to 0.999375;
    /// open boxes reach out to about z 2.5.
    /// </summary>
    private static readonly CuboidfWithId ClosedLeftDoorInteractionBox =
        BlockBoxUtil.BoxWithId("cddoor-left", -0.936875f, 0.124375f, 0.9375f, 0.561875f, 1.93625f, 0.999375f);
    private static readonly CuboidfWithId ClosedRightDoorInteractionBox =
        BlockBoxUtil.BoxWithId("cddoor-right", 0.5625f, 0.124375f, 0.9375f, 1.99875f, 1.93625f, 0.999375f);
    private static readonly CuboidfWithId OpenLeftDoorInteractionBox =
        BlockBoxUtil.BoxWithId("cddoor-left", -0.999375f, 0.124375f, 0.999375f, -0.9375f, 1.93625f, 2.49875f);
    private static readonly CuboidfWithId OpenRightDoorInteractionBox =
        BlockBoxUtil.BoxWithId("cddoor-right", 1.9375f, 0.124375f, 0.999375f, 1.999375f, 1.93625f, 2.43625f);
    /// <summary>
    /// Its id "cdswitch" routes by name, and the same box is used for point-containment tests on
    /// raw hit positions.
    /// </summary>
    private static readonly CuboidfWithId SwitchInteractionBox =
        BlockBoxUtil.BoxWithId("cdswitch", -1.015625f, 0.3125f, 0.71875f, -0.8125f, 0.6875f, 0.921875f);

    /// <summary>
    /// Filled only on the client in OnLoaded and left unset on the server, which is why the help
    /// method checks each array for null before using it.
    /// </summary>
    private WorldInteraction[] displayInteractions = null!;
    private WorldInteraction[] doorInteractions = null!;
    private WorldInteraction[] switchInteractions = null!;

    /// <summary>
    /// Index is the door number (0 left, 1 right) for Door, 0 for Switch, and -1 for None and
    /// Display.
    /// </summary>
    private readonly struct InteractionTarget
    {
        public InteractionTargetKind Kind { get; }
        public int Index { get; }

        private InteractionTarget(InteractionTargetKind kind, int index)
        {
            Kind = kind;
            Index = index;
        }

        public static InteractionTarget ForDoor(int index)
        {
            return new InteractionTarget(InteractionTargetKind.Door, index);
        }

        public static InteractionTarget ForSwitch()
        {
            return new InteractionTarget(InteractionTargetKind.Switch, 0);
        }

        public static readonly InteractionTarget None = new(InteractionTargetKind.None, -1);
        public static readonly InteractionTarget Display = new(InteractionTargetKind.Display, -1);
    }

    private enum InteractionTargetKind
    {
        None = 0,
        Display = 1,
        Door = 2,
        Switch = 3
    }

    /// <summary>
    /// PlacedPriorityInteract is set on both sides. The help arrays are client-only and cached
    /// through ObjectCacheUtil under domain-based keys, so every instance on one api shares them.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        string domain = ModAssetDomain.GetDomain(this);
        displayInteractions = StorageInteractionUtil.GetOrCreateSimpleAddTakeInteraction(api, this, "collectibles-display", null);
        doorInteractions = StorageInteractionUtil.GetOrCreateOpenCloseInteraction(api, this, "collectibles-door");
        switchInteractions = ObjectCacheUtil.GetOrCreate(api, domain + "-collectibles-light-interactions", () =>
        {
            return new WorldInteraction[]
            {
                new WorldInteraction
                {
                    ActionLangCode = domain + ":blockhelp-collectibles-lightswitch",
                    MouseButton = EnumMouseButton.Right
                }
            };
        });
    }

    /// <summary>
    /// Partial selection makes the engine hit-test the individual boxes, so SelectionBoxId can tell
    /// a door, the switch and display slots apart.
    /// </summary>
    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        return true;
    }

    /// <summary>
    /// Light comes from the block entity so the switch state can change emitted light. A null
    /// position or a missing or other entity falls back to the block's static value.
    /// </summary>
    public override byte[] GetLightHsv(IBlockAccessor blockAccessor, BlockPos pos, ItemStack? stack = null)
    {
        if (pos is not null &&
            blockAccessor.GetBlockEntity(pos) is BlockEntityCollectiblesDisplay blockEntity)
        {
            return blockEntity.GetLightHsv();
        }

        return base.GetLightHsv(blockAccessor, pos, stack);
    }

    /// <summary>
    /// The box set depends on the door states and on display accessibility, so what can be selected
    /// changes as doors open and close.
    /// </summary>
    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        Cuboidf[] visibleBoxes = GetVisibleSelectionBoxes(pos);
        return MultiblockPreset.GetSelectionBoxes(visibleBoxes, Code.EndVariant());
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return MultiblockPreset.GetCollisionBoxes(NorthCollisionBoxes, Code.EndVariant());
    }

    /// <summary>
    /// Checked in order door, switch, display. Each matching case puts its own entries before the
    /// base help, and display entries appear only while the block entity reports the display as
    /// accessible.
    /// </summary>
    public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
    {
        if (selection is null)
        {
            return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        InteractionTarget target = ResolveInteractionHelpTarget(selection);
        if (target.Kind == InteractionTargetKind.Door && doorInteractions is not null)
        {
            return doorInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        if (target.Kind == InteractionTargetKind.Switch && switchInteractions is not null)
        {
            return switchInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        if (target.Kind == InteractionTargetKind.Display && displayInteractions is not null)
        {
            if (world.BlockAccessor.GetBlockEntity(selection.Position) is BlockEntityCollectiblesDisplay blockEntity &&
                blockEntity.IsDisplayAccessible())
            {
                return displayInteractions.Append(base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
            }
        }

        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    /// <summary>
    /// Boxes are computed for pos plus offset and then shifted by the same offset, so they line up
    /// with the part at pos.
    /// </summary>
    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(GetCollisionBoxes(blockAccessor, pos.AddCopy(offset)), offset);
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(GetSelectionBoxes(blockAccessor, pos.AddCopy(offset)), offset);
    }

    public bool MBDoPartialSelection(IWorldAccessor world, BlockPos pos, Vec3i offset)
    {
        return true;
    }

    /// <summary>
    /// The interaction, pick, help, sound and breaking calls on other parts all go through
    /// MultiblockInteractionRouter, with the part's offset passed along.
    /// </summary>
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
    /// Colour and break calls move pos by offsetInv so the work happens at the position that offset
    /// points to.
    /// </summary>
    public int MBGetRandomColor(ICoreClientAPI capi, BlockPos pos, BlockFacing facing, int rndIndex, Vec3i offsetInv)
    {
        return GetColorWithoutTint(capi, pos.AddCopy(offsetInv));
    }

    public void MBOnBlockBroken(IWorldAccessor world, BlockPos pos, Vec3i offsetInv, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
        OnBlockBroken(world, pos.AddCopy(offsetInv), byPlayer, dropQuantityMultiplier);
    }

    public int MBGetColorWithoutTint(ICoreClientAPI capi, BlockPos pos, Vec3i offsetInv)
    {
        return GetColorWithoutTint(capi, pos.AddCopy(offsetInv));
    }

    public float MBOnGettingBroken(IPlayer player, BlockSelection blockSel, ItemSlot itemslot, float remainingResistance, float dt, int counter, Vec3i offsetInv)
    {
        return MultiblockInteractionRouter.OnGettingBroken(this, player, blockSel, itemslot, remainingResistance, dt, counter, offsetInv);
    }

    /// <summary>
    /// TryEnter fails when a break at this world and position is already running, which stops
    /// re-entrant or repeated breaking. The finally block releases the guard even if the base break
    /// throws.
    /// </summary>
    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer? byPlayer, float dropQuantityMultiplier = 1)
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
    /// A null selection returns false. With no block entity, the server spawns one, marks it dirty
    /// and fetches it again, while the client just claims the click with true and changes nothing.
    /// </summary>
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel is null)
        {
            return false;
        }

        BlockEntityCollectiblesDisplay? blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityCollectiblesDisplay;
        if (blockEntity is null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity(nameof(BlockEntityCollectiblesDisplay), blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
                blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityCollectiblesDisplay;
            }

            if (blockEntity is null)
            {
                return true;
            }
        }

        // For a door, only the server acts: it skips the toggle when CanCloseDoorNow returns false
        // for that index. The client returns true without changing state.
        InteractionTarget target = ResolveSelectionTarget(blockSel);
        if (target.Kind == InteractionTargetKind.Door)
        {
            if (api.Side == EnumAppSide.Server)
            {
                if (!blockEntity.CanCloseDoorNow(target.Index))
                {
                    return true;
                }

                blockEntity.ToggleDoor(target.Index);
            }

            return true;
        }

        // A switch target that came from the box id alone is still rejected unless the rotated hit
        // point lies inside the switch box. A null HitPosition also counts as a miss.
        if (target.Kind == InteractionTargetKind.Switch)
        {
            if (!IsHitInsideSwitchBox(blockSel))
            {
                return true;
            }

            if (api.Side == EnumAppSide.Server)
            {
                blockEntity.ToggleLightSwitch();
            }

            return true;
        }

        // Display handling runs only while the display is accessible. Any click that no branch
        // handles still returns true.
        if (blockEntity.IsDisplayAccessible() && TryHandleDisplayInteraction(world, byPlayer, blockSel, out bool handledResult))
        {
            return handledResult;
        }

        return true;
    }

    /// <summary>
    /// Only the server reacts. It asks the block entity to reapply its light state if the light is
    /// on, after any neighbour change.
    /// </summary>
    public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
    {
        base.OnNeighbourBlockChange(world, pos, neibpos);

        if (world.Side != EnumAppSide.Server)
        {
            return;
        }

        if (world.BlockAccessor.GetBlockEntity(pos) is not BlockEntityCollectiblesDisplay blockEntity)
        {
            return;
        }

        blockEntity.ReapplyLightStateIfLit();
    }

    /// <summary>
    /// ResolveDisplayInteractionSelectionId is passed as the resolver, so door and switch ids never
    /// reach the display router.
    /// </summary>
    private bool TryHandleDisplayInteraction(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, out bool handledResult)
    {
        return DisplayInteractionRouter.TryHandleDisplayInteraction(
            api,
            world,
            byPlayer,
            blockSel,
            ResolveDisplayInteractionSelectionId,
            out handledResult,
            false);
    }

    /// <summary>
    /// Falls back to Display when no door or switch matches but the selection still resolves to a
    /// display slot id.
    /// </summary>
    private InteractionTarget ResolveInteractionHelpTarget(BlockSelection blockSel)
    {
        InteractionTarget selectionTarget = ResolveSelectionTarget(blockSel);
        if (selectionTarget.Kind != InteractionTargetKind.None)
        {
            return selectionTarget;
        }

        if (string.IsNullOrWhiteSpace(ResolveDisplayInteractionSelectionId(blockSel)))
        {
            return InteractionTarget.None;
        }

        return InteractionTarget.Display;
    }

    /// <summary>
    /// Box ids are tried first. If the id says switch but the rotated hit lies in a door's current
    /// box, the door wins. Without a usable id, the hit is rotated by the variant's quarter turns,
    /// tested against doors and then the switch, and otherwise gives None.
    /// </summary>
    private InteractionTarget ResolveSelectionTarget(BlockSelection blockSel)
    {
        if (TryResolveBySelectionId(blockSel.SelectionBoxId, out InteractionTarget byId))
        {
            if (byId.Kind == InteractionTargetKind.Switch && blockSel.HitPosition is not null)
            {
                int quarterTurns = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
                Vec3d northSpaceHit = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, quarterTurns);

                InteractionTarget doorTarget = ResolveDoorTargetByHit(blockSel.Position, northSpaceHit);
                if (doorTarget.Kind == InteractionTargetKind.Door)
                {
                    return doorTarget;
                }
            }

            return byId;
        }

        if (blockSel.HitPosition is null)
        {
            return InteractionTarget.None;
        }

        int resolvedQuarterTurns = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
        Vec3d hitNorthSpace = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, resolvedQuarterTurns);

        InteractionTarget fallbackDoorTarget = ResolveDoorTargetByHit(blockSel.Position, hitNorthSpace);
        if (fallbackDoorTarget.Kind == InteractionTargetKind.Door)
        {
            return fallbackDoorTarget;
        }

        if (BlockBoxUtil.Contains(SwitchInteractionBox, hitNorthSpace))
        {
            return InteractionTarget.ForSwitch();
        }

        return InteractionTarget.None;
    }

    /// <summary>
    /// Tests the left box, then the right, from the current open or closed set. The first box
    /// containing the point decides, through its id.
    /// </summary>
    private InteractionTarget ResolveDoorTargetByHit(BlockPos pos, Vec3d northSpaceHit)
    {
        foreach (var clone in GetDoorBoxes(pos))
        {
            if (BlockBoxUtil.Contains(clone, northSpaceHit) &&
                TryResolveBySelectionId(clone.Id, out InteractionTarget target))
            {
                return target;
            }
        }

        return InteractionTarget.None;
    }

    /// <summary>
    /// Ids starting with "cd" belong to doors or the switch and give null. Any other non-blank id
    /// is returned as is. With no id, the rotated hit is tested against the display boxes in order,
    /// whatever the accessibility state.
    /// </summary>
    private string? ResolveDisplayInteractionSelectionId(BlockSelection blockSel)
    {
        if (!string.IsNullOrWhiteSpace(blockSel.SelectionBoxId))
        {
            if (blockSel.SelectionBoxId.StartsWith("cd", StringComparison.Ordinal))
            {
                return null;
            }

            return blockSel.SelectionBoxId;
        }

        if (blockSel.HitPosition is null)
        {
            return null;
        }

        int quarterTurns = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
        Vec3d northSpaceHit = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, quarterTurns);
        foreach (var clone in GetDisplaySelectionBoxes(blockSel.Position))
        {
            if (BlockBoxUtil.Contains(clone, northSpaceHit))
            {
                return clone.Id;
            }
        }

        return null;
    }

    /// <summary>
    /// Combines the door boxes for the current door state with the switch box.
    /// </summary>
    private CuboidfWithId[] GetInteractionBoxes(BlockPos pos)
    {
        var boxes = new List<CuboidfWithId>();
        boxes.AddRange(GetDoorBoxes(pos));
        boxes.Add(BlockBoxUtil.CloneBox(SwitchInteractionBox));
        return boxes.ToArray();
    }

    /// <summary>
    /// Both doors count as closed when there is no api, world or matching block entity. Index 0 is
    /// read as the left door and 1 as the right, matching TryResolveBySelectionId.
    /// </summary>
    private CuboidfWithId[] GetDoorBoxes(BlockPos pos)
    {
        bool leftOpen = false;
        bool rightOpen = false;
        if (api?.World?.BlockAccessor?.GetBlockEntity(pos) is BlockEntityCollectiblesDisplay blockEntity)
        {
            leftOpen = blockEntity.IsDoorOpen(0);
            rightOpen = blockEntity.IsDoorOpen(1);
        }

        CuboidfWithId leftDoor = leftOpen
            ? BlockBoxUtil.CloneBox(OpenLeftDoorInteractionBox)
            : BlockBoxUtil.CloneBox(ClosedLeftDoorInteractionBox);
        CuboidfWithId rightDoor = rightOpen
            ? BlockBoxUtil.CloneBox(OpenRightDoorInteractionBox)
            : BlockBoxUtil.CloneBox(ClosedRightDoorInteractionBox);
        return new[] { leftDoor, rightDoor };
    }

    /// <summary>
    /// Door and switch boxes are always present. Display slot boxes are added only while the block
    /// entity reports the display as accessible, so a blocked display exposes no slot boxes.
    /// </summary>
    private Cuboidf[] GetVisibleSelectionBoxes(BlockPos pos)
    {
        var boxes = new List<Cuboidf>();
        boxes.AddRange(GetDoorBoxes(pos));
        boxes.Add(BlockBoxUtil.CloneBox(SwitchInteractionBox));

        if (api?.World?.BlockAccessor?.GetBlockEntity(pos) is BlockEntityCollectiblesDisplay blockEntity &&
            blockEntity.IsDisplayAccessible())
        {
            boxes.AddRange(GetDisplaySelectionBoxes(pos));
        }

        return boxes.ToArray();
    }

    /// <summary>
    /// Reads the boxes from BlockBehaviorDisplay and keeps only entries of type CuboidfWithId with
    /// a non-blank id, because the id is what routes a slot interaction. It returns an empty array
    /// when the behaviour or its box list is missing.
    /// </summary>
    private CuboidfWithId[] GetDisplaySelectionBoxes(BlockPos pos)
    {
        BlockBehaviorDisplay? displayBehavior = GetBehavior<BlockBehaviorDisplay>();
        if (displayBehavior?.SelectionBoxes is null)
        {
            return Array.Empty<CuboidfWithId>();
        }

        List<CuboidfWithId> boxes = new List<CuboidfWithId>();

        foreach (Cuboidf entry in displayBehavior.SelectionBoxes)
        {
            if (entry is not CuboidfWithId withId || string.IsNullOrWhiteSpace(withId.Id))
            {
                continue;
            }

            boxes.Add(BlockBoxUtil.CloneBox(withId));
        }

        return boxes.ToArray();
    }

    /// <summary>
    /// Examples: "cddoor-right" gives Door 1, "cddoor-left" gives Door 0, "cdswitch" gives Switch,
    /// and "cdfoo" or "slot0" give false with target None. Any "cddoor-" id not ending in "right"
    /// maps to door 0.
    /// </summary>
    private static bool TryResolveBySelectionId(string? selectionId, out InteractionTarget target)
    {
        target = InteractionTarget.None;

        if (string.IsNullOrWhiteSpace(selectionId) || !selectionId.StartsWith("cd", StringComparison.Ordinal))
        {
            return false;
        }

        if (selectionId.StartsWith("cddoor-", StringComparison.Ordinal))
        {
            target = selectionId.EndsWith("right", StringComparison.Ordinal)
                ? InteractionTarget.ForDoor(1)
                : InteractionTarget.ForDoor(0);
            return true;
        }

        if (selectionId.Equals("cdswitch", StringComparison.Ordinal))
        {
            target = InteractionTarget.ForSwitch();
            return true;
        }

        return false;
    }

    /// <summary>
    /// The hit is rotated back into north space so it can be checked against the fixed north-space
    /// switch box, whatever the facing.
    /// </summary>
    private bool IsHitInsideSwitchBox(BlockSelection blockSel)
    {
        if (blockSel.HitPosition is null)
        {
            return false;
        }

        int quarterTurns = MultiblockPreset.GetQuarterTurnsClockwise(Code.EndVariant());
        Vec3d northSpaceHit = BlockBoxUtil.RotatePointToNorth(blockSel.HitPosition, quarterTurns);
        return BlockBoxUtil.Contains(SwitchInteractionBox, northSpaceHit);
    }
}
