/*
 * Moves an entity around a target on a ring, as an AI task the task manager never starts on its
 * own. An outside controller calls Start, then Tick every tick, then Stop. Each retarget,
 * ChoosePoint picks a spot on the ring and GoTo hands it to the pathfinder. The pathfinder's
 * callbacks write back into the shared retargetIn and nowStuck fields, which the next Tick reads.
 * Tick returns false once the target is gone or dead, outside day-time hours, after getting stuck,
 * or beyond the chase distance.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;

namespace FearTheFireMod
{
    /// <summary>
    /// Pathfinder-based orbit mover that can walk around a target using the entity pathfinding system.
    /// </summary>
    public class OrbitMover : AiTaskBase
    {
        readonly float moveSpeed;
        readonly float rangeMin;
        readonly float rangeMax;
        readonly float retargetMin;
        readonly float retargetMax;

        float retargetIn;
        bool nowStuck;
        bool running;

        /// <summary>
        /// Built once in the constructor and reused by every StartMoveAnim call.
        /// </summary>
        AnimationMetaData moveAnim;
        string moveAnimCode;

        /// <summary>
        /// Assigned by Start even when Start then rejects a null or dead target.
        /// </summary>
        public Entity TargetEntity { get; set; }

        public bool IsRunning => running;

        /// <summary>
        /// These pass the pathfinder's state through for the controller; Tick itself only reads
        /// Active.
        /// </summary>
        public bool PathActive => pathTraverser.Active;
        public bool PathReady => pathTraverser.Ready;

        public OrbitMover(EntityAgent entity, float moveSpeed, float rangeMin, float rangeMax, float retargetMin, float retargetMax)
            : base(entity, JsonObject.FromJson("{}"), JsonObject.FromJson("{}"))
        {
            this.moveSpeed = moveSpeed;

            // Clamps swapped or tiny ranges, e.g. rangeMin 12 and rangeMax 8 give rangeMin 8 and
            // rangeMax 8.1, so the band is always at least 0.1 wide.
            this.rangeMin = Math.Max(0.1f, Math.Min(rangeMin, rangeMax));
            this.rangeMax = Math.Max(this.rangeMin + 0.1f, rangeMax);

            this.retargetMin = Math.Max(0.1f, retargetMin);
            // Keeps the retarget interval positive and ordered, so NextRetarget never draws from
            // an inverted span.
            this.retargetMax = Math.Max(this.retargetMin, retargetMax);

            // Pick something that reads well when strafing
            moveAnimCode = "run";
            moveAnim = new AnimationMetaData() { Code = moveAnimCode, Animation = moveAnimCode, AnimationSpeed = 1f, EaseInSpeed = 1f, EaseOutSpeed = 1f }.Init();
        }

        /// <summary>
        /// Returning false keeps the task manager from ever starting this task, so Start and Tick
        /// are the only way it runs.
        /// </summary>
        public override bool ShouldExecute()
        {
            // Never auto-starts here; driven manually from the stare latch logic.
            return false;
        }

        public override void StartExecute()
        {
        }

        public override bool CanContinueExecute()
        {
            return false;
        }

        public override bool ContinueExecute(float dt)
        {
            return false;
        }

        public override void FinishExecute(bool cancelled)
        {
            // Routes a cancellation or finish from the task manager into the same cleanup as a
            // manual Stop.
            Stop();
        }

        /// <summary>
        /// Manual controller API
        /// </summary>
        public bool Start(Entity target)
        {
            TargetEntity = target;
            if (TargetEntity == null || !TargetEntity.Alive)
            {
                return false;
            }

            // Clears a stuck flag left by an earlier run; otherwise Tick would return false at
            // once.
            nowStuck = false;
            retargetIn = NextRetarget();

            StartMoveAnim();
            GoTo(ChoosePoint());

            running = true;
            return true;
        }

        public void Stop()
        {
            pathTraverser.Stop();
            StopMoveAnim();
            running = false;
        }

        /// <summary>
        /// Call every tick while running. Handles strafing loop.
        /// </summary>
        public bool Tick(float dt)
        {
            // Tick returns true only while the orbit is still running and may go on.
            if (!running) return false;

            if (TargetEntity == null || !TargetEntity.Alive)
            {
                StopMoveAnim();
                return false;
            }

            if (!IsInValidDayTimeHours(false))
            {
                StopMoveAnim();
                return false;
            }

            // Set by OnStuck; Tick keeps returning false until Start resets it.
            if (nowStuck)
            {
                StopMoveAnim();
                return false;
            }

            double ex = entity.ServerPos.X - TargetEntity.ServerPos.X;
            double ez = entity.ServerPos.Z - TargetEntity.ServerPos.Z;
            double dist = Math.Sqrt(ex * ex + ez * ez);
            // Distance is measured flat on X and Z only, and only this exit clears running.
            if (dist > FearTheFireSystem.MAX_CHASE_DISTANCE)
            {
                StopMoveAnim();
                running = false;
                return false;
            }

            // If very close to the target, stop pausing and reacquire immediately.
            double closeThreshold = rangeMin * 0.75;
            // Example: with rangeMin 8 the threshold is 6, so at 5 blocks the timer is zeroed and
            // a new point is chosen on this same tick.
            if (dist < closeThreshold)
            {
                retargetIn = 0f;
            }

            retargetIn -= dt;
            // An idle traverser, such as one whose path has ended, also forces a new point, not
            // just the expired timer.
            if (retargetIn <= 0f || !pathTraverser.Active)
            {
                retargetIn = NextRetarget();
                GoTo(ChoosePoint());
            }

            // Safety keep animation if something else tried to override
            if (!entity.AnimManager.IsAnimationActive(moveAnimCode) && !entity.AnimManager.IsAnimationActive("walk"))
            {
                // Restarts the move animation when neither run nor walk is playing.
                StartMoveAnim();
            }

            return true;
        }

        float NextRetarget()
        {
            double t = world.Rand.NextDouble();
            // Example: min 2, max 5, draw 0.5 gives 3.5 seconds; when min equals max the span
            // floors at 0.01.
            return (float)(retargetMin + t * Math.Max(0.01, retargetMax - retargetMin));
        }

        Vec3d ChoosePoint()
        {
            if (TargetEntity == null) return entity.ServerPos.XYZ.Clone();

            Vec3d center = TargetEntity.ServerPos.XYZ;

            double dx = entity.ServerPos.X - center.X;
            double dz = entity.ServerPos.Z - center.Z;
            // The floor of 0.01 keeps Atan2 and the distance maths defined when the entity stands
            // on the target.
            double curDist = Math.Max(0.01, Math.Sqrt(dx * dx + dz * dz));
            // This is the entity's bearing from the target; candidates are rotated off it.
            double baseAngle = Math.Atan2(dz, dx);

            // Straight-line paths must stay at least this far from the target, never less than 10
            // even for small rings; rangeMin 8 gives 10.
            double minSafe = Math.Max(rangeMin - 2.0, 10.0);

            // Keep the orbit arc relatively small.
            double avoidMin = 0.50;
            // Candidates turn 0.5 to 0.9 radians either way from the current bearing.
            double avoidMax = 0.90;

            // Distance control: inside the min..max band aim near its middle.
            // If we are outside the band, pull toward the violated side.
            double targetDist;
            // Example with band 8..16: under 7.6 aim for 16, over 16.8 aim for 8, otherwise aim
            // for 12 plus or minus up to 1.
            if (curDist < rangeMin * 0.95)
            {
                targetDist = rangeMax;
            }
            else if (curDist > rangeMax * 1.05)
            {
                targetDist = rangeMin;
            }
            else
            {
                // Inside band: mostly maintain, slight jitter.
                targetDist = (rangeMin + rangeMax) * 0.5 + (world.Rand.NextDouble() - 0.5) * (rangeMax - rangeMin) * 0.25;
                targetDist = Math.Max(rangeMin, Math.Min(rangeMax, targetDist));
            }

            double bestX = 0;
            double bestZ = 0;
            // Starting at -1 means the first candidate always becomes the fallback.
            double bestScore = -1;

            // Up to 8 random candidates are tried; the first whose straight segment clears minSafe
            // wins.
            for (int i = 0; i < 8; i++)
            {
                double a = avoidMin + world.Rand.NextDouble() * (avoidMax - avoidMin);
                double sign = (world.Rand.NextDouble() < 0.5) ? 1.0 : -1.0;

                double cand = baseAngle + sign * a;

                double tx = Math.Cos(cand) * targetDist;
                double tz = Math.Sin(cand) * targetDist;

                // Distance from origin to the segment from current pos (dx,dz) to candidate (tx,tz)
                double vx = tx - dx;
                double vz = tz - dz;
                double denom = vx * vx + vz * vz;
                // Projects the target (the origin) onto the segment from the entity to the
                // candidate; a near-zero segment just uses the start point.
                double t = denom > 1e-8 ? -((dx * vx + dz * vz) / denom) : 0.0;
                if (t < 0) t = 0;
                else if (t > 1) t = 1;

                // The closest point on the clamped segment to the target.
                double px = dx + t * vx;
                double pz = dz + t * vz;
                double segDist = Math.Sqrt(px * px + pz * pz);

                if (segDist >= minSafe)
                {
                    // The point takes the target's height; the pathfinder handles the terrain.
                    return new Vec3d(center.X + tx, center.Y, center.Z + tz);
                }

                if (segDist > bestScore)
                {
                    bestScore = segDist;
                    bestX = tx;
                    bestZ = tz;
                }
            }

            // No candidate cleared minSafe, so the one whose segment came nearest to clearing it
            // is used.
            return new Vec3d(center.X + bestX, center.Y, center.Z + bestZ);
        }
        void GoTo(Vec3d pos)
        {
            // The ring radius is computed only for the log line below.
            var tgtPos = TargetEntity?.ServerPos.XYZ ?? entity.ServerPos.XYZ;
            double vx = pos.X - tgtPos.X;
            double vz = pos.Z - tgtPos.Z;
            double ring = Math.Sqrt(vx * vx + vz * vz);

            if (FearTheFireSystem.LOG)
            {
                var sapi = entity.Api as ICoreServerAPI;
                sapi?.Logger.Notification($"[FearTheFire] Orbit retarget: {entity.Code?.Path}#{entity.EntityId} -> ({pos.X:0.0},{pos.Y:0.0},{pos.Z:0.0}), ring={ring:0.0}m");
            }

            // Search runs asynchronously; completion is reported through OnGoalReached or OnStuck.
            pathTraverser.NavigateTo_Async(pos, moveSpeed, 0.25f, OnGoalReached, OnStuck, null, 1000, 1);
        }

        void OnGoalReached()
        {
            FaceTarget();
            // Makes the next Tick pick a new point almost at once, so the entity keeps circling.
            retargetIn = 0.01f; // choose next spot soon-ish
            pathTraverser.Active = true;
        }

        void OnStuck()
        {
            // This stops the orbit at the next Tick, since Tick returns false while nowStuck is
            // set.
            nowStuck = true;
            FaceTarget();
        }

        void FaceTarget()
        {
            if (TargetEntity == null) return;

            double dx = TargetEntity.ServerPos.X - entity.ServerPos.X;
            double dz = TargetEntity.ServerPos.Z - entity.ServerPos.Z;

            // Vintagestory uses Yaw where forward is along atan2(x, z) in several places in mods.
            float yaw = (float)Math.Atan2(dx, dz);
            entity.ServerPos.Yaw = yaw;
        }

        void StartMoveAnim()
        {
            // Prefer run, then walk as fallback.
            var am = entity.AnimManager;

            // Always do this to prevent Idle from overriding movement animation
            if (am.IsAnimationActive("stand")) am.StopAnimation("stand");
            if (am.IsAnimationActive("idle")) am.StopAnimation("idle");
            if (am.IsAnimationActive("idlealert")) am.StopAnimation("idlealert");
            if (am.IsAnimationActive("rear")) am.StopAnimation("rear");
            // Walk is stopped as well, so only one movement animation plays.
            if (am.IsAnimationActive("walk")) am.StopAnimation("walk");

            if (!am.IsAnimationActive(moveAnimCode))
            {
                am.StartAnimation(moveAnim);
                // If the entity cannot play run, the animation does not become active, and walk is
                // started instead.
                if (!am.IsAnimationActive(moveAnimCode))
                {
                    string code = "walk";
                    AnimationMetaData walkAnim = new AnimationMetaData() { Code = code, Animation = code, AnimationSpeed = 1.0f }.Init();
                    am.StartAnimation(walkAnim);
                }
            }
        }

        void StopMoveAnim()
        {
            // Both run and walk are stopped, since StartMoveAnim may have started either one.
            if (entity.AnimManager.IsAnimationActive(moveAnimCode))
            {
                entity.AnimManager.StopAnimation(moveAnimCode);
            }
            if (entity.AnimManager.IsAnimationActive("walk"))
            {
                entity.AnimManager.StopAnimation("walk");
            }
        }
    }
}
