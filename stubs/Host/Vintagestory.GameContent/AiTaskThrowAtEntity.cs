// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A ranged attack task: picks the nearest targetable entity within maxDist; subclasses throw or shoot at it.</summary>
    public class AiTaskThrowAtEntity : AiTaskBaseTargetable
    {
        protected float maxDist = 15f;

        public AiTaskThrowAtEntity(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            maxDist = taskConfig?["maxDist"].AsFloat(15) ?? 15;
        }

        public override bool ShouldExecute()
        {
            if (cooldownUntilMs > entity.World.ElapsedMilliseconds) return false;
            targetEntity = entity.World.GetNearestEntity(entity.ServerPos.XYZ, maxDist, maxDist / 2, e => IsTargetableEntity(e, maxDist));
            return targetEntity != null;
        }
    }
}
