// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public interface IServerAPI
    {
        IServerPlayer[] Players { get; }
        IServerConfig Config { get; }
        /// <summary>The stand-in runs no server threads of its own, so pausing one succeeds at once.</summary>
        bool PauseThread(string threadName, int waitTimeoutMs = 5000) => true;
        /// <summary>
        /// Nothing happens here, so a thread paused through PauseThread is never actually resumed;
        /// the game's server resumes the named thread it had paused.
        /// </summary>
        void ResumeThread(string threadName) { }
        ILogger Logger { get; }
        bool IsDedicated { get; }
        bool ReducedServerThreads => false;
        bool IsShuttingDown { get; }
        EnumServerRunPhase CurrentRunPhase { get; }
        long TotalReceivedBytes { get; }
        void ShutDown();
        void MarkConfigDirty();
    }

    public interface IServerConfig
    {
        int MaxChunkRadius { get; set; }
        bool HostedMode => false;
        int MaxClients { get; set; }
        string ServerName { get; set; }
        string WelcomeMessage { get; set; }
        string DefaultRoleCode { get; set; }
        System.Collections.Generic.List<IPlayerRole> Roles { get; }
        bool AllowPvP { get; set; }
        int Port { get; }
    }
}
