/*
 * Lights the ravager's fuse: once a player it can target stands within the trigger range, the
 * task sets the shared trigger attribute that EntityRavagerRM reads each tick to count down and
 * explode.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask
{
    public class AiTaskRavagerExplosionRM : AiTaskBaseTargetable
    {
        public static string NAME { get; } = "AiTaskRavagerExplosionRM";
        private readonly float triggerRange;

        public AiTaskRavagerExplosionRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            triggerRange = taskConfig?["triggerRange"].AsFloat(4f) ?? 4f;
        }

        public override bool ShouldExecute()
        {
            if (entity.WatchedAttributes.GetInt("event-watchedattribute-trigger_rm", 0) == 1) return false;
            targetEntity = entity.World.GetNearestEntity(entity.ServerPos.XYZ, triggerRange, triggerRange, e => e is EntityPlayer && IsTargetableEntity(e, triggerRange));
            return targetEntity != null;
        }

        public override void StartExecute()
        {
            base.StartExecute();
            entity.WatchedAttributes.SetInt("event-watchedattribute-trigger_rm", 1);
        }

        public override bool ContinueExecute(float dt) => false;
    }
}
