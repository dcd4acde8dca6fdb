/*
 * An AI seek task for an animated object that guards an owner: it finds the guarded entity through
 * a player UID in watched attributes, falling back to a stored entity id, and does nothing without
 * one or while commanded to sit. A creature is chosen only if it is the last one this task started
 * chasing and is alive, or if one of its active AI tasks is aggressively targeting the guarded
 * entity. The chased creature is remembered for 30 seconds after the chase starts. Players,
 * traders, pets, projectiles and a list of spell and summoned-object entity types are never
 * targeted.
 */
using dravolor.src.common.entity.familiar;
using dravolor.src.common.entity.projectile;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.spell.animateobject
{
    public class AiTaskAnimateObjectSeekTargetedEntityRM : AiTaskSeekEntity
    {
        public static string NAME { get; } = nameof(AiTaskAnimateObjectSeekTargetedEntityRM);

        Entity guardedEntity;
        Entity lastattackingEntity;
        long lastattackingEntityFoundMs;

        public AiTaskAnimateObjectSeekTargetedEntityRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            // Sets the base task's wait between target searches to 1000 ms.
            searchWaitMs = 1000;
        }

        public override bool ShouldExecute()
        {
            // Prefer UID-based owner lookup (with fallback to entity ID)
            string ownerUid = entity.WatchedAttributes.GetString("guardedPlayerUid", null);
            if (ownerUid != null)
            {
                IPlayer guardedPlayer = entity.World.PlayerByUid(ownerUid);
                guardedEntity = guardedPlayer?.Entity;
            }
            else
            {
                // With no owner UID stored, falls back to an entity id, which reads as 0 when
                // missing.
                long guardedId = entity.WatchedAttributes.GetLong("guardedEntityId", 0L);
                guardedEntity = entity.World.GetEntityById(guardedId);
            }
            if (guardedEntity == null) return false;
            if (entity.WatchedAttributes.GetBool("commandSit", false)) return false;

            // After 30000 ms without a new chase, the remembered creature is dropped and is no
            // longer a target by that rule alone.
            if (entity.World.ElapsedMilliseconds - lastattackingEntityFoundMs > 30000)
            {
                lastattackingEntity = null;
            }

            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            // An invalid target makes this return before the base start and before the target is
            // remembered.
            if (!IsValidTarget(targetEntity))
            {
                return;
            }

            base.StartExecute();

            lastattackingEntityFoundMs = entity.World.ElapsedMilliseconds;
            lastattackingEntity = targetEntity;
        }

        public override bool IsTargetableEntity(Entity e, float range)
        {
            if (!base.IsTargetableEntity(e, range)) return false;
            if (!IsValidTarget(e)) return false;

            EntityBehaviorTaskAI bhTaskAi = e.GetBehavior<EntityBehaviorTaskAI>();
            // Null when the creature has no task AI behavior; the null-conditional in the check
            // below then yields null, so only the remembered-creature rule can apply.
            IAiTask[] tasks = bhTaskAi?.TaskManager.ActiveTasksBySlot;

            // && binds tighter than ||: the remembered creature qualifies while alive, and any
            // creature qualifies if an active targetable task aims aggressively at the guarded
            // entity.
            return e == lastattackingEntity && e.Alive || tasks?.FirstOrDefault(task =>
                task is AiTaskBaseTargetable baseTar && baseTar.TargetEntity == guardedEntity && baseTar.AggressiveTargeting) != null;
        }

        private bool IsValidTarget(Entity targetEntity)
        {
            // A null entity is rejected first, which also covers StartExecute being called with no
            // target.
            if (targetEntity == null) return false;

            // Don't seek protected entities
            if (targetEntity is EntityPlayer || targetEntity is EntityTrader) return false;
            if (targetEntity is EntityProjectileBaseRM || targetEntity is EntityPetRM || targetEntity is EntityDummySpellEffectsRM)
            {
                return false;
            }
            if (targetEntity is EntityThrownMagiciansBrickRM || targetEntity is EntityProjectileSpellRegenerationBubbleRM || targetEntity is EntityProjectileSpellRegenerationOrbRM)
            {
                return false;
            }
            if (targetEntity is EntityProjectileSpellCleansingLightRM || targetEntity is EntityProjectileSpellSummonLightRM || targetEntity is EntityProjectileSpellCorpseExplosionRM)
            {
                return false;
            }
            if (targetEntity is EntityProjectileSpellMagicMissilesRM || targetEntity is EntityProjectileSpellRustNovaRM || targetEntity is EntityProjectileSpellRustOrbRM)
            {
                return false;
            }
            if (targetEntity is EntitySpellAnimateObjectRM || targetEntity is EntitySpellAttackingObjectRM || targetEntity is EntitySpellManaRegenObjectRM
                || targetEntity is EntitySpellSummonedObjectRM)
            {
                return false;
            }
            if (targetEntity is EntitySpellDebug1RM)
            {
                return false;
            }

            return true;
        }
    }
}
