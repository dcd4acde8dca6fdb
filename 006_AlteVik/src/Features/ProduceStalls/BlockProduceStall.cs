/*
 * Defines a stall block with two or three produce compartments, each paired with a label area, and
 * decides what a click on the stall does. The compartment count comes from the block code: codes
 * starting with "producestall3" get three, all others two. Selection boxes start from a
 * north-facing layout kept in static working arrays. That layout is rotated to the block's facing
 * variant and shifted by a per-face offset. The debug setters replace these arrays process-wide,
 * so every stall picks up the change on its next box query. Clicks go either to label drawing with
 * a pigment tool or to add/take through the shared storage helper, with the block entity doing the
 * inventory work.
 */
using System.Collections.Generic;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace AlteVik.Features.ProduceStalls;

/// <summary>
/// Implements IMultiBlockColSelBoxes so that each multiblock part reports the stall's full
/// collision and selection layout, shifted by that part's offset.
/// </summary>
public sealed class BlockProduceStall : Block, IMultiBlockColSelBoxes
{
    private const int Stall2SlotCount = 2;
    private const int Stall3SlotCount = 3;
    /// <summary>
    /// Shift added to two-slot selection boxes for the north and east facings before they are
    /// rotated.
    /// </summary>
    private const float Stall2NorthEastShiftX = 0.5f;

    /// <summary>
    /// Built only on the client in OnLoaded; it stays null on the server, so help lookups fall back
    /// to the base help.
    /// </summary>
    private WorldInteraction[]? interactions;
    private WorldInteraction[]? labelInteractions;
    private static readonly MultiblockRotationPreset Stall3MultiblockPreset = MultiblockRotationUtil.multi3X1;
    /// <summary>
    /// Box order matters: the first slotCount boxes are compartments and the next slotCount boxes
    /// are their labels, which is what ResolveSlotIndex and ResolveLabelSlotIndex depend on. X runs
    /// past 1.0 because the two-slot stall spans the origin block and the block to its +X side.
    /// </summary>
    private static readonly Cuboidf[] Stall2NorthBoxesDefault =
    [
        BlockBoxUtil.Box(0.151f, 0.379f, 0.184f, 0.84375f, 0.695f, 0.857f),
        BlockBoxUtil.Box(0.939f, 0.406f, 0.135f, 1.625f, 0.668f, 0.857f),
        BlockBoxUtil.Box(0.184f, 0.222f, 0.890f, 0.808f, 0.471f, 0.956f),
        BlockBoxUtil.Box(1.005f, 0.222f, 0.890f, 1.629f, 0.471f, 0.956f)
    ];

    /// <summary>
    /// Same ordering with three compartments followed by three labels; X runs from about -0.64 to
    /// 1.63, covering the blocks on both sides of the origin.
    /// </summary>
    private static readonly Cuboidf[] Stall3NorthBoxesDefault =
    [
        BlockBoxUtil.Box(-0.637f, 0.300f, 0.151f, 0.053f, 0.695f, 0.857f),
        BlockBoxUtil.Box(0.151f, 0.340f, 0.167f, 0.84875f, 0.721f, 0.857f),
        BlockBoxUtil.Box(0.939f, 0.353f, 0.167f, 1.634f, 0.708f, 0.857f),
        BlockBoxUtil.Box(-0.621f, 0.235f, 0.939f, 0.003f, 0.484f, 0.956f),
        BlockBoxUtil.Box(0.184f, 0.235f, 0.939f, 0.808f, 0.484f, 0.956f),
        BlockBoxUtil.Box(1.005f, 0.235f, 0.939f, 1.629f, 0.484f, 0.956f)
    ];

    /// <summary>
    /// Indexed by FaceToIndex: north 0, east 1, south 2, west 3.
    /// </summary>
    private static readonly Vec3f[] Stall2BlockOffsetsByFaceDefault =
    [
        new(-0.385f, 0.000f, -0.032f),
        new(0.030f, 0.000f, -0.400f),
        new(-0.105f, 0.000f, 0.032f),
        new(-0.035f, 0.000f, -0.115f)
    ];

    private static readonly Vec3f[] Stall3BlockOffsetsByFaceDefault =
    [
        new(-0.005f, 0.000f, -0.030f),
        new(0.035f, 0.000f, 0.000f),
        new(0.000f, 0.000f, 0.035f),
        new(-0.030f, 0.000f, 0.000f)
    ];

