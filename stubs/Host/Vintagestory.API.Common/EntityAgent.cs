// Stand-in for the host game's API.
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public class EntityAgent : Entity
    {
        public override bool IsCreature => true;
        public EntityControls Controls = new EntityControls();
        /// <summary>Ends the interaction the entity's hands are in (use or attack); false when it goes on.</summary>
        public virtual bool TryStopHandAction(bool isCancel, EnumItemUseCancelReason cancelReason = EnumItemUseCancelReason.ReleasedMouse)
        {
            Controls.HandUse = EnumHandInteract.None;
            return true;
        }
        /// <summary>Yaw of the body, which may lag behind the head.</summary>
        public virtual float BodyYaw { get; set; }
        public EntityControls ServerControls = new EntityControls();
        protected EntityControls servercontrols => ServerControls;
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
        /// <summary>Whether the agent may despawn when out of range.</summary>
        public bool AllowDespawn = true;
        /// <summary>The face of the block the agent climbs into, or null.</summary>
        public Vintagestory.API.MathTools.BlockFacing ClimbingIntoFace;

        /// <summary>The agent dealt damage to another: each of its behaviours hears of it.</summary>
        public virtual void DidAttack(DamageSource source, EntityAgent targetEntity)
        {
            EnumHandling handled = EnumHandling.PassThrough;
            foreach (var b in Behaviors.ToArray()) { b.DidAttack(source, targetEntity, ref handled); if (handled == EnumHandling.PreventSubsequent) break; }
        }

        public virtual bool TryGiveItemStack(ItemStack itemstack) => false;

        /// <summary>How fast the agent may walk: its blended "walkspeed" stat.</summary>
        public virtual double GetWalkSpeedMultiplier(double groundDragFactor = 0.3) => Stats.GetBlended("walkspeed");

        /// <summary>Sits down on a free seat: the seat takes the agent as passenger and its entity hears of it.</summary>
        public virtual bool TryMount(IMountableSeat onmount)
        {
            if (onmount is EntitySeat seat)
            {
                if (seat.Passenger != null) return false;
                seat.Passenger = this;
            }
            MountedOn = onmount;
            (onmount as Vintagestory.GameContent.EntityRideableSeat)?.DidMount(this);
            (onmount?.Entity as IMountableListener)?.DidMount(this);
            return true;
        }

        /// <summary>Leaves the seat the agent sits on.</summary>
        public virtual bool TryUnmount()
        {
            var seat = MountedOn;
            if (seat == null) return false;
            (seat as Vintagestory.GameContent.EntityRideableSeat)?.DidUnmount(this);
            if (seat is EntitySeat es) es.Passenger = null;
            MountedOn = null;
            (seat.Entity as IMountableListener)?.DidUnmount(this);
            return true;
        }

        /// <summary>The plain post-hit immunity: while the "invulnerable" activity runs, hits do nothing; a hit that lands starts it for 500 ms. Heals pass.</summary>
        public override bool ReceiveDamage(DamageSource damageSource, float damage)
        {
            bool heal = damageSource?.Type == EnumDamageType.Heal;
            if (!heal && IsActivityRunning("invulnerable")) return false;
            bool hurt = base.ReceiveDamage(damageSource, damage);
            if (hurt && !heal) SetActivityRunning("invulnerable", 500);
            return hurt;
        }
        public override void ReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Unknown, float saturationLossDelay = 10, float nutritionGainMultiplier = 1)
            => base.ReceiveSaturation(saturation, foodCat, saturationLossDelay, nutritionGainMultiplier);
    }
}
