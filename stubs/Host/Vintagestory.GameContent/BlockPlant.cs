// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.GameContent
{
    /// <summary>A plant block.</summary>
    public class BlockPlant : Block
    {
        /// <summary>Whether the plant goes away when the block under it is removed.</summary>
        protected bool disappearOnSoilRemoved = true;
        /// <summary>Whether the plant may stay at pos: it needs a block under it.</summary>
        public virtual bool CanPlantStay(IBlockAccessor blockAccessor, Vintagestory.API.MathTools.BlockPos pos) => blockAccessor.GetBlock(pos.DownCopy())?.BlockId > 0;
    }
}
