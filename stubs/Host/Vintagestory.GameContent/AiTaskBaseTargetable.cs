// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>An AI task aimed at another entity: its target, whether it means harm, and what it can sense.</summary>
    public abstract class AiTaskBaseTargetable : AiTaskBase
    {
        public Entity targetEntity;
        /// <summary>The last entity that hurt this one, for tasks that strike back.</summary>
        protected Entity attackedByEntity;
        /// <summary>How long (ms) the task waits between searches for a target.</summary>
        protected int searchWaitMs;
        /// <summary>World time (ms) when attackedByEntity last hurt this one.</summary>
        protected long attackedByEntityMs;
        /// <summary>An extra filter on the entities the task may target.</summary>
        public System.Func<Entity, bool> OnIsSuitableTarget;
        /// <summary>Whether the task turns on whoever hurt the entity.</summary>
        protected bool retaliateAttacks = true;

        protected AiTaskBaseTargetable(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { }

        public Entity TargetEntity => targetEntity;
        /// <summary>True when the task means to harm its target.</summary>
        public virtual bool AggressiveTargeting => true;

        /// <summary>A living other entity the task may aim at: one it can sense that passes OnIsSuitableTarget.</summary>
        public virtual bool IsTargetableEntity(Entity e, float range)
            => e != null && e != entity && e.Alive && CanSense(e, range) && (OnIsSuitableTarget == null || OnIsSuitableTarget(e));

        /// <summary>Whether the target stands within minDist horizontally and minVerDist vertically of this entity.</summary>
        protected virtual bool hasDirectContact(Entity targetEntity, float minDist, float minVerDist)
        {
            var a = entity.ServerPos; var b = targetEntity.ServerPos;
            double dx = a.X - b.X, dz = a.Z - b.Z;
            return dx * dx + dz * dz <= minDist * minDist && System.Math.Abs(a.Y - b.Y) <= minVerDist;
        }

        /// <summary>Sets targetPos 10 blocks away from this entity, opposite to the given heading (yaw towards the threat).</summary>
        protected void updateTargetPosFleeMode(Vintagestory.API.MathTools.Vec3d targetPos, float yaw)
            => targetPos.Set(entity.ServerPos.X - System.Math.Sin(yaw) * 10, entity.ServerPos.Y, entity.ServerPos.Z - System.Math.Cos(yaw) * 10);

        public override void OnEntityHurt(DamageSource source, float damage)
        {
            if (source?.SourceEntity == null && source?.CauseEntity == null) return;
            attackedByEntity = source.CauseEntity ?? source.SourceEntity;
            attackedByEntityMs = entity.World.ElapsedMilliseconds;
        }

        /// <summary>The entity's taming generation (0 for wild ones).</summary>
        protected int GetOwnGeneration() => entity.WatchedAttributes.GetInt("generation", 0);

        /// <summary>A player that has not attacked this entity.</summary>
        protected bool isNonAttackingPlayer(Entity e) => e is EntityPlayer && e != attackedByEntity;

        /// <summary>Whether the creature is tamed (a tamed creature leaves players alone).</summary>
        protected virtual bool GetIsTamed() => false;

        /// <summary>The entity it guards: the player of its watched "guardedPlayerUid", else the entity of "guardedEntityId".</summary>
        protected Entity GetGuardedEntity()
        {
            string uid = entity.WatchedAttributes.GetString("guardedPlayerUid", null);
            if (uid != null) return entity.World.PlayerByUid(uid)?.Entity;
            return entity.World.GetEntityById(entity.WatchedAttributes.GetLong("guardedEntityId", 0));
        }

        /// <summary>A living other entity within range.</summary>
        public virtual bool CanSense(Entity e, double range)
            => e != null && e != entity && e.Alive && e.ServerPos.SquareDistanceTo(entity.ServerPos.XYZ) <= range * range;
    }
}
