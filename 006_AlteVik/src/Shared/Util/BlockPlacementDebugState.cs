/*
 * Client-side tuning of where the looked-at block is drawn and hit-tested. A target is built from
 * the current block selection and then sorted into one of three kinds. Produce stalls and large
 * barrel spouts hand their offsets to static methods on those block classes. Every other block is
 * a runtime target: its shape offset and its selection and collision boxes are rewritten on the
 * Block object itself. Before the first change, the state of a runtime target is saved in
 * RuntimeOriginals under the target's Key, so every offset is applied to that saved state. After
 * each change the position is marked dirty.
 */
using AlteVik.Features.LargeBarrelSpout;
using AlteVik.Features.ProduceStalls;
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util;

/// <summary>
/// Snapshot of one looked-at block. ThreeSlotStall only matters for the ProduceStall kind, and
/// Facing stays "north" unless a creator sets it.
/// </summary>
internal sealed class BlockPlacementDebugTarget
{
    public required BlockPlacementDebugTargetKind Kind { get; init; }
    public required Block Block { get; init; }
    public required BlockPos Position { get; init; }
    public required string Key { get; init; }
    public required string Label { get; init; }
    public string Facing { get; init; } = "north";
    public bool ThreeSlotStall { get; init; }
}

internal static class BlockPlacementDebugState
{
    /// <summary>
    /// Saved shape offset and boxes per runtime Key, captured once. The keys are case-insensitive,
    /// so keys differing only in case share one entry.
    /// </summary>
    private static readonly Dictionary<string, RuntimePlacementOriginal> RuntimeOriginals = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Last offset applied per runtime Key; a missing key reads as zero.
    /// </summary>
    private static readonly Dictionary<string, Vec3f> RuntimeOffsets = new(StringComparer.OrdinalIgnoreCase);

    public static bool TryCreateLookedTarget(ICoreClientAPI capi, out BlockPlacementDebugTarget? target)
    {
        target = null;
        BlockSelection? selection = capi.World?.Player?.CurrentBlockSelection;
        if (selection == null) return false;

        // The null-forgiving access is sound here because a non-null selection could only come
        // through a non-null World. Id 0 is rejected as an empty target.
        Block block = capi.World!.BlockAccessor.GetBlock(selection.Position);
        if (block == null || block.Id == 0) return false;

        target = CreateTarget(capi, block, selection.Position);
        return true;
    }

    /// <summary>
    /// For runtime targets this returns a new Vec3f, so callers cannot change the stored offset
    /// through it.
    /// </summary>
    public static Vec3f GetOffset(ICoreClientAPI capi, BlockPlacementDebugTarget target)
    {
        return target.Kind switch
        {
            BlockPlacementDebugTargetKind.ProduceStall => BlockProduceStall.GetBlockOffsetForDebug(target.ThreeSlotStall, target.Facing),
            BlockPlacementDebugTargetKind.LargeBarrel => BlockLargeBarrelSpout.GetBlockOffsetForDebug(target.Facing),
            _ => GetRuntimeOffset(capi, target),
        };
    }

    public static Vec3f GetDefaultOffset(ICoreClientAPI capi, BlockPlacementDebugTarget target)
    {
        return target.Kind switch
        {
            BlockPlacementDebugTargetKind.ProduceStall => BlockProduceStall.GetDefaultBlockOffsetForDebug(target.ThreeSlotStall, target.Facing),
            BlockPlacementDebugTargetKind.LargeBarrel => BlockLargeBarrelSpout.GetDefaultBlockOffsetForDebug(target.Facing),
            _ => new Vec3f(0f, 0f, 0f),
        };
    }

