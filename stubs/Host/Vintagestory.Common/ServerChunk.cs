// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>An in-memory chunk: block and fluid ids in arrays, a modified flag.</summary>
    public class ServerChunk : IServerChunk
    {
        public ServerChunk(int chunkSize, IMapChunk mapChunk)
        {
            DataImpl = new ChunkData(chunkSize * chunkSize * chunkSize);
            MapChunk = mapChunk;
        }

        public ChunkData DataImpl { get; }
        public IChunkBlocks Data => DataImpl;
        public IMapChunk MapChunk { get; }
        public bool Modified { get; set; }
        /// <summary>
        /// Only sets the flag in this stub, whereas the game's server uses it to store the chunk at
        /// the next save.
        /// </summary>
        public void MarkModified() => Modified = true;
        public BlockEntity GetLocalBlockEntityAtBlockPos(Vintagestory.API.MathTools.BlockPos pos) => BlockEntities.TryGetValue(pos, out var be) ? be : null;
        public bool Disposed { get; set; }
        public readonly System.Collections.Generic.Dictionary<string, byte[]> Moddata = new System.Collections.Generic.Dictionary<string, byte[]>();
        public void SetModdata(string key, byte[] data) => Moddata[key] = data;
        public byte[] GetModdata(string key) => Moddata.TryGetValue(key, out var d) ? d : null;
        public System.Collections.Generic.Dictionary<Vintagestory.API.MathTools.BlockPos, BlockEntity> BlockEntities { get; } = new System.Collections.Generic.Dictionary<Vintagestory.API.MathTools.BlockPos, BlockEntity>();
    }

    public class ChunkData : IChunkBlocks
    {
        public readonly int[] Blocks;
        public readonly int[] Fluids;

        public ChunkData(int length)
        {
            Blocks = new int[length];
            Fluids = new int[length];
        }

        public int this[int index3d] { get => Blocks[index3d]; set => Blocks[index3d] = value; }
        public int GetFluid(int index3d) => Fluids[index3d];
        public void SetBlockAir(int index3d) => Blocks[index3d] = 0;
        public void SetFluid(int index3d, int value) => Fluids[index3d] = value;
    }

    public class MapChunk : IServerMapChunk
    {
        public ushort[] WorldGenTerrainHeightMap { get; set; }
        public ushort[] RainHeightMap { get; set; }
        public int[] TopRockIdMap { get; set; }
        public IMapRegion MapRegion { get; set; }
        public int YMax { get; set; }
        public readonly System.Collections.Generic.Dictionary<string, byte[]> Moddata = new System.Collections.Generic.Dictionary<string, byte[]>();
        public byte[] GetModdata(string key) => Moddata.TryGetValue(key, out var d) ? d : null;
        public void SetModdata(string key, byte[] data) => Moddata[key] = data;
        /// <summary>How often MarkFresh was called.</summary>
        public int FreshMarks;
        public void MarkFresh() => FreshMarks++;
    }

    public class ChunkColumnGenerateRequest : IChunkColumnGenerateRequest
    {
        public IServerChunk[] Chunks { get; set; }
        public int ChunkX { get; set; }
        public int ChunkZ { get; set; }
    }
}
