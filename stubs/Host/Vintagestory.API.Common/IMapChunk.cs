// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The 2D data of one chunk column.</summary>
    public interface IMapChunk
    {
        ushort[] WorldGenTerrainHeightMap { get; set; }
        /// <summary>Per column (z * chunk size + x): the y of the highest block rain stops at.</summary>
        ushort[] RainHeightMap { get; }
        /// <summary>Per column: the block id of the topmost rock.</summary>
        int[] TopRockIdMap { get; }
        IMapRegion MapRegion => null;
        byte[] GetModdata(string key) => null;
        void SetModdata(string key, byte[] data) { }
        T GetModdata<T>(string key) { var d = GetModdata(key); return d == null ? default : Vintagestory.API.Util.SerializerUtil.Deserialize<T>(d); }
        void SetModdata<T>(string key, T data) => SetModdata(key, Vintagestory.API.Util.SerializerUtil.Serialize(data));
        /// <summary>The highest block y of the column's chunks.</summary>
        int YMax { get => 0; set { } }
    }
}
