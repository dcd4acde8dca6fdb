using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace RepairableLocust
{
    /// <summary>
    /// Seek AI that chases entities targeting its guarded entity; the seek counterpart of
    /// AiTaskMeleeAttackTargetingEntityRepairableLocust, with the same sensing rules.
    /// </summary>
    public class AiTaskSeekTargetingEntityRepairableLocust : AiTaskSeekEntity
    {
        private Entity guardedEntity;
        private Entity lastattackingEntity;
        private long lastattackingEntityFoundMs;

        public AiTaskSeekTargetingEntityRepairableLocust(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
        }

        public override bool ShouldExecute()
        {
            if (entity.WatchedAttributes.GetBool("passiveMode")) return false;

            // Like the melee twin, the guarded entity is looked up again on about one call in ten.
            if (entity.World.Rand.NextDouble() < 0.1)
            {
                guardedEntity = GetGuardedEntity();
            }

            if (guardedEntity == null) return false;

            if (entity.World.ElapsedMilliseconds - lastattackingEntityFoundMs > 30000)
            {
                lastattackingEntity = null;
            }

            if (attackedByEntity == guardedEntity)
            {
                attackedByEntity = null;
            }

            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            base.StartExecute();
            lastattackingEntityFoundMs = entity.World.ElapsedMilliseconds;
            lastattackingEntity = targetEntity;
        }

        /// <summary>
        /// Only entities attacking the guarded entity pass: the remembered attacker while alive, or
        /// one with an active aggressive targeting task aimed at the guarded entity.
        /// </summary>
        public override bool CanSense(Entity e, double range)
        {
            if (!base.CanSense(e, range)) return false;
            if (entity.WatchedAttributes.GetBool("passiveMode")) return false;
            if (e == guardedEntity) return false;

            var aitasks = e.GetBehavior<EntityBehaviorTaskAI>()?.TaskManager.ActiveTasksBySlot;

            return (e == lastattackingEntity && e.Alive)
                || (aitasks != null && aitasks.Any(task => task is AiTaskBaseTargetable t && t.TargetEntity == guardedEntity && t.AggressiveTargeting));
        }
    }
}
