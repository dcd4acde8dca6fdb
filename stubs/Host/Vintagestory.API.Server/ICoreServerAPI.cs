// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public delegate void ServerChatCommandDelegate(IServerPlayer player, int groupId, CmdArgs args);

    public interface ICoreServerAPI : ICoreAPI
    {
        IServerAPI Server { get; }
        new IServerEventAPI Event { get; }
        new IServerNetworkAPI Network { get; }
        new IServerWorldAccessor World { get; }
        IWorldManagerAPI WorldManager { get; }
        IPlayerDataManager PlayerData { get; }
        IGroupManager Groups { get; }
        /// <summary>Runs a line as if typed in the server console.</summary>
        void InjectConsole(string message);
        void SendMessage(IPlayer player, int groupId, string message, EnumChatType chatType, string data = null);
        void SendMessageToGroup(int groupId, string message, EnumChatType chatType, string data = null);
        void BroadcastMessageToAllGroups(string message, EnumChatType chatType, string data = null);
        void SendIngameError(IServerPlayer plr, string errorCode, string text = null, params object[] langparams);
        bool RegisterCommand(string command, string descriptionMsg, string syntaxMsg, ServerChatCommandDelegate handler, string requiredPrivilege = null);
    }
}
