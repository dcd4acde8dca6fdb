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

        /// <summary>What the agent is doing, read from its controls and state.</summary>
        public EnumEntityActivity CurrentControls =>
            (Controls.TriesToMove ? EnumEntityActivity.Move : EnumEntityActivity.Idle)
            | (Controls.Sprint ? EnumEntityActivity.SprintMode : 0)
            | (Controls.Sneak ? EnumEntityActivity.SneakMode : 0)
            | (Controls.IsFlying ? EnumEntityActivity.Fly : 0)
            | (Controls.Gliding ? EnumEntityActivity.Glide : 0)
            | (Controls.FloorSitting ? EnumEntityActivity.FloorSitting : 0)
            | (Swimming ? EnumEntityActivity.Swim : 0)
            | (MountedOn != null ? EnumEntityActivity.Mounted : 0)
            | (Alive ? 0 : EnumEntityActivity.Dead);
        public long HerdId;

        public virtual bool TryGiveItemStack(ItemStack itemstack) => false;

        public override bool ReceiveDamage(DamageSource damageSource, float damage) => base.ReceiveDamage(damageSource, damage);
    }
}
