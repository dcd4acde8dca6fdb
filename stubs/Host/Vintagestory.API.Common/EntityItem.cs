// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public class EntityItem : Entity
    {
        public EntityItemSlot Slot;
        public long itemSpawnedMilliseconds;

        public EntityItem() { Slot = new EntityItemSlot(null); }

        public ItemStack Itemstack { get => Slot.Itemstack; set => Slot.Itemstack = value; }

        public virtual bool CanCollect(Entity byEntity) => Alive;
    }

    public class EntityItemSlot : ItemSlot
    {
        public EntityItem Ei;
        public EntityItemSlot(InventoryBase inventory) : base(inventory) { }
    }
}
