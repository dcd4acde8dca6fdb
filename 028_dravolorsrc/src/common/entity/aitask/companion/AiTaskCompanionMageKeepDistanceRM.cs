/*
 * Makes a combat companion back off briefly from its current enemy after being hurt at close
 * range. OnEntityHurt only records a request that stays valid for a short window; ShouldExecute
 * turns a still-valid request into a run when the enemy is within RetreatStartDistance, and
 * StartExecute consumes it, sets a time limit and paths to a flee point. ContinueExecute ends the
 * retreat at RetreatStopDistance, at the time limit, or when combat with the target can no longer
 * go on, re-aiming at random ticks. A retreat that finishes uncancelled faces the enemy and starts
 * a cooldown that blocks new requests.
 */
using System;
using System.Linq;
using dravolor.src.system.enums.companions;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionMageKeepDistanceRM : AiTaskBaseTargetable
    {
        public static string NAME => "AiTaskCompanionMageKeepDistanceRM";

        /// <summary>
        /// Null when the entity is not an EntityCompanionRM; every entry point then returns early.
        /// </summary>
        private EntityCompanionRM Companion => entity as EntityCompanionRM;

        /// <summary>
        /// Reused for every flee point computation and shared by path start, stuck recovery and
        /// re-aiming.
        /// </summary>
        private readonly Vec3d RetreatTargetPos = new Vec3d();

        /// <summary>
        /// Start is smaller than stop: a retreat begins only within 4 blocks by default and keeps
        /// going until 7, so it does not end the moment the enemy is just outside the start range.
        /// </summary>
        private readonly float RetreatStartDistance;
        private readonly float RetreatStopDistance;

        private readonly float BaseMoveSpeed;
        private readonly float SwimmingSpeedMultiplier;

        private readonly string WalkMovementAnimation;
        private readonly string RunMovementAnimation;
        private readonly string SwimmingAnimation;

        private readonly float RunAnimationSpeedThreshold;
        private readonly float BaseWalkAnimationSpeed;
        private readonly float BaseRunAnimationSpeed;
        private readonly float MaximumAnimationSpeedMultiplier;

        private bool WasSwimming;
        private bool WasUsingRunAnimation;
        private bool MovementAnimationInitialized;
        private float LastAppliedAnimationSpeed;

        /// <summary>
        /// Request window: a hit only asks for a retreat, valid for RetreatRequestMilliseconds
        /// (default 2000) after the hit; ShouldExecute drops it once that passes.
        /// </summary>
        private readonly long RetreatRequestMilliseconds;
        private bool RetreatRequested;
        private long RetreatRequestedUntilMilliseconds;

        /// <summary>
        /// Set only by an uncancelled finish, and only OnEntityHurt checks it; ShouldExecute does
        /// not.
        /// </summary>
        private readonly long RetreatCooldownMilliseconds;
        private long RetreatCooldownUntilMilliseconds;

        /// <summary>
        /// Cap on a single retreat (default 4500 ms), measured from StartExecute.
        /// </summary>
        private readonly long MaximumRetreatMilliseconds;
        private long RetreatEndsAtMilliseconds;

        public AiTaskCompanionMageKeepDistanceRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            Id = AiTaskCompanionMageKeepDistanceRM.NAME;

            RetreatStartDistance = taskConfig["retreatStartDistance"].AsFloat(4f);
            RetreatStopDistance = taskConfig["retreatStopDistance"].AsFloat(7f);

            BaseMoveSpeed = taskConfig["movespeed"].AsFloat(0.035f);
            SwimmingSpeedMultiplier = taskConfig["swimmingSpeedMultiplier"].AsFloat(0.25f);

            WalkMovementAnimation = taskConfig["walkAnimation"].AsString("balanced-walk");
            RunMovementAnimation = taskConfig["runAnimation"].AsString(taskConfig["animation"].AsString("balanced-run"));
            SwimmingAnimation = taskConfig["swimmingAnimation"].AsString("balanced-swim");

            RunAnimationSpeedThreshold = taskConfig["runAnimationSpeedThreshold"].AsFloat(0.035f);
            BaseWalkAnimationSpeed = taskConfig["walkAnimationSpeed"].AsFloat(1f);
            // Run clip rate falls back to the generic animationSpeed key before 1.
            BaseRunAnimationSpeed = taskConfig["runAnimationSpeed"].AsFloat(
                taskConfig["animationSpeed"].AsFloat(1f)
            );
            MaximumAnimationSpeedMultiplier = taskConfig["maximumAnimationSpeedMultiplier"].AsFloat(2.5f);

            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;

            RetreatRequestMilliseconds = taskConfig["retreatRequestMilliseconds"].AsInt(2000);
            RetreatRequested = false;
            RetreatRequestedUntilMilliseconds = 0;

            RetreatCooldownMilliseconds = taskConfig["retreatCooldownMilliseconds"].AsInt(5000);
            RetreatCooldownUntilMilliseconds = 0;

            MaximumRetreatMilliseconds = taskConfig["maximumRetreatMilliseconds"].AsInt(4500);
            RetreatEndsAtMilliseconds = 0;
        }

        public override bool ShouldExecute()
        {
            if (Companion == null || Companion.CombatStance == ECompanionCombatStance.Passive)
            {
                return false;
            }

            if (!RetreatRequested)
            {
                return false;
            }

            // Example: a hit at 10000 ms with defaults opens a window to 12000 ms; a check at
            // 12001 clears the request.
            if (entity.World.ElapsedMilliseconds > RetreatRequestedUntilMilliseconds)
            {
                ClearRetreatRequest();
                return false;
            }

            // The enemy is the companion's current target, read again here, not the source of the
            // damage.
            Entity currentTarget = Companion.GetCurrentTarget();

            if (!Companion.CanContinueCombatWith(currentTarget))
            {
                ClearRetreatRequest();
                return false;
            }

            double squaredDistance = entity.Pos.XYZ.SquareDistanceTo(currentTarget.Pos.XYZ);

            // Out of range keeps the request, so it can still start a retreat if the enemy closes
            // in before the window ends.
            if (squaredDistance > RetreatStartDistance * RetreatStartDistance)
            {
                return false;
            }

            // Only an EntityAgent can become the target; any other entity drops the request.
            targetEntity = currentTarget as EntityAgent;

            if (targetEntity == null)
            {
                ClearRetreatRequest();
                return false;
            }

            // Computed here and again in StartExecute from the positions at start.
            UpdateRetreatTarget();
            return true;
        }

        public override void StartExecute()
        {
            if (targetEntity == null) return;

            // Clearing consumes the request, so one hit gives at most one retreat.
            ClearRetreatRequest();
            // Example: starting at 20000 ms with the default cap ends the retreat by 24500 ms
            // whatever the distance.
            RetreatEndsAtMilliseconds = entity.World.ElapsedMilliseconds + MaximumRetreatMilliseconds;

            UpdateRetreatTarget();
            StartRetreatPath();

            UpdateMovementAnimation();
        }

        public override bool ContinueExecute(float dt)
        {
            if (Companion == null)
            {
                return false;
            }

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
            {
                return false;
            }

            if (!Companion.CanContinueCombatWith(targetEntity))
            {
                return false;
            }

            if (entity.World.ElapsedMilliseconds >= RetreatEndsAtMilliseconds)
            {
                return false;
            }

            double squaredDistance = entity.Pos.XYZ.SquareDistanceTo(targetEntity.Pos.XYZ);

            if (squaredDistance >= RetreatStopDistance * RetreatStopDistance)
            {
                return false;
            }

            // About one tick in five recomputes the flee point from current positions and
            // redirects the running path there, so the companion keeps moving away as the enemy
            // moves without replanning every tick.
            if (world.Rand.NextDouble() < 0.2)
            {
                UpdateRetreatTarget();

                pathTraverser.CurrentTarget.X = RetreatTargetPos.X;
                pathTraverser.CurrentTarget.Y = RetreatTargetPos.Y;
                pathTraverser.CurrentTarget.Z = RetreatTargetPos.Z;
                pathTraverser.Retarget();
            }

            UpdateMovementAnimation();
            return true;
        }

        public override void FinishExecute(bool cancelled)
        {
            pathTraverser.Stop();

            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            entity.AnimManager.StopAnimation(SwimmingAnimation);

            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;

            ClearRetreatRequest();
            RetreatEndsAtMilliseconds = 0;

            // Only a retreat that ended on its own against a still-valid enemy turns to face it
            // and starts the cooldown; a cancelled retreat or a lost target leaves no cooldown, so
            // the next qualifying hit can request again.
            if (!cancelled && Companion != null && Companion.CanContinueCombatWith(targetEntity))
            {
                FaceTarget();
                RetreatCooldownUntilMilliseconds = entity.World.ElapsedMilliseconds + RetreatCooldownMilliseconds;
            }

            targetEntity = null;

            // Base finish runs last, after target, timers and clips are cleared.
            base.FinishExecute(cancelled);
        }

        public override void OnEntityHurt(DamageSource source, float damage)
        {
            base.OnEntityHurt(source, damage);

            // A passive stance or damage of zero or less never requests a retreat.
            if (Companion == null ||
                Companion.CombatStance == ECompanionCombatStance.Passive ||
                damage <= 0)
            {
                return;
            }

            if (entity.World.ElapsedMilliseconds < RetreatCooldownUntilMilliseconds)
            {
                return;
            }

            Entity currentTarget = Companion.GetCurrentTarget();

            if (!Companion.CanContinueCombatWith(currentTarget))
            {
                return;
            }

            double squaredDistance = entity.Pos.XYZ.SquareDistanceTo(currentTarget.Pos.XYZ);

            if (squaredDistance > RetreatStartDistance * RetreatStartDistance)
            {
                return;
            }

            RetreatRequested = true;
            // A new hit while a window is open extends it from the latest hit.
            RetreatRequestedUntilMilliseconds = entity.World.ElapsedMilliseconds + RetreatRequestMilliseconds;
        }

        private void ClearRetreatRequest()
        {
            RetreatRequested = false;
            RetreatRequestedUntilMilliseconds = 0;
        }

        private void UpdateRetreatTarget()
        {
            if (targetEntity == null) return;

            // Atan2 of the X and Z differences gives the heading from the companion toward the
            // enemy; it is passed with RetreatTargetPos to the inherited updateTargetPosFleeMode.
            float heading = (float)Math.Atan2(
                targetEntity.Pos.X - entity.Pos.X,
                targetEntity.Pos.Z - entity.Pos.Z
            );

            updateTargetPosFleeMode(RetreatTargetPos, heading);
        }

        private void StartRetreatPath()
        {
            if (targetEntity == null) return;

            float speed = GetEffectiveMoveSpeed();
            // Goal tolerance follows the enemy's width: its selection box X size plus 0.2 blocks.
            float retreatDistance = targetEntity.SelectionBox.XSize;

            pathTraverser.WalkTowards(
                RetreatTargetPos,
                speed,
                retreatDistance + 0.2f,
                OnGoalReached,
                OnStuck,
                EnumAICreatureType.Default
            );
        }

        /// <summary>
        /// Reaching the flee point re-targets the path instead of ending the task; the retreat
        /// still ends only by distance, time or target checks in ContinueExecute.
        /// </summary>
        private void OnGoalReached()
        {
            pathTraverser.Retarget();
        }

        /// <summary>
        /// Recomputes a flee point from current positions and starts a new path with the same
        /// callbacks.
        /// </summary>
        private void OnStuck()
        {
            if (targetEntity == null) return;

            UpdateRetreatTarget();
            StartRetreatPath();
        }

        /// <summary>
        /// One base speed scaled by the companion multiplier and, while swimming, the swim
        /// multiplier; example 0.035 × 1.2 = 0.042, or 0.0105 in water.
        /// </summary>
        private float GetEffectiveMoveSpeed()
        {
            float speed = Companion == null
                ? BaseMoveSpeed
                : BaseMoveSpeed * Companion.GetMovementSpeedMultiplier();

            if (entity.Swimming)
            {
                speed *= SwimmingSpeedMultiplier;
            }

            return speed;
        }

        /// <summary>
        /// Restarts the clip only when swimming, the run choice or the rate (by more than 0.01)
        /// changes.
        /// </summary>
        private void UpdateMovementAnimation()
        {
            bool isSwimming = entity.Swimming;

            float effectiveMoveSpeed = GetEffectiveMoveSpeed();
            // With defaults the base speed equals the threshold, so multiplier 1 plays the run
            // clip; 0.9 gives 0.0315 and the walk clip at rate 0.9.
            bool useRunAnimation = !isSwimming && effectiveMoveSpeed >= RunAnimationSpeedThreshold;
            float animationSpeed = GetMovementAnimationSpeed(effectiveMoveSpeed, isSwimming, useRunAnimation);

            if (MovementAnimationInitialized &&
                isSwimming == WasSwimming &&
                useRunAnimation == WasUsingRunAnimation &&
                Math.Abs(animationSpeed - LastAppliedAnimationSpeed) <= 0.01f)
            {
                return;
            }

            MovementAnimationInitialized = true;
            WasSwimming = isSwimming;
            WasUsingRunAnimation = useRunAnimation;
            LastAppliedAnimationSpeed = animationSpeed;

            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            entity.AnimManager.StopAnimation(SwimmingAnimation);

            if (isSwimming)
            {
                StartMovementAnimation(SwimmingAnimation, animationSpeed);
                return;
            }

            if (useRunAnimation)
            {
                StartMovementAnimation(RunMovementAnimation, animationSpeed);
                return;
            }

            StartMovementAnimation(WalkMovementAnimation, animationSpeed);
        }

        /// <summary>
        /// Walk and run both measure against BaseMoveSpeed and differ only in clip rate; the ratio
        /// is clamped to 0.5 through MaximumAnimationSpeedMultiplier, so multiplier 3 gives rate
        /// 2.5 with defaults.
        /// </summary>
        private float GetMovementAnimationSpeed(float effectiveMoveSpeed, bool isSwimming, bool useRunAnimation)
        {
            float baseMoveSpeed;
            float baseAnimationSpeed;

            if (isSwimming)
            {
                baseMoveSpeed = BaseMoveSpeed * SwimmingSpeedMultiplier;
                baseAnimationSpeed = 1f;
            }
            else if (useRunAnimation)
            {
                baseMoveSpeed = BaseMoveSpeed;
                baseAnimationSpeed = BaseRunAnimationSpeed;
            }
            else
            {
                baseMoveSpeed = BaseMoveSpeed;
                baseAnimationSpeed = BaseWalkAnimationSpeed;
            }

            if (baseMoveSpeed <= 0)
            {
                return baseAnimationSpeed;
            }

            float speedRatio = effectiveMoveSpeed / baseMoveSpeed;

            speedRatio = GameMath.Clamp(
                speedRatio,
                0.5f,
                MaximumAnimationSpeedMultiplier
            );

            return baseAnimationSpeed * speedRatio;
        }

        private void StartMovementAnimation(string animationCode, float animationSpeed)
        {
            AnimationMetaData animationMetaData = entity.Properties?.Client?.Animations?.FirstOrDefault(animation =>
                    animation.Code == animationCode ||
                    animation.Animation == animationCode
                );

            // A missing clip is skipped without logging.
            if (animationMetaData == null)
            {
                return;
            }

            AnimationMetaData clonedMetaData = animationMetaData.Clone();
            clonedMetaData.AnimationSpeed = animationSpeed;

            entity.AnimManager.StartAnimation(clonedMetaData);
        }

        /// <summary>
        /// Sets yaw on both Pos and ServerPos, using the same heading toward the enemy as the flee
        /// computation.
        /// </summary>
        private void FaceTarget()
        {
            if (targetEntity == null) return;

            float heading = (float)Math.Atan2(
                targetEntity.Pos.X - entity.Pos.X,
                targetEntity.Pos.Z - entity.Pos.Z
            );

            entity.Pos.Yaw = heading;
            entity.ServerPos.Yaw = heading;
        }
    }
}
