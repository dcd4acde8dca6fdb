// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    /// <summary>The stand-in server's API, as the start and the tests create it.</summary>
    public class ServerCoreAPI : CoreAPIBase, ICoreServerAPI
    {
        public ServerCoreAPI(string dataPath, AssetManager assets, NetworkHub hub) : base(dataPath, assets)
        {
            LoggerImpl = new LoggerBase("[Server] ");
            Vintagestory.Server.ServerMain.ClassRegistry = Registered;
            EventImpl = new ServerEventAPI();
            PlayerDataImpl = new Vintagestory.Server.PlayerDataManager(EventImpl);
            worldImpl = new WorldImpl(this);
            EventImpl.World = worldImpl;
            NetworkImpl = new ServerNetworkAPI(hub, () => ServerImpl.Players);
            ServerImpl = new ServerAPI(this);
            WorldManagerImpl = new WorldManager(worldImpl, new SaveGame());
        }

        readonly WorldImpl worldImpl;
        public override EnumAppSide Side => EnumAppSide.Server;
        public ServerEventAPI EventImpl { get; }
        public override EventApiBase EventBase => EventImpl;
        public override WorldImpl WorldImpl => worldImpl;
        public ServerNetworkAPI NetworkImpl { get; }
        public override INetworkAPI Network => NetworkImpl;
        public ServerAPI ServerImpl { get; }
        public WorldManager WorldManagerImpl { get; }

        IServerEventAPI ICoreServerAPI.Event => EventImpl;
        IServerNetworkAPI ICoreServerAPI.Network => NetworkImpl;
        IServerWorldAccessor ICoreServerAPI.World => worldImpl;
        public IServerAPI Server => ServerImpl;
        public IWorldManagerAPI WorldManager => WorldManagerImpl;
        public Vintagestory.Server.PlayerDataManager PlayerDataImpl { get; }
        public IPlayerDataManager PlayerData => PlayerDataImpl;
        public GroupManager GroupsImpl { get; } = new GroupManager();
        public IGroupManager Groups => GroupsImpl;
        /// <summary>Lines run through InjectConsole, with each one's result.</summary>
        public readonly List<(string line, TextCommandResult result)> ConsoleLines = new List<(string, TextCommandResult)>();

        public void InjectConsole(string message)
        {
            var result = ChatCommandsImpl.Run(message, new Caller { Type = EnumCallerType.Console, CallerRole = "admin", CallerPrivileges = Privilege.AllCodes() });
            ConsoleLines.Add((message, result));
        }

        public void SendMessage(IPlayer player, int groupId, string message, EnumChatType chatType, string data = null)
            => (player as IServerPlayer)?.SendMessage(groupId, message, chatType, data);

        public void SendMessageToGroup(int groupId, string message, EnumChatType chatType, string data = null)
        {
            // Sends to every player whatever the group id is, whereas the game's server sends only
            // to the members of that group.
            foreach (var p in ServerImpl.Players) p.SendMessage(groupId, message, chatType, data);
        }

        public void BroadcastMessageToAllGroups(string message, EnumChatType chatType, string data = null) => SendMessageToGroup(0, message, chatType, data);

        public void SendIngameError(IServerPlayer plr, string errorCode, string text = null, params object[] langparams) => plr?.SendIngameError(errorCode, text, langparams);

        /// <summary>
        /// The syntax message is ignored in this stub, whereas the game shows it in the command's
        /// help.
        /// </summary>
        public bool RegisterCommand(string command, string descriptionMsg, string syntaxMsg, ServerChatCommandDelegate handler, string requiredPrivilege = null)
        {
            var cmd = ChatCommandsImpl.Create(command).WithDescription(descriptionMsg).HandleWith(args =>
            {
                var player = args.Caller.Player as IServerPlayer;
                int before = (player as ServerPlayer)?.Messages.Count ?? 0;
                handler(player, args.Caller.FromChatGroupId, args.RawArgs);
                var said = (player as ServerPlayer)?.Messages.Skip(before).ToList();
                return TextCommandResult.Success(said == null ? "" : string.Join("\n", said));
            });
            if (requiredPrivilege != null) cmd.RequiresPrivilege(requiredPrivilege);
            return true;
        }
    }
}
