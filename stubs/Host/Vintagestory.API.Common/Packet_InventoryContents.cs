// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>An inventory's contents as sent over the network.</summary>
    public class Packet_InventoryContents
    {
        public string ClientId;
        public string InventoryClass;
        public string InventoryId;
        public Packet_ItemStack[] Itemstacks = new Packet_ItemStack[0];
        public int ItemstacksCount => Itemstacks?.Length ?? 0;
    }

    /// <summary>One stack as sent over the network: class, id, size and the attribute tree's bytes.</summary>
    public class Packet_ItemStack
    {
        public int ItemClass;
        public int ItemId;
        public int StackSize;
        public byte[] Attributes;
    }
}
