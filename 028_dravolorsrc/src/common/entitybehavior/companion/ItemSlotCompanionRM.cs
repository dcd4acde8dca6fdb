/*
 * The three special slots of a companion's inventory (EntityBehaviorCompanionInventoryRM): the
 * right hand, the left hand and the animus core, each holding a single item.
 */
using Vintagestory.API.Common;

namespace dravolor.src.common.entitybehavior.companion
{
    public class ItemSlotRightHandRM : ItemSlot
    {
        public ItemSlotRightHandRM(InventoryBase inventory) : base(inventory) { MaxSlotStackSize = 1; }
    }

    public class ItemSlotLeftHandRM : ItemSlot
    {
        public ItemSlotLeftHandRM(InventoryBase inventory) : base(inventory) { MaxSlotStackSize = 1; }
    }

    public class ItemSlotAnimusCoreRM : ItemSlot
    {
        public ItemSlotAnimusCoreRM(InventoryBase inventory) : base(inventory) { MaxSlotStackSize = 1; }
    }
}
