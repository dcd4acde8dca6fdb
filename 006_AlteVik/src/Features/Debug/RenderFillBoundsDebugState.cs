/*
 * Holds client-side debug poses for the render fill regions of several storage blocks. A pose is a
 * box, a surface pitch and three rotations, stored per target and slot. TryCreateLookedTarget
 * turns the player's block selection into a RenderFillBoundsTarget: it tries the block itself,
 * then its multiblock controller, then a scan of nearby block entities. GetPose returns a stored
 * override or falls back to a default built per kind. SetPose, ResetSlot and ResetTarget edit the
 * static Overrides map, which is shared by every caller in the process, and powder jar edits are
 * also mirrored into PowderJarFillDebugState. Export prints the current pose next to its default
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteVik.Features.BakeryDisplayLadder;
using AlteVik.Features.ClaymakersBench;
using AlteVik.Features.MushroomBaskets;
using AlteVik.Features.PowderJar;
using AlteVik.Features.ProduceBin;
using AlteVik.Features.ProduceStalls;
using AlteVik.Features.VeggieBasketRack;
using AlteVik.Shared.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace AlteVik.Features.Debug;

/// <summary>
/// Describes one editable group of fill regions; Key selects the override bucket and SlotCount
/// bounds every slot index passed to the state methods.
/// </summary>
internal sealed class RenderFillBoundsTarget
{
    /// <summary>
    /// Used as the Overrides key, compared case-insensitively, so all targets with an equal Key
    /// share overrides; for example every two-row powder jar uses "powderjar:2".
    /// </summary>
    public string Key { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public RenderFillBoundsTargetKind Kind { get; init; }
    public string ProfileKey { get; init; } = string.Empty;
    /// <summary>
    /// Slot indexes are clamped to 0..SlotCount-1; a zero or negative count leaves slot 0 as the
    /// only index.
    /// </summary>
    public int SlotCount { get; init; } = 1;
    public int PowderRowCount { get; init; } = 1;
    public bool ThreeSlotStall { get; init; }
    /// <summary>
    /// Read when converting stall offsets; any value other than "east", "south" or "west" is
    /// treated as north.
    /// </summary>
    public string Facing { get; init; } = "north";
    public string? BlockCode { get; init; }
    public BlockPos? Position { get; init; }
}

/// <summary>
/// A fill pose in block-local units: the box, the tilt of the fill surface in degrees, and three
/// whole-pile rotations in degrees.
/// </summary>
internal sealed class RenderFillBoundsPose
{
    public Cuboidf Box { get; set; } = new();
    public float SurfacePitchDeg { get; set; }
    public float RotX { get; set; }
    public float RotY { get; set; }
    public float RotZ { get; set; }

    /// <summary>
    /// The box is rebuilt as a new Cuboidf, so callers can edit the copy without changing a stored
    /// override.
    /// </summary>
    public RenderFillBoundsPose Clone()
    {
        return new RenderFillBoundsPose
        {
            Box = CloneBox(Box),
            SurfacePitchDeg = SurfacePitchDeg,
            RotX = RotX,
            RotY = RotY,
            RotZ = RotZ
        };
    }

    /// <summary>
    /// Only the box and pitch are set; RotX, RotY and RotZ start at 0.
    /// </summary>
    public static RenderFillBoundsPose FromBox(Cuboidf box, float surfacePitchDeg = 0f)
    {
        return new RenderFillBoundsPose
        {
            Box = CloneBox(box),
            SurfacePitchDeg = surfacePitchDeg
        };
    }

    private static Cuboidf CloneBox(Cuboidf box)
    {
        return new Cuboidf(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
    }
}

/// <summary>
/// All state is static, so overrides set here apply to every target with the same Key until reset.
/// </summary>
internal static class RenderFillBoundsDebugState
{
    /// <summary>
    /// Offsets and sizes below are in block units, and pitch and rotation values are in degrees.
    /// </summary>
    private const float RackFloorInset = 0.012f;
    private const float StallFloorInset = 0.012f;
    private const float RackAutoPileWidth = 0.34f;
    private const float RackAutoPileDepth = 0.34f;
    private const float BinFillWidth = 0.74f;
    private const float BinFillHeight = 0.95f;
    private const float BinFillDepth = 0.74f;
    private const float BinFillBottom = 0.275f;
    private const float StallDefaultPitchDeg = -26f;
    private const float StallDefaultRotX = 3f;
    private const float StallDefaultFillWidth = 0.977428f;
    private const float StallDefaultFillDepth = 0.988406f;
    private const float StallDefaultYOffset = 0.157f;
    private const float StallDefaultXOffset = -0.005875f;
    private const float StallDefaultZOffset = 0.007f;
    private const float StallDefaultHeight = 0.256f;

    /// <summary>
    /// Outer key is target.Key, compared case-insensitively, and inner key is the clamped slot
    /// index; a missing entry means the slot uses its default pose.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<int, RenderFillBoundsPose>> Overrides =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A row count below 1 becomes 1, so 0 gives key "powderjar:1" and label "Powder jar (1 row)",
    /// while 3 gives "Powder jar (3 rows)"; SlotCount is at least 1.
    /// </summary>
    public static RenderFillBoundsTarget CreatePowderJarTarget(
        int rowCount,
        string? blockCode = null,
        BlockPos? position = null)
    {
        rowCount = Math.Max(1, rowCount);
        return new RenderFillBoundsTarget
        {
            Kind = RenderFillBoundsTargetKind.PowderJar,
            Key = $"powderjar:{rowCount}",
            Label = $"Powder jar ({rowCount} row{(rowCount == 1 ? string.Empty : "s")})",
            ProfileKey = "powderjar",
            SlotCount = Math.Max(PowderJarFillDebugState.GetSlotCount(rowCount), 1),
            PowderRowCount = rowCount,
            BlockCode = blockCode,
            Position = position?.Copy()
        };
    }

    /// <summary>
    /// Returns false with a null target and slot 0 when there is no world or no current selection;
    /// otherwise it tries three lookups in order and the first match wins.
    /// </summary>
    public static bool TryCreateLookedTarget(ICoreClientAPI capi, out RenderFillBoundsTarget? target, out int slotIndex)
    {
        target = null;
        slotIndex = 0;

        var world = capi.World;
        var selection = world?.Player?.CurrentBlockSelection;
        if (world == null || selection == null)
        {
            return false;
        }

        // Uses the block cached on the selection and reads it from the world only when that is
        // null.
        var block = selection.Block ?? world.BlockAccessor.GetBlock(selection.Position);
        var blockEntity = world.BlockAccessor.GetBlockEntity(selection.Position);
        if (TryCreateTargetFromBlockOrEntity(
                block,
                blockEntity,
                selection.SelectionBoxIndex,
                selection.Position,
                out target,
                out slotIndex))
        {
            return true;
        }

        // The selected position may be one part of a multiblock, so the controller position is
        // resolved and tried next; the original SelectionBoxIndex is still used as the slot hint.
        if (world.BlockAccessor.GetBlock(selection.Position) is BlockMultiblock)
        {
            var controlPos = ((BlockMultiblock)world.BlockAccessor.GetBlock(selection.Position)).GetControlBlockPos(selection.Position);
            var controllerBlock = world.BlockAccessor.GetBlock(controlPos);
            var controllerBlockEntity = world.BlockAccessor.GetBlockEntity(controlPos);
            if (TryCreateTargetFromBlockOrEntity(
                    controllerBlock,
                    controllerBlockEntity,
                    selection.SelectionBoxIndex,
                    controlPos,
                    out target,
                    out slotIndex))
            {
                return true;
            }
        }

        // Last resort when neither the block nor its controller matched.
        return TryCreateNearbyControllerTarget(world, selection, out target, out slotIndex);
    }

    /// <summary>
    /// Scans y from -1 to 1 and x and z from -3 to 3, which is 147 positions minus the looked-at
    /// one, giving 146. It returns the first match in that loop order.
    /// </summary>
    private static bool TryCreateNearbyControllerTarget(
        IClientWorldAccessor world,
        BlockSelection selection,
        out RenderFillBoundsTarget? target,
        out int slotIndex)
    {
        target = null;
        slotIndex = 0;

        var look = selection.Position;
        // One mutable BlockPos is reused for every candidate; the shown target builders store
        // position?.Copy(), so a returned target does not follow later iterations.
        var candidatePos = look.Copy();
        for (var y = -1; y <= 1; y++)
        {
            for (var xz = -3; xz <= 3; xz++)
            {
                for (var z = -3; z <= 3; z++)
                {
                    // The looked-at position was already tried by the caller.
                    if (xz == 0 && y == 0 && z == 0) continue;
                    candidatePos.Set(look.X + xz, look.Y + y, look.Z + z);
                    var blockEntity = world.BlockAccessor.GetBlockEntity(candidatePos);
                    // Only positions holding one of these seven block entity types go on; a block
                    // whose code matches but has no such entity is skipped here.
                    if (blockEntity is not BlockEntityPowderJar and not BlockEntityProduceBin and not BlockEntityVeggieBasketRack
                        and not BlockEntityProduceStall and not BlockEntityBakeryDisplayLadder
                        and not BlockEntityClaymakersBench and not BlockEntityMushroomBaskets)
                    {
                        continue;
                    }

                    var block = world.BlockAccessor.GetBlock(candidatePos);
                    if (TryCreateTargetFromBlockOrEntity(
                            block,
                            blockEntity,
                            selection.SelectionBoxIndex,
                            candidatePos,
                            out target,
                            out slotIndex))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tests the kinds in a fixed order, and the first match sets target and slotIndex. A kind
    /// matches on its entity type, its block type, or a case-insensitive code-path prefix; powder
    /// jars are matched only on block type or path.
    /// </summary>
    private static bool TryCreateTargetFromBlockOrEntity(
        Block? block,
        BlockEntity? blockEntity,
        int selectionBoxIndex,
        BlockPos position,
        out RenderFillBoundsTarget? target,
        out int slotIndex)
    {
        target = null;
        slotIndex = 0;

        var blockPath = block?.Code?.Path ?? string.Empty;
        var blockCode = block?.Code?.ToString() ?? string.Empty;

        if (block is BlockPowderJar || blockPath.StartsWith("powderjar", StringComparison.OrdinalIgnoreCase))
        {
            // Reads the row count from the block attribute "powderJarRows", which defaults to 1
            // and is raised to at least 1.
            var rowCount = Math.Max(1, block?.Attributes?["powderJarRows"].AsInt(1) ?? 1);
            target = CreatePowderJarTarget(rowCount, blockCode, position);
            // The selection box index is used as the slot index, so a box index past the last slot
            // selects the last slot.
            slotIndex = ClampSlot(selectionBoxIndex, target.SlotCount);
            return true;
        }

        if (blockEntity is BlockEntityProduceBin || block is BlockProduceBin || blockPath.StartsWith("producebin", StringComparison.OrdinalIgnoreCase))
        {
            target = new RenderFillBoundsTarget
            {
                Kind = RenderFillBoundsTargetKind.ProduceBin,
                Key = "producebin",
                Label = string.IsNullOrWhiteSpace(blockCode) ? "Produce bin" : blockCode,
                ProfileKey = "producebin",
                SlotCount = 1,
                Facing = block?.Code?.EndVariant() ?? "north",
                BlockCode = blockCode,
                Position = position?.Copy()
            };
            // A bin has a single slot, so the selection box index is ignored.
            slotIndex = 0;
            return true;
        }

        if (blockEntity is BlockEntityVeggieBasketRack || block is BlockVeggieBasketRack || blockPath.StartsWith("veggiebasketrack", StringComparison.OrdinalIgnoreCase))
        {
            target = new RenderFillBoundsTarget
            {
                Kind = RenderFillBoundsTargetKind.ProduceRack,
                Key = "producerack",
                Label = string.IsNullOrWhiteSpace(blockCode) ? "Produce rack" : blockCode,
                ProfileKey = "producerack",
                SlotCount = 8,
                Facing = block?.Code?.EndVariant() ?? "north",
                BlockCode = blockCode,
                Position = position?.Copy()
            };
            // With 8 slots, a selection box index of 9 becomes slot 7.
            slotIndex = ClampSlot(selectionBoxIndex, target.SlotCount);
            return true;
        }

        if (blockEntity is BlockEntityProduceStall || block is BlockProduceStall || blockPath.StartsWith("producestall", StringComparison.OrdinalIgnoreCase))
        {
            // The key stores only 3 or 2 plus the facing, so any count other than 3 shares the "2"
            // bucket; a three-slot stall facing east gets "producestall:3:east", and each facing
            // keeps separate overrides.
            var slotCount = BlockProduceStall.GetStallSlotCount(block);
            var threeSlotStall = slotCount == 3;
            var stallFacing = block?.Code?.EndVariant() ?? "north";
            target = new RenderFillBoundsTarget
            {
                Kind = RenderFillBoundsTargetKind.ProduceStall,
                Key = $"producestall:{(threeSlotStall ? 3 : 2)}:{stallFacing}",
                Label = string.IsNullOrWhiteSpace(blockCode) ? $"Produce stall {slotCount}" : blockCode,
                ProfileKey = "producestall",
                SlotCount = slotCount,
                ThreeSlotStall = threeSlotStall,
                Facing = stallFacing,
                BlockCode = blockCode,
                Position = position?.Copy()
            };
            slotIndex = ClampSlot(selectionBoxIndex, target.SlotCount);
            return true;
        }

        if (blockEntity is BlockEntityBakeryDisplayLadder || block is BlockBakeryDisplayLadder || blockPath.StartsWith("bakerydisplayladder", StringComparison.OrdinalIgnoreCase))
        {
            // These three kinds build their targets through factories on their own entity classes,
            // and the slot is then clamped to the SlotCount that comes back.
            target = BlockEntityBakeryDisplayLadder.CreateRenderBoundsTarget(block, position);
            slotIndex = ClampSlot(selectionBoxIndex, target.SlotCount);
            return true;
        }

        if (blockEntity is BlockEntityClaymakersBench || block is BlockClaymakersBench || blockPath.StartsWith("claymakersbench", StringComparison.OrdinalIgnoreCase))
        {
            target = BlockEntityClaymakersBench.CreateRenderBoundsTarget(block, position);
            slotIndex = ClampSlot(selectionBoxIndex, target.SlotCount);
            return true;
        }

        if (blockEntity is BlockEntityMushroomBaskets || block is BlockMushroomBaskets || blockPath.StartsWith("mushroombaskets", StringComparison.OrdinalIgnoreCase))
        {
            target = BlockEntityMushroomBaskets.CreateRenderBoundsTarget(block, position);
            slotIndex = ClampSlot(selectionBoxIndex, target.SlotCount);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A stored override wins and is cloned so that changes by the caller do not reach Overrides. A
    /// powder jar with no override reads its current box from PowderJarFillDebugState, not from
    /// GetDefaultBoxForDebug.
    /// </summary>
    public static RenderFillBoundsPose GetPose(RenderFillBoundsTarget target, int slotIndex)
    {
        slotIndex = ClampSlot(slotIndex, target.SlotCount);
        if (Overrides.TryGetValue(target.Key, out var slots) &&
            slots.TryGetValue(slotIndex, out var pose))
        {
            return pose.Clone();
        }

        return target.Kind == RenderFillBoundsTargetKind.PowderJar
            ? RenderFillBoundsPose.FromBox(PowderJarFillDebugState.GetBoxForDebug(target.PowderRowCount, slotIndex))
            : GetDefaultPose(target, slotIndex);
    }

    /// <summary>
    /// Picks the default by Kind. ProduceBin and any kind not listed fall to a fixed box from 0.13
    /// to 0.87 horizontally and from BinFillBottom up to 1.225, which makes it 0.74 wide and 0.95
    /// tall.
    /// </summary>
    public static RenderFillBoundsPose GetDefaultPose(RenderFillBoundsTarget target, int slotIndex)
    {
        slotIndex = ClampSlot(slotIndex, target.SlotCount);
        return target.Kind switch
        {
            RenderFillBoundsTargetKind.PowderJar =>
                RenderFillBoundsPose.FromBox(PowderJarFillDebugState.GetDefaultBoxForDebug(target.PowderRowCount, slotIndex)),
            RenderFillBoundsTargetKind.ProduceRack =>
                GetProduceRackDefaultPose(slotIndex),
            RenderFillBoundsTargetKind.ProduceStall =>
                GetProduceStallDefaultPose(target, slotIndex),
            RenderFillBoundsTargetKind.BakeryLadder =>
                BlockEntityBakeryDisplayLadder.GetDefaultRenderPose(slotIndex, target.Facing),
            RenderFillBoundsTargetKind.ClaymakersBench =>
                BlockEntityClaymakersBench.GetDefaultRenderPose(slotIndex, target.Facing),
            RenderFillBoundsTargetKind.MushroomBaskets =>
                BlockEntityMushroomBaskets.GetDefaultRenderPose(slotIndex, target.Facing),
            _ =>
                RenderFillBoundsPose.FromBox(new Cuboidf(0.13f, BinFillBottom, 0.13f, 0.87f, 1.225f, 0.87f))
        };
    }

    /// <summary>
    /// The pose is normalized before it is stored, and the stored object is the new one from
    /// NormalizePose, so later changes to the caller's pose do not affect it.
    /// </summary>
    public static void SetPose(RenderFillBoundsTarget target, int slotIndex, RenderFillBoundsPose pose)
    {
        slotIndex = ClampSlot(slotIndex, target.SlotCount);
        var normalized = NormalizePose(pose);
        if (target.Kind == RenderFillBoundsTargetKind.PowderJar)
        {
            // Powder jars also push the box into their own debug state so jar rendering picks it
            // up.
            PowderJarFillDebugState.SetBoxForDebug(target.PowderRowCount, slotIndex, normalized.Box);
        }

        // The inner slot map is created on first write for a Key.
        if (!Overrides.TryGetValue(target.Key, out var slots))
        {
            slots = new Dictionary<int, RenderFillBoundsPose>();
            Overrides[target.Key] = slots;
        }

        slots[slotIndex] = normalized;
    }

    /// <summary>
    /// Removes one slot override. An emptied bucket is removed too, so Overrides never keeps empty
    /// inner maps.
    /// </summary>
    public static void ResetSlot(RenderFillBoundsTarget target, int slotIndex)
    {
        slotIndex = ClampSlot(slotIndex, target.SlotCount);
        if (target.Kind == RenderFillBoundsTargetKind.PowderJar)
        {
            PowderJarFillDebugState.ResetSlot(target.PowderRowCount, slotIndex);
        }

        if (Overrides.TryGetValue(target.Key, out var slots))
        {
            slots.Remove(slotIndex);
            if (slots.Count == 0)
            {
                Overrides.Remove(target.Key);
            }
        }
    }

    /// <summary>
    /// Drops every override for the Key at once; for powder jars each slot from 0 to SlotCount-1 is
    /// also reset in the jar state.
    /// </summary>
    public static void ResetTarget(RenderFillBoundsTarget target)
    {
        if (target.Kind == RenderFillBoundsTargetKind.PowderJar)
        {
            for (var slotIndex = 0; slotIndex < target.SlotCount; slotIndex++)
            {
                PowderJarFillDebugState.ResetSlot(target.PowderRowCount, slotIndex);
            }
        }

        Overrides.Remove(target.Key);
    }

    /// <summary>
    /// Powder jars refresh through their own debug state; every other kind, and a null target, goes
    /// through ClutterDebugState.
    /// </summary>
    public static void RefreshNearby(ICoreClientAPI capi, RenderFillBoundsTarget? target)
    {
        if (target?.Kind == RenderFillBoundsTargetKind.PowderJar)
        {
            PowderJarFillDebugState.RefreshNearby(capi);
            return;
        }

        ClutterDebugState.RefreshNearby(capi);
    }

    /// <summary>
    /// Compares the current pose with the default for the same slot. Ratios divide current size by
    /// default size, offsets subtract default centers, and the Y offset compares bottoms instead of
    /// centers.
    /// </summary>
    public static string Export(RenderFillBoundsTarget target, int slotIndex)
    {
        slotIndex = ClampSlot(slotIndex, target.SlotCount);
        var defaultPose = GetDefaultPose(target, slotIndex);
        var pose = GetPose(target, slotIndex);
        var current = pose.Box;
        var defaults = defaultPose.Box;
        // Current sizes are floored at 0, and default width and depth are floored at 0.001 so the
        // ratios below never divide by zero.
        var width = Math.Max(current.X2 - current.X1, 0f);
        var height = Math.Max(current.Y2 - current.Y1, 0f);
        var depth = Math.Max(current.Z2 - current.Z1, 0f);
        var defaultWidth = Math.Max(defaults.X2 - defaults.X1, 0.001f);
        var defaultDepth = Math.Max(defaults.Z2 - defaults.Z1, 0.001f);
        var centerX = (current.X1 + current.X2) * 0.5f;
        var centerY = (current.Y1 + current.Y2) * 0.5f;
        var centerZ = (current.Z1 + current.Z2) * 0.5f;
        var defaultCenterX = (defaults.X1 + defaults.X2) * 0.5f;
        var defaultCenterZ = (defaults.Z1 + defaults.Z2) * 0.5f;
        var wholePileYOffset = current.Y1 - defaults.Y1;
        // The tilted surface is taken to pass through Y1 at the box's center Z, with slope
        // tan(pitch). At pitch -26, tan is about -0.4877; for Z1 0 and Z2 1, the front is about
        // 0.244 above Y1 and the back about 0.244 below.
        var surfaceBaseZ = centerZ;
        var slope = MathF.Tan(pose.SurfacePitchDeg * GameMath.DEG2RAD);
        var slopedFrontY = current.Y1 + (current.Z1 - surfaceBaseZ) * slope;
        var slopedBackY = current.Y1 + (current.Z2 - surfaceBaseZ) * slope;

        var builder = new StringBuilder();
        builder.AppendLine("Render fill bounds");
        builder.AppendLine($"target: {target.Label}");
        builder.AppendLine($"profile: {target.ProfileKey}");
        builder.AppendLine($"slotIndex: {slotIndex}");
        builder.AppendLine($"default: {FormatBox(defaults)}");
        builder.AppendLine($"current: {FormatBox(current)}");
        builder.AppendLine($"center: x={centerX:0.######}, y={centerY:0.######}, z={centerZ:0.######}");
        builder.AppendLine($"size: width={width:0.######}, height={height:0.######}, depth={depth:0.######}");
        builder.AppendLine($"surfacePitchDeg: {pose.SurfacePitchDeg:0.######}");
        builder.AppendLine($"rotX: {pose.RotX:0.######}, rotY: {pose.RotY:0.######}, rotZ: {pose.RotZ:0.######}");
        builder.AppendLine("sloped corners:");
        builder.AppendLine($"  leftFront: x={current.X1:0.######}, y={slopedFrontY:0.######}, z={current.Z1:0.######}");
        builder.AppendLine($"  rightFront: x={current.X2:0.######}, y={slopedFrontY:0.######}, z={current.Z1:0.######}");
        builder.AppendLine($"  leftBack: x={current.X1:0.######}, y={slopedBackY:0.######}, z={current.Z2:0.######}");
        builder.AppendLine($"  rightBack: x={current.X2:0.######}, y={slopedBackY:0.######}, z={current.Z2:0.######}");
        builder.AppendLine("math-machine candidate:");
        builder.AppendLine($"  fillWidth: {width / defaultWidth:0.######}");
        builder.AppendLine($"  fillDepth: {depth / defaultDepth:0.######}");
        builder.AppendLine($"  wholePileXOffset: {centerX - defaultCenterX:0.######}");
        builder.AppendLine($"  wholePileYOffset: {wholePileYOffset:0.######}");
        builder.AppendLine($"  wholePileZOffset: {centerZ - defaultCenterZ:0.######}");
        builder.AppendLine($"  surfacePitchDeg: {pose.SurfacePitchDeg:0.######}");
        builder.AppendLine($"  wholePileRotX: {pose.RotX:0.######}");
        builder.AppendLine($"  wholePileRotY: {pose.RotY:0.######}");
        builder.AppendLine($"  wholePileRotZ: {pose.RotZ:0.######}");
        // TrimEnd removes the newline left by the last AppendLine.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Centers a 0.34 by 0.34 pile that is 0.25 tall on the chosen basket box, raised 0.012 above
    /// its floor. An empty box list gives a zero box, and the slot is also clamped to the number of
    /// boxes.
    /// </summary>
    private static RenderFillBoundsPose GetProduceRackDefaultPose(int slotIndex)
    {
        var boxes = BlockVeggieBasketRack.NorthBoxes;
        if (boxes.Length == 0)
        {
            return RenderFillBoundsPose.FromBox(new Cuboidf());
        }

        var basket = boxes[ClampSlot(slotIndex, boxes.Length)];
        var centerX = (basket.X1 + basket.X2) * 0.5f;
        var floorY = basket.Y1 + RackFloorInset;
        var centerZ = (basket.Z1 + basket.Z2) * 0.5f;
        var halfWidth = RackAutoPileWidth * 0.5f;
        var halfDepth = RackAutoPileDepth * 0.5f;
        return RenderFillBoundsPose.FromBox(new Cuboidf(
            centerX - halfWidth,
            floorY,
            centerZ - halfDepth,
            centerX + halfWidth,
            floorY + 0.25f,
            centerZ + halfDepth));
    }

    /// <summary>
    /// Size comes from the basket box times default factors and per-slot multipliers. Position is
    /// the basket center plus the facing shift, default offsets and per-slot offsets, with a box
    /// 0.256 tall and pitch -26. For basket X from 0 to 0.5 with unit multipliers and zero shifts,
    /// width is 0.488714 and centerX is 0.244125.
    /// </summary>
    private static RenderFillBoundsPose GetProduceStallDefaultPose(RenderFillBoundsTarget target, int slotIndex)
    {
        var boxes = BlockProduceStall.GetNorthBoxesForDebug(target.ThreeSlotStall);
        var stallCount = Math.Max(target.SlotCount, 1);
        if (boxes.Length == 0)
        {
            return RenderFillBoundsPose.FromBox(new Cuboidf(), StallDefaultPitchDeg);
        }

        // The basket index is limited by both SlotCount and the number of boxes, so a short box
        // list cannot be overrun.
        var basket = boxes[ClampSlot(slotIndex, Math.Min(stallCount, boxes.Length))];
        var facingShift = GetStallFacingSlotShift(target);
        var autoAdjust = BlockEntityProduceStall.GetAutoPileSlotAdjustment(target.ThreeSlotStall, slotIndex);
        var width = Math.Max(basket.X2 - basket.X1, 0.001f) * StallDefaultFillWidth * autoAdjust.FillWidthMultiplier;
        var depth = Math.Max(basket.Z2 - basket.Z1, 0.001f) * StallDefaultFillDepth * autoAdjust.FillDepthMultiplier;
        var centerX = (basket.X1 + basket.X2) * 0.5f + facingShift.X + StallDefaultXOffset + autoAdjust.XOffset;
        // Despite its name, this value becomes the box's Y1, and Y2 is this value plus
        // StallDefaultHeight.
        var yTop = basket.Y1 + StallFloorInset + facingShift.Y + StallDefaultYOffset + autoAdjust.YOffset;
        var centerZ = (basket.Z1 + basket.Z2) * 0.5f + facingShift.Z + StallDefaultZOffset + autoAdjust.ZOffset;
        var pose = RenderFillBoundsPose.FromBox(new Cuboidf(
            centerX - width * 0.5f,
            yTop,
            centerZ - depth * 0.5f,
            centerX + width * 0.5f,
            yTop + StallDefaultHeight,
            centerZ + depth * 0.5f), StallDefaultPitchDeg);
        // RotX combines the default 3 degrees with the per-slot adjustment, while RotY and RotZ
        // come only from the adjustment.
        pose.RotX = StallDefaultRotX + autoAdjust.RotX;
        pose.RotY = autoAdjust.RotY;
        pose.RotZ = autoAdjust.RotZ;
        return pose;
    }

    /// <summary>
    /// Converts the stall's world-space block offset into north-facing box space. Two-slot stalls
    /// also get an extra X shift for the facings that BlockProduceStall selects.
    /// </summary>
    private static Vec3f GetStallFacingSlotShift(RenderFillBoundsTarget target)
    {
        var worldShift = ConvertFacingWorldShiftToNorthSpace(BlockProduceStall.GetBlockOffsetForDebug(target.ThreeSlotStall, target.Facing), target.Facing);
        if (!target.ThreeSlotStall && BlockProduceStall.ShouldApplyStall2NorthEastShift(target.Facing))
        {
            worldShift.X += BlockProduceStall.GetStall2NorthEastShiftX();
        }

        return worldShift;
    }

    /// <summary>
    /// Rotates a world-space shift into north space around Y, and Y is never changed. For example,
    /// east maps world (1,0,0) to (0,0,-1), and south negates both X and Z.
    /// </summary>
    private static Vec3f ConvertFacingWorldShiftToNorthSpace(Vec3f worldShift, string facing)
    {
        return facing switch
        {
            "east" => new Vec3f(worldShift.Z, worldShift.Y, -worldShift.X),
            "south" => new Vec3f(-worldShift.X, worldShift.Y, -worldShift.Z),
            "west" => new Vec3f(-worldShift.Z, worldShift.Y, worldShift.X),
            _ => new Vec3f(worldShift.X, worldShift.Y, worldShift.Z)
        };
    }

    /// <summary>
    /// Clamps into 0..slotCount-1, and a count of 0 or less always gives 0; for example (5, 3)
    /// gives 2 and (-1, 3) gives 0.
    /// </summary>
    private static int ClampSlot(int slotIndex, int slotCount)
    {
        return Math.Clamp(slotIndex, 0, Math.Max(slotCount - 1, 0));
    }

    /// <summary>
    /// Pitch is kept within ±89 degrees, which keeps the tangent in Export finite, and the
    /// rotations are wrapped into the range from -180 to 180.
    /// </summary>
    private static RenderFillBoundsPose NormalizePose(RenderFillBoundsPose pose)
    {
        return new RenderFillBoundsPose
        {
            Box = Normalize(CloneBox(pose.Box)),
            SurfacePitchDeg = Math.Clamp(pose.SurfacePitchDeg, -89f, 89f),
            RotX = NormalizeDegrees(pose.RotX),
            RotY = NormalizeDegrees(pose.RotY),
            RotZ = NormalizeDegrees(pose.RotZ)
        };
    }

    /// <summary>
    /// Wraps the angle into [-180, 180] by whole turns; 190 becomes -170, -540 becomes -180, and
    /// 180 stays 180.
    /// </summary>
    private static float NormalizeDegrees(float value)
    {
        while (value > 180f) value -= 360f;
        while (value < -180f) value += 360f;
        return value;
    }

    private static Cuboidf CloneBox(Cuboidf box)
    {
        return new Cuboidf(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
    }

    /// <summary>
    /// Reorders the corners so each minimum comes first, which keeps the sizes and centers in
    /// Export consistent whichever corner order was given.
    /// </summary>
    private static Cuboidf Normalize(Cuboidf box)
    {
        return new Cuboidf(
            Math.Min(box.X1, box.X2),
            Math.Min(box.Y1, box.Y2),
            Math.Min(box.Z1, box.Z2),
            Math.Max(box.X1, box.X2),
            Math.Max(box.Y1, box.Y2),
            Math.Max(box.Z1, box.Z2));
    }

    /// <summary>
    /// Prints each coordinate with up to six decimals and drops trailing zeros.
    /// </summary>
    private static string FormatBox(Cuboidf box)
    {
        return $"x1 {box.X1:0.######}, y1 {box.Y1:0.######}, z1 {box.Z1:0.######}, x2 {box.X2:0.######}, y2 {box.Y2:0.######}, z2 {box.Z2:0.######}";
    }
}
