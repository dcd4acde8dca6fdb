// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Packets between a container block entity and its clients.</summary>
    public enum EnumBlockContainerPacketId { OpenInventory = 5000, CloseInventory = 5001 }
}
