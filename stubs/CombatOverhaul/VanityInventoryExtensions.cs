// Replaces the outside combat plug-in Combat Overhaul: finds a player's vanity inventory, made with the player's inventories on first use.
using Vintagestory.API.Common;

namespace CombatOverhaul.Vanity
{
    public static class VanityInventoryExtensions
    {
        public static VanityInventory GetVanityInventory(this IPlayer player)
        {
            var manager = player?.InventoryManager;
            if (manager == null) return null;
            if (manager.GetOwnInventory(VanityInventory.InventoryClassName) is VanityInventory existing) return existing;
            var inventory = new VanityInventory(player.PlayerUID, player.Entity?.Api);
            manager.Inventories[inventory.InventoryID] = inventory;
            return inventory;
        }
    }
}
