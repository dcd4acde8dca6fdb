/*
 * Three AI tasks pick melee or seek targets either from threats to a guarded entity or from a
 * directed target kept in the entity's watched attributes. The guarding melee task refreshes its
 * guarded entity on some calls, remembers the last target it started on for 30 seconds, and senses
 * only entities that are that remembered attacker or have an active aggressive targetable task
 * aimed at the guarded entity. The directed seek task adds the directed target to what the base
 * task would target and sense. The directed melee task narrows base sensing to that target alone.
 * All directed lookups go through DirectedTargetUtil, which can clear expired attributes as it
 * reads.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace RepairableLocust
{
    /// <summary>
    /// Melee attack AI that attacks entities targeting its guarded entity.
    /// </summary>
    public class AiTaskMeleeAttackTargetingEntityRepairableLocust : AiTaskMeleeAttack
    {
        /// <summary>
        /// Kept between calls and replaced only on the random refresh in ShouldExecute; while it is
        /// null the task never runs.
        /// </summary>
        private Entity guardedEntity;
        private Entity lastattackingEntity;
        /// <summary>
        /// Set in StartExecute and compared against World.ElapsedMilliseconds to expire
        /// lastattackingEntity.
        /// </summary>
        private long lastattackingEntityFoundMs;

        public AiTaskMeleeAttackTargetingEntityRepairableLocust(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
        }

        public override bool ShouldExecute()
        {
            if (entity.WatchedAttributes.GetBool("passiveMode"))
            {
                return false;
            }

            // About one call in ten refreshes the guarded entity, so changes to it can take
            // several ShouldExecute calls to show up.
            if (entity.World.Rand.NextDouble() < 0.1)
            {
                guardedEntity = GetGuardedEntity();
            }

            if (guardedEntity == null) return false;

            // Once 30000 ms pass after the last StartExecute, the remembered attacker is dropped
            // and can only be sensed again through its own AI tasks.
            if (entity.World.ElapsedMilliseconds - lastattackingEntityFoundMs > 30000)
            {
                lastattackingEntity = null;
            }

            // Cleared so that base.ShouldExecute is not handed the guarded entity as the entity
            // that attacked.
            if (attackedByEntity == guardedEntity)
            {
                attackedByEntity = null;
            }

            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            base.StartExecute();
            // Recorded after base.StartExecute so that the stored target is the one that call
            // leaves in targetEntity.
            lastattackingEntityFoundMs = entity.World.ElapsedMilliseconds;
            lastattackingEntity = targetEntity;
        }


        public override bool CanSense(Entity e, double range)
        {
            // Base sensing runs first, so the checks below can only reject entities, never add
            // them.
            if (!base.CanSense(e, range)) return false;

            if (entity.WatchedAttributes.GetBool("passiveMode"))
            {
                return false;
            }
            if (e == guardedEntity) return false;

            // Null for entities without task AI; such entities can match only through the
            // remembered-attacker clause.
            var aitasks = e.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager.ActiveTasksBySlot;

            // For example, a mob whose active targetable task has TargetEntity equal to the
            // guarded entity and AggressiveTargeting set is sensed. With AggressiveTargeting unset
            // it is sensed only if it is the living, remembered attacker.
            bool isAttackingGuarded =
                (e == lastattackingEntity && e.Alive)
                || (aitasks != null && aitasks.FirstOrDefault(task => task is AiTaskBaseTargetable t && t.TargetEntity == guardedEntity && t.AggressiveTargeting) != null);

            return isAttackingGuarded;
        }
    }






    public class AiTaskSeekDirectedTarget : AiTaskSeekEntity
    {
        public AiTaskSeekDirectedTarget(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            searchWaitMs = 1000; // want faster aggro
        }

        public override bool ShouldExecute()
        {
            // Sitting blocks this seek task, but the directed melee task below does not check
            // commandSit.
            if (entity.WatchedAttributes.GetBool("commandSit")) return false;

            // Without a valid directed target the task does not run, even if base seeking would
            // have found something.
            Entity target = DirectedTargetUtil.GetValidDirectedTarget(entity);
            if (target == null) return false;

            return base.ShouldExecute();

        }

        protected override bool GetIsTamed() { return true; }

        public override void StartExecute()
        {
            base.StartExecute();
            // Read again after base.StartExecute so the directed target replaces whatever base
            // chose. If the directed target lapsed in between, base's choice stays.
            Entity target = DirectedTargetUtil.GetValidDirectedTarget(entity);
            if (target != null)
            {
                targetEntity = target;
            }
        }

        public override bool IsTargetableEntity(Entity e, float range)
        {
            Entity target = DirectedTargetUtil.GetValidDirectedTarget(entity);
            // Matches by EntityId, so the directed target is targetable even when base rules would
            // refuse it. Every other entity falls back to base.
            if (target != null && e.EntityId == target.EntityId) return true;

            return base.IsTargetableEntity(e, range);
        }

        public override bool CanSense(Entity e, double range)
        {
            Entity target = DirectedTargetUtil.GetValidDirectedTarget(entity);
            // The directed target is sensed without base range or sensing checks.
            if (target != null && e.EntityId == target.EntityId)
            {
                return true;
            }
            return base.CanSense(e, range);
        }
    }






    public class AiTaskMeleeAttackDirectedTarget : AiTaskMeleeAttack
    {
        public AiTaskMeleeAttackDirectedTarget(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
        }

        public override bool ShouldExecute()
        {
            Entity target = DirectedTargetUtil.GetValidDirectedTarget(entity);
            if (target == null) return false;

            return base.ShouldExecute();
        }

        public override bool CanSense(Entity e, double range)
        {
            // Unlike the seek task, the directed target must first pass base sensing, and every
            // other entity is rejected.
            if (!base.CanSense(e, range)) return false;

            Entity target = DirectedTargetUtil.GetValidDirectedTarget(entity);
            if (target != null && e == target)
            {
                return true;
            }
            return false;
        }
    }




}
