/*
 * An AI task that holds a rooted entity for up to 10 seconds without starting any movement of its
 * own. It uses the same priority scheme as the fear task: 9.1 at construction, raised to 50.1 on
 * start. ContinueExecute lasts while the target is missing or alive and the time limit has not
 * passed, and FinishExecute stops the path traverser.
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
    public class AiTaskSpellEffectRootRM : AiTaskBaseTargetable
    {
        Vec3d targetPos = new Vec3d();
        bool cancelOnHurt;
        float fleeDurationMs = 5000f;
        long fleeStartMs;
        readonly Vec3d ownPos = new Vec3d();
        bool stuck;
        float targetYaw;
        bool cancelNow;

        public static string NAME { get; } = "spelleffectroot_rm";
        public override bool AggressiveTargeting => false;

        public AiTaskSpellEffectRootRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            Id = AiTaskSpellEffectRootRM.NAME;

            // this AiTask does not seem to work if the priority is less than 9

            this.Priority = 9.1f;
            // priorityForCancel is kept just above Priority, both here and in StartExecute.
            this.priorityForCancel = 9.2f;

            this.Slot = 0;

            cancelOnHurt = false;
            fleeDurationMs = 10000f;
        }

        public override bool ShouldExecute()
        {
            ownPos.Set(entity.Pos);

            entity.World.FrameProfiler.Mark("task-spelleffectfear_rm-shouldexecute-init");

            entity.World.FrameProfiler.Mark("task-spelleffectfear_rm-shouldexecute-entitysearch");
            // When a target exists, its heading is passed to updateTargetPosFleeMode, which fills
            // targetPos; nothing in this class starts a walk toward it.
            if (targetEntity != null)
            {
                targetYaw = this.entity.Pos.Yaw;
                float yaw = targetEntity == null ? -targetYaw : (float)Math.Atan2(targetEntity.Pos.X - entity.Pos.X, targetEntity.Pos.Z - entity.Pos.Z);

                updateTargetPosFleeMode(targetPos, yaw);

                return true;
            }

            // Returns true whether or not a target is set.
            return true;
        }

        public override void StartExecute()
        {
            // Running the task raises its priority to 50.1, and nothing in this class lowers it
            // again.
            this.Priority = 50.1f;
            this.priorityForCancel = 50.2f;
            this.Slot = 0;

            cancelOnHurt = false;
            fleeDurationMs = 10000f;

            base.StartExecute();

            cancelNow = false;

            soundChance = Math.Max(0.025f, soundChance - 0.2f);
            // targetEntity may be unset here, in which case dist is 0.
            float dist = targetEntity?.SelectionBox.XSize ?? 0f;

            // Start time for the 10000 ms limit checked in ContinueExecute.
            fleeStartMs = entity.World.ElapsedMilliseconds;
            stuck = false;
        }

        public override bool ContinueExecute(float dt)
        {
            // A missing target does not end the task, so it runs until the time limit or until a
            // set target dies. For example, it stops 10000 ms after StartExecute.
            return (targetEntity == null || targetEntity.Alive) && this.entity.World.ElapsedMilliseconds - this.fleeStartMs < this.fleeDurationMs;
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
            // Stops the traverser when the task ends, even though this task starts no path itself.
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
            // Looks up the client animation by code. If there is none, it builds metadata using
            // the name as both code and animation, with ease-in and ease-out of 1.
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
    }
}
