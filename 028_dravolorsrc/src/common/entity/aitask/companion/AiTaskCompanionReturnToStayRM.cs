/*
 * Walks the companion back to the spot from GetStayPosition while ShouldReturnToStay holds.
 * ShouldExecute captures that spot and the start time. StartExecute sends the path traverser there
 * once. ContinueExecute then checks arrival and the timeout on every tick and refreshes the
 * animation. Arrival, either here or through the traverser's goal callback, reports
 * FinishReturningToStay; getting stuck or timing out reports FailReturningToStay. FinishExecute
 * stops the animations and clears the target and animation cache so the next run starts fresh.
 */
using System;
using System.Linq;
using dravolor.src.common.entity;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionReturnToStayRM : AiTaskBase
    {
        public static string NAME => "AiTaskCompanionReturnToStayRM";

        /// <summary>
        /// Null when the entity is not an EntityCompanionRM; every entry point checks this before
        /// touching companion state.
        /// </summary>
        private EntityCompanionRM? Companion => entity as EntityCompanionRM;

        private readonly float BaseMoveSpeed;
        private readonly float StopDistance;
        /// <summary>
        /// Zero or negative disables the timeout; the default is 10000.
        /// </summary>
        private readonly long MaximumReturnMilliseconds;

        /// <summary>
        /// Set only by ShouldExecute and cleared by FinishExecute, so StartExecute and
        /// ContinueExecute rely on ShouldExecute having run first.
        /// </summary>
        private Vec3d? TargetPosition;
        private long ReturnStartedMilliseconds;

        private readonly string WalkMovementAnimation;
        private readonly string RunMovementAnimation;
        private readonly float RunAnimationSpeedThreshold;
        private readonly float BaseWalkAnimationSpeed;
        private readonly float BaseRunAnimationSpeed;
        private readonly float MaximumAnimationSpeedMultiplier;
        /// <summary>
        /// These three fields let UpdateMovementAnimation restart the animation only when something
        /// changed; -1 makes any first comparison differ.
        /// </summary>
        private bool WasUsingRunAnimation;
        private float LastAppliedAnimationSpeed;
        private bool MovementAnimationInitialized;

        public AiTaskCompanionReturnToStayRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            BaseMoveSpeed = taskConfig["movespeed"].AsFloat(0.03f);
            StopDistance = taskConfig["stopDistance"].AsFloat(1.5f);
            MaximumReturnMilliseconds = taskConfig["maximumReturnMilliseconds"].AsInt(10000);

            WalkMovementAnimation = taskConfig["walkAnimation"].AsString("balanced-walk");
            // Falls back to the generic "animation" key, then to "balanced-run".
            RunMovementAnimation = taskConfig["runAnimation"].AsString(taskConfig["animation"].AsString("balanced-run"));
            RunAnimationSpeedThreshold = taskConfig["runAnimationSpeedThreshold"].AsFloat(0.035f);
            BaseWalkAnimationSpeed = taskConfig["walkAnimationSpeed"].AsFloat(1.0f);
            BaseRunAnimationSpeed = taskConfig["runAnimationSpeed"].AsFloat(taskConfig["animationSpeed"].AsFloat(1.0f));
            MaximumAnimationSpeedMultiplier = taskConfig["maximumAnimationSpeedMultiplier"].AsFloat(2.5f);
            WasUsingRunAnimation = false;
            LastAppliedAnimationSpeed = -1f;
            MovementAnimationInitialized = false;
        }

        public override bool ShouldExecute()
        {
            if (Companion == null) return false;
            if (!Companion.ShouldReturnToStay()) return false;

            Vec3d? stayPosition = Companion.GetStayPosition();
            if (stayPosition == null) return false;

            double distanceSquared = entity.Pos.XYZ.SquareDistanceTo(stayPosition);
            // Squared comparison avoids a square root; the default 1.5 gives 2.25. If the
            // companion is already there, the return is reported finished without moving.
            if (distanceSquared <= StopDistance * StopDistance)
            {
                Companion.FinishReturningToStay();
                return false;
            }

            TargetPosition = stayPosition;
            // The timeout clock starts when the task is chosen, not when navigation begins.
            ReturnStartedMilliseconds = entity.World.ElapsedMilliseconds;
            return true;
        }

        public override void StartExecute()
        {
            base.StartExecute();

            if (Companion == null) return;
            if (TargetPosition == null) return;

            // The speed is read once for NavigateTo; later multiplier changes only alter the
            // animation, not the path speed.
            float effectiveMoveSpeed = GetEffectiveMoveSpeed();
            UpdateMovementAnimation(effectiveMoveSpeed);

            pathTraverser.NavigateTo(
                TargetPosition,
                effectiveMoveSpeed,
                StopDistance,
                OnGoalReached,
                OnStuck
            );
        }

        public override bool ContinueExecute(float dt)
        {
            if (Companion == null || !Companion.ShouldReturnToStay())
            {
                pathTraverser.Stop();
                return false;
            }

            if (TargetPosition == null)
            {
                pathTraverser.Stop();
                return false;
            }

            double distanceSquared = entity.Pos.XYZ.SquareDistanceTo(TargetPosition);

            if (distanceSquared <= StopDistance * StopDistance)
            {
                pathTraverser.Stop();
                Companion.FinishReturningToStay();
                return false;
            }

            // Example: started at 5000 ms with the default limit, at 15000 ms the difference is
            // 10000 >= 10000, so the return fails.
            if (MaximumReturnMilliseconds > 0 && entity.World.ElapsedMilliseconds - ReturnStartedMilliseconds >= MaximumReturnMilliseconds)
            {
                pathTraverser.Stop();
                Companion.FailReturningToStay();
                return false;
            }

            UpdateMovementAnimation(GetEffectiveMoveSpeed());

            return true;
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            pathTraverser.Stop();
            // Clearing the cache here guarantees the next StartExecute starts an animation even if
            // its speed matches the last one.
            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            WasUsingRunAnimation = false;
            LastAppliedAnimationSpeed = -1f;
            MovementAnimationInitialized = false;

            TargetPosition = null;
            ReturnStartedMilliseconds = 0;
        }

        /// <summary>
        /// Goal callback from the traverser; the next ContinueExecute then sees ShouldReturnToStay
        /// or distance and ends the task.
        /// </summary>
        private void OnGoalReached()
        {
            pathTraverser.Stop();
            Companion?.FinishReturningToStay();
        }

        private void OnStuck()
        {
            pathTraverser.Stop();
            Companion?.FailReturningToStay();
        }


        private float GetEffectiveMoveSpeed()
        {
            if (Companion == null) return BaseMoveSpeed;

            // Example: 0.03 × multiplier 1.5 = 0.045.
            return BaseMoveSpeed * Companion.GetMovementSpeedMultiplier();
        }

        /// <summary>Selects walk/run movement 
        /// and scales the movement animation speed by movespeed multipliers (Buff or Debuffs).</summary>
        private void UpdateMovementAnimation(float effectiveMoveSpeed)
        {
            // With the defaults, 0.045 >= 0.035 picks run, while an unmodified 0.03 stays on walk.
            bool useRunAnimation = effectiveMoveSpeed >= RunAnimationSpeedThreshold;
            float configuredAnimationSpeed = useRunAnimation ? BaseRunAnimationSpeed : BaseWalkAnimationSpeed;
            // The ratio of effective to base speed is clamped to [0.5,
            // MaximumAnimationSpeedMultiplier]; 0.045 / 0.03 = 1.5 gives run speed 1.5. A
            // non-positive base skips the division.
            float animationSpeed = BaseMoveSpeed <= 0f
                ? configuredAnimationSpeed
                : configuredAnimationSpeed * GameMath.Clamp(effectiveMoveSpeed / BaseMoveSpeed, 0.5f, MaximumAnimationSpeedMultiplier);

            // Skips the restart when the same animation is wanted and the speed moved by at most
            // 0.01, so ticks do not keep resetting it.
            if (MovementAnimationInitialized &&
                useRunAnimation == WasUsingRunAnimation &&
                Math.Abs(animationSpeed - LastAppliedAnimationSpeed) <= 0.01f)
            {
                return;
            }

            MovementAnimationInitialized = true;
            WasUsingRunAnimation = useRunAnimation;
            LastAppliedAnimationSpeed = animationSpeed;

            // Both are stopped so that switching between walk and run never leaves both playing.
            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);

            StartMovementAnimation(useRunAnimation ? RunMovementAnimation : WalkMovementAnimation, animationSpeed);
        }

        private void StartMovementAnimation(string animationCode, float animationSpeed)
        {
            // Matches either the animation's Code or its Animation name in the entity's client
            // animation list.
            AnimationMetaData? animation =
                entity.Properties?.Client?.Animations?.FirstOrDefault(a => a.Code == animationCode || a.Animation == animationCode);

            if (animation == null)
            {
                // Logs and leaves no movement animation running.
                RMReferences.Logger("Could not find return movement animation metadata: " + animationCode);
                return;
            }

            // Works on a clone so that setting the speed does not alter the shared metadata.
            AnimationMetaData workingAnimation = animation.Clone();
            workingAnimation.AnimationSpeed = animationSpeed;

            entity.AnimManager.StartAnimation(workingAnimation);
        }
    }
}
