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
        /// <summary>Called after the entity's shape was made into a mesh (on the client).</summary>
        public virtual void OnTesselated() { }
        public virtual void OnEntitySpawn() { }
        public virtual void OnEntityLoaded() { }
        public virtual void OnEntityDespawn(EntityDespawnData despawn) { }
        public virtual void OnEntityReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Unknown, float saturationLossDelay = 10, float nutritionGainMultiplier = 1) { }
        public virtual void OnEntityDeath(DamageSource damageSourceForDeath) { }
        public virtual void OnEntityReceiveDamage(DamageSource damageSource, ref float damage) { }
        public virtual void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled) { }
        public virtual void GetInfoText(StringBuilder infotext) { }
        /// <summary>Client: may change the entity's shape before it is tesselated.</summary>
        public virtual void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements) { }
        public virtual void OnEntityRevive() { }
        /// <summary>Called on the attacker's behaviours when its entity dealt damage to another.</summary>
        public virtual void DidAttack(DamageSource source, EntityAgent targetEntity, ref EnumHandling handled) { }
        /// <summary>Called when the entity lands.</summary>
        public virtual void OnFallToGround(Vec3d lastTerrainContact, double withYMotion) { }
        /// <summary>Called on the client when a new server position arrived.</summary>
        public virtual void OnReceivedServerPos(bool isTeleport, ref EnumHandling handled) { }
        public virtual void OnReceivedClientPacket(Vintagestory.API.Server.IServerPlayer player, int packetid, byte[] data, ref EnumHandling handled) { }
        public virtual void OnReceivedServerPacket(int packetid, byte[] data, ref EnumHandling handled) { }
        public virtual Vintagestory.API.Common.WorldInteraction[] GetInteractionHelp(Vintagestory.API.Client.IClientWorldAccessor world, EntitySelection es, Vintagestory.API.Client.IClientPlayer player, ref EnumHandling handled) => null;
        public virtual void ToBytes(bool forClient) { }
        public virtual void FromBytes(bool isSync) { }
    }

    public enum EnumInteractMode { Attack, Interact }
}
