// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface IServerChunk : IWorldChunk
    {
        /// <summary>The stand-in keeps chunks unpacked.</summary>
        void Unpack() { }
    }
}
