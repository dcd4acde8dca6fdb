/*
 * Walks towards the nearest entity of the task's entity codes within its seeking range, as the
 * creatures of this mod list it in their AI task lists.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask
{
    public class AiTaskSeekEntityRM : AiTaskSeekEntity
    {
        public static string NAME { get; } = "AiTaskSeekEntityRM";

        public AiTaskSeekEntityRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { }
    }
}
