// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    /// <summary>A map chunk on the server side.</summary>
    public interface IServerMapChunk : IMapChunk
    {
        /// <summary>Marks the column as just in use, so it is not unloaded for being idle.</summary>
        void MarkFresh();
    }
}
