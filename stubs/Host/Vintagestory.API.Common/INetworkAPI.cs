// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    public interface INetworkAPI
    {
        INetworkChannel RegisterChannel(string channelName);
        INetworkChannel GetChannel(string channelName);
    }

    public interface INetworkChannel
    {
        string ChannelName { get; }
        INetworkChannel RegisterMessageType(System.Type type);
        INetworkChannel RegisterMessageType<T>();
    }
}