    public static void SetOffset(ICoreClientAPI capi, BlockPlacementDebugTarget target, Vec3f offset)
    {
        // Each axis is limited to -2..2, so (3, -0.5, -5) becomes (2, -0.5, -2) before it is
        // stored or applied.
        offset = new Vec3f(
            Math.Clamp(offset.X, -2f, 2f),
            Math.Clamp(offset.Y, -2f, 2f),
            Math.Clamp(offset.Z, -2f, 2f));

        switch (target.Kind)
        {
            case BlockPlacementDebugTargetKind.ProduceStall:
                BlockProduceStall.SetBlockOffsetFromDebug(target.ThreeSlotStall, target.Facing, offset);
                break;
            case BlockPlacementDebugTargetKind.LargeBarrel:
                BlockLargeBarrelSpout.SetBlockOffsetFromDebug(target.Facing, offset);
                break;
            default:
                ApplyRuntimeOffset(capi, target, offset);
                break;
        }

        // Runs after every kind, so the block is redrawn whichever path stored the offset.
        MarkTargetDirty(capi, target);
    }

    public static void Reset(ICoreClientAPI capi, BlockPlacementDebugTarget target)
    {
        // For runtime targets the default is zero, which puts back the saved shape offset and
        // boxes.
        SetOffset(capi, target, GetDefaultOffset(capi, target));
    }

    private static BlockPlacementDebugTarget CreateTarget(ICoreClientAPI capi, Block block, BlockPos pos)
    {
        string id = block.Code?.ToString() ?? block.Id.ToString();
        string path = block.Code?.Path ?? string.Empty;

        // Matches on either the class or the code path prefix. Barrel spouts are tested first, so
        // a block that matched both would become a barrel target.
        if (block is BlockLargeBarrelSpout || path.StartsWith("largebarrelspout", StringComparison.OrdinalIgnoreCase))
        {
            // Barrel facing comes from the world at this position, not from the block code.
            string facing = BlockLargeBarrelSpout.GetFacingCodeForDebug(capi.World!.BlockAccessor, pos);
            return new BlockPlacementDebugTarget
            {
                Kind = BlockPlacementDebugTargetKind.LargeBarrel,
                Block = block,
                Position = pos.Copy(),
                Key = "largebarrelspout",
                Label = id + " placement",
                Facing = facing,
            };
        }

        if (block is BlockProduceStall || path.StartsWith("producestall", StringComparison.OrdinalIgnoreCase))
        {
            // Any "producestall" path not starting with "producestall3" is treated as two-slot.
            bool threeSlot = path.StartsWith("producestall3", StringComparison.OrdinalIgnoreCase);
            return new BlockPlacementDebugTarget
            {
                Kind = BlockPlacementDebugTargetKind.ProduceStall,
                Block = block,
                Position = pos.Copy(),
                Key = threeSlot ? "producestall3" : "producestall2",
                Label = (threeSlot ? "3-slot" : "2-slot") + " produce stall placement",
                Facing = NormalizeFacing(block.Code?.EndVariant()),
                ThreeSlotStall = threeSlot,
            };
        }

        // Runtime Key is the full code string, or the numeric id when the code is null. Offsets
        // are therefore shared by every placement of that code, not tied to this position.
        var runtime = new BlockPlacementDebugTarget
        {
            Kind = BlockPlacementDebugTargetKind.RuntimeBlock,
            Block = block,
            Position = pos.Copy(),
            Key = id,
            Label = id + " runtime placement",
            Facing = NormalizeFacing(block.Code?.EndVariant()),
        };
        // Captured at creation, so the saved state is taken before this target can change
        // anything.
        EnsureRuntimeOriginal(capi, runtime);
        return runtime;
    }

    private static Vec3f GetRuntimeOffset(ICoreClientAPI capi, BlockPlacementDebugTarget target)
    {
        EnsureRuntimeOriginal(capi, target);
        return RuntimeOffsets.TryGetValue(target.Key, out Vec3f value)
            ? new Vec3f(value.X, value.Y, value.Z)
            : new Vec3f(0f, 0f, 0f);
    }

