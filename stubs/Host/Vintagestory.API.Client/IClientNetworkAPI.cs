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