    /// <summary>
    /// Working copies read by every box query; they are cloned so the defaults stay intact for
    /// reset. The box arrays are replaced wholesale by the setters, while the offset arrays are
    /// edited in place.
    /// </summary>
    private static Cuboidf[] stall2NorthBoxesDebug = CloneBoxes(Stall2NorthBoxesDefault);
    private static Cuboidf[] stall3NorthBoxesDebug = CloneBoxes(Stall3NorthBoxesDefault);
    private static readonly Vec3f[] stall2BlockOffsetsByFaceDebug = CloneOffsets(Stall2BlockOffsetsByFaceDefault);
    private static readonly Vec3f[] stall3BlockOffsetsByFaceDebug = CloneOffsets(Stall3BlockOffsetsByFaceDefault);

    /// <summary>
    /// Solid footprint two blocks wide, from the origin toward +X, for the north facing; the debug
    /// boxes and offsets do not affect it.
    /// </summary>
    private static readonly Cuboidf[] Stall2NorthCollisionBoxes =
    [
        BlockBoxUtil.Box(
            0.0f,
            0.0f,
            0.0f,
            GlobalConstants.BlockSize * 2.0f,
            GlobalConstants.BlockSize,
            GlobalConstants.BlockSize)
    ];

    /// <summary>
    /// Three blocks wide, from -1 to +2 in X, centred on the origin block.
    /// </summary>
    private static readonly Cuboidf[] Stall3NorthCollisionBoxes =
    [
        BlockBoxUtil.Box(
            -GlobalConstants.BlockSize,
            0.0f,
            0.0f,
            GlobalConstants.BlockSize * 2.0f,
            GlobalConstants.BlockSize,
            GlobalConstants.BlockSize)
    ];

    /// <summary>
    /// Rotated once at type load by 1, 2 and 3 steps for east, south and west, so collision queries
    /// allocate nothing.
    /// </summary>
    private static readonly Cuboidf[] Stall2EastCollisionBoxes = BlockBoxUtil.RotateBoxes(Stall2NorthCollisionBoxes, 1);
    private static readonly Cuboidf[] Stall2SouthCollisionBoxes = BlockBoxUtil.RotateBoxes(Stall2NorthCollisionBoxes, 2);
    private static readonly Cuboidf[] Stall2WestCollisionBoxes = BlockBoxUtil.RotateBoxes(Stall2NorthCollisionBoxes, 3);

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        // Runs on both sides, before the client-only early return, so the block entity's shared
        // API is set up on the server too.
        BlockEntityProduceStall.PrimeSharedApi(api);
        PlacedPriorityInteract = true;

        if (api.Side != EnumAppSide.Client)
        {
            return;
        }

        var domain = AlteVik.Shared.Util.ModAssetDomain.GetDomain(this);
        var previewStacks = BuildAcceptedPreviewStacks(api);
        var pigmentPreviewStacks = BuildPigmentPreviewStacks(api);

        interactions = AlteVik.Shared.Util.StorageInteractionUtil.GetOrCreateAddTakeInteractions(
            api,
            this,
            "producestall",
            previewStacks,
            AlteVik.Shared.Util.StorageInteractionHelpKinds.AddAndTake);

