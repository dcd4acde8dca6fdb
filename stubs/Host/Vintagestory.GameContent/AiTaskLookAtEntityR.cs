// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Turns the entity to face the nearest player (or entity of its entityCodes) within seekingRange.</summary>
    public class AiTaskLookAtEntityR : AiTaskBase
    {
        protected string[] entityCodes;
        protected float seekingRange;
        public Entity targetEntity;

        public AiTaskLookAtEntityR(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            entityCodes = taskConfig?["entityCodes"].AsStringArray(null);
            seekingRange = taskConfig?["seekingRange"].AsFloat(15) ?? 15;
        }

        public override bool ShouldExecute()
        {
            targetEntity = AiTaskTargets.Nearest(entity, seekingRange, entityCodes);
            return targetEntity != null;
        }

        public override bool ContinueExecute(float dt)
        {
            targetEntity ??= AiTaskTargets.Nearest(entity, seekingRange, entityCodes);
            if (targetEntity == null || !targetEntity.Alive) return false;
            AiTaskTargets.LookAt(entity, targetEntity.ServerPos.XYZ);
            return base.ContinueExecute(dt);
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            targetEntity = null;
        }
    }
}
