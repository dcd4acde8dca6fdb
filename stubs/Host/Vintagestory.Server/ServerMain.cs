// Stand-in for the host game's API.
using Vintagestory.Common;

namespace Vintagestory.Server
{
    /// <summary>The server's main class; its ClassRegistry is the registry of the latest stand-in server.</summary>
    public class ServerMain
    {
        public static ClassRegistry ClassRegistry { get; set; }
        /// <summary>The server's events (the stand-in world hands on its side's events).</summary>
        public virtual ServerEventManager EventManager => null;
    }
}
