/*
 * Chooses where an item taken from a container should go and moves it there, dropping it into the
 * world when no slot can take it.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Coinage.Extensions;

internal static class InventoryExtensions
{
    public static ItemSlot GetBestSuitedInventorySlot(this IPlayer player, IInventory sourceInventory, ItemSlot sourceSlot)
    {
        var activeHotbarSlot = player.InventoryManager.ActiveHotbarSlot;

        // An empty active hotbar slot is preferred. In creative mode, null is returned otherwise,
        // and TryPutIntoOrDrop treats null as no target and drops the item.
        if (activeHotbarSlot != null && activeHotbarSlot.Empty)
        {
            return activeHotbarSlot;
        }

        if (player.WorldData.CurrentGameMode == EnumGameMode.Creative)
        {
            return null;
        }

        return player.InventoryManager.GetBestSuitedSlot(sourceSlot);
    }

    public static int TryPutIntoOrDrop(this ItemSlot slot, ItemSlot targetSlot, IWorldAccessor world, Vec3d pos, Vec3d velocity = null, int quantity = 1)
    {
        if (targetSlot != null && targetSlot.CanHold(slot))
        {
            return slot.TryPutInto(world, targetSlot, quantity);
        }

        // The whole stack is dropped whatever quantity was asked for, and quantity is returned as
        // the moved count.
        world.SpawnItemEntity(slot.TakeOutWhole(), pos, velocity);
        slot.MarkDirty();
        return quantity;
    }
}
