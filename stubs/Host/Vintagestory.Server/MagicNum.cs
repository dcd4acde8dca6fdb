// Stand-in for the host game's API.
namespace Vintagestory.Server
{
    public static class MagicNum
    {
        public const int ServerChunkSize = 32;
        /// <summary>Chunks along one side of a map region.</summary>
        public const int ChunkRegionSizeInChunks = 16;
    }
}
