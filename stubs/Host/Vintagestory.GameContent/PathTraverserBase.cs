// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>Walks an entity to a target. The stand-in finds no path: it walks the straight line, movingSpeed blocks per 1/60 s.</summary>
    public class PathTraverserBase
    {
        /// <summary>How fast (radians per second) the entity turns while walking.</summary>
        public float curTurnRadPerSec = 5f;
        /// <summary>Navigates as NavigateTo_Async; true when it started.</summary>
        public virtual bool NavigateTo(Vec3d target, float movingSpeed, float targetDistance, Action OnGoalReached, Action OnStuck, EnumAICreatureType creatureType = EnumAICreatureType.Default)
        {
            // Returns true for any non-null target, whereas the game's path search can fail and
            // return false.
            NavigateTo_Async(target, movingSpeed, targetDistance, OnGoalReached, OnStuck);
            return Active;
        }
        /// <summary>Heads for the current target again.</summary>
        public virtual void Retarget() { if (target != null) { Active = true; Ready = true; } }
        protected EntityAgent entity;
        protected Vec3d target;
        protected float movingSpeed, targetDistance;
        protected Action onGoalReached, onStuck;

        public PathTraverserBase(EntityAgent entity) { this.entity = entity; }

        public bool Active { get; set; }
        public bool Ready { get; protected set; }
        public Vec3d CurrentTarget => target;

        /// <summary>
        /// This stub ignores searchDepth and mhdistanceTolerance and calls onNoPath only for a null
        /// target; the game searches for a path in the background and calls onNoPath when it finds
        /// none.
        /// </summary>
        public virtual void NavigateTo_Async(Vec3d target, float movingSpeed, float targetDistance, Action OnGoalReached, Action OnStuck, Action onNoPath = null, int searchDepth = 10000, int mhdistanceTolerance = 0)
        {
            this.target = target?.Clone();
            this.movingSpeed = movingSpeed;
            this.targetDistance = targetDistance;
            onGoalReached = OnGoalReached;
            onStuck = OnStuck;
            if (this.target == null) { Active = false; Ready = false; onNoPath?.Invoke(); return; }
            Active = true;
            Ready = true;
        }

        /// <summary>Walks straight toward the target (no path search).</summary>
        public virtual bool WalkTowards(Vec3d target, float movingSpeed, float targetDistance, Action OnGoalReached, Action OnStuck, EnumAICreatureType creatureType = EnumAICreatureType.Default)
        {
            NavigateTo_Async(target, movingSpeed, targetDistance, OnGoalReached, OnStuck);
            return true;
        }

        public virtual void Stop()
        {
            Active = false;
            Ready = false;
            entity?.Controls.WalkVector.Set(0, 0, 0);
        }

        public virtual void OnGameTick(float dt)
        {
            if (!Active || target == null || entity == null) return;
            var pos = entity.ServerPos;
            double dx = target.X - pos.X, dz = target.Z - pos.Z;
            double dist = Math.Sqrt(dx * dx + dz * dz);
            if (dist <= targetDistance)
            {
                Active = false;
                entity.Controls.WalkVector.Set(0, 0, 0);
                onGoalReached?.Invoke();
                return;
            }
            double step = Math.Min(dist, movingSpeed * 60 * dt);
            pos.X += dx / dist * step;
            pos.Z += dz / dist * step;
            pos.Yaw = (float)Math.Atan2(dx, dz);
            entity.Controls.WalkVector.Set(dx / dist * movingSpeed, 0, dz / dist * movingSpeed);
            entity.Pos.SetFrom(pos);
        }
    }
}
