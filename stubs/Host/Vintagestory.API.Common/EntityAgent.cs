// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public class EntityAgent : Entity
    {
        public EntityControls Controls = new EntityControls();
        public EntityControls ServerControls = new EntityControls();
        public ItemSlot LeftHandItemSlot;
        public virtual ItemSlot RightHandItemSlot { get; set; }
        public virtual ItemSlot ActiveHandItemSlot => RightHandItemSlot;
        public IMountableSeat MountedOn;

        public virtual bool TryGiveItemStack(ItemStack itemstack) => false;

        public override bool ReceiveDamage(DamageSource damageSource, float damage) => base.ReceiveDamage(damageSource, damage);
    }
}
