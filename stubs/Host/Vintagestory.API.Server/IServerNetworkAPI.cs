// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Server
{
    public delegate void NetworkClientMessageHandler<T>(IServerPlayer fromPlayer, T packet);

    public interface IServerNetworkAPI : INetworkAPI
    {
        /// <summary>A packet to the player's client copy of the block entity there (its OnReceivedServerPacket).</summary>
        void SendBlockEntityPacket(IServerPlayer player, Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null);
        new IServerNetworkChannel RegisterChannel(string channelName);
        new IServerNetworkChannel GetChannel(string channelName);
        /// <summary>A packet to the player's client copy of the entity (its OnReceivedServerPacket).</summary>
        void SendEntityPacket(IServerPlayer player, long entityid, int packetId, byte[] data = null);
        /// <summary>An entity packet to every online player's client copy of the entity.</summary>
        void BroadcastEntityPacket(long entityid, int packetId, byte[] data = null, params IServerPlayer[] exceptPlayers);
        /// <summary>A packet to every player's client copy of the block entity there, but the skipped players.</summary>
        void BroadcastBlockEntityPacket(Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null, params IServerPlayer[] skipPlayers);
    }

    public interface IServerNetworkChannel : INetworkChannel
    {
        new IServerNetworkChannel RegisterMessageType(System.Type type);
        new IServerNetworkChannel RegisterMessageType<T>();
        IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler);
        void SendPacket<T>(T message, params IServerPlayer[] players);
        void SendPacket<T>(T message, IServerPlayer player);
        void BroadcastPacket<T>(T message, params IServerPlayer[] exceptPlayers);
    }
}
