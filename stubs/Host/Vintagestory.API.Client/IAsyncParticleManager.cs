// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>Spawns particles off the main thread; the stand-in counts what it is given and renders nothing.</summary>
    public interface IAsyncParticleManager
    {
        int Spawn(IParticlePropertiesProvider particleProperties);
        /// <summary>The blocks around the ticking position, read off the main thread.</summary>
        IBlockAccessor BlockAccess { get; }
    }
}
