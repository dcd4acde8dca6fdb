// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface IServerAPI
    {
        IServerPlayer[] Players { get; }
        IServerConfig Config { get; }
        ILogger Logger { get; }
        bool IsDedicated { get; }
        bool IsShuttingDown { get; }
        EnumServerRunPhase CurrentRunPhase { get; }
        long TotalReceivedBytes { get; }
        void ShutDown();
        void MarkConfigDirty();
    }

    public interface IServerConfig
    {
        int MaxChunkRadius { get; set; }
        int MaxClients { get; set; }
        string ServerName { get; set; }
        string WelcomeMessage { get; set; }
        string DefaultRoleCode { get; set; }
        System.Collections.Generic.List<IPlayerRole> Roles { get; }
        bool AllowPvP { get; set; }
        int Port { get; }
    }
}
