/*
 * Returns the vanity inventory the player's manager already has, or makes one and stores it under
 * its inventory id so later calls find that same one.
 */
using Vintagestory.API.Common;

namespace CombatOverhaul.Vanity
{
    /// <summary>Finds a player's vanity inventory, made with the player's inventories on first use.</summary>
    public static class VanityInventoryExtensions
    {
        public static VanityInventory GetVanityInventory(this IPlayer player)
        {
            var manager = player?.InventoryManager;
            // Without a manager there is nowhere to keep it, so null is returned.
            if (manager == null) return null;
            if (manager.GetOwnInventory(VanityInventory.InventoryClassName) is VanityInventory existing) return existing;
            var inventory = new VanityInventory(player.PlayerUID, player.Entity?.Api);
            manager.Inventories[inventory.InventoryID] = inventory;
            return inventory;
        }
    }
}
