// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    /// <summary>The chunk mesher as a block's ambient-occlusion test sees it: the block entities around the block being drawn.</summary>
    public interface IGeometryTester
    {
        BlockEntity GetCurrentBlockEntityOnSide(BlockFacing side);
        BlockEntity GetCurrentBlockEntityOnSide(Vec3iAndFacingFlags vec);
    }
}
