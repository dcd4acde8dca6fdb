// Stand-in for the host game's API.
using System.Collections.Generic;

namespace Vintagestory.API.Common
{
    public interface IPlayerInventoryManager
    {
        Dictionary<string, IInventory> Inventories { get; }
        ItemSlot ActiveHotbarSlot { get; }
        /// <summary>The slot of the left hand.</summary>
        ItemSlot OffhandHotbarSlot { get; }
        int ActiveHotbarSlotNumber { get; set; }
        ItemSlot MouseItemSlot { get; }
        ItemSlot CurrentHoveredSlot { get; set; }
        IInventory GetOwnInventory(string className);
        IInventory GetHotbarInventory();
        /// <summary>The tool type of the held stack, or null.</summary>
        EnumTool? ActiveTool { get; }
        bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false);
        void DropAllInventoryItems(IInventory inventory);
        /// <summary>Tells the other players what this player now holds.</summary>
        void BroadcastHotbarSlot();
        IInventory OpenedInventory(string inventoryId);
        IInventory GetInventory(string inventoryId);
        /// <summary>Opens the inventory for this player (it is listed with the player's ones until closed).</summary>
        object OpenInventory(IInventory inventory);
        object CloseInventory(IInventory inventory);
        /// <summary>The inventories the player has open (its own ones included).</summary>
        System.Collections.Generic.List<IInventory> OpenedInventories { get; }
        /// <summary>True once matcher returns true for a slot of the player's open inventories.</summary>
        bool Find(System.Func<ItemSlot, bool> matcher);
        /// <summary>The hotbar or backpack slot the source's stack would best go to: one holding the same stack, else an empty one; null if none.</summary>
        ItemSlot GetBestSuitedSlot(ItemSlot sourceSlot);
    }
}
