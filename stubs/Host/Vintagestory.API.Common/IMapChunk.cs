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
    }
}
