/*
 * Lets a client-side debug tool read, edit and restore the selection boxes of the block the player
 * is looking at or holding. The two TryCreate methods build a target, moving a placed multiblock
 * part onto its controller first. The target is sorted into produce stall, large barrel spout,
 * workbench tool rows or a generic runtime block. The three special kinds read and write through
 * static debug hooks on their block classes. Generic blocks use the two shared dictionaries below,
 * keyed case-insensitively by block code: a first-seen snapshot that serves as the defaults, and
 * the latest applied override. ApplyBoxes stores the boxes and then marks the placed block and its
 * block entity dirty.
 */
using System;
using System.Collections.Generic;
using AlteVik.Features.LargeBarrelSpout;
using AlteVik.Features.ProduceStalls;
using AlteVik.Features.Workbench;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AlteVik.Shared.Util
{
    internal static class SelectionBoxDebugState
    {
        /// <summary>
        /// Boxes last applied to each generic runtime block, keyed by full block code. Every
        /// placement with the same code shares one entry, whatever its position.
        /// </summary>
        private static readonly Dictionary<string, Cuboidf[]> RuntimeSelectionOverrides = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Boxes a generic block had before any override, recorded once per key and never replaced
        /// afterwards. GetDefaultBoxes and Reset read from here.
        /// </summary>
        private static readonly Dictionary<string, Cuboidf[]> OriginalRuntimeSelectionBoxes = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns false when the player has no block selection or the selected position holds
        /// block id 0. Otherwise it builds a target for that position.
        /// </summary>
        public static bool TryCreateLookedTarget(ICoreClientAPI capi, out SelectionBoxDebugTarget target, out int selectedIndex)
        {
            target = null;
            selectedIndex = 0;

            BlockSelection blockSel = capi.World?.Player?.CurrentBlockSelection;
            if (blockSel == null)
            {
                return false;
            }

            Block block = capi.World.BlockAccessor.GetBlock(blockSel.Position);
            if (block == null || block.Id == 0)
            {
                return false;
            }

            target = CreateTarget(capi, block, blockSel.Position, false);
            // Clamps the selection index so callers always get a usable array index; for example,
            // -1 becomes 0.
            selectedIndex = Math.Max(0, blockSel.SelectionBoxIndex);
            return true;
        }

        /// <summary>
        /// The held target has no position, so its facing comes from the code's end variant.
        /// MarkTargetDirty has nothing to refresh for it.
        /// </summary>
        public static bool TryCreateHeldBlockTarget(ICoreClientAPI capi, out SelectionBoxDebugTarget target)
        {
            target = null;
            ItemStack stack = capi.World?.Player?.InventoryManager?.ActiveHotbarSlot?.Itemstack;
            if (stack?.Block == null)
            {
                return false;
            }

            target = CreateTarget(capi, stack.Block, null, true);
            return true;
        }

        /// <summary>
        /// For generic blocks this returns a copy of the override if one exists, or else a copy of
        /// the original snapshot. Callers may therefore edit the result freely.
        /// </summary>
        public static Cuboidf[] GetBoxes(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            return target.Kind switch
            {
                SelectionBoxDebugTargetKind.ProduceStall => BlockProduceStall.GetNorthBoxesForDebug(target.ThreeSlotStall),
                SelectionBoxDebugTargetKind.LargeBarrel => BlockLargeBarrelSpout.GetBoxesForDebug(),
                SelectionBoxDebugTargetKind.WorkbenchToolSlots => BlockWorkbench.GetToolSelectionRowBoxesForDebug(),
                _ => GetRuntimeBoxes(capi, target)
            };
        }

        public static Cuboidf[] GetDefaultBoxes(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            return target.Kind switch
            {
                SelectionBoxDebugTargetKind.ProduceStall => BlockProduceStall.GetDefaultNorthBoxesForDebug(target.ThreeSlotStall),
                SelectionBoxDebugTargetKind.LargeBarrel => BlockLargeBarrelSpout.GetDefaultBoxesForDebug(),
                SelectionBoxDebugTargetKind.WorkbenchToolSlots => BlockWorkbench.GetDefaultToolSelectionRowBoxesForDebug(),
                _ => GetOriginalRuntimeBoxes(capi, target)
            };
        }

        public static void ApplyBoxes(ICoreClientAPI capi, SelectionBoxDebugTarget target, Cuboidf[] boxes)
        {
            // A null or empty array means "restore defaults". Any other array is deep-copied, so
            // later edits by the caller do not reach stored state.
            Cuboidf[] normalized = boxes == null || boxes.Length == 0 ? GetDefaultBoxes(capi, target) : CloneBoxes(boxes);

            switch (target.Kind)
            {
                case SelectionBoxDebugTargetKind.ProduceStall:
                    BlockProduceStall.SetNorthBoxesFromDebug(target.ThreeSlotStall, normalized);
                    break;

                case SelectionBoxDebugTargetKind.LargeBarrel:
                    BlockLargeBarrelSpout.SetBoxesFromDebug(normalized);
                    break;

                case SelectionBoxDebugTargetKind.WorkbenchToolSlots:
                    BlockWorkbench.SetToolSelectionRowBoxesFromDebug(normalized);
                    break;

                default:
                    // The snapshot must be taken before SelectionBoxes is overwritten. Otherwise
                    // the first override would be recorded as the block's original boxes.
                    EnsureOriginalRuntimeBoxes(capi, target);
                    // The stored override and the block each get their own copy, so changing one
                    // never changes the other.
                    RuntimeSelectionOverrides[target.Key] = CloneBoxes(normalized);
                    target.Block.SelectionBoxes = CloneBoxes(normalized);
                    break;
            }

            MarkTargetDirty(capi, target);
        }

        /// <summary>
        /// Goes through ApplyBoxes, so stored state and dirty marking follow the same path as an
        /// edit. For a generic block the override becomes a copy of the original.
        /// </summary>
        public static void Reset(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            ApplyBoxes(capi, target, GetDefaultBoxes(capi, target));
        }

        /// <summary>
        /// A null input yields an empty array. Each box is normalized first, so its corners are
        /// ordered min-to-max before any rotation.
        /// </summary>
        public static Cuboidf[] GetPreviewWorldBoxes(SelectionBoxDebugTarget target, Cuboidf[] boxes)
        {
            Cuboidf[] source = boxes == null ? Array.Empty<Cuboidf>() : CloneBoxes(boxes);
            for (int i = 0; i < source.Length; i++)
            {
                source[i] = Normalize(source[i]);
            }

            // Workbench rows are stored in north orientation and need turning to the world facing;
            // produce stall boxes, applied before each preview, are read back from the stall,
            // which turns and offsets them for its facing; other kinds are returned as they are.
            return target.Kind switch
            {
                SelectionBoxDebugTargetKind.WorkbenchToolSlots => RotateWorkbenchToolBoxesForWorld(source, target.Facing),
                SelectionBoxDebugTargetKind.ProduceStall => target.Block.GetSelectionBoxes(null, target.Position),
                _ => source
            };
        }

        /// <summary>
        /// Marks both the block and its block entity, if one exists. Held targets have no position
        /// and return early.
        /// </summary>
        public static void MarkTargetDirty(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            if (target.Position == null)
            {
                return;
            }

            capi.World.BlockAccessor.MarkBlockDirty(target.Position);
            capi.World.BlockAccessor.GetBlockEntity(target.Position)?.MarkDirty(true);
        }

        /// <summary>
        /// The checks run in order: barrel spout, produce stall, workbench, then generic, and the
        /// first match wins. A match is by block class or by code path, and the position is copied
        /// so later changes to the caller's BlockPos do not move the target.
        /// </summary>
        private static SelectionBoxDebugTarget CreateTarget(ICoreClientAPI capi, Block block, BlockPos pos, bool heldBlock)
        {
            (block, pos) = ResolveControllerIfMultiblock(capi, block, pos);

            // Without a code, the numeric id becomes the key and the path is empty, so no path
            // test matches.
            string code = block.Code?.ToString() ?? block.Id.ToString();
            string path = block.Code?.Path ?? string.Empty;

            if (block is BlockLargeBarrelSpout || path.StartsWith("largebarrelspout", StringComparison.OrdinalIgnoreCase))
            {
                // A placed spout asks its own class for the facing at that position. A held spout
                // falls back to the code's end variant.
                string facing = pos == null ? NormalizeFacing(block.Code?.EndVariant()) : BlockLargeBarrelSpout.GetFacingCodeForDebug(capi.World.BlockAccessor, pos);
                return new SelectionBoxDebugTarget
                {
                    Kind = SelectionBoxDebugTargetKind.LargeBarrel,
                    Block = block,
                    Position = pos?.Copy(),
                    Key = "largebarrelspout",
                    Label = code + " selection boxes",
                    Facing = facing,
                    HeldBlock = heldBlock
                };
            }

            if (block is BlockProduceStall || path.StartsWith("producestall", StringComparison.OrdinalIgnoreCase))
            {
                // Only paths starting with "producestall3" count as three-slot;
                // "producestall3-north" gives key producestall3. Every other produce stall path
                // uses the two-slot key.
                bool threeSlot = path.StartsWith("producestall3", StringComparison.OrdinalIgnoreCase);
                return new SelectionBoxDebugTarget
                {
                    Kind = SelectionBoxDebugTargetKind.ProduceStall,
                    Block = block,
                    Position = pos?.Copy(),
                    Key = threeSlot ? "producestall3" : "producestall2",
                    Label = $"{(threeSlot ? "3-slot" : "2-slot")} produce stall north boxes",
                    Facing = NormalizeFacing(block.Code?.EndVariant()),
                    ThreeSlotStall = threeSlot,
                    HeldBlock = heldBlock
                };
            }

            // Uses Contains rather than a prefix test, so any code path containing "workbench"
            // anywhere is treated as a workbench.
            if (block is BlockWorkbench || path.Contains("workbench", StringComparison.OrdinalIgnoreCase))
            {
                return new SelectionBoxDebugTarget
                {
                    Kind = SelectionBoxDebugTargetKind.WorkbenchToolSlots,
                    Block = block,
                    Position = pos?.Copy(),
                    Key = "workbench-tool-selection-rows",
                    Label = code + " north tool selection row boxes (wbtoolrow0..wbtoolrow3)",
                    Facing = NormalizeFacing(block.Code?.EndVariant()),
                    HeldBlock = heldBlock
                };
            }

            var target = new SelectionBoxDebugTarget
            {
                Kind = SelectionBoxDebugTargetKind.RuntimeBlock,
                Block = block,
                Position = pos?.Copy(),
                Key = code,
                Label = code + " runtime selection boxes",
                Facing = NormalizeFacing(block.Code?.EndVariant()),
                HeldBlock = heldBlock
            };
            // Snapshots the boxes as soon as the target exists, so the defaults reflect the block
            // before its first edit.
            EnsureOriginalRuntimeBoxes(capi, target);
            return target;
        }

        /// <summary>
        /// Only applies to placed blocks implementing IMultiblockOffset. It keeps the original
        /// block and position when the control position is null, is the same position, or holds
        /// block id 0.
        /// </summary>
        private static (Block block, BlockPos pos) ResolveControllerIfMultiblock(ICoreClientAPI capi, Block block, BlockPos pos)
        {
            if (pos == null || block is not IMultiblockOffset multiblock)
            {
                return (block, pos);
            }

            BlockPos controlPos = multiblock.GetControlBlockPos(pos.Copy());
            if (controlPos == null || controlPos.Equals(pos))
            {
                return (block, pos);
            }

            Block controllerBlock = capi.World.BlockAccessor.GetBlock(controlPos);
            if (controllerBlock == null || controllerBlock.Id == 0)
            {
                return (block, pos);
            }

            return (controllerBlock, controlPos.Copy());
        }

        private static Cuboidf[] GetRuntimeBoxes(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            if (RuntimeSelectionOverrides.TryGetValue(target.Key, out Cuboidf[] boxes))
            {
                return CloneBoxes(boxes);
            }

            return GetOriginalRuntimeBoxes(capi, target);
        }

        private static Cuboidf[] GetOriginalRuntimeBoxes(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            EnsureOriginalRuntimeBoxes(capi, target);
            return CloneBoxes(OriginalRuntimeSelectionBoxes[target.Key]);
        }

        /// <summary>
        /// The first call for a key wins. Placed targets ask GetSelectionBoxes with the world
        /// accessor, while held targets read the static SelectionBoxes. A null or empty result
        /// falls back to Block.DefaultCollisionSelectionBoxes.
        /// </summary>
        private static void EnsureOriginalRuntimeBoxes(ICoreClientAPI capi, SelectionBoxDebugTarget target)
        {
            if (OriginalRuntimeSelectionBoxes.ContainsKey(target.Key))
            {
                return;
            }

            Cuboidf[] source = target.Position == null
                ? target.Block.SelectionBoxes
                : target.Block.GetSelectionBoxes(capi.World.BlockAccessor, target.Position);

            if (source == null || source.Length == 0)
            {
                source = Block.DefaultCollisionSelectionBoxes;
            }

            OriginalRuntimeSelectionBoxes[target.Key] = CloneBoxes(source);
        }

        /// <summary>
        /// Only east, south and west pass through. Null and every other string, such as "up", map
        /// to north.
        /// </summary>
        private static string NormalizeFacing(string facing)
        {
            return facing switch
            {
                "east" => "east",
                "south" => "south",
                "west" => "west",
                _ => "north"
            };
        }

        /// <summary>
        /// Deep copy that clones each box. The source array and its entries must not be null.
        /// </summary>
        internal static Cuboidf[] CloneBoxes(Cuboidf[] source)
        {
            var copy = new Cuboidf[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                copy[i] = source[i].Clone();
            }
            return copy;
        }

        /// <summary>
        /// Orders each axis so the first corner is the minimum. For example, (1,0,0.5)-(0,1,0.2)
        /// becomes (0,0,0.2)-(1,1,0.5).
        /// </summary>
        internal static Cuboidf Normalize(Cuboidf box)
        {
            return new Cuboidf(
                Math.Min(box.X1, box.X2),
                Math.Min(box.Y1, box.Y2),
                Math.Min(box.Z1, box.Z2),
                Math.Max(box.X1, box.X2),
                Math.Max(box.Y1, box.Y2),
                Math.Max(box.Z1, box.Z2));
        }

        private static Cuboidf[] RotateWorkbenchToolBoxesForWorld(Cuboidf[] boxes, string facing)
        {
            var result = new Cuboidf[boxes.Length];
            // Adds two quarter turns to the facing's clockwise count and keeps the result in 0..3
            // with & 3. For example, a count of 3 gives (3+2)&3 = 1.
            int quarterTurns = (BlockBoxUtil.FacingQuarterTurnsClockwise(facing) + 2) & 3;
            for (int i = 0; i < boxes.Length; i++)
            {
                result[i] = BlockBoxUtil.RotateBox(boxes[i], quarterTurns);
            }
            return result;
        }
    }
}
