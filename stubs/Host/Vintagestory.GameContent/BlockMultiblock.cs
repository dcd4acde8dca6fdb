// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A filler cell of a multi-block structure: Offset leads from the main block to this cell.</summary>
    public class BlockMultiblock : Block, IMultiblockOffset
    {
        public Vec3i Offset;
        /// <summary>Leads from this cell back to the main block.</summary>
        public Vec3i OffsetInv => new Vec3i(-Offset.X, -Offset.Y, -Offset.Z);
        public BlockPos GetControlBlockPos(BlockPos pos) => pos.AddCopy(OffsetInv);
    }
}