        // Cached under a key built from the domain, so every stall variant on this client shares
        // one label-help array.
        labelInteractions = ObjectCacheUtil.GetOrCreate(
            api,
            $"{domain}-producestall-label-interactions",
            () => new[]
            {
                new WorldInteraction
                {
                    ActionLangCode = $"{domain}:blockhelp-producestall-drawlabel",
                    MouseButton = EnumMouseButton.Right,
                    Itemstacks = pigmentPreviewStacks
                }
            });
    }

    public override WorldInteraction[] GetPlacedBlockInteractionHelp(
        IWorldAccessor world,
        BlockSelection selection,
        IPlayer forPlayer)
    {
        // Label boxes are checked before compartments, so a hit that could match both shows only
        // the label help.
        if (selection != null && ResolveLabelSlotIndex(selection) >= 0)
        {
            return labelInteractions ?? base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
        }

        if (selection != null && ResolveSlotIndex(selection) >= 0)
        {
            if (interactions == null)
            {
                return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
            }

            // Add/take help comes first, with the base block help appended after it.
            return ArrayExtensions.Append(interactions, base.GetPlacedBlockInteractionHelp(world, selection, forPlayer));
        }

        return base.GetPlacedBlockInteractionHelp(world, selection, forPlayer);
    }

    public override bool DoPartialSelection(IWorldAccessor world, BlockPos pos)
    {
        // Lets the engine report which individual selection box was hit, which both slot resolvers
        // read through SelectionBoxIndex.
        return true;
    }

    public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetBoxesForFacing();
    }

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        return GetCollisionBoxesForFacing();
    }

    public Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        // Offsetting by the part position lines the stall's layout up with the origin block when
        // the query comes from a neighbouring part.
        return BlockBoxUtil.OffsetBoxes(GetCollisionBoxesForFacing(), offset);
    }

    public Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset)
    {
        return BlockBoxUtil.OffsetBoxes(GetBoxesForFacing(), offset);
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer player, BlockSelection blockSel)
    {
        if (blockSel == null)
        {
            return false;
        }

        // With no block entity, the server spawns one and marks it dirty, and the click is
        // consumed on both sides, so the player has to click again to interact.
        var be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityProduceStall;

        if (be == null)
        {
            if (api.Side == EnumAppSide.Server)
            {
                world.BlockAccessor.SpawnBlockEntity("BlockEntityProduceStall", blockSel.Position);
                world.BlockAccessor.MarkBlockEntityDirty(blockSel.Position);
            }

            return true;
        }

        var slot = player.InventoryManager?.ActiveHotbarSlot;

        // A held item with a pigment colour attribute switches the click to label drawing, even
        // when it would fit in a compartment.
        if (IsPigmentDrawTool(slot?.Itemstack))
        {
            var labelSlotIndex = ResolveLabelSlotIndex(blockSel);

            // A labelSlotIndex of -1, or one past the compartment count, consumes the click
            // without doing anything.
            if (labelSlotIndex < 0 || labelSlotIndex >= GetStallSlotCount(this))
            {
                return true;
            }

            // The client only warns about an empty compartment and stops; the label itself is
            // drawn only on the server.
            if (api.Side != EnumAppSide.Server)
            {
                if (be.IsCompartmentEmpty(labelSlotIndex))
                {
                    (api as ICoreClientAPI)?.TriggerIngameError(
                        this,
                        "producestall-emptylabel",
                        Lang.Get(AlteVik.Shared.Util.ModAssetDomain.GetLangCode(this, "ingameerror-producestall-emptyforlabel")));
                }

                return true;
            }

            if (slot?.Itemstack != null)
            {
                be.TryDrawSlotLabel(player, blockSel, labelSlotIndex, slot.Itemstack);
            }

            return true;
        }

        var slotIndex = ResolveSlotIndex(blockSel);

        // This range check also rejects hit-test results that landed on a label box, whose index
        // is slotCount or higher.
        if (slotIndex < 0 || slotIndex >= GetStallSlotCount(this))
        {
            return true;
        }

        // The callbacks capture slotIndex, so the helper's add, take and size queries all target
        // the compartment chosen by this click.
        return AlteVik.Shared.Util.StorageInteractionUtil.HandleAddTake(
            api,
            this,
            player,
            slot,
            stack => be.CanAcceptIntoStall(stack, slotIndex),
            (slot, quantity) => be.TryPut(slot, slotIndex, quantity),
            quantity => be.TryTake(player, slotIndex, quantity),
            () => be.GetTakeStackSize(slotIndex));
    }


    internal static int GetStallSlotCount(Block? block)
    {
        // A null block or code counts as a two-slot stall.
        return IsThreeSlotStallCode(block?.Code?.Path) ? Stall3SlotCount : Stall2SlotCount;
    }

    internal static Cuboidf[] GetNorthBoxesForBlock(Block? block)
    {
        // Returns the live working array, not a copy, so changing its boxes changes the layout for
        // every stall of that size.
        return GetCurrentNorthBoxes(IsThreeSlotStallCode(block?.Code?.Path));
    }

    internal static Vec3f GetNorthBlockOffsetForDebug(bool threeSlots)
    {
        return GetBlockOffsetForDebug(threeSlots, "north");
    }

    internal static Vec3f GetDefaultNorthBlockOffsetForDebug(bool threeSlots)
    {
        return GetDefaultBlockOffsetForDebug(threeSlots, "north");
    }

    internal static void SetNorthBlockOffsetFromDebug(bool threeSlots, Vec3f offset)
    {
        SetBlockOffsetFromDebug(threeSlots, "north", offset);
    }

    internal static void ResetNorthBlockOffsetDebug(bool threeSlots)
    {
        ResetBlockOffsetDebug(threeSlots, "north");
    }

    internal static Vec3f GetBlockOffsetForDebug(bool threeSlots, string facing)
    {
        // Cloned so callers cannot change the stored offset by editing the returned vector.
        return GetCurrentBlockOffsetForFace(threeSlots, facing).Clone();
    }

    internal static Vec3f GetDefaultBlockOffsetForDebug(bool threeSlots, string facing)
    {
        var offsets = threeSlots ? Stall3BlockOffsetsByFaceDefault : Stall2BlockOffsetsByFaceDefault;
        var value = offsets[FaceToIndex(facing)];
        return new Vec3f(value.X, value.Y, value.Z);
    }

    internal static void SetBlockOffsetFromDebug(bool threeSlots, string facing, Vec3f offset)
    {
        var offsets = threeSlots ? stall3BlockOffsetsByFaceDebug : stall2BlockOffsetsByFaceDebug;
        // Copies the components into a new vector so later edits to the caller's vector do not
        // leak in. A facing string that is not recognised writes the north entry.
        offsets[FaceToIndex(facing)] = new Vec3f(offset.X, offset.Y, offset.Z);
    }

    internal static void ResetBlockOffsetDebug(bool threeSlots, string facing)
    {
        SetBlockOffsetFromDebug(threeSlots, facing, GetDefaultBlockOffsetForDebug(threeSlots, facing));
    }

    internal static Vec3f GetFacingBlockOffsetForBlock(Block? block)
    {
        var threeSlots = IsThreeSlotStallCode(block?.Code?.Path);
        // The last variant of the block code is taken as the facing; a null code falls back to
        // north.
        var facing = block?.Code?.EndVariant() ?? "north";

        return GetCurrentBlockOffsetForFace(threeSlots, facing).Clone();
    }

    internal static Cuboidf[] GetNorthBoxesForDebug(bool threeSlots)
    {
        return CloneBoxes(GetCurrentNorthBoxes(threeSlots));
    }

    internal static Cuboidf[] GetDefaultNorthBoxesForDebug(bool threeSlots)
    {
        return CloneBoxes(threeSlots ? Stall3NorthBoxesDefault : Stall2NorthBoxesDefault);
    }

    internal static void SetNorthBoxesFromDebug(bool threeSlots, Cuboidf[] boxes)
    {
        // A null or empty array restores the default layout instead of leaving the stall with no
        // selection boxes.
        var valueToUse = boxes == null || boxes.Length == 0 ? GetDefaultNorthBoxesForDebug(threeSlots) : CloneBoxes(boxes);

        if (threeSlots)
        {
            stall3NorthBoxesDebug = valueToUse;
        }
        else
        {
            stall2NorthBoxesDebug = valueToUse;
        }
    }

    internal static void ResetNorthBoxesDebug(bool threeSlots)
    {
        if (threeSlots)
        {
            stall3NorthBoxesDebug = CloneBoxes(Stall3NorthBoxesDefault);
            return;
        }

        stall2NorthBoxesDebug = CloneBoxes(Stall2NorthBoxesDefault);
    }

    private static bool IsThreeSlotStallCode(string? path)
    {
        // Case-insensitive prefix check; a null or blank path means two slots.
        return !string.IsNullOrWhiteSpace(path) &&
               path.StartsWith("producestall3", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Trusts SelectionBoxIndex when it names a compartment. Otherwise it tests the hit position
    /// against all boxes in order and returns the first one containing it, which may be a label
    /// box; callers reject that by range. Example: on a two-slot stall, a SelectionBoxIndex of 3
    /// fails the first check and falls through to the hit test.
    /// </summary>
    private int ResolveSlotIndex(BlockSelection blockSel)
    {
        var slotCount = GetStallSlotCount(this);
        if (blockSel.SelectionBoxIndex >= 0 && blockSel.SelectionBoxIndex < slotCount)
        {
            return blockSel.SelectionBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        var boxes = GetBoxesForFacing();
        var x = (float)blockSel.HitPosition.X;
        var y = (float)blockSel.HitPosition.Y;
        var z = (float)blockSel.HitPosition.Z;

        for (var i = 0; i < boxes.Length; i++)
        {
            var box = boxes[i];
            if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Label boxes sit at indices slotCount up to 2*slotCount-1 and are mapped back to compartment
    /// numbers. Example: on a three-slot stall, SelectionBoxIndex 4 gives 4 - 3 = label 1.
    /// </summary>
    private int ResolveLabelSlotIndex(BlockSelection blockSel)
    {
        var slotCount = GetStallSlotCount(this);
        var firstLabelBoxIndex = slotCount;
        var lastLabelBoxIndexExclusive = firstLabelBoxIndex + slotCount;

        if (blockSel.SelectionBoxIndex >= firstLabelBoxIndex && blockSel.SelectionBoxIndex < lastLabelBoxIndexExclusive)
        {
            return blockSel.SelectionBoxIndex - firstLabelBoxIndex;
        }

        if (blockSel.HitPosition == null)
        {
            return -1;
        }

        var boxes = GetBoxesForFacing();
        var x = (float)blockSel.HitPosition.X;
        var y = (float)blockSel.HitPosition.Y;
        var z = (float)blockSel.HitPosition.Z;
        // Caps the scan at the real box count, so a debug layout with fewer boxes finds no label
        // instead of indexing past the array.
        var max = System.Math.Min(lastLabelBoxIndexExclusive, boxes.Length);

        for (var i = firstLabelBoxIndex; i < max; i++)
        {
            var box = boxes[i];
            if (x >= box.X1 && x <= box.X2 && y >= box.Y1 && y <= box.Y2 && z >= box.Z1 && z <= box.Z2)
            {
                return i - firstLabelBoxIndex;
            }
        }

        return -1;
    }

    /// <summary>
    /// Takes the current north layout, shifts two-slot north and east layouts by 0.5 in X, rotates
    /// by facing (three-slot through the 3x1 preset), then adds the per-face offset. Example: a
    /// two-slot east stall gets +0.5 in X and one rotation step, then its east offset of (0.030, 0,
    /// -0.400).
    /// </summary>
    private Cuboidf[] GetBoxesForFacing()
    {
        var threeSlots = IsThreeSlotStallCode(Code?.Path);
        var current = GetCurrentNorthBoxes(threeSlots);
        var facing = Code?.EndVariant() ?? "north";
        // True only for two-slot stalls facing north or east.
        var threeSlotNeedsNormalizedNorthEastLanding = !threeSlots && ShouldApplyStall2NorthEastShift(facing);

        Cuboidf[] rotated;
        if (threeSlots)
        {
            rotated = Stall3MultiblockPreset.GetSelectionBoxes(current, facing);
        }
        else
        {
            rotated = facing switch
            {
                "east" => BlockBoxUtil.RotateBoxes(threeSlotNeedsNormalizedNorthEastLanding ? BlockBoxUtil.OffsetBoxes(current, Stall2NorthEastShiftX, 0.0f, 0.0f) : current, 1),
                "south" => BlockBoxUtil.RotateBoxes(current, 2),
                "west" => BlockBoxUtil.RotateBoxes(current, 3),
                _ => threeSlotNeedsNormalizedNorthEastLanding ? BlockBoxUtil.OffsetBoxes(current, Stall2NorthEastShiftX, 0.0f, 0.0f) : current
            };
        }

        var offset = GetFacingBlockOffsetForBlock(this);
        // A negligible offset returns the rotated array directly and skips building another one.
        if (IsZero(offset))
        {
            return rotated;
        }

        return BlockBoxUtil.OffsetBoxes(rotated, offset.X, offset.Y, offset.Z);
    }


    private Cuboidf[] GetCollisionBoxesForFacing()
    {
        var threeSlots = IsThreeSlotStallCode(Code?.Path);
        var facing = Code?.EndVariant() ?? "north";

        if (threeSlots)
        {
            // The three-slot collision footprint is rotated through the same preset used for its
            // selection boxes.
            return Stall3MultiblockPreset.GetCollisionBoxes(Stall3NorthCollisionBoxes, facing);
        }

        return facing switch
        {
            "east" => Stall2EastCollisionBoxes,
            "south" => Stall2SouthCollisionBoxes,
            "west" => Stall2WestCollisionBoxes,
            _ => Stall2NorthCollisionBoxes
        };
    }

    /// <summary>
    /// Scans every collectible in registry order and keeps the first 40 that the stall accepts; the
    /// list only feeds the help preview.
    /// </summary>
    private static ItemStack[] BuildAcceptedPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();

        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? candidate = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (candidate != null && FitsProduceForStall(api.World, candidate))
            {
                stacks.Add(candidate);
                // The cap keeps the hover help short and stops the scan early.
                if (stacks.Count >= 40)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    private static ItemStack[] BuildPigmentPreviewStacks(ICoreAPI api)
    {
        var stacks = new List<ItemStack>();

        foreach (var collectible in api.World.Collectibles)
        {
            ItemStack? candidate = collectible switch
            {
                Item item => new ItemStack(item),
                Block block => new ItemStack(block),
                _ => null
            };

            if (candidate != null && IsPigmentDrawTool(candidate))
            {
                stacks.Add(candidate);
                // At most 12 pigment items are listed in the label help.
                if (stacks.Count >= 12)
                {
                    break;
                }
            }
        }

        return stacks.ToArray();
    }

    internal static bool FitsProduceForStall(IWorldAccessor world, ItemStack stack)
    {
        // An auto-pile profile accepts the stack without checking the rack-basket and bin rules.
        if (BlockEntityProduceStall.HasAutoPileProfile(stack))
        {
            return true;
        }

        return ProduceStorageRules.FitsProduceRackBasket(world, stack) ||
               ProduceStorageRules.FitsProduceBin(world, stack);
    }

    private static bool IsPigmentDrawTool(ItemStack? stack)
    {
        if (stack == null)
        {
            return false;
        }

        // Only the presence of the pigment colour attribute counts; its value is not checked.
        return stack.ItemAttributes?["pigment"]["color"].Exists == true;
    }

    internal static bool ShouldApplyStall2NorthEastShift(string facing)
    {
        // Shared with code outside this class so the same two-slot shift can be applied
        // consistently.
        return facing == "north" || facing == "east";
    }

    internal static float GetStall2NorthEastShiftX()
    {
        return Stall2NorthEastShiftX;
    }

    private static Cuboidf[] GetCurrentNorthBoxes(bool threeSlots)
    {
        return threeSlots ? stall3NorthBoxesDebug : stall2NorthBoxesDebug;
    }

    private static Vec3f GetCurrentBlockOffsetForFace(bool threeSlots, string facing)
    {
        var offsets = threeSlots ? stall3BlockOffsetsByFaceDebug : stall2BlockOffsetsByFaceDebug;
        return offsets[FaceToIndex(facing)];
    }

    private static int FaceToIndex(string facing)
    {
        // Any facing string that is not recognised, including null, maps to north.
        return facing switch
        {
            "east" => 1,
            "south" => 2,
            "west" => 3,
            _ => 0
        };
    }

    private static Vec3f[] CreateZeroFaceOffsets()
    {
        return
        [
            new(0.0f, 0.0f, 0.0f),
            new(0.0f, 0.0f, 0.0f),
            new(0.0f, 0.0f, 0.0f),
            new(0.0f, 0.0f, 0.0f)
        ];
    }

    /// <summary>
    /// Deep copy, so editing the working offsets never touches the defaults.
    /// </summary>
    private static Vec3f[] CloneOffsets(Vec3f[] source)
    {
        var cloned = new Vec3f[source.Length];
        for (var i = 0; i < source.Length; i++)
        {
            var value = source[i];
            cloned[i] = new Vec3f(value.X, value.Y, value.Z);
        }

        return cloned;
    }

    private static bool IsZero(Vec3f value)
    {
        // Treats components under 0.0001 in magnitude as zero, which absorbs tiny float noise left
        // by debug edits.
        return System.Math.Abs(value.X) < 0.0001f &&
               System.Math.Abs(value.Y) < 0.0001f &&
               System.Math.Abs(value.Z) < 0.0001f;
    }

    /// <summary>
    /// Clones each box so the defaults and the working arrays never share Cuboidf instances.
    /// </summary>
    private static Cuboidf[] CloneBoxes(Cuboidf[] source)
    {
        var clone = new Cuboidf[source.Length];
        for (var i = 0; i < source.Length; i++)
        {
            clone[i] = source[i].Clone();
        }

        return clone;
    }
}
