// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>A tamed creature's task of coming back to its owner (it stays close to the entity it follows).</summary>
    public class AiTaskComeToOwner : AiTaskStayCloseToEntity
    {
        public AiTaskComeToOwner(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { }
    }

    /// <summary>The same task, as configured in newer assets.</summary>
    public class AiTaskComeToOwnerR : AiTaskComeToOwner
    {
        public AiTaskComeToOwnerR(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { }
    }
}
