/*
 * One of the four slots of a familiar's pet inventory (EntityBehaviorPetInventoryRM); it knows the
 * pet behaviour it belongs to.
 */
using Vintagestory.API.Common;

namespace dravolor.src.common.entitybehavior
{
    public class ItemSlotPet : ItemSlot
    {
        public readonly EntityBehaviorPetInventoryRM Owner;

        public ItemSlotPet(EntityBehaviorPetInventoryRM owner, InventoryBase inventory) : base(inventory)
        {
            Owner = owner;
        }
    }
}
