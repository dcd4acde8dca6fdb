// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.Common;

namespace Vintagestory.Server
{
    /// <summary>The server's event hub: OnEntityLoaded is the side's entity-loaded event.</summary>
    public class ServerEventManager
    {
        readonly EventApiBase events;
        public ServerEventManager(EventApiBase events) { this.events = events; }
        public event EntityDelegate OnEntityLoaded { add => events.OnEntityLoaded += value; remove => events.OnEntityLoaded -= value; }
    }
}
