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

        protected AiTaskBaseTargetable(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { }

        public Entity TargetEntity => targetEntity;
        /// <summary>True when the task means to harm its target.</summary>
        public virtual bool AggressiveTargeting => true;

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
