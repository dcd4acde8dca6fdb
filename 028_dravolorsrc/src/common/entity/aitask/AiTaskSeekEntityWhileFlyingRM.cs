/*
 * Seeks its target like AiTaskSeekEntityRM but flies straight at it: each tick the motion points
 * from the creature to the target at the task's move speed, up and down included, until it is
 * within one block.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entity.aitask
{
    public class AiTaskSeekEntityWhileFlyingRM : AiTaskSeekEntityRM
    {
        public static new string NAME { get; } = "AiTaskSeekEntityWhileFlyingRM";

        public AiTaskSeekEntityWhileFlyingRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig) { }

        public override void StartExecute() { }

        public override bool ContinueExecute(float dt)
        {
            if (targetEntity == null || !targetEntity.Alive) return false;
            var dir = targetEntity.ServerPos.XYZ.Sub(entity.ServerPos.XYZ);
            double dist = dir.Length();
            if (dist <= 1) { entity.ServerPos.Motion.Set(0, 0, 0); return false; }
            entity.ServerPos.Motion.Set(dir.X / dist * moveSpeed, dir.Y / dist * moveSpeed, dir.Z / dist * moveSpeed);
            return true;
        }

        public override void FinishExecute(bool cancelled)
        {
            entity.ServerPos.Motion.Set(0, 0, 0);
            targetEntity = null;
        }
    }
}
