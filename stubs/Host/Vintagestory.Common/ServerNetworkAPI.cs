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
        public void BroadcastEntityPacket(long entityid, int packetId, byte[] data = null, params IServerPlayer[] exceptPlayers) { foreach (var p in players()) if (exceptPlayers == null || System.Array.IndexOf(exceptPlayers, p) < 0) SendEntityPacket(p, entityid, packetId, data); }
        INetworkChannel INetworkAPI.GetChannel(string channelName) => GetChannel(channelName);
        public void SendBlockEntityPacket(IServerPlayer player, Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null) => hub.BlockEntityPacketToClient(player, pos, packetId, data);
        public void BroadcastBlockEntityPacket(Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null, params IServerPlayer[] skipPlayers)
        {
            foreach (var player in players()) if (System.Array.IndexOf(skipPlayers ?? new IServerPlayer[0], player) < 0) hub.BlockEntityPacketToClient(player, pos, packetId, data);
        }
    }
}
