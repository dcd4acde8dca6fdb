// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Server
{
    /// <summary>The block accessor of the world-generation thread.</summary>
    public interface IWorldGenBlockAccessor : IBlockAccessor
    {
        IMapChunk GetMapChunk(int chunkX, int chunkZ);
        bool IsValidPos(BlockPos pos);
    }
}
