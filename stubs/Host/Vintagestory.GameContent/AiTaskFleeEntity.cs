// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Runs away from the nearest entity of its entityCodes within seekingRange until fleeingDistance lies between them.</summary>
    public class AiTaskFleeEntity : AiTaskBase
    {
        protected string[] entityCodes;
        protected float moveSpeed, seekingRange, fleeingDistance;
        public Entity targetEntity;

        public AiTaskFleeEntity(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            entityCodes = taskConfig?["entityCodes"].AsStringArray(new[] { "player" });
            moveSpeed = taskConfig?["movespeed"].AsFloat(taskConfig["moveSpeed"].AsFloat(0.02f)) ?? 0.02f;
            seekingRange = taskConfig?["seekingRange"].AsFloat(25) ?? 25;
            fleeingDistance = taskConfig?["fleeingDistance"].AsFloat(seekingRange + 15) ?? seekingRange + 15;
        }

        public override bool ShouldExecute()
        {
            targetEntity = AiTaskTargets.Nearest(entity, seekingRange, entityCodes);
            return targetEntity != null;
        }

        /// <summary>Started directly (e.g. by ExecuteTask) it flees from the nearest matching entity in fleeing distance.</summary>
        public override void StartExecute()
        {
            base.StartExecute();
            targetEntity ??= AiTaskTargets.Nearest(entity, fleeingDistance, entityCodes);
            if (targetEntity == null) return;
            pathTraverser.NavigateTo_Async(AiTaskTargets.Away(entity, targetEntity.ServerPos.XYZ, fleeingDistance), moveSpeed, 0.5f, null, null);
        }

        public override bool ContinueExecute(float dt)
            => targetEntity != null && targetEntity.Alive && pathTraverser.Active && entity.ServerPos.DistanceTo(targetEntity.ServerPos) < fleeingDistance && base.ContinueExecute(dt);

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            pathTraverser.Stop();
            targetEntity = null;
        }
    }
}
