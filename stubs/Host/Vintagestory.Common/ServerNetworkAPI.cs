// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Common
{
    public class ServerNetworkAPI : IServerNetworkAPI
    {
        readonly NetworkHub hub;
        readonly Func<IServerPlayer[]> players;
        public ServerNetworkAPI(NetworkHub hub, Func<IServerPlayer[]> players) { this.hub = hub; this.players = players; }

        public IServerNetworkChannel RegisterChannel(string channelName)
        {
            var ch = new NetworkHub.ServerChannel(hub, channelName, players);
            hub.ServerChannels[channelName] = ch;
            return ch;
        }

        public IServerNetworkChannel GetChannel(string channelName) => hub.ServerChannels.TryGetValue(channelName, out var ch) ? ch : null;
        INetworkChannel INetworkAPI.RegisterChannel(string channelName) => RegisterChannel(channelName);
        INetworkChannel INetworkAPI.GetChannel(string channelName) => GetChannel(channelName);
    }
}
