// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public class WorldManager : IWorldManagerAPI
    {
        readonly WorldImpl world;
        public WorldManager(WorldImpl world, SaveGame saveGame) { this.world = world; SaveGameImpl = saveGame; }
        public SaveGame SaveGameImpl { get; set; }
        public ISaveGame SaveGame => SaveGameImpl;
        /// <summary>The world's width and length in blocks; a test may make the world smaller.</summary>
        public int MapSizeX { get; set; } = 1024000;
        /// <summary>
        /// Fixed at 256 here, while the game takes the world height from the world's configuration.
        /// </summary>
        public int MapSizeY => 256;
        public int MapSizeZ { get; set; } = 1024000;
        public int ChunkSize => 32;
        /// <summary>The loaded chunk columns by chunk x and z.</summary>
        public readonly System.Collections.Generic.Dictionary<(int, int), MapChunk> MapChunks = new System.Collections.Generic.Dictionary<(int, int), MapChunk>();
        /// <summary>
        /// Only adds an empty map chunk if none is stored, whereas the game loads or generates the
        /// column's chunks.
        /// </summary>
        public void LoadChunkColumn(int chunkX, int chunkZ) { if (!MapChunks.ContainsKey((chunkX, chunkZ))) MapChunks[(chunkX, chunkZ)] = new MapChunk(); }
        public IServerMapChunk GetMapChunk(int chunkX, int chunkZ) => MapChunks.TryGetValue((chunkX, chunkZ), out var mc) ? mc : null;
        public long ChunkIndex3D(int chunkX, int chunkY, int chunkZ) => ((long)chunkY * (MapSizeZ / ChunkSize) + chunkZ) * (MapSizeX / ChunkSize) + chunkX;
        public long MapChunkIndex2D(int chunkX, int chunkZ) => (long)chunkZ * (MapSizeX / ChunkSize) + chunkX;
        public int SeaLevel { get; private set; } = 110;
        public void SetSeaLevel(int seaLevel) => SeaLevel = seaLevel;
        public int RegionSize => 512;
        public System.Collections.Generic.List<LandClaim> LandClaims => world.ClaimsImpl.All;
        public IServerChunk GetChunk(int chunkX, int chunkY, int chunkZ)
        {
            var columns = (world.Api as ServerCoreAPI)?.EventImpl.WorldgenBlockAccessor.Columns;
            if (columns == null || !columns.TryGetValue((chunkX, chunkZ), out var r) || r.Chunks == null || chunkY < 0 || chunkY >= r.Chunks.Length) return null;
            return r.Chunks[chunkY];
        }
        public System.Collections.Generic.Dictionary<long, IMapRegion> AllLoadedMapRegions { get; } = new System.Collections.Generic.Dictionary<long, IMapRegion>();
        public Vintagestory.API.MathTools.Vec3i MapRegionPosFromIndex2D(long index)
        {
            long regionsX = MapSizeX / RegionSize;
            return new Vintagestory.API.MathTools.Vec3i((int)(index % regionsX), 0, (int)(index / regionsX));
        }
        /// <summary>The stand-in keeps no light levels, so relighting has nothing to do.</summary>
        public void FullRelight(Vintagestory.API.MathTools.BlockPos minPos, Vintagestory.API.MathTools.BlockPos maxPos) { }
        public int Seed => SaveGameImpl.Seed;
        public int GetBlockId(AssetLocation name) => world.GetBlock(name)?.BlockId ?? 0;
    }
}
