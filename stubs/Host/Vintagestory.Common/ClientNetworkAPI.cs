// Stand-in for the host game's API.
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace Vintagestory.Common
{
    public class ClientNetworkAPI : IClientNetworkAPI
    {
        readonly NetworkHub hub;
        public ClientNetworkAPI(NetworkHub hub) { this.hub = hub; }

        public IClientNetworkChannel RegisterChannel(string channelName)
        {
            var ch = new NetworkHub.ClientChannel(hub, channelName);
            hub.ClientChannels[channelName] = ch;
            return ch;
        }

        public IClientNetworkChannel GetChannel(string channelName) => hub.ClientChannels.TryGetValue(channelName, out var ch) ? ch : null;
        INetworkChannel INetworkAPI.RegisterChannel(string channelName) => RegisterChannel(channelName);
        /// <summary>A raw client packet (e.g. an inventory move); the stand-in only logs it.</summary>
        public void SendPlayerNowReady() => hub.Log.Add("client->server playernowready");
        public void SendPacketClient(object packetClient) => hub.Log.Add("client->server packet " + packetClient?.GetType().Name);
        public void SendEntityPacket(long entityid, int packetId, byte[] data = null) => hub.EntityPacketToServer(entityid, packetId, data);
        public void SendEntityPacket(long entityid, object packetClient) => hub.Log.Add($"client->server entity {entityid} packet {packetClient?.GetType().Name}");
        public void SendBlockEntityPacket(Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null) => hub.BlockEntityPacketToServer(pos, packetId, data);
        public void SendBlockEntityPacket(int x, int y, int z, object packetClient) => hub.Log.Add($"client->server block entity {x},{y},{z} packet {packetClient?.GetType().Name}");
        /// <summary>
        /// Only mouseButton and blockSel reach the hub; the entity selection, use type, state,
        /// firstEvent and cancel reason are dropped here, while the host client sends them to the
        /// server.
        /// </summary>
        public void SendHandInteraction(int mouseButton, BlockSelection blockSel, EntitySelection entitySel, EnumHandInteract useType, int state, bool firstEvent, EnumItemUseCancelReason cancelReason = EnumItemUseCancelReason.ReleasedMouse)
            => hub.HandInteractionToServer(mouseButton, blockSel);
        INetworkChannel INetworkAPI.GetChannel(string channelName) => GetChannel(channelName);
        /// <summary>Connected once the server has the channel too, registered while only the client has it.</summary>
        public EnumChannelState GetChannelState(string channelName)
            => !hub.ClientChannels.ContainsKey(channelName) ? EnumChannelState.NotFound : hub.ServerChannels.ContainsKey(channelName) ? EnumChannelState.Connected : EnumChannelState.Registered;
    }
}
