// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A flower pot or planter; what grows in it is kept by its block entity.</summary>
    public class BlockPlantContainer : Block
    {
        public ItemStack GetContents(IWorldAccessor world, BlockPos pos) => world.BlockAccessor.GetBlockEntity<BlockEntityPlantContainer>(pos)?.Contents;
    }

    public class BlockEntityPlantContainer : BlockEntity
    {
        /// <summary>The planted stack, or null.</summary>
        public ItemStack Contents;
    }
}
