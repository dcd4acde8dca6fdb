// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface IWorldManagerAPI
    {
        ISaveGame SaveGame { get; }
        /// <summary>Every land claim of the world.</summary>
        System.Collections.Generic.List<LandClaim> LandClaims { get; }
        int MapSizeX { get; }
        int MapSizeY { get; }
        int MapSizeZ { get; }
        int ChunkSize { get; }
        void LoadChunkColumn(int chunkX, int chunkZ);
        IServerMapChunk GetMapChunk(int chunkX, int chunkZ);
        /// <summary>The index of a chunk column: chunkZ * (MapSizeX / ChunkSize) + chunkX.</summary>
        long MapChunkIndex2D(int chunkX, int chunkZ);
        long ChunkIndex3D(int chunkX, int chunkY, int chunkZ);
        int SeaLevel { get; }
        void SetSeaLevel(int seaLevel);
        int RegionSize { get; }
        /// <summary>A chunk of a generated column, or null when the column is not generated.</summary>
        IServerChunk GetChunk(int chunkX, int chunkY, int chunkZ);
        System.Collections.Generic.Dictionary<long, IMapRegion> AllLoadedMapRegions { get; }
        Vintagestory.API.MathTools.Vec3i MapRegionPosFromIndex2D(long index);
        void FullRelight(Vintagestory.API.MathTools.BlockPos minPos, Vintagestory.API.MathTools.BlockPos maxPos);
        int Seed { get; }
        int GetBlockId(AssetLocation name);
    }

    public interface ISaveGame
    {
        int Seed { get; }
        string WorldName { get; }
        string SavegameIdentifier { get; }
        bool IsNew { get; }
        string WorldType => "standard";
        void StoreData(string name, byte[] value);
        void StoreData<T>(string name, T data);
        byte[] GetData(string name);
        T GetData<T>(string name, T defaultValue = default);
    }
}
