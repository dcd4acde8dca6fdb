// Stand-in for the host game's API.
using Vintagestory.API.MathTools;
namespace Vintagestory.API.Common
{
    /// <summary>A block that gives the boxes of its multiblock filler cells (offset leads from the main block to the cell).</summary>
    public interface IMultiBlockColSelBoxes
    {
        Cuboidf[] MBGetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset);
        Cuboidf[] MBGetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos, Vec3i offset);
    }
}
