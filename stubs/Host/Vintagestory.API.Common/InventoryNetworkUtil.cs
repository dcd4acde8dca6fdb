// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Applies an inventory's raw slot packets from a client. The stand-in's client sends no raw slot packets
    /// (SendPacketClient only logs them), so there is nothing to apply.</summary>
    public class InventoryNetworkUtil
    {
        /// <summary>Undoes a client's change the server refused: the client gets the inventory's contents anew.</summary>
        public virtual void SendInventoryRollback(IPlayer player, int packetId, byte[] data) { foreach (var slot in inventory) slot.MarkDirty(); }
        readonly InventoryBase inventory;
        /// <summary>The inventory whose slots the packets fill.</summary>
        protected InventoryBase inv;
        public ICoreAPI Api;
        public InventoryNetworkUtil(InventoryBase inventory) { this.inventory = inv = inventory; }
        public InventoryNetworkUtil(InventoryBase inventory, ICoreAPI api) : this(inventory) { Api = api; }

        /// <summary>Fills the inventory's slots from a packet of its contents.</summary>
        public virtual void UpdateFromPacket(IWorldAccessor resolver, Packet_InventoryContents packet)
        {
            for (int i = 0; i < packet.ItemstacksCount && i < inv.Count; i++) inv[i].Itemstack = ItemStackFromPacket(resolver, packet.Itemstacks[i]);
        }

        /// <summary>The stack a packet describes, resolved in that world; null for an empty slot.</summary>
        public ItemStack ItemStackFromPacket(IWorldAccessor resolver, Packet_ItemStack fromPacket)
        {
            if (fromPacket == null || fromPacket.StackSize <= 0) return null;
            var attrs = new Vintagestory.API.Datastructures.TreeAttribute();
            if (fromPacket.Attributes != null && fromPacket.Attributes.Length > 0)
                using (var r = new System.IO.BinaryReader(new System.IO.MemoryStream(fromPacket.Attributes))) attrs.FromBytes(r);
            return new ItemStack(fromPacket.ItemId, (EnumItemClass)fromPacket.ItemClass, fromPacket.StackSize, attrs, resolver);
        }

        public object HandleClientPacket(IPlayer player, int packetId, byte[] data) => null;
    }
}
