// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Walks back to the nearest entity of entityCode within searchRange when it is farther than maxDistance.</summary>
    public class AiTaskStayCloseToEntity : AiTaskBase
    {
        protected string entityCode;
        protected float moveSpeed, searchRange, maxDistance;
        public Entity targetEntity;
        /// <summary>Whether the entity may teleport to its target when it is further than teleportAfterRange.</summary>
        protected bool allowTeleport;
        protected float teleportAfterRange = 30;
        /// <summary>A random offset from the target it walks to, and whether the last walk got stuck.</summary>
        protected Vintagestory.API.MathTools.Vec3d targetOffset = new Vintagestory.API.MathTools.Vec3d();
        protected bool stuck;

        public AiTaskStayCloseToEntity(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            entityCode = taskConfig?["entityCode"].AsString("player") ?? "player";
            moveSpeed = taskConfig?["movespeed"].AsFloat(0.03f) ?? 0.03f;
            searchRange = taskConfig?["searchRange"].AsFloat(25) ?? 25;
            maxDistance = taskConfig?["maxDistance"].AsFloat(3) ?? 3;
            allowTeleport = taskConfig?["allowTeleport"].AsBool(false) ?? false;
            teleportAfterRange = taskConfig?["teleportAfterRange"].AsFloat(30) ?? 30;
        }

        public override bool ShouldExecute()
        {
            targetEntity = AiTaskTargets.Nearest(entity, searchRange, new[] { entityCode });
            return targetEntity != null && entity.ServerPos.DistanceTo(targetEntity.ServerPos) > maxDistance;
        }

        public override void StartExecute()
        {
            base.StartExecute();
            targetEntity ??= AiTaskTargets.Nearest(entity, searchRange, new[] { entityCode });
            if (targetEntity != null) pathTraverser.NavigateTo_Async(targetEntity.ServerPos.XYZ, moveSpeed, maxDistance - 1, null, null);
        }

        public override bool ContinueExecute(float dt)
            => targetEntity != null && targetEntity.Alive && pathTraverser.Active && base.ContinueExecute(dt);

        protected virtual void OnGoalReached() { pathTraverser.Stop(); }
        protected virtual void OnStuck() { stuck = true; }

        /// <summary>Teleports next to the target when allowed and the target is further than teleportAfterRange.</summary>
        protected virtual void tryTeleport()
        {
            if (!allowTeleport || targetEntity == null || entity.ServerPos.DistanceTo(targetEntity.ServerPos) <= teleportAfterRange) return;
            entity.TeleportTo(targetEntity.ServerPos.XYZ.Add(targetOffset));
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            pathTraverser.Stop();
        }
    }
}
