// Stand-in for the host game's API.
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.Common
{
    /// <summary>Hotbar (10 slots, the last the offhand), backpack, character and mouse inventories of one player.</summary>
    public class PlayerInventoryManager : IPlayerInventoryManager
    {
        readonly IPlayer player;
        public Dictionary<string, IInventory> Inventories { get; } = new Dictionary<string, IInventory>();
        public int ActiveHotbarSlotNumber { get; set; }
        /// <summary>The inventory slot under the mouse, set by the screen that shows it.</summary>
        public ItemSlot CurrentHoveredSlot { get; set; }

        public PlayerInventoryManager(IPlayer player, ICoreAPI api)
        {
            this.player = player;
            Inventories[GlobalConstants.hotBarInvClassName + "-" + player.PlayerUID] = new InventoryPlayerHotbar(player, api);
            foreach (var (name, n) in new[] { (GlobalConstants.mousecursorInvClassName, 1), (GlobalConstants.groundInvClassName, 1) })
                Inventories[name + "-" + player.PlayerUID] = new InventoryGeneric(n, name, player.PlayerUID, api);
            // Character slots by dress type (the slot index), bag slots that hold backpacks.
            // A mod may register its own class for the character inventory.
            var character = GlobalConstants.characterInvClassName + "-" + player.PlayerUID;
            Inventories[character] = (api?.ClassRegistry as ClassRegistry)?.CreateInventory(GlobalConstants.characterInvClassName, character, api)
                ?? new InventoryGeneric(15, GlobalConstants.characterInvClassName, player.PlayerUID, api, (i, inv) => new ItemSlotCharacter((EnumCharacterDressType)i, inv));
            Inventories[GlobalConstants.backpackInvClassName + "-" + player.PlayerUID] = new InventoryPlayerBackPacks(GlobalConstants.backpackInvClassName, player.PlayerUID, api);
            var grid = GlobalConstants.craftingInvClassName + "-" + player.PlayerUID;
            Inventories[grid] = new InventoryCraftingGrid(grid, api);
        }

        public IInventory GetOwnInventory(string className) => Inventories.TryGetValue(className + "-" + player.PlayerUID, out var inv) ? inv : null;
        public IInventory GetHotbarInventory() => GetOwnInventory(GlobalConstants.hotBarInvClassName);
        public ItemSlot ActiveHotbarSlot => GetHotbarInventory()[ActiveHotbarSlotNumber];
        public ItemSlot OffhandHotbarSlot => GetHotbarInventory()[InventoryPlayerHotbar.OffHandSlotId];
        public ItemSlot MouseItemSlot => GetOwnInventory(GlobalConstants.mousecursorInvClassName)[0];
        public EnumTool? ActiveTool => ActiveHotbarSlot?.Itemstack?.Collectible.GetTool(ActiveHotbarSlot);
        public IInventory OpenedInventory(string inventoryId) => Inventories.TryGetValue(inventoryId, out var inv) ? inv : null;
        public IInventory GetInventory(string inventoryId) => OpenedInventory(inventoryId);

        /// <summary>
        /// slotNotifyEffect is ignored in this stub, so no slot is marked for the pickup highlight
        /// that the game shows when it is true.
        /// </summary>
        public bool TryGiveItemstack(ItemStack itemstack, bool slotNotifyEffect = false)
        {
            if (itemstack == null || itemstack.StackSize == 0) return false;
            var source = new DummyInventory(null);
            source[0].Itemstack = itemstack.Clone();
            foreach (var inv in new[] { GetHotbarInventory(), GetOwnInventory(GlobalConstants.backpackInvClassName) })
            {
                foreach (var slot in inv.Take(inv == GetHotbarInventory() ? 10 : inv.Count))
                {
                    if (source[0].Empty) break;
                    source[0].TryPutInto(player.Entity?.World, slot, source[0].StackSize);
                }
            }
            itemstack.StackSize = source[0].StackSize;
            return source[0].Empty;
        }

        /// <summary>
        /// Sends nothing in this stub, whereas the game tells the server and the other players
        /// which hotbar slot is now active.
        /// </summary>
        public void BroadcastHotbarSlot() { }

        public object OpenInventory(IInventory inventory)
        {
            Inventories[inventory.InventoryID] = inventory;
            return (inventory as InventoryBase)?.Open(player);
        }

        public object CloseInventory(IInventory inventory)
        {
            // An inventory that is not to be removed on close (e.g. one the player keeps) stays listed.
            if (Inventories.TryGetValue(inventory.InventoryID, out var inv) && inv == inventory && (inventory as InventoryBase)?.RemoveOnClose != false) Inventories.Remove(inventory.InventoryID);
            return (inventory as InventoryBase)?.Close(player);
        }
        public List<IInventory> OpenedInventories => Inventories.Values.ToList();
        public bool Find(System.Func<ItemSlot, bool> matcher) => Inventories.Values.Any(inv => inv.Any(matcher));
        public ItemSlot GetBestSuitedSlot(ItemSlot sourceSlot)
        {
            var slots = GetHotbarInventory().Take(10).Concat(GetOwnInventory(GlobalConstants.backpackInvClassName) ?? Enumerable.Empty<ItemSlot>()).Where(s => s.CanTakeFrom(sourceSlot)).ToList();
            return slots.FirstOrDefault(s => !s.Empty && s.Itemstack.Equals(player.Entity?.World, sourceSlot.Itemstack) && s.GetRemainingSlotSpace(sourceSlot.Itemstack) > 0) ?? slots.FirstOrDefault(s => s.Empty);
        }
        public void DropAllInventoryItems(IInventory inventory) => inventory.DropAll(player.Entity?.Pos?.XYZ ?? new Vintagestory.API.MathTools.Vec3d());
    }
}
