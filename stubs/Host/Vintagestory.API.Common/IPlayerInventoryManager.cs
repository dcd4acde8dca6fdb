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
        IInventory GetOwnInventory(string className);
        IInventory GetHotbarInventory();
        ItemStack ActiveTool { get; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
        void DropAllInventoryItems(IInventory inventory);
        IInventory OpenedInventory(string inventoryId);
    }
}
