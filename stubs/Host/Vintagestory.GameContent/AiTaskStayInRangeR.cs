// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Keeps the entity between targetRangeMin and targetRangeMax of the nearest player: steps away when too close, towards when too far.</summary>
    public class AiTaskStayInRangeR : AiTaskBase
    {
        protected float moveSpeed, targetRangeMin, targetRangeMax, seekingRange;
        public Entity targetEntity;

        public AiTaskStayInRangeR(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            moveSpeed = taskConfig?["moveSpeed"].AsFloat(0.03f) ?? 0.03f;
            targetRangeMin = taskConfig?["targetRangeMin"].AsFloat(5) ?? 5;
            targetRangeMax = taskConfig?["targetRangeMax"].AsFloat(10) ?? 10;
            seekingRange = taskConfig?["seekingRange"].AsFloat(targetRangeMax + 15) ?? targetRangeMax + 15;
        }

        public override bool ShouldExecute()
        {
            targetEntity = AiTaskTargets.Nearest(entity, seekingRange, null);
            return targetEntity != null;
        }

        public override bool ContinueExecute(float dt)
        {
            targetEntity ??= AiTaskTargets.Nearest(entity, seekingRange, null);
            if (targetEntity == null || !targetEntity.Alive) return false;
            double dist = entity.ServerPos.DistanceTo(targetEntity.ServerPos);
            double middle = (targetRangeMin + targetRangeMax) / 2;
            if ((dist < targetRangeMin || dist > targetRangeMax) && !pathTraverser.Active)
                pathTraverser.NavigateTo_Async(AiTaskTargets.Away(entity, targetEntity.ServerPos.XYZ, middle - dist), moveSpeed, 0.5f, null, null);
            return base.ContinueExecute(dt);
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            pathTraverser.Stop();
            targetEntity = null;
        }
    }
}
