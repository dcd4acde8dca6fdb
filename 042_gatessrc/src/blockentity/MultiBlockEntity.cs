using System.Collections.Generic;
using gates.src.block;
using gates.src.util;
using medievalexpansion.src.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace gates.src.blockentity
{
    /// <summary>
    /// Block entity of a multiblock's model block. An interaction switches the model block and its
    /// spacers between the "closed" and the opened state variant, so the spacers still lead back to
    /// the model; the block entity stays in place.
    /// </summary>
    public abstract class MultiBlockEntity : BlockEntity, IMultiBlockInteractable
    {
        public virtual void OnBlockInteract()
        {
            var accessor = Api.World.BlockAccessor;
            if (accessor.GetBlock(Pos) is not AbstractMultiBlock model) return;

            var next = model.Variant["state"] == "closed" ? model.GetOpenedStateString() : "closed";
            var facing = BlockFacing.FromCode(model.LastCodePart(0));
            var orientations = model.GetSupportedOrientations();
            int fields = model.LastFieldIndex(), rows = model.LastrowIndex();
            BlockPos end = orientations.Count == 2
                ? BlockPosCalculator.GetLeftToRightPositionVerticalAndHorizontal(fields, rows, rows, facing, Pos)
                : orientations.Contains(OrientationEnum.HORIZONTAL)
                    ? BlockPosCalculator.GetLeftToRightPositionHorizontal(fields, rows, facing, Pos)
                    : BlockPosCalculator.GetLeftToRightPositionVertical(fields, rows, facing, Pos);

            // Every block of the footprint that belongs to this structure: same block class and the
            // same model code when its "block" variant is set to model.
            var parts = new List<(BlockPos pos, Block block)>();
            accessor.WalkBlocks(Pos, end, (block, x, y, z) =>
            {
                if (block.GetType() == model.GetType() && block.CodeWithVariant("block", "model").Equals(model.Code))
                {
                    parts.Add((new BlockPos(x, y, z), block));
                }
            });

            foreach (var (pos, block) in parts)
            {
                var target = accessor.GetBlock(block.CodeWithVariant("state", next));
                if (target != null && target.Id != 0) accessor.ExchangeBlock(target.Id, pos);
            }
        }
    }
}
