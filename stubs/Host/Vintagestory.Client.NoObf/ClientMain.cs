// Stand-in for the host game's API.
using Vintagestory.Common;

namespace Vintagestory.Client.NoObf
{
    /// <summary>The client's main class; its ClassRegistry is the registry of the latest stand-in client.</summary>
    public class ClientMain
    {
        public static ClassRegistry ClassRegistry { get; set; }

        readonly ClientCoreAPI api;

        public ClientMain() { }
        public ClientMain(ClientCoreAPI api) { this.api = api; }

        /// <summary>The own player's entity.</summary>
        public Vintagestory.API.Common.EntityPlayer EntityPlayer => api?.WorldImpl.Player?.Entity;

        public bool IsKeyDown(Vintagestory.API.Client.GlKeys key) => api != null && api.InputImpl.KeyboardKeyStateRaw[(int)key];
    }
}
