// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    public static class PosUtil
    {
        /// <summary>The block the given distance below pos, in the given layer.</summary>
        public static Block GetBlockBelow(IBlockAccessor ba, BlockPos pos, int distance, int layer)
            => ba.GetBlock(new BlockPos(pos.X, pos.Y - distance, pos.Z, pos.dimension), layer);
    }
}
