/*
 * An AI task that makes a feared entity walk to a point picked from a heading, and keeps re-aiming
 * while the effect lasts. ShouldExecute returns true on every path, and when a target entity is
 * set it also precomputes targetPos. The heading is toward the target, or the entity's own yaw in
 * talisman mode. StartExecute raises the priority, chooses speed and animation from the entity
 * code path, and starts the path traverser toward targetPos. ContinueExecute re-aims about one
 * call in five and ends the task on distance, the target's death, the 10-second limit or an
 * inactive traverser. FinishExecute stops the traverser.
 */
using dravolor.src.common.entity.projectile;
using System;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.unique
{
    public class AiTaskSpellEffectFearRM : AiTaskBaseTargetable
    {
        /// <summary>
        /// Walk goal filled by updateTargetPosFleeMode. ContinueExecute copies it into
        /// pathTraverser.CurrentTarget before calling Retarget.
        /// </summary>
        Vec3d targetPos = new Vec3d();
        /// <summary>
        /// Reset to 0.02 in the constructor and in StartExecute; wolves then get 0.035 and the
        /// elemental types 0.015.
        /// </summary>
        float moveSpeed = 0.02f;
        bool cancelOnHurt;
        float fleeingDistance = 31f;
        /// <summary>
        /// The initializer value is replaced by 10000 ms in the constructor and again in
        /// StartExecute.
        /// </summary>
        float fleeDurationMs = 5000f;
        long fleeStartMs;
        readonly Vec3d ownPos = new Vec3d();
        bool stuck;
        float targetYaw;
        bool cancelNow;

        /// <summary>
        /// When true, ShouldExecute and StartExecute use the entity's own yaw, while
        /// ContinueExecute steers by targetBlockPos and caps the distance at 5.
        /// </summary>
        public bool IsTalismanOfWarding = false;

        public static string NAME { get; } = "spelleffectfear_rm";
        public override bool AggressiveTargeting => false;

        Vec3d tmpVec = new Vec3d();
        Vec3d collTmpVec = new Vec3d();
        /// <summary>
        /// Read without a null check in ContinueExecute whenever IsTalismanOfWarding is true, so it
        /// has to be set before the task runs in that mode.
        /// </summary>
        public BlockPos targetBlockPos;
        /// <summary>
        /// Filled in StartExecute from the physics behaviour, or 0.6 if it is absent, and used by
        /// traversable as the step-up probe height.
        /// </summary>
        float stepHeight;

        public AiTaskSpellEffectFearRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            Id = AiTaskSpellEffectFearRM.NAME;

            // this AiTask does not seem to work if the priority is less than 9

            this.Priority = 9.1f;
            // priorityForCancel stays just above Priority, both here and in StartExecute.
            this.priorityForCancel = 9.2f;

            this.Slot = 0;

            this.moveSpeed = 0.02f;
            cancelOnHurt = false;
            fleeingDistance = 30f;
            fleeDurationMs = 10000f;
        }

        public override bool ShouldExecute()
        {
            ownPos.Set(entity.Pos);

            entity.World.FrameProfiler.Mark("task-spelleffectfear_rm-shouldexecute-init");

            entity.World.FrameProfiler.Mark("task-spelleffectfear_rm-shouldexecute-entitysearch");
            if (targetEntity != null)
            {
                targetYaw = this.entity.Pos.Yaw;
                // Atan2(dx, dz) gives the heading from this entity toward the target, which
                // updateTargetPosFleeMode turns into a point written into targetPos.
                float yaw = targetEntity == null ? -targetYaw : (float)Math.Atan2(targetEntity.Pos.X - entity.Pos.X, targetEntity.Pos.Z - entity.Pos.Z);

                if (IsTalismanOfWarding == true)
                {
                    yaw = entity.Pos.Yaw;
                }

                updateTargetPosFleeMode(targetPos, yaw);

                return true;
            }

            // Returns true whether or not a target is set, so any limit on when the task runs has
            // to come from outside this method.
            return true;
        }

        public override void StartExecute()
        {
            // Once running, the task priority jumps from 9.1 to 50.1, and nothing in this class
            // lowers it again.
            this.Priority = 50.1f;
            this.priorityForCancel = 50.2f;
            this.Slot = 0;

            this.moveSpeed = 0.02f;
            cancelOnHurt = false;
            fleeingDistance = 30f;
            fleeDurationMs = 10000f;

            stepHeight = bhPhysics?.StepHeight ?? 0.6f;

            if (targetEntity != null)
            {
                targetYaw = this.entity.Pos.Yaw;
                float yaw = targetEntity == null ? -targetYaw : (float)Math.Atan2(targetEntity.Pos.X - entity.Pos.X, targetEntity.Pos.Z - entity.Pos.Z);

                if (IsTalismanOfWarding == true)
                {
                    yaw = entity.Pos.Yaw;
                }

                updateTargetPosFleeMode(targetPos, yaw);
            }

            base.StartExecute();
            // Code path substrings choose speed and animation, and the first match wins. For
            // example, a "wolf-" entity moves at 0.035 and plays "run" at 1.5.
            if (entity.Code.Path.Contains("wolf-") == true)
            {
                this.moveSpeed = 0.035f;
                this.TryStartNewAnimation("run", 1.5f);
            }
            else if (entity.Code.Path.Contains("pig-") == true)
            {
                this.TryStartNewAnimation("run", 5f);
            }
            else if (entity.Code.Path.Contains("drifter-") == true)
            {
                this.TryStartNewAnimation("standrun", 1f);
            }
            else if (entity.Code.Path.Contains("elementaldrone-") == true || entity.Code.Path.Contains("elementalsentry-") == true ||
                entity.Code.Path.Contains("elementalravager-") == true)
            {
                this.moveSpeed = 0.015f;
                this.TryStartNewAnimation("walk", 1f);
            }
            else
            {
                this.TryStartNewAnimation("run", 1.5f);
            }

            cancelNow = false;

            // Lowers soundChance by 0.2, but never below 0.025. For example, 0.1 becomes 0.025 and
            // 0.5 becomes 0.3.
            soundChance = Math.Max(0.025f, soundChance - 0.2f);
            // targetEntity is dereferenced without a check, so the task must be started with a
            // target set.
            float dist = targetEntity.SelectionBox.XSize;
            // The entity counts as arrived within the target's width plus 0.2. On arrival
            // OnGoalReached calls Retarget, and on a blocked path OnStuck sets stuck.
            pathTraverser.WalkTowards(targetPos, moveSpeed, dist + 0.2f, OnGoalReached, OnStuck);

            fleeStartMs = entity.World.ElapsedMilliseconds;
            stuck = false;
        }

        public override bool ContinueExecute(float dt)
        {
            if (IsTalismanOfWarding == true)
            {
                this.fleeingDistance = 5;
                // Each call has a 20% chance to recompute targetPos from targetBlockPos and push
                // it into the running traverser.
                if (world.Rand.NextDouble() < 0.20)
                {
                    targetYaw = this.entity.Pos.Yaw;
                    float yaw = (float)Math.Atan2(targetBlockPos.ToVec3d().X - entity.Pos.X, targetBlockPos.ToVec3d().Z - entity.Pos.Z);

                    this.updateTargetPosFleeMode(targetPos, yaw);

                    pathTraverser.CurrentTarget.X = targetPos.X;
                    pathTraverser.CurrentTarget.Y = targetPos.Y;
                    pathTraverser.CurrentTarget.Z = targetPos.Z;
                    pathTraverser.Retarget();
                }
            }
            else
            {
                if (world.Rand.NextDouble() < 0.20)
                {
                    targetYaw = this.entity.Pos.Yaw;
                    float yaw = targetEntity == null ? -targetYaw : (float)Math.Atan2(targetEntity.Pos.X - entity.Pos.X, targetEntity.Pos.Z - entity.Pos.Z);

                    this.updateTargetPosFleeMode(targetPos, yaw);

                    pathTraverser.CurrentTarget.X = targetPos.X;
                    pathTraverser.CurrentTarget.Y = targetPos.Y;
                    pathTraverser.CurrentTarget.Z = targetPos.Z;

                    pathTraverser.Retarget();
                }
            }

            // Compares squared distances to avoid a square root. With fleeingDistance 30 the limit
            // is 900; in talisman mode it is 25.
            if (this.entity.Pos.SquareDistanceTo(targetEntity.Pos) > this.fleeingDistance * this.fleeingDistance)
            {
                return false;
            }

            // The task keeps running only while the target lives, fewer than fleeDurationMs have
            // passed since StartExecute, and the traverser is still active.
            return targetEntity.Alive && this.entity.World.ElapsedMilliseconds - this.fleeStartMs < this.fleeDurationMs && pathTraverser.Active;
        }

        public override void OnEntityHurt(DamageSource source, float damage)
        {
            base.OnEntityHurt(source, damage);

            if (this.cancelOnHurt)
            {
                this.cancelNow = true;
            }
        }

        public override void FinishExecute(bool cancelled)
        {
            // Stops the movement started in StartExecute before the base class finishes the task.
            this.pathTraverser.Stop();

            base.FinishExecute(cancelled);

        }

        private void OnStuck()
        {
            stuck = true;
        }

        private void OnGoalReached()
        {
            pathTraverser.Retarget();
        }

        /// <summary>
        /// Every entity counts as sensed, whatever its distance.
        /// </summary>
        public override bool CanSense(Entity e, double range)
        {
            return true;
        }

        /// <summary>
        /// Checks to see if an animation is running.
        /// </summary>
        /// <param name="animIn"></param>
        /// <param name="speedIn"></param>
        private void TryStartNewAnimation(string animIn, float speedIn)
        {
            // Starts the animation only if it is not already playing, so a running animation is
            // not restarted.
            if (entity.AnimManager.IsAnimationActive(animIn) == false)
            {
                this.RunNewAnimation(animIn, speedIn);
                entity.AnimManager.AnimationsDirty = true; // allow multiple animations to work.
            }
        }

        /// <summary>
        /// Starts the given animation at the given speed.
        /// </summary>
        /// <param name="animIn"></param>
        /// <param name="speedIn"></param>
        private void RunNewAnimation(string animIn, float speedIn)
        {
            // Looks up the entity's client animation by code. If there is none, it builds metadata
            // using the name as both code and animation, with ease-in and ease-out of 1.
            AnimationMetaData metaInProgress = entity.Properties.Client.Animations.FirstOrDefault(a => a.Code == animIn);

            if (metaInProgress != null)
            {
                this.animMeta = metaInProgress.Clone();
                this.animMeta.AnimationSpeed = speedIn;
            }
            else
            {
                this.animMeta = new AnimationMetaData()
                {
                    Code = animIn,
                    Animation = animIn,
                    AnimationSpeed = speedIn
                }.Init();

                this.animMeta.EaseInSpeed = 1f;
                this.animMeta.EaseOutSpeed = 1f;
            }

            if (this.animMeta != null)
            {
                entity.AnimManager.StartAnimation(this.animMeta);
            }
        }

        /// <summary>
        /// From AiTaskFleeEntity.
        /// </summary>
        /// <param name="targetPos"></param>
        protected void updateTargetPosFleeModeForBlockPos(Vec3d targetPos)
        {
            // The heading toward the given position sets the order of probes: 90 degrees off it,
            // then opposite, then straight along it. Each probe is 0.9 blocks from the entity, and
            // the first traversable one sets targetPos 10 blocks out. If none pass, -myYaw is used
            // unchecked.
            float myYaw = (float)Math.Atan2(targetPos.X - entity.Pos.X, targetPos.Z - entity.Pos.Z);

            tmpVec = tmpVec.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            tmpVec.Ahead(.9, 0, myYaw - GameMath.PI / 2);
            if (traversable(tmpVec))
            {
                targetPos.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z).Ahead(10, 0, myYaw - GameMath.PI / 2);
            }
            else
            {
                tmpVec = tmpVec.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
                tmpVec.Ahead(.9, 0, myYaw - GameMath.PI);
                if (traversable(tmpVec))
                {
                    targetPos.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z).Ahead(10, 0, myYaw - GameMath.PI);
                }
                else
                {
                    tmpVec = tmpVec.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
                    tmpVec.Ahead(.9, 0, myYaw);
                    if (traversable(tmpVec))
                    {
                        targetPos.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z).Ahead(10, 0, myYaw);
                    }
                    else
                    {
                        tmpVec = tmpVec.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
                        tmpVec.Ahead(.9, 0, -myYaw);
                        targetPos.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z).Ahead(10, 0, -myYaw);
                    }
                }
            }
        }

        /// <summary>
        /// A colliding spot still counts as traversable if the box fits when raised by min(1,
        /// stepHeight). With a step height of 0.6, it tests 0.6 blocks higher.
        /// </summary>
        private bool traversable(Vec3d pos)
        {
            if (world.CollisionTester.IsColliding(world.BlockAccessor, entity.SelectionBox, pos, false))
            {
                return !world.CollisionTester.IsColliding(world.BlockAccessor, entity.SelectionBox, collTmpVec.Set(pos).Add(0, Math.Min(1, stepHeight), 0), false);
            }

            return true;
        }
    }
}
