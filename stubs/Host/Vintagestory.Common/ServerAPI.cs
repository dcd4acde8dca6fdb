// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public class ServerAPI : IServerAPI
    {
        readonly ServerCoreAPI sapi;
        public ServerAPI(ServerCoreAPI sapi) { this.sapi = sapi; }
        public IServerPlayer[] Players => sapi.WorldImpl.Players.OfType<IServerPlayer>().ToArray();
        public ServerConfig ConfigImpl { get; } = new ServerConfig();
        public IServerConfig Config => ConfigImpl;
        public ILogger Logger => sapi.Logger;
        public bool IsDedicated { get; set; } = true;
        public bool IsShuttingDown { get; set; }
        public EnumServerRunPhase CurrentRunPhase { get; set; } = EnumServerRunPhase.Start;
        /// <summary>
        /// Always 0 in this stub, whereas the game's server counts the network bytes it has
        /// received.
        /// </summary>
        public long TotalReceivedBytes => 0;
        public bool ConfigDirty { get; private set; }
        /// <summary>
        /// Only sets the flag in this stub, whereas the game's server stops.
        /// </summary>
        public void ShutDown() => IsShuttingDown = true;
        public void MarkConfigDirty() => ConfigDirty = true;
    }

    public class ServerConfig : IServerConfig
    {
        public int MaxChunkRadius { get; set; } = 12;
        public int MaxClients { get; set; } = 16;
        public string ServerName { get; set; } = "Test Server";
        public string WelcomeMessage { get; set; } = "Welcome";
        public string DefaultRoleCode { get; set; } = "suplayer";
        public System.Collections.Generic.List<IPlayerRole> Roles { get; set; } = new System.Collections.Generic.List<IPlayerRole>
        {
            new PlayerRole { Code = "suplayer", Name = "Survival Player", PrivilegeLevel = 0 },
            new PlayerRole { Code = "admin", Name = "Admin", PrivilegeLevel = 99999 }
        };
        public bool AllowPvP { get; set; } = true;
        public int Port => 42420;
    }
}
