// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public delegate void WorldGenThreadDelegate(IChunkProviderThread chunkProvider);

    /// <summary>The world-generation thread, handed to GetWorldgenBlockAccessor's handlers.</summary>
    public interface IChunkProviderThread
    {
        IWorldGenBlockAccessor GetBlockAccessor(bool updateHeightmap);
    }
}
