// Stand-in for the host game's API.
namespace Vintagestory.API.Common
{
    /// <summary>Applies an inventory's raw slot packets from a client. The stand-in's client sends no raw slot packets
    /// (SendPacketClient only logs them), so there is nothing to apply.</summary>
    public class InventoryNetworkUtil
    {
        readonly InventoryBase inventory;
        public InventoryNetworkUtil(InventoryBase inventory) { this.inventory = inventory; }

        public object HandleClientPacket(IPlayer player, int packetId, byte[] data) => null;
    }
}
