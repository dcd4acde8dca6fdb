// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public interface IPlayerInventoryManager
    {
        Dictionary<string, IInventory> Inventories { get; }
        ItemSlot ActiveHotbarSlot { get; }
        int ActiveHotbarSlotNumber { get; set; }
        ItemSlot MouseItemSlot { get; }
        ItemSlot CurrentHoveredSlot { get; set; }
        IInventory GetOwnInventory(string className);
        IInventory GetHotbarInventory();
        ItemStack ActiveTool { get; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
        void DropAllInventoryItems(IInventory inventory);
        /// <summary>Tells the other players what this player now holds.</summary>
        void BroadcastHotbarSlot();
        IInventory OpenedInventory(string inventoryId);
        /// <summary>Opens the inventory for this player (it is listed with the player's ones until closed).</summary>
        object OpenInventory(IInventory inventory);
        object CloseInventory(IInventory inventory);
    }
}
