/*
 * Runs a short server-side prospecting routine: drill once, walk to a random nearby spot, drill
 * again, then stop. It runs only while the watched flag AllowedToProspectAssist is set and the
 * watched int locustdrilldurability is at least 1. One durability point is spent per run.
 * ContinueExecute advances the State field as each drill animation ends, and the path traverser's
 * callbacks move it back to drilling or end it. Both finishing and getting stuck remove the flag,
 * so each grant of the flag gives one run.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;


namespace RepairableLocust
{
    public class AiTaskProspectingAssist : AiTaskBase
    {
        /// <summary>
        /// Trace with 1: drill, StartMove sets hopsDone to 1 and walks, drill again, StartMove sets
        /// hopsDone to 2 and sets Done. That is two drills and one walk.
        /// </summary>
        private static int maxHops = 1;

        private enum State
        {
            Idle,
            Drilling,
            Moving,
            Done
        }

        private State state;
        private Vec3d targetPos;
        private int hopsDone;



        public AiTaskProspectingAssist(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
        }

        public override bool ShouldExecute()
        {
            return
                entity.World.Side == EnumAppSide.Server &&
                entity.Alive && 
                entity.WatchedAttributes.GetBool("AllowedToProspectAssist") &&
                !(entity.WatchedAttributes.GetInt("locustdrilldurability")<1);
        }

        public override void StartExecute()
        {
            base.StartExecute();
            // Reset on each run so every grant gets the full number of hops.
            hopsDone = 0;
            StartDrill();
            var x = entity as EntityRepairableLocust;
            // Decremented once per run, not once per drill.
            x.drilldurability--;
            entity.World.PlaySoundAt(new AssetLocation("game:sounds/creature/locust/idle"), entity, null, true, 32);
        }




        public override bool ContinueExecute(float dt)
        {
            base.ContinueExecute(dt);
            switch (state)
            {
                case State.Drilling:
                    // A missing AnimManager makes this condition true, so the routine skips
                    // straight to moving.
                    if (entity.AnimManager?.IsAnimationActive("drill") != true)
                    {
                        StartMove();
                    }

                    return true;

                case State.Moving:
                    // Restarts the run animation on any tick where it is not active during the
                    // walk.
                    if (entity.AnimManager != null && entity.AnimManager.IsAnimationActive("run") != true)
                    {
                        entity.AnimManager.StartAnimation("run");
                    }
                    return true;

                case State.Done:
                    return false;
            }

            // Idle and any other state keep the task running.
            return true;
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            // Movement and both animations stop whether the task was cancelled or reached Done.
            pathTraverser?.Stop();
            entity.AnimManager?.StopAnimation("run");
            entity.AnimManager?.StopAnimation("drill");

            // With the flag gone, ShouldExecute returns false until the flag is set again.
            // MarkPathDirty sends the removal to clients.
            entity.WatchedAttributes.RemoveAttribute("AllowedToProspectAssist");
            entity.WatchedAttributes.MarkPathDirty("AllowedToProspectAssist");
        }

        private void StartDrill()
        {
            state = State.Drilling;
            pathTraverser?.Stop();

            entity.AnimManager?.StopAnimation("run");
            entity.AnimManager?.StartAnimation("drill");
            entity.World.PlaySoundAt(new AssetLocation("repairablelocust:sounds/locust_quick_drill"), entity, null, true, 32);
        }

        private void StartMove()
        {
            hopsDone++;
            if (hopsDone > maxHops)
            {
                state = State.Done;
                return;
            }

            state = State.Moving;
            entity.AnimManager?.StopAnimation("drill");

            // Each offset lies in [-2.5, 2.5), so the goal is within 2.5 blocks on each horizontal
            // axis at the same height.
            double dx = (rand.NextDouble() - 0.5) * 5;
            double dz = (rand.NextDouble() - 0.5) * 5;

            targetPos = entity.Pos.XYZ.AddCopy(dx, 0, dz);

            // Walks at speed 0.017 and counts as arrived within 0.2 blocks; the callbacks decide
            // whether the routine drills again or ends.
            pathTraverser.WalkTowards(
                targetPos,
                0.017f,
                0.2f,
                OnGoalReached,
                OnStuck
            );
        }

        private void OnGoalReached()
        {
            pathTraverser?.Stop();
            // Arrival loops back into drilling, and the next end of the drill animation calls
            // StartMove, which checks the hop limit.
            StartDrill();
        }

        private void OnStuck()
        {
            // Done makes the next ContinueExecute return false. The flag is also cleared here, in
            // the path callback.
            state = State.Done;

            entity.WatchedAttributes.RemoveAttribute("AllowedToProspectAssist");
            entity.WatchedAttributes.MarkPathDirty("AllowedToProspectAssist");
        }


    }
}
