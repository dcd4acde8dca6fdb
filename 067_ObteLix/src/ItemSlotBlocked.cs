/*
 * Item slot that refuses every put, take and merge, so its contents never change through player
 * interaction with the slot.
 */
using Vintagestory.API.Common;

namespace ObteLix
{
    public class ItemSlotBlocked : ItemSlot
    {
        public ItemSlotBlocked(InventoryBase inventory) : base(inventory)
        {
        }

        public override bool CanHold(ItemSlot sourceSlot)
        {
            return false;
        }

        public override bool CanTake()
        {
            return false;
        }

        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority)
        {
            return false;
        }
    }
}
