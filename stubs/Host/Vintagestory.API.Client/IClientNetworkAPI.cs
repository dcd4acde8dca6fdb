// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public delegate void NetworkServerMessageHandler<T>(T packet);

    public interface IClientNetworkAPI : INetworkAPI
    {
        new IClientNetworkChannel RegisterChannel(string channelName);
        new IClientNetworkChannel GetChannel(string channelName);
        void SendPacketClient(object packetClient);
        /// <summary>A packet to the server's copy of the entity (its OnReceivedClientPacket).</summary>
        void SendEntityPacket(long entityid, int packetId, byte[] data = null);
        /// <summary>Sends an inventory packet (as made by a slot grid) for the entity to the server.</summary>
        void SendEntityPacket(long entityid, object packetClient);
        /// <summary>A packet to the server's block entity at the position (its OnReceivedClientPacket).</summary>
        void SendBlockEntityPacket(Vintagestory.API.MathTools.BlockPos pos, int packetId, byte[] data = null);
        /// <summary>A raw packet (e.g. an inventory slot click) to the block entity there.</summary>
        void SendBlockEntityPacket(int x, int y, int z, object packetClient);
        EnumChannelState GetChannelState(string channelName);
        /// <summary>Tells the server the player has finished joining (e.g. character creation done).</summary>
        void SendPlayerNowReady();
        /// <summary>The own player's hand interaction, done on the server (a block interaction runs the block's OnBlockInteractStart there).</summary>
        void SendHandInteraction(int mouseButton, BlockSelection blockSel, EntitySelection entitySel, EnumHandInteract useType, int state, bool firstEvent, EnumItemUseCancelReason cancelReason = EnumItemUseCancelReason.ReleasedMouse);
    }

    public interface IClientNetworkChannel : INetworkChannel
    {
        bool Connected { get; }
        new IClientNetworkChannel RegisterMessageType(System.Type type);
        new IClientNetworkChannel RegisterMessageType<T>();
        IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler);
        void SendPacket<T>(T message);
    }
}
