/*
 * Setup helpers for block-entity inventories: create one lazily, hook a transition-speed handler
 * without doubling it, and run a per-slot callback over a range or over the whole inventory.
 */
using Vintagestory.API.Common;

namespace AlteVik.Shared.Util;

/// <summary>
/// Small lifecycle wrappers for block-entity inventories.
/// </summary>
internal static class InventoryLifecycleHelper
{
    /// <summary>
    /// createInventory runs only when the reference is null. configure runs on every call, existing
    /// inventories included, so it must be safe to repeat.
    /// </summary>
    public static InventoryGeneric Ensure(
        ref InventoryGeneric? inventory,
        Func<InventoryGeneric> createInventory,
        Action<InventoryGeneric>? configure = null)
    {
        inventory ??= createInventory();
        configure?.Invoke(inventory);
        return inventory;
    }

    public static void AttachTransitionSpeed(InventoryBase inventory, CustomGetTransitionSpeedMulDelegate handler)
    {
        // Removing a delegate that is not subscribed does nothing, so removing first leaves
        // exactly one subscription however often this is called.
        inventory.OnAcquireTransitionSpeed -= handler;
        inventory.OnAcquireTransitionSpeed += handler;
    }

    public static void RefreshSlotCapacities(
        InventoryBase inventory,
        int start,
        int count,
        Action<ItemSlot, int, ItemStack> configureSlot)
    {
        if (inventory == null || count <= 0)
        {
            return;
        }

        // The range is clamped to the inventory, and empty slots are skipped, so configureSlot
        // always receives a non-null stack.
        var end = Math.Min(inventory.Count, start + count);
        for (var i = Math.Max(0, start); i < end; i++)
        {
            var slot = inventory[i];
            if (slot.Itemstack == null)
            {
                continue;
            }

            configureSlot(slot, i, slot.Itemstack);
        }
    }

    /// <summary>
    /// Unlike the range overload, this visits every slot, empty ones included, passing a null stack
    /// for them. The index comes first in the callback.
    /// </summary>
    public static void RefreshSlotCapacities(
        InventoryBase inventory,
        Action<int, ItemSlot, ItemStack?> configureSlot)
    {
        if (inventory == null)
        {
            return;
        }

        for (var i = 0; i < inventory.Count; i++)
        {
            var slot = inventory[i];
            configureSlot(i, slot, slot.Itemstack);
        }
    }
}
