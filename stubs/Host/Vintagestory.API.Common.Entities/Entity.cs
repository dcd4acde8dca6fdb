// Stand-in for the host game's API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common.Entities
{
    public abstract class Entity : RegistryObject
    {
        /// <summary>The entity, or the first of its behaviours, as T (e.g. IMountable); null when neither is one.</summary>
        public T GetInterface<T>() where T : class => this as T ?? Behaviors.OfType<T>().FirstOrDefault();
        public long EntityId;
        /// <summary>How far (blocks) from a player the entity is simulated.</summary>
        public int SimulationRange = 128;
        public IWorldAccessor World;
        public ICoreAPI Api;
        public EntityProperties Properties;
        public EntitySidedProperties SidedProperties = new EntitySidedProperties();
        public EntityPos Pos = new EntityPos();
        public Vec3d LocalEyePos = new Vec3d();
        public EntityPos ServerPos = new EntityPos();
        public EntityPos PreviousServerPos = new EntityPos();
        public bool Alive = true;
        public EnumEntityState State = EnumEntityState.Active;
        /// <summary>Whether ray picks are handed down to the behaviors, and whether the server keeps the animation poses.</summary>
        public bool trickleDownRayIntersects;
        public bool requirePosesOnServer;
        public SyncedTreeAttribute WatchedAttributes = new SyncedTreeAttribute();
        public SyncedTreeAttribute Attributes = new SyncedTreeAttribute();
        public EntityDespawnData DespawnReason;
        public bool Swimming, FeetInLiquid, OnGround, Collided;
        public bool IsOnFire;
        public long InChunkIndex3d;
        public EntityStats Stats = new EntityStats();
        /// <summary>Where the entity last stood before it began to fall.</summary>
        public Vec3d PositionBeforeFalling = new Vec3d();
        /// <summary>Raised by the physics when the entity hits something, with its motion at the impact.</summary>
        public event Action<double> OnImpact;
        /// <summary>The physics' part: the entity hits something with this motion.</summary>
        public void TriggerImpact(double motion) => OnImpact?.Invoke(motion);
        public Cuboidf CollisionBox = new Cuboidf();
        public Cuboidf SelectionBox = new Cuboidf();
        /// <summary>How far the entity reaches to touch (attack) another.</summary>
        public double touchDistance, touchDistanceSq;
        /// <summary>The light the entity gives off (hue, saturation, value), or null.</summary>
        public virtual byte[] LightHsv { get; set; }
        /// <summary>Half the selection box's width plus a small reach.</summary>
        public virtual double GetTouchDistance() => SelectionBox.XSize / 2 + 0.3;
        /// <summary>A box of the given width (centred) and height standing on the entity's position.</summary>
        public void SetSelectionBox(float length, float height) => SelectionBox = new Cuboidf(-length / 2, 0, -length / 2, length / 2, height, length / 2);
        public void SetCollisionBox(float length, float height) => CollisionBox = new Cuboidf(-length / 2, 0, -length / 2, length / 2, height, length / 2);
        /// <summary>The entity's animations (the stand-in loads no shapes: the manager keeps the running codes).</summary>
        public IAnimationManager AnimManager { get; set; } = new AnimationManager();

        public EntityPos SidedPos => World?.Side == EnumAppSide.Client ? Pos : ServerPos;
        public List<EntityBehavior> Behaviors => SidedProperties.Behaviors;
        public virtual bool IsInteractable => true;
        public virtual bool ShouldDespawn => !Alive;
        public virtual double FrustumSphereRadius => Math.Max(3, Math.Max(SelectionBox.XSize, SelectionBox.YSize));
        public virtual bool IsCreature => false;
        public virtual bool ApplyGravity => true;
        /// <summary>kg/m³; under water's 1000 the entity floats.</summary>
        public virtual float MaterialDensity => 3000;
        /// <summary>The world time (ms) the entity caught fire.</summary>
        public long OnFireBeginTotalMs;
        /// <summary>The entity type's variant values (e.g. "wood").</summary>
        public Dictionary<string, string> Variant => Properties?.Variant ?? new Dictionary<string, string>();
        /// <summary>Plays one of the entity type's sounds (e.g. "death"); the stand-in plays nothing.</summary>
        public virtual void PlayEntitySound(string type, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 24) { }
        /// <summary>Client: ripples where the entity moves through water; the stand-in draws nothing.</summary>
        public virtual void SpawnWaterMovementParticles(float quantityMul, double offx = 0, double offy = 0, double offz = 0) { }
        /// <summary>Client: spawns the entity's ambient particles (the stand-in's manager draws nothing).</summary>
        public virtual void OnAsyncParticleTick(float dt, Vintagestory.API.Client.IAsyncParticleManager manager) { }
        /// <summary>Client: the mouse/key hints shown when the player looks at the entity.</summary>
        /// <summary>What the behaviours offer to show when looking at the entity; null when none offers anything.</summary>
        public virtual Vintagestory.API.Common.WorldInteraction[] GetInteractionHelp(Vintagestory.API.Client.IClientWorldAccessor world, EntitySelection es, Vintagestory.API.Client.IClientPlayer player)
        {
            var handled = EnumHandling.PassThrough;
            List<Vintagestory.API.Common.WorldInteraction> all = null;
            foreach (var b in Behaviors.ToArray())
            {
                var wis = b.GetInteractionHelp(world, es, player, ref handled);
                if (wis != null) (all ??= new List<Vintagestory.API.Common.WorldInteraction>()).AddRange(wis);
                if (handled == EnumHandling.PreventSubsequent) break;
            }
            return all?.ToArray();
        }

        /// <summary>The entity's tags changed and are to be sent to the clients; the stand-in sends nothing.</summary>
        public virtual void MarkTagsDirty() { }

        /// <summary>Keeps the entity ticking even where no player is near.</summary>
        public bool AlwaysActive;

        /// <summary>An entity packet from a client (see IClientNetworkAPI.SendEntityPacket): each behaviour may handle it.</summary>
        public virtual void OnReceivedClientPacket(Vintagestory.API.Server.IServerPlayer player, int packetid, byte[] data)
        {
            var handled = EnumHandling.PassThrough;
            foreach (var b in Behaviors.ToArray())
            {
                b.OnReceivedClientPacket(player, packetid, data, ref handled);
                if (handled == EnumHandling.PreventSubsequent) break;
            }
        }

        /// <summary>An entity packet from the server (see IServerNetworkAPI.SendEntityPacket): each behaviour may handle it.</summary>
        /// <summary>Client: the animations the server says are running, by code hash, with their speeds.</summary>
        public virtual void OnReceivedServerAnimations(int[] activeAnimations, int activeAnimationsCount, float[] activeAnimationSpeeds) { }
        public virtual void OnReceivedServerPacket(int packetid, byte[] data)
        {
            var handled = EnumHandling.PassThrough;
            foreach (var b in Behaviors.ToArray())
            {
                b.OnReceivedServerPacket(packetid, data, ref handled);
                if (handled == EnumHandling.PreventSubsequent) break;
            }
        }

        /// <summary>Brings a dead entity back to life; its behaviours hear of it (the health one refills).</summary>
        public virtual void Revive()
        {
            Alive = true;
            DespawnReason = null;
            foreach (var b in Behaviors.ToArray()) b.OnEntityRevive();
        }
        public virtual string GetName() => Code?.ToString();

        public virtual void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            Api = api;
            World = api.World;
            Properties = properties;
            if (properties != null && Code == null) Code = properties.Code;
            // The eyes sit at the type's eye height above the feet.
            if (properties != null) LocalEyePos.Y = properties.EyeHeight;
            // An entity without a box of its own (a player has one) takes its type's.
            if (properties != null && CollisionBox.XSize == 0 && CollisionBox.YSize == 0) CollisionBox = properties.SpawnCollisionBox;
            this.InChunkIndex3d = InChunkIndex3d;
            (AnimManager as AnimationManager)?.Init(api, this);
            // The behaviours the type lists for this side are made from their registered classes, each initialized with its own JSON.
            var sided = api.Side == EnumAppSide.Server ? (EntitySidedProperties)properties?.Server : properties?.Client;
            var typed = new List<(EntityBehavior, JsonObject)>();
            foreach (var json in sided?.BehaviorsAsJsonObj ?? new JsonObject[0])
            {
                var code = json["code"].AsString();
                if (code == null || HasBehavior(code)) continue;
                var b = api.ClassRegistry.CreateEntityBehavior(this, code);
                if (b == null) { api.World.Logger.Warning("Entity {0}: no entity behavior class '{1}'", Code, code); continue; }
                AddBehavior(b);
                typed.Add((b, json));
            }
            foreach (var b in Behaviors.ToArray())
            {
                var t = typed.Find(x => x.Item1 == b);
                b.Initialize(properties, t.Item2 ?? properties?.Attributes);
            }
        }

        public virtual void AfterInitialized(bool onFirstSpawn) { foreach (var b in Behaviors.ToArray()) b.AfterInitialized(onFirstSpawn); }
        public virtual void OnGameTick(float dt) { foreach (var b in Behaviors.ToArray()) b.OnGameTick(dt); }
        /// <summary>The entity's shape is about to be made into a mesh (on the client); the stand-in meshes nothing, the behaviors are told.</summary>
        public virtual void OnTesselation(ref Shape entityShape, string shapePathForLogging) { foreach (var b in Behaviors.ToArray()) b.OnTesselated(); }
        /// <summary>The entity went active or inactive (e.g. its chunk unloaded).</summary>
        public virtual void OnStateChanged(EnumEntityState beforeState) { }
        public virtual void OnEntitySpawn() { foreach (var b in Behaviors.ToArray()) b.OnEntitySpawn(); }
        public virtual void OnEntityLoaded() { foreach (var b in Behaviors.ToArray()) b.OnEntityLoaded(); }
        public virtual void OnEntityDespawn(EntityDespawnData despawn) { foreach (var b in Behaviors.ToArray()) b.OnEntityDespawn(despawn); }

        /// <summary>Named activities and the world time (ms) each runs until.</summary>
        public Dictionary<string, long> ActivityTimers = new Dictionary<string, long>();
        public bool IsActivityRunning(string key) => ActivityTimers.TryGetValue(key, out var until) && until > (World?.ElapsedMilliseconds ?? 0);
        public void SetActivityRunning(string key, int milliseconds) => ActivityTimers[key] = (World?.ElapsedMilliseconds ?? 0) + milliseconds;

        /// <summary>Sets the entity on fire.</summary>
        public virtual void Ignite() => IsOnFire = true;

        /// <summary>What the entity drops when it dies or is picked up; none by default.</summary>
        public virtual ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer) => new ItemStack[0];
        /// <summary>Called when the entity's physics makes it touch a solid block.</summary>
        public virtual void OnCollided() { }
        /// <summary>Called when the entity's physics makes it enter a liquid.</summary>
        public virtual void OnCollideWithLiquid() { }
        /// <summary>Whether another entity may pick this one up.</summary>
        public virtual bool CanCollect(Entity byEntity) => false;
        /// <summary>Whether the entity is saved with its chunk.</summary>
        public virtual bool StoreWithChunk => true;
        /// <summary>Called when the entity lands; each behaviour hears of the landing.</summary>
        public virtual void OnFallToGround(double motionY) { foreach (var b in Behaviors.ToArray()) b.OnFallToGround(Pos.XYZ, motionY); }
        /// <summary>Called after the entity took damage.</summary>
        public virtual void OnHurt(DamageSource dmgSource, float damage) { }

        public virtual bool ReceiveDamage(DamageSource damageSource, float damage)
        {
            if (!Alive) return false;
            foreach (var b in Behaviors.ToArray()) b.OnEntityReceiveDamage(damageSource, ref damage);
            if (damage > 0) WatchedAttributes.SetFloat("onHurt", damage);
            // A hit plays the plain "hurt" animation, the killing one too.
            if (damage > 0) AnimManager?.StartAnimation("hurt");
            if (damage > 0) OnHurt(damageSource, damage);
            return damage > 0;
        }

        /// <summary>The entity eats: each behaviour hears of the saturation gained.</summary>
        public virtual void ReceiveSaturation(float saturation, EnumFoodCategory foodCat = EnumFoodCategory.Unknown, float saturationLossDelay = 10, float nutritionGainMultiplier = 1)
        {
            if (!Alive) return;
            foreach (var b in Behaviors.ToArray()) b.OnEntityReceiveSaturation(saturation, foodCat, saturationLossDelay, nutritionGainMultiplier);
        }

        public virtual void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            if (!Alive) return;
            Alive = false;
            if (reason == EnumDespawnReason.Death)
            {
                foreach (var b in Behaviors.ToArray()) b.OnEntityDeath(damageSourceForDeath);
                (Api as Vintagestory.Common.CoreAPIBase)?.EventBase.TriggerEntityDeath(this, damageSourceForDeath);
            }
            DespawnReason = new EntityDespawnData { Reason = reason, DamageSourceForDeath = damageSourceForDeath };
        }

        public virtual void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            var handled = EnumHandling.PassThrough;
            foreach (var b in Behaviors.ToArray())
            {
                b.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);
                if (handled == EnumHandling.PreventSubsequent) break;
            }
        }

        public virtual string GetInfoText()
        {
            var sb = new StringBuilder();
            foreach (var b in Behaviors) b.GetInfoText(sb);
            return sb.ToString();
        }

        public virtual void TeleportTo(Vec3d position) { ServerPos.SetPos(position); Pos.SetPos(position); }
        public virtual void TeleportTo(EntityPos position) { ServerPos.SetFrom(position); Pos.SetFrom(position); }
        public virtual void TeleportTo(EntityPos position, System.Action onTeleported) { TeleportTo(position); onTeleported?.Invoke(); }

        /// <summary>The entity's saved state (the id stays the world's to give): code, position, alive flag and both attribute trees.</summary>
        public virtual void ToBytes(System.IO.BinaryWriter writer, bool forClient)
        {
            foreach (var b in Behaviors) b.ToBytes(forClient);
            writer.Write(Code?.ToString() ?? "");
            var p = ServerPos;
            writer.Write(p.X); writer.Write(p.Y); writer.Write(p.Z);
            writer.Write(p.Yaw); writer.Write(p.Pitch); writer.Write(p.Roll); writer.Write(p.Dimension);
            writer.Write(Alive);
            WatchedAttributes.ToBytes(writer);
            Attributes.ToBytes(writer);
        }

        public virtual void FromBytes(System.IO.BinaryReader reader, bool isSync)
        {
            var code = reader.ReadString();
            Code = code.Length > 0 ? new AssetLocation(code) : null;
            ServerPos.SetPos(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            ServerPos.Yaw = reader.ReadSingle(); ServerPos.Pitch = reader.ReadSingle(); ServerPos.Roll = reader.ReadSingle(); ServerPos.Dimension = reader.ReadInt32();
            Pos.SetFrom(ServerPos);
            Alive = reader.ReadBoolean();
            WatchedAttributes.FromBytes(reader);
            Attributes.FromBytes(reader);
            foreach (var b in Behaviors) b.FromBytes(isSync);
        }

        /// <summary>As FromBytes, then maps a code renamed since the save (old code to new) to its current code.</summary>
        public virtual void FromBytes(System.IO.BinaryReader reader, bool isSync, Dictionary<string, string> serversideRemaps)
        {
            FromBytes(reader, isSync);
            if (Code != null && serversideRemaps != null && serversideRemaps.TryGetValue(Code.ToShortString(), out var code)) Code = new AssetLocation(code);
        }

        public virtual void TeleportTo(BlockPos position) => TeleportTo(position.ToVec3d());
        public virtual void TeleportToDouble(double x, double y, double z, Action onTeleported = null) { TeleportTo(new Vec3d(x, y, z)); onTeleported?.Invoke(); }
        public virtual void MarkShapeModified() { }
        /// <summary>Called once the entity's mesh was built.</summary>
        public virtual void OnTesselated() { }
        /// <summary>Stand-in: the codes of the animations now playing (also kept by the animation manager where the entity has one).</summary>
        public readonly System.Collections.Generic.HashSet<string> AnimationCodes = new System.Collections.Generic.HashSet<string>();
        public virtual void StartAnimation(string code) { AnimationCodes.Add(code); AnimManager?.StartAnimation(code); }
        public virtual void StopAnimation(string code) { AnimationCodes.Remove(code); AnimManager?.StopAnimation(code); }

        public T GetBehavior<T>() where T : EntityBehavior => Behaviors.OfType<T>().FirstOrDefault();
        public EntityBehavior GetBehavior(string name) => Behaviors.FirstOrDefault(b => b.PropertyName() == name);
        public bool HasBehavior<T>() where T : EntityBehavior => GetBehavior<T>() != null;
        public bool HasBehavior(string name) => GetBehavior(name) != null;
        public void AddBehavior(EntityBehavior behavior) => Behaviors.Add(behavior);
        public void RemoveBehavior(EntityBehavior behavior) => Behaviors.Remove(behavior);
    }

    public class EntitySidedProperties
    {
        public List<EntityBehavior> Behaviors = new List<EntityBehavior>();
        /// <summary>The behaviours' JSON as the entity type lists them for this side.</summary>
        public JsonObject[] BehaviorsAsJsonObj = new JsonObject[0];
    }

    public enum EnumEntityState { Active = 0, Inactive = 1, Despawned = 2 }
}
