/*
 * One cell of a multiblock grid: its field and row offset, whether it is placed vertically or
 * horizontally, a name, and optionally the block to set there.
 */
using gates.src.util;
using Vintagestory.API.Common;

namespace gates.src.model
{
    public class SpacerHelper
    {
        public OrientationEnum Orientation { get; set; }
        public int Field { get; set; }
        public int Row { get; set; }
        public string Name { get; set; }
        public Block Block { get; set; }
    }
}
