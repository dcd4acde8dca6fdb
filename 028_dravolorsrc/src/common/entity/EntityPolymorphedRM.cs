/*
 * Runs a timed transformation on the server. SetOriginalEntity writes the original creature's type
 * code, health, id and a duration into this entity's Attributes. Each server tick counts the
 * duration down and writes it back, so Initialize can read it again after a reload. When the time
 * runs out, or when anything tries to kill this form, RestoreOriginalEntity spawns a new entity of
 * the original type at the same position and facing, and sets its health. It then sends a
 * polymorph shader effect and removes this form through the base Die. A restored flag, kept in
 * both a field and Attributes, stops restoration from running twice.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity
{
    /// <summary>
    /// Rust Bound Magic entity class for temporary polymorph forms.
    /// This class stores the original entity's code, health and id so it can be restored when the polymorph ends.
    /// </summary>
    public class EntityPolymorphedRM : EntityAgent
    {
        /// <summary>
        /// Attribute keys under which the polymorph state is kept on this entity, so the state is
        /// read back on Initialize rather than living only in fields.
        /// </summary>
        private const string ATTR_ORIGINAL_ENTITY_CODE = "polymorphOriginalEntityCode";
        private const string ATTR_ORIGINAL_ENTITY_HEALTH = "polymorphOriginalEntityHealth";
        private const string ATTR_ORIGINAL_ENTITY_ID = "polymorphOriginalEntityId";
        private const string ATTR_DURATION_REMAINING = "polymorphDurationRemaining";
        private const string ATTR_RESTORED = "polymorphOriginalRestored";

        /// <summary>
        /// Mirrors the ATTR_RESTORED attribute; once true, ticks and Die stop trying to restore.
        /// </summary>
        private bool originalRestored;
        /// <summary>
        /// Seconds left before restoration; zero or less means "not yet loaded or already expired",
        /// and OnGameTick then rereads the attribute.
        /// </summary>
        private float polymorphDurationRemaining;

        public static string NAME { get; } = "EntityPolymorphedRM";

        public bool IsSummonedCreature { get; set; }

        public EntityPolymorphedRM()
        {
        }

        public override float MaterialDensity => 100;

        public override bool ApplyGravity => true;

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Only the server reloads the saved state, because all countdown and restore logic
            // runs on the server side.
            if (api.Side.IsServer())
            {
                originalRestored = Attributes.GetBool(ATTR_RESTORED, false);
                polymorphDurationRemaining = Attributes.GetFloat(ATTR_DURATION_REMAINING, 0f);
            }
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
        }

        public override string GetInfoText()
        {
            StringBuilder builder = new StringBuilder();

            // Builds the info text only from the behaviors, skipping the base entity's own info
            // text.
            foreach (EntityBehavior behavior in SidedProperties.Behaviors)
            {
                behavior.GetInfoText(builder);
            }

            return builder.ToString();
        }

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            // Client copies and already-restored forms do nothing beyond the base tick.
            if (World == null || World.Side != EnumAppSide.Server || originalRestored)
            {
                return;
            }

            if (Attributes.GetBool(ATTR_RESTORED, false))
            {
                originalRestored = true;
                return;
            }

            // A zero field after a reload or a fresh spawn is refilled from the attribute before
            // the time is treated as expired.
            if (polymorphDurationRemaining <= 0f)
            {
                polymorphDurationRemaining = Attributes.GetFloat(ATTR_DURATION_REMAINING, 0f);
            }

            // If no positive duration was ever stored (SetOriginalEntity never succeeded),
            // restoration runs at once; with no stored code, that path logs an error and removes
            // the form.
            if (polymorphDurationRemaining <= 0f)
            {
                RestoreOriginalEntity();
                return;
            }

            // Example: a 10 s duration with dt = 0.05 reaches zero after 200 ticks. It then writes
            // 0 and restores; otherwise it writes the new remainder so a save keeps the progress.
            polymorphDurationRemaining -= dt;

            if (polymorphDurationRemaining <= 0f)
            {
                Attributes.SetFloat(ATTR_DURATION_REMAINING, 0f);
                RestoreOriginalEntity();
            }
            else
            {
                Attributes.SetFloat(ATTR_DURATION_REMAINING, polymorphDurationRemaining);
            }
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
        }

        /// <summary>
        /// The transformed form never drops loot, whatever its entity type would normally give.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
        {
            return Array.Empty<ItemStack>();
        }

        /// <summary>
        /// Stores the original entity data and the polymorph duration.
        /// The entity code remains the current transformed form.
        /// </summary>
        public bool SetOriginalEntity(EntityAgent originalEntity, float durationSeconds)
        {
            // Rejects client calls, a missing original or code, polymorphing an entity that is
            // already a polymorph, and durations of zero or less. The false result means nothing
            // was stored.
            if (World == null || World.Side != EnumAppSide.Server || originalEntity == null || originalEntity.Code == null || originalEntity is EntityPolymorphedRM || durationSeconds <= 0f)
            {
                return false;
            }

            EntityBehaviorHealth originalHealthBehavior = originalEntity.GetBehavior<EntityBehaviorHealth>();
            // An original with no health behavior is recorded with 1 health.
            float originalHealth = originalHealthBehavior?.Health ?? 1f;

            Attributes.SetString(ATTR_ORIGINAL_ENTITY_CODE, originalEntity.Code.ToString());
            Attributes.SetFloat(ATTR_ORIGINAL_ENTITY_HEALTH, originalHealth);
            Attributes.SetLong(ATTR_ORIGINAL_ENTITY_ID, originalEntity.EntityId);
            Attributes.SetFloat(ATTR_DURATION_REMAINING, durationSeconds);
            Attributes.SetBool(ATTR_RESTORED, false);

            polymorphDurationRemaining = durationSeconds;
            originalRestored = false;

            return true;
        }

        /// <summary>
        /// Restores the original untransformed player or mob.
        /// </summary>
        protected void RestoreOriginalEntity()
        {
            // Guards against restoring twice, whether from a later tick or from Die after a tick
            // already restored.
            if (World == null || World.Side != EnumAppSide.Server || originalRestored || Attributes.GetBool(ATTR_RESTORED, false))
            {
                return;
            }

            // Defaults apply when SetOriginalEntity was never called: no code, 1 health, id 0. The
            // id is only used in log messages, because restoration creates a new entity rather
            // than reviving the old one.
            string originalEntityCode = Attributes.GetString(ATTR_ORIGINAL_ENTITY_CODE, null);
            float originalHealth = Attributes.GetFloat(ATTR_ORIGINAL_ENTITY_HEALTH, 1f);
            long originalEntityId = Attributes.GetLong(ATTR_ORIGINAL_ENTITY_ID, 0L);

            // Each failure path removes the form without a replacement and logs the reason.
            if (string.IsNullOrWhiteSpace(originalEntityCode))
            {
                Api.Logger.Error("Could not restore polymorphed entity. The original entity code is missing.");
                RemovePolymorphedEntity();
                return;
            }

            EntityProperties originalEntityType = World.GetEntityType(new AssetLocation(originalEntityCode));

            if (originalEntityType == null)
            {
                Api.Logger.Error("Could not restore polymorphed entity type '{0}'. Original entity ID was {1}.", originalEntityCode, originalEntityId);
                RemovePolymorphedEntity();
                return;
            }

            Entity restoredEntity = World.ClassRegistry.CreateEntity(originalEntityType);

            if (restoredEntity == null)
            {
                Api.Logger.Error("Could not create restored polymorphed entity type '{0}'. Original entity ID was {1}.", originalEntityCode, originalEntityId);
                RemovePolymorphedEntity();
                return;
            }

            // The new entity takes this form's position and rotation, so it appears exactly where
            // the transformed creature stood.
            Vec3d restorePos = Pos.XYZ.Clone();
            float yaw = Pos.Yaw;
            float pitch = Pos.Pitch;
            float roll = Pos.Roll;

            restoredEntity.Pos.SetPos(restorePos);
            restoredEntity.Pos.Yaw = yaw;
            restoredEntity.Pos.Pitch = pitch;
            restoredEntity.Pos.Roll = roll;
            restoredEntity.ServerPos.SetFrom(restoredEntity.Pos);

            // The flag is set before spawning, so anything that calls Die during the spawn does
            // not start a second restore.
            originalRestored = true;
            Attributes.SetBool(ATTR_RESTORED, true);

            try
            {
                World.SpawnEntity(restoredEntity);
            }
            catch (Exception exception)
            {
                Api.Logger.Error("Failed to spawn restored polymorphed entity type '{0}': {1}", originalEntityCode, exception);
                // On a spawn failure the flag is cleared and the form stays alive, so the next
                // server tick sees the expired timer and tries again.
                originalRestored = false;
                Attributes.SetBool(ATTR_RESTORED, false);
                return;
            }

            if (restoredEntity is EntityAgent restoredAgent)
            {
                EntityBehaviorHealth restoredHealthBehavior = restoredAgent.GetBehavior<EntityBehaviorHealth>();

                if (restoredHealthBehavior != null)
                {
                    // Health is set after spawning and clamped to between 1 and the new entity's
                    // maximum. For example, a stored 0.3 becomes 1, and a stored 25 with max 20
                    // becomes 20.
                    restoredHealthBehavior.Health = GameMath.Clamp(originalHealth, 1f, restoredHealthBehavior.MaxHealth);
                }
            }

            Vec4f highEnergyColorVec = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));
            Vec4f lowEnergyColorVec = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));

            // Both colors are plain white; the effect is sent at the restored entity's position
            // and dimension.
            RMHelpers.SendPacketShaderWorldEffect(
                restoredEntity.World,
                restoredEntity.Pos.XYZ,
                restoredEntity.Pos.Dimension,
                EShaderWorldEffectType.SpellPolymorph,
                highEnergyColorVec,
                lowEnergyColorVec,
                3000f,
                1f,
                64f
            );

            RemovePolymorphedEntity();
        }

        protected void RemovePolymorphedEntity()
        {
            if (World == null || World.Side != EnumAppSide.Server)
            {
                return;
            }

            // Calls the base Die directly. The overridden Die would call RestoreOriginalEntity
            // again while the flag is still false after an early failure, and that would recurse.
            base.Die(EnumDespawnReason.Expire, null);
        }

        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            // While unrestored on the server, any death or despawn reason is turned into a
            // restoration instead. Killing the form brings back the original rather than leaving a
            // corpse.
            if (World != null && World.Side == EnumAppSide.Server && !originalRestored && !Attributes.GetBool(ATTR_RESTORED, false))
            {
                RestoreOriginalEntity();
                return;
            }

            base.Die(reason, damageSourceForDeath);
        }
    }
}
