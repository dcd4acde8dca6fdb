// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Turns the entity a little to look around for its duration; starts when its chance roll succeeds.</summary>
    public class AiTaskLookAround : AiTaskBase
    {
        protected float chance;

        public AiTaskLookAround(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            chance = taskConfig?["chance"].AsFloat(0.005f) ?? 0.005f;
        }

        public override bool ShouldExecute() => chance >= 1 || world.Rand.NextDouble() < chance;

        public override bool ContinueExecute(float dt)
        {
            entity.ServerPos.Yaw += dt;
            return base.ContinueExecute(dt);
        }
    }
}
