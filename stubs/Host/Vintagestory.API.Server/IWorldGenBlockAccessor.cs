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
        /// <summary>Starts a new column of world generation; the stand-in keeps no per-column state.</summary>
        void BeginColumn() { }
        /// <summary>Blocks are not ticked by the stand-in, so scheduled updates do nothing.</summary>
        void ScheduleBlockUpdate(BlockPos pos) { }
        void AddEntity(Vintagestory.API.Common.Entities.Entity entity);
    }
}
