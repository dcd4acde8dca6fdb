// Stand-in for the host game's API.
namespace Vintagestory.API.Server
{
    /// <summary>Marker for a packet type sent over a network channel.</summary>
    public interface INetworkMessage { }
}
