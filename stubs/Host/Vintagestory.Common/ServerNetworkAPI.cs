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
        /// <summary>A packet to the player's client copy of the entity (its OnReceivedServerPacket).</summary>
        public void SendEntityPacket(IServerPlayer player, long entityid, int packetId, byte[] data = null) => hub.EntityPacketToClient(player, entityid, packetId, data);
        INetworkChannel INetworkAPI.GetChannel(string channelName) => GetChannel(channelName);
        public void SendBlockEntityPacket(IServerPlayer player, Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null) => hub.BlockEntityPacketToClient(player, pos, packetId, data);
    }
}
