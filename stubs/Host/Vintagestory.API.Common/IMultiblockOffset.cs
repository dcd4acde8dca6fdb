// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>A block that is one part of a multiblock whose data sits at a control block.</summary>
    public interface IMultiblockOffset
    {
        BlockPos GetControlBlockPos(BlockPos pos);
    }
}
