/*
 * Builds SpacerHelper instances from a field, row, name, orientation and optional block.
 * Multiblocks use these to list the cells to fill, look up or clear.
 */
using gates.src.model;
using Vintagestory.API.Common;

namespace gates.src.util
{
    public class SpacerHelperFactory
    {
        /// <summary>
        /// Creates a helper without a block, for callers that only need positions, not a block to
        /// place.
        /// </summary>
        public static SpacerHelper CreateSpacerHelper(int field, int row, string name, OrientationEnum orientation) 
        {
            return CreateSpacerHelper(field, row, name, orientation, null);
        }
        public static SpacerHelper CreateSpacerHelper(int field, int row, string name, OrientationEnum orientation, Block block)
        {
            return new SpacerHelper
            {
                Field = field,
                Row = row,
                Name = name,
                Block = block,
                Orientation = orientation
            };
        }
    }
}
