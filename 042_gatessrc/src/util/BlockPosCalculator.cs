/*
 * Converts field, row and height offsets, taken relative to a facing, into world positions, and
 * each call returns a new BlockPos. Field runs to the right of the facing: NORTH to east, EAST to
 * south, SOUTH to west, and any other facing to north. Row runs along the facing. For example,
 * NORTH with field 2 and height 1 from (10,5,10) gives (12,6,10). Negative offsets walk back
 * toward the start, which is how a spacer finds its model block.
 */
using Vintagestory.API.MathTools;

namespace gates.src.util
{
    public class BlockPosCalculator
    {
        /// <summary>
        /// Height and row are applied separately, so the caller chooses both. The availability
        /// check passes rows minus 1 for each, which gives a diagonal end corner for the walked
        /// area.
        /// </summary>
        public static BlockPos GetLeftToRightPositionVerticalAndHorizontal(int addField, int addrow, int addHeight, BlockFacing facing, BlockPos blockPos)
        {
            var blockPosFromUp = blockPos.UpCopy(addHeight);
            if (facing == BlockFacing.NORTH)
            {
                var newBlockPos = blockPosFromUp.NorthCopy(addrow);
                return newBlockPos.EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                var newBlockPos = blockPosFromUp.EastCopy(addrow);
                return newBlockPos.SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                var newBlockPos = blockPosFromUp.SouthCopy(addrow);
                return newBlockPos.WestCopy(addField);
            }
            else
            {
                var newBlockPos = blockPosFromUp.WestCopy(addrow);
                return newBlockPos.NorthCopy(addField);
            }
        }

        /// <summary>
        /// Vertical cells rise straight up from the start, and row is used as height.
        /// </summary>
        public static BlockPos GetLeftToRightPositionVertical(int addField, int addHeight, BlockFacing facing, BlockPos blockPos)
        {
            var blockPosFromUp = blockPos.UpCopy(addHeight);
            if (facing == BlockFacing.NORTH)
            {
                return blockPosFromUp.EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                return blockPosFromUp.SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                return blockPosFromUp.WestCopy(addField);
            }
            return blockPosFromUp.NorthCopy(addField);
        }

        /// <summary>
        /// Horizontal cells stay at the start's height and extend row blocks out along the facing.
        /// </summary>
        public static BlockPos GetLeftToRightPositionHorizontal(int addField, int addrow, BlockFacing facing, BlockPos blockPos)
        {
            if (facing == BlockFacing.NORTH)
            {
                return blockPos.NorthCopy(addrow).EastCopy(addField);
            }
            else if (facing == BlockFacing.EAST)
            {
                return blockPos.EastCopy(addrow).SouthCopy(addField);
            }
            else if (facing == BlockFacing.SOUTH)
            {
                return blockPos.SouthCopy(addrow).WestCopy(addField);
            }
            // UP and DOWN also land on this west branch.
            return blockPos.WestCopy(addrow).NorthCopy(addField);
        }
    }
}
