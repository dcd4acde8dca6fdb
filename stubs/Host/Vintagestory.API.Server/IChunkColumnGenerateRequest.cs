// Stand-in for the host game's API.
namespace Vintagestory.API.Server
{
    /// <summary>A chunk column being generated: its chunks bottom to top and its chunk coordinates.</summary>
    public interface IChunkColumnGenerateRequest
    {
        IServerChunk[] Chunks { get; }
        int ChunkX { get; }
        int ChunkZ { get; }
    }

    public delegate void ChunkColumnGenerationDelegate(IChunkColumnGenerateRequest request);
}
