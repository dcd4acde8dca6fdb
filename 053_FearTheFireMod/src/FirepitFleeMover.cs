/*
 * An AI task that TaskAI never starts, because ShouldExecute returns false; its owner calls Start,
 * then Tick each frame, then Stop. While running, it paths the entity straight away from a stored
 * avoid position to a point FIREPIT_FEAR_RADIUS + 6 blocks beyond the entity's current spot. It
 * picks a new point after a random interval between retargetMin and retargetMax seconds, or
 * whenever the path traverser goes idle. It keeps a run animation playing, with walk as a
 * fallback, and stops both on Stop.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace FearTheFireMod
{
    public class FirepitFleeMover: AiTaskBase
    {
        private readonly float moveSpeed;
        private readonly float retargetMin, retargetMax;
        /// <summary>
        /// Seconds left before the next retarget; reset by NextRetarget, and set to 0.05 when a
        /// goal is reached.
        /// </summary>
        private float retargetIn;
        private bool running;
        private Vec3d avoidPos;

        public bool IsRunning => running;
        public bool PathActive => pathTraverser.Active;
        public bool PathReady => pathTraverser.Ready;

        private AnimationMetaData moveAnim;

        private string moveAnimCode =
            "run"; // "run" is common on wolves/quadrupeds

        public FirepitFleeMover(EntityAgent entity,
            float moveSpeed, float retargetMin, float retargetMax)
            : base(entity, JsonObject.FromJson("{}"), JsonObject.FromJson("{}"))
        {
            // The clamps keep speed positive and the retarget window ordered. For example,
            // arguments (0, 2, 1) give speed 0.01, min 2 and max 2.
            this.moveSpeed = Math.Max(0.01f, moveSpeed);
            this.retargetMin = Math.Max(0.1f, retargetMin);
            this.retargetMax = Math.Max(this.retargetMin, retargetMax);
            moveAnim = new AnimationMetaData
            {
                Code = moveAnimCode,
                Animation = moveAnimCode,
                AnimationSpeed = 1.0f,
                EaseInSpeed = 1.0f,
                EaseOutSpeed = 1.0f
            }.Init();
        }

        // Not driven via TaskAI: these return false so TaskAI ignores it. Everything happens in Tick().
        public override bool ShouldExecute() { return false; }
        public override void StartExecute() { /* not used since we manage ticks externally */ }
        public override bool CanContinueExecute() { return false; }
        public override bool ContinueExecute(float dt) { return false; }
        /// <summary>
        /// Routing FinishExecute to Stop means that if TaskAI ever ends this task, the path and the
        /// run animation end too.
        /// </summary>
        public override void FinishExecute(bool cancelled) { Stop(); }

        public void UpdateAvoidPos(Vec3d pos)
        {
            // Cloned so later changes to the caller's vector don't move the flee target.
            avoidPos = pos?.Clone();
        }

        public bool Start(Vec3d avoid)
        {
            // Use a steady avoid target captured at start
            if (avoid != null)
                avoidPos = avoid.Clone();
            else
                avoidPos = entity.ServerPos.XYZ.Clone();

            retargetIn = NextRetarget();
            StartMoveAnim();
            GoTo(ChoosePoint());
            running = true; // <-- mark active
            return true;
        }

        public void Stop()
        {
            pathTraverser.Stop();
            StopMoveAnim();
            running = false; // <-- not active
        }


        public bool Tick(float dt)
        {
            if (!running) return false;

            // enforce valid day-time hours right where we're about to navigate
            if (!IsInValidDayTimeHours(false))
            {
                // Only the animation stops here. running stays true and the path is left alone, so
                // a later Tick within valid hours resumes retargeting.
                StopMoveAnim();
                return false;
            }

            retargetIn -= dt;
            // Retargets on timer expiry or when the traverser is no longer active, such as after
            // reaching a goal or failing to path.
            if (retargetIn <= 0f || !pathTraverser.Active)
            {
                retargetIn = NextRetarget();
                GoTo(ChoosePoint());
            }

            // keep locomotion anim pinned
            if (!entity.AnimManager.IsAnimationActive(moveAnimCode) && !entity.AnimManager.IsAnimationActive("walk"))
                StartMoveAnim();
            return true;
        }

        private float NextRetarget()
        {
            double t = world.Rand.NextDouble();
            // Example: min 1, max 2, random 0.5 gives 1.5 seconds. When max equals min, a 0.01
            // span is used so the interval still varies slightly.
            return (float)(retargetMin + t * Math.Max(0.01, retargetMax - retargetMin));
        }

        private Vec3d ChoosePoint()
        {
            var me = entity.ServerPos.XYZ;

            // direction away from firepit
            double dx = me.X - avoidPos.X;
            double dz = me.Z - avoidPos.Z;
            double mag = Math.Sqrt(dx * dx + dz * dz);
            // When standing on the avoid point, the direction away is undefined, so a random unit
            // direction on the horizontal plane is used.
            if (mag < 0.0001)
            {
                double ang = world.Rand.NextDouble() * Math.PI * 2.0;
                dx = Math.Cos(ang);
                dz = Math.Sin(ang);
                mag = 1.0;
            }

            dx /= mag;
            dz /= mag;

            // target is beyond the fear radius
            double travel = FearTheFireSystem.FIREPIT_FEAR_RADIUS + 6.0;
            return new Vec3d(me.X + dx * travel, me.Y, me.Z + dz * travel);
        }

        private void GoTo(Vec3d pos)
        {
            pathTraverser.NavigateTo_Async(
                pos,
                moveSpeed,
                0.25f, // target accuracy
                OnGoalReached,
                OnStuck,
                null,
                1000,
                1
            );
        }

        private void OnGoalReached()
        {
            // pick new target soon
            retargetIn = 0.05f;
            pathTraverser.Active = true;
        }

        private void OnStuck()
        {
        }

        // --- helpers ---
        private void StartMoveAnim()
        {
            var am = entity.AnimManager;

            // Stop competing "mode-wide" anims so they can't override the run clip
            if (am.IsAnimationActive("stand")) am.StopAnimation("stand");
            // These clips are stopped first so they cannot override the run clip once it starts.
            if (am.IsAnimationActive("idle")) am.StopAnimation("idle");
            if (am.IsAnimationActive("idlealert")) am.StopAnimation("idlealert");
            if (am.IsAnimationActive("rear")) am.StopAnimation("rear");
            if (am.IsAnimationActive("walk")) am.StopAnimation("walk");

            // Start the run (or fallback) only if not already active
            if (!am.IsAnimationActive(moveAnimCode))
            {
                am.StartAnimation(moveAnim);
                // If run still isn't reported active right after starting it, walk is started
                // instead so the entity visibly moves.
                if (!am.IsAnimationActive(moveAnimCode))
                {
                    var fallback = new AnimationMetaData
                    {
                        Code = "walk",
                        Animation = "walk",
                        AnimationSpeed = 1.0f
                    }.Init();
                    am.StartAnimation(fallback);
                }
            }
        }

        private void StopMoveAnim()
        {
            // Both run and walk are stopped, since StartMoveAnim may have started either one.
            if (entity.AnimManager.IsAnimationActive(moveAnimCode))
                entity.AnimManager.StopAnimation(moveAnimCode);
            if (entity.AnimManager.IsAnimationActive("walk"))
                entity.AnimManager.StopAnimation("walk");
        }
    }
}
