// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The bloomery base block.</summary>
    public class BlockBloomery : Block
    {
        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
            => base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }
}
