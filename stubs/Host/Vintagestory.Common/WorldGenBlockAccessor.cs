// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>The world-generation thread and its block accessor: positions in a column being generated read and write that column's chunks, others the world.</summary>
    public class WorldGenBlockAccessor : BlockAccessor, IWorldGenBlockAccessor, IChunkProviderThread
    {
        /// <summary>The columns handed to the generators, by chunk x and z.</summary>
        public readonly Dictionary<(int, int), IChunkColumnGenerateRequest> Columns = new Dictionary<(int, int), IChunkColumnGenerateRequest>();

        public WorldGenBlockAccessor(WorldImpl world) : base(world) { }

        public IWorldGenBlockAccessor GetBlockAccessor(bool updateHeightmap) => this;

        /// <summary>Entities placed by world generation join the world at once.</summary>
        public void AddEntity(Vintagestory.API.Common.Entities.Entity entity) => world.SpawnEntity(entity);

        public IMapChunk GetMapChunk(int chunkX, int chunkZ)
            => Columns.TryGetValue((chunkX, chunkZ), out var r) ? r.Chunks?.FirstOrDefault(c => c != null)?.MapChunk : null;

        public bool IsValidPos(BlockPos pos) => pos.X >= 0 && pos.Y >= 0 && pos.Z >= 0 && pos.X < MapSizeX && pos.Y < MapSizeY && pos.Z < MapSizeZ;

        IChunkBlocks ChunkData(BlockPos pos, out int index3d)
        {
            const int size = Vintagestory.API.Config.GlobalConstants.ChunkSize;
            index3d = ((pos.Y % size) * size + (pos.Z & (size - 1))) * size + (pos.X & (size - 1));
            if (pos.Y < 0 || !Columns.TryGetValue((pos.X >> 5, pos.Z >> 5), out var r)) return null;
            int cy = pos.Y / size;
            return r.Chunks != null && cy < r.Chunks.Length ? r.Chunks[cy]?.Data : null;
        }

        public override int GetBlockId(BlockPos pos) => ChunkData(pos, out int i) is IChunkBlocks d ? d[i] : base.GetBlockId(pos);

        public override void SetBlock(int blockId, BlockPos pos)
        {
            if (ChunkData(pos, out int i) is IChunkBlocks d) d[i] = blockId;
            else base.SetBlock(blockId, pos);
        }

        /// <summary>A chunk of a column being generated is that column's own chunk.</summary>
        public override IWorldChunk GetChunk(int chunkX, int chunkY, int chunkZ)
            => Columns.TryGetValue((chunkX, chunkZ), out var r) && r.Chunks != null && chunkY >= 0 && chunkY < r.Chunks.Length ? r.Chunks[chunkY] : base.GetChunk(chunkX, chunkY, chunkZ);

        /// <summary>The fluid layer of a column being generated is that column's chunks' fluid layer.</summary>
        public override Block GetBlock(BlockPos pos, int layer)
        {
            if ((layer != BlockLayersAccess.Fluid && layer != BlockLayersAccess.FluidOrSolid) || ChunkData(pos, out int i) is not IChunkBlocks d) return base.GetBlock(pos, layer);
            int fluid = d.GetFluid(i);
            return fluid != 0 || layer == BlockLayersAccess.Fluid ? world.GetBlock(fluid) ?? world.GetBlock(0) : GetBlock(pos);
        }

        public override void SetBlock(int blockId, BlockPos pos, int layer)
        {
            if (layer == BlockLayersAccess.Fluid && ChunkData(pos, out int i) is IChunkBlocks d) d.SetFluid(i, blockId);
            else base.SetBlock(blockId, pos, layer);
        }
    }
}
