// Stand-in for the host game's API.
using Vintagestory.API.Server;

namespace Vintagestory.Server
{
    /// <summary>A request to load or generate one chunk column up to a world generation pass.</summary>
    public class ChunkColumnLoadRequest
    {
        public int ChunkX;
        public int ChunkZ;
        public EnumWorldGenPass GenerateUntilPass = EnumWorldGenPass.Done;

        public ChunkColumnLoadRequest(int chunkX, int chunkZ) { ChunkX = chunkX; ChunkZ = chunkZ; }
    }

    /// <summary>The server's chunk thread: it takes chunk column requests.</summary>
    public class ChunkServerThread
    {
        public readonly System.Collections.Generic.List<ChunkColumnLoadRequest> requests = new System.Collections.Generic.List<ChunkColumnLoadRequest>();

        public bool addChunkColumnRequest(ChunkColumnLoadRequest chunkRequest)
        {
            requests.Add(chunkRequest);
            return true;
        }
    }
}
