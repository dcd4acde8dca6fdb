/*
 * The sentinel's ranged attack: it shoots magic projectiles at targets out of melee reach, as
 * AiTaskShootMagicProjectileRM does, under its own task code.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entity.aitask.entityspecific.sentinel
{
    public class AiTaskSentinelRangeRM : AiTaskShootMagicProjectileRM
    {
        public static new string NAME { get; } = "AiTaskSentinelRangeRM";

        public AiTaskSentinelRangeRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;
        }
    }
}
