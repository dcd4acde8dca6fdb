// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Packets a client sends to a block entity.</summary>
    public enum EnumBlockEntityPacketId { Open = 1000, Close = 1001 }
}