    private static void ApplyRuntimeOffset(ICoreClientAPI capi, BlockPlacementDebugTarget target, Vec3f offset)
    {
        EnsureRuntimeOriginal(capi, target);
        // The lookup cannot miss, because EnsureRuntimeOriginal has just filled the key.
        RuntimePlacementOriginal original = RuntimeOriginals[target.Key];
        RuntimeOffsets[target.Key] = new Vec3f(offset.X, offset.Y, offset.Z);

        if (target.Block.Shape != null)
        {
            // Always built as original plus offset, never added to the current value, so calls do
            // not pile up. For example, a saved offsetX of 0.1 set to 0.25 and then 0.5 ends at
            // 0.6, not 0.85.
            target.Block.Shape.offsetX = original.ShapeOffset.X + offset.X;
            target.Block.Shape.offsetY = original.ShapeOffset.Y + offset.Y;
            target.Block.Shape.offsetZ = original.ShapeOffset.Z + offset.Z;
        }

        // Boxes are rebuilt from the saved set every time, so earlier offsets never carry over.
        target.Block.SelectionBoxes = OffsetBoxes(original.SelectionBoxes, offset);
        target.Block.CollisionBoxes = OffsetBoxes(original.CollisionBoxes, offset);
    }

    private static void EnsureRuntimeOriginal(ICoreClientAPI capi, BlockPlacementDebugTarget target)
    {
        // First capture wins; later calls, even from another position with the same Key, keep the
        // first snapshot.
        if (RuntimeOriginals.ContainsKey(target.Key)) return;

        var shapeOffset = target.Block.Shape != null
            ? new Vec3f(target.Block.Shape.offsetX, target.Block.Shape.offsetY, target.Block.Shape.offsetZ)
            : new Vec3f(0f, 0f, 0f);
        Cuboidf[]? selectionBoxes = target.Block.GetSelectionBoxes(capi.World!.BlockAccessor, target.Position);
        Cuboidf[]? collisionBoxes = target.Block.GetCollisionBoxes(capi.World!.BlockAccessor, target.Position);

        // Null or empty box arrays fall back to Block.DefaultCollisionSelectionBoxes, so a later
        // offset always has boxes to move.
        RuntimeOriginals[target.Key] = new RuntimePlacementOriginal
        {
            ShapeOffset = shapeOffset,
            SelectionBoxes = SelectionBoxDebugState.CloneBoxes(selectionBoxes == null || selectionBoxes.Length == 0 ? Block.DefaultCollisionSelectionBoxes : selectionBoxes),
            CollisionBoxes = SelectionBoxDebugState.CloneBoxes(collisionBoxes == null || collisionBoxes.Length == 0 ? Block.DefaultCollisionSelectionBoxes : collisionBoxes),
        };
    }

    private static Cuboidf[] OffsetBoxes(Cuboidf[] boxes, Vec3f offset)
    {
        // Offset is applied to the result of SelectionBoxDebugState.CloneBoxes, not to the array
        // passed in.
        Cuboidf[] clone = SelectionBoxDebugState.CloneBoxes(boxes);
        for (int i = 0; i < clone.Length; i++)
        {
            clone[i].Offset(offset.X, offset.Y, offset.Z);
        }
        return clone;
    }

    private static void MarkTargetDirty(ICoreClientAPI capi, BlockPlacementDebugTarget target)
    {
        capi.World!.BlockAccessor.MarkBlockDirty(target.Position);
        // The block entity is only marked when one exists at the position.
        capi.World!.BlockAccessor.GetBlockEntity(target.Position)?.MarkDirty(true);
    }

    private static string NormalizeFacing(string? facing)
    {
        // Case-sensitive; null, "North", "East" or anything else unrecognised becomes "north".
        return facing switch
        {
            "east" => "east",
            "south" => "south",
            "west" => "west",
            _ => "north",
        };
    }

    /// <summary>
    /// Saved state of one runtime block before any debug offset, restored by applying a zero
    /// offset.
    /// </summary>
    private sealed class RuntimePlacementOriginal
    {
        public Vec3f ShapeOffset = new();
        public Cuboidf[] SelectionBoxes = Array.Empty<Cuboidf>();
        public Cuboidf[] CollisionBoxes = Array.Empty<Cuboidf>();
    }
}
