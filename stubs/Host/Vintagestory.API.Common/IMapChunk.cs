// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>The 2D data of one chunk column.</summary>
    public interface IMapChunk
    {
        ushort[] WorldGenTerrainHeightMap { get; set; }
    }
}
