// Stand-in for the host game's API.
using System.Text;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public abstract class EntityBehavior
    {
        public Entity entity;

        protected EntityBehavior(Entity entity) { this.entity = entity; }

        public abstract string PropertyName();
        public virtual void Initialize(EntityProperties properties, JsonObject attributes) { }
        public virtual void AfterInitialized(bool onFirstSpawn) { }
        public virtual void OnGameTick(float deltaTime) { }
        public virtual void OnEntitySpawn() { }
        public virtual void OnEntityLoaded() { }
        public virtual void OnEntityDespawn(EntityDespawnData despawn) { }
        public virtual void OnEntityReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Unknown, float saturationLossDelay = 10, float nutritionGainMultiplier = 1) { }
        public virtual void OnEntityDeath(DamageSource damageSourceForDeath) { }
        public virtual void OnEntityReceiveDamage(DamageSource damageSource, ref float damage) { }
        public virtual void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled) { }
        public virtual void GetInfoText(StringBuilder infotext) { }
        public virtual void ToBytes(bool forClient) { }
        public virtual void FromBytes(bool isSync) { }
    }

    public enum EnumInteractMode { Attack, Interact }
}
