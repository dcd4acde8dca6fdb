// Stand-in for the host game's API.
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>The block being broken: where, which block and on which face.</summary>
    public class BlockDamage
    {
        public BlockPos Position;
        public Block Block;
        public BlockFacing Facing;
    }
}
