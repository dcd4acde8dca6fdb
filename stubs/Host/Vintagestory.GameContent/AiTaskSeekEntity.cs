// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Walks to the nearest entity of its entityCodes within seekingRange until it is within reach (1 block).</summary>
    public class AiTaskSeekEntity : AiTaskBaseTargetable
    {
        protected string[] entityCodes;
        protected float moveSpeed, seekingRange;

        public AiTaskSeekEntity(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            entityCodes = taskConfig?["entityCodes"].AsStringArray(new[] { "player" });
            moveSpeed = taskConfig?["movespeed"].AsFloat(taskConfig["moveSpeed"].AsFloat(0.02f)) ?? 0.02f;
            seekingRange = taskConfig?["seekingRange"].AsFloat(25) ?? 25;
        }

        public override bool ShouldExecute()
        {
            targetEntity = entity.World.GetNearestEntity(entity.ServerPos.XYZ, seekingRange, seekingRange, e => IsTargetableEntity(e, seekingRange));
            return targetEntity != null;
        }

        /// <summary>A living entity (not the seeker) of the task's entity codes that it can sense; a tamed seeker leaves players alone.</summary>
        public override bool IsTargetableEntity(Entity e, float range)
            => e != entity && e.Alive && (entityCodes == null ? e is EntityPlayer : AiTaskTargets.Matches(e, entityCodes)) && !(e is EntityPlayer && GetIsTamed()) && CanSense(e, range);

        public override void StartExecute()
        {
            base.StartExecute();
            if (targetEntity != null) pathTraverser.NavigateTo_Async(targetEntity.ServerPos.XYZ, moveSpeed, 1, null, null);
        }

        public override bool ContinueExecute(float dt)
            => targetEntity != null && targetEntity.Alive && entity.ServerPos.DistanceTo(targetEntity.ServerPos) > 1 && base.ContinueExecute(dt);

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            pathTraverser.Stop();
            targetEntity = null;
        }
    }
}
