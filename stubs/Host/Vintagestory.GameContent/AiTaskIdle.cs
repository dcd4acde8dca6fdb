// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Stands still for its duration, playing its animation; starts when its chance roll succeeds (always at chance 1 or more).</summary>
    public class AiTaskIdle : AiTaskBase
    {
        protected float chance;
        protected string animation;

        public AiTaskIdle(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            chance = taskConfig?["chance"].AsFloat(0.005f) ?? 0.005f;
            animation = taskConfig?["animation"].AsString(null);
        }

        public override bool ShouldExecute() => IsInValidDayTimeHours(false) && (chance >= 1 || world.Rand.NextDouble() < chance);

        public override void StartExecute()
        {
            base.StartExecute();
            pathTraverser.Stop();
            if (animation != null) entity.StartAnimation(animation);
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);
            if (animation != null) entity.StopAnimation(animation);
        }
    }
}
