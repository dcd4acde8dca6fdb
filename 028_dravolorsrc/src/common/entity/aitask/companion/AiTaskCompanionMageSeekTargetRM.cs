/*
 * Drives a companion's chase toward a combat target, with the companion's combat stance deciding
 * whether it chases. ShouldExecute picks the target and passes it to the base seek task. A
 * Defensive companion takes its current target. An Aggressive one takes its current target, or
 * searches for the nearest one in direct contact within SeekingRange. It declines to start when
 * the companion is already inside MinimumRangedDistance or the pursuit timer has expired.
 * ContinueExecute checks stance, target validity, contact, timeout and RangedStopDistance on every
 * tick. The pursuit timer fields survive between executions for the same target, so restarts do
 * not extend the time limit.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.system.enums.companions;

namespace dravolor.src.common.entity.aitask.companion
{
    // Seek task for companion mages. Uses movement speed multipliers on all
    // movement and directional movement/swimming animations at runtime.
    public class AiTaskCompanionMageSeekTargetRM : AiTaskSeekEntity
    {
        public static string NAME { get; } = "AiTaskCompanionMageSeekTargetRM";

        private EntityCompanionRM Companion
        {
            get { return entity as EntityCompanionRM; }
        }

        /// <summary>
        /// Two thresholds are kept so the companion does not stop and start in a loop. A chase
        /// never starts within MinimumRangedDistance, but once running it continues until
        /// RangedStopDistance. With the defaults these are 8 and 7.5.
        /// </summary>
        private readonly float MinimumRangedDistance;
        private readonly float RangedStopDistance;

        private readonly float BaseMoveSpeed;
        /// <summary>
        /// Holds the speed last written into moveSpeed, so ContinueExecute can tell when the
        /// multiplier or swimming has changed it.
        /// </summary>
        private float LastAppliedMoveSpeed;
        private readonly float SwimmingSpeedMultiplier;
        private readonly string WalkMovementAnimation;
        private readonly string RunMovementAnimation;
        private readonly string SwimmingAnimation;
        /// <summary>
        /// This is compared against the effective move speed, not the multiplier. With the default
        /// base of 0.03 the companion walks at multiplier 1 and switches to the run animation once
        /// the multiplier reaches about 1.17 (0.03 × 1.17 ≈ 0.035).
        /// </summary>
        private readonly float RunAnimationSpeedThreshold;
        private readonly float BaseWalkAnimationSpeed;
        private readonly float BaseRunAnimationSpeed;
        private readonly float MaximumAnimationSpeedMultiplier;
        /// <summary>
        /// Cache of the last animation choice, used by UpdateMovementAnimation to skip restarts. A
        /// LastAppliedAnimationSpeed of -1 marks that nothing has been applied yet.
        /// </summary>
        private bool WasSwimming;
        private bool WasUsingRunAnimation;
        private bool MovementAnimationInitialized;
        private float LastAppliedAnimationSpeed;

        /// <summary>
        /// A value of zero or below disables the time limit entirely, because HasPursuitTimedOut
        /// then always returns false.
        /// </summary>
        private readonly long MaximumPursuitMilliseconds;
        /// <summary>
        /// A start time of 0 means no pursuit is being timed. PursuitTargetEntityID ties the
        /// running timer to one target so a new target gets a fresh timer.
        /// </summary>
        private long PursuitStartedMilliseconds;
        private long PursuitTargetEntityID;

        /// <summary>
        /// Serves as both the horizontal and vertical radius for the aggressive search and for
        /// every direct-contact check.
        /// </summary>
        private readonly float SeekingRange;
        private readonly long SearchWaitMilliseconds;
        /// <summary>
        /// Earliest elapsed-time value at which an Aggressive companion with no target may scan for
        /// one again.
        /// </summary>
        private long NextAggressiveSearchMilliseconds;

        public AiTaskCompanionMageSeekTargetRM(
            EntityAgent entity,
            JsonObject taskConfig,
            JsonObject aiConfig
        ) : base(entity, taskConfig, aiConfig)
        {
            MinimumRangedDistance =
                taskConfig["minimumRangedDistance"].AsFloat(8f);

            // Defaults to half a block inside MinimumRangedDistance, so a configured minimum of 10
            // gives a stop distance of 9.5 unless set separately.
            RangedStopDistance =
                taskConfig["rangedStopDistance"].AsFloat(
                    MinimumRangedDistance - 0.5f
                );

            // Routes the base seek task's target filter through the companion's own
            // combat-validity check.
            OnIsSuitableTarget = IsSuitableCompanionTarget;

            BaseMoveSpeed =
                taskConfig["movespeed"].AsFloat(0.03f);

            LastAppliedMoveSpeed = BaseMoveSpeed;

            SwimmingSpeedMultiplier =
                taskConfig["swimmingSpeedMultiplier"].AsFloat(
                    0.25f
                );

            WalkMovementAnimation =
                taskConfig["walkAnimation"].AsString(
                    "balanced-walk"
                );

            // The "runAnimation" key falls back to the generic "animation" key, then to the
            // built-in default. runAnimationSpeed falls back to "animationSpeed" in the same way.
            RunMovementAnimation =
                taskConfig["runAnimation"].AsString(
                    taskConfig["animation"].AsString(
                        "balanced-run"
                    )
                );

            SwimmingAnimation =
                taskConfig["swimmingAnimation"].AsString(
                    "balanced-swim"
                );

            RunAnimationSpeedThreshold =
                taskConfig["runAnimationSpeedThreshold"].AsFloat(
                    0.035f
                );

            BaseWalkAnimationSpeed =
                taskConfig["walkAnimationSpeed"].AsFloat(1f);

            BaseRunAnimationSpeed =
                taskConfig["runAnimationSpeed"].AsFloat(
                    taskConfig["animationSpeed"].AsFloat(1f)
                );

            MaximumAnimationSpeedMultiplier =
                taskConfig["maximumAnimationSpeedMultiplier"].AsFloat(
                    2.5f
                );

            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;

            MaximumPursuitMilliseconds =
                taskConfig["maximumPursuitMilliseconds"].AsInt(
                    8000
                );

            PursuitStartedMilliseconds = 0;
            PursuitTargetEntityID = 0;

            SeekingRange =
                taskConfig["seekingRange"].AsFloat(16f);

            SearchWaitMilliseconds =
                taskConfig["searchWaitMs"].AsInt(500);

            NextAggressiveSearchMilliseconds = 0;
        }

        /// <summary>
        /// Returns true only when a chase should start this tick. Every rejection path that
        /// abandons the target also resets the pursuit timer and hands the companion back to its
        /// movement order. Rejections that only mean "already in range" or "wait for next search"
        /// leave the target and timer alone.
        /// </summary>
        public override bool ShouldExecute()
        {
            if (Companion == null)
            {
                return false;
            }

            // Passive companions never seek targets.
            if (
                Companion.CombatStance
                ==
                ECompanionCombatStance.Passive
            )
            {
                // Clearing the timer here means that switching the stance later starts any chase
                // with a full time allowance.
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            // Defensive companions only pursue their actual attacker.
            if (
                Companion.CombatStance
                ==
                ECompanionCombatStance.Defensive
            )
            {
                // The Defensive branch never searches. It only acts on whatever target the
                // companion already holds, which is rejected below if CanContinueCombatWith
                // refuses it.
                Entity defensiveTarget =
                    Companion.GetCurrentTarget();

                if (
                    !Companion.CanContinueCombatWith(
                        defensiveTarget
                    )
                )
                {
                    ResetPursuitTimer();
                    Companion.ReturnToMovementOrder();
                    return false;
                }

                // Passes the target to the base seek task through its attacker fields, stamped
                // with the current time, before asking base.ShouldExecute whether pursuit is
                // possible.
                attackedByEntity = defensiveTarget;
                attackedByEntityMs =
                    entity.World.ElapsedMilliseconds;

                bool canPursueDefensiveTarget =
                    base.ShouldExecute();

                if (!canPursueDefensiveTarget)
                {
                    return false;
                }

                // Overwritten after the base call so the chase always goes after the companion's
                // own target, whatever the base task selected.
                targetEntity = defensiveTarget;

                if (
                    !Companion.CanContinueCombatWith(
                        targetEntity
                    )
                )
                {
                    ResetPursuitTimer();
                    Companion.ReturnToMovementOrder();
                    return false;
                }

                // Already inside casting distance: movement is halted but the target and the
                // pursuit timer are kept, so later checks treat it as the same ongoing pursuit.
                if (IsWithinMinimumRangedDistance(targetEntity))
                {
                    StopSeekMovement();
                    return false;
                }

                // The timer starts before the timeout check, so a first-time target can never time
                // out on the tick it is picked.
                BeginOrContinuePursuitTimer(targetEntity);

                if (StopTimedOutPursuit())
                {
                    return false;
                }

                // Speed and animation are applied before returning true, so the first movement
                // already uses the current multiplier.
                ApplyCurrentMoveSpeed();
                UpdateMovementAnimation();

                Companion.SetCurrentTarget(targetEntity);

                Companion.SetMovingToTargetState();

                return true;
            }

            // Only Aggressive reaches past this point; any stance value other than Passive,
            // Defensive or Aggressive never chases.
            if (
                Companion.CombatStance
                !=
                ECompanionCombatStance.Aggressive
            )
            {
                return false;
            }

            // Do not pick up an aggressive target while returning.
            if (
                Companion.CurrentState
                ==
                ECompanionState.Returning
            )
            {
                return false;
            }

            Entity target =
                Companion.GetCurrentTarget();

            // If the existing target can no longer be fought, abandon it
            // immediately and release control back to lower-priority tasks.
            if (target != null && !Companion.CanContinueCombatWith(target))
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ClearCurrentTarget();
                Companion.ReturnToMovementOrder();
                return false;
            }

            // Aggressive companions must have direct contact with their
            // target every tick. If the target is behind an obstacle,
            // clear the target and resume the normal movement order.
            if (
                target != null
                &&
                !hasDirectContact(
                    target,
                    SeekingRange,
                    SeekingRange
                )
            )
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ClearCurrentTarget();
                Companion.ReturnToMovementOrder();
                return false;
            }

            // The search is throttled. If called at 1000 ms with the default 500 ms wait, the next
            // scan is not allowed before 1500 ms, even when this scan finds nothing.
            if (target == null)
            {
                long currentMilliseconds =
                    entity.World.ElapsedMilliseconds;

                if (
                    currentMilliseconds
                    <
                    NextAggressiveSearchMilliseconds
                )
                {
                    return false;
                }

                NextAggressiveSearchMilliseconds =
                    currentMilliseconds
                    +
                    SearchWaitMilliseconds;

                target =
                    FindNearestAggressiveTarget();

                if (target == null)
                {
                    return false;
                }

                // The found target is stored on the companion right away, so the next tick's
                // contact and validity checks apply to it even if the base task declines now.
                Companion.SetCurrentTarget(target);
            }

            attackedByEntity = target;
            attackedByEntityMs =
                entity.World.ElapsedMilliseconds;

            bool canPursueValidTarget =
                base.ShouldExecute();

            if (!canPursueValidTarget)
            {
                return false;
            }

            // From here the Aggressive path matches the Defensive one: revalidate, check casting
            // range, run the timer, apply speed and animation.
            targetEntity = target;

            // Abort immediately when the target has been killed or
            // otherwise stopped being a valid pursuit target.
            if (
                !Companion.CanContinueCombatWith(
                    targetEntity
                )
            )
            {
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (IsWithinMinimumRangedDistance(targetEntity))
            {
                StopSeekMovement();
                return false;
            }

            BeginOrContinuePursuitTimer(targetEntity);

            if (StopTimedOutPursuit())
            {
                return false;
            }

            ApplyCurrentMoveSpeed();
            UpdateMovementAnimation();

            Companion.SetCurrentTarget(
                targetEntity
            );

            Companion.SetMovingToTargetState();

            return true;
        }

        /// <summary>
        /// Each failed check ends the task. Returning false after StopSeekMovement lets the next
        /// ShouldExecute decide afresh whether to resume, so restarts go through the same stance
        /// and range gates.
        /// </summary>
        public override bool ContinueExecute(float dt)
        {
            if (Companion == null)
            {
                return false;
            }

            // The timeout is checked before everything else, so a stalled chase ends even if the
            // target stays valid.
            if (StopTimedOutPursuit())
            {
                return false;
            }

            UpdateMovementAnimation();

            float effectiveMoveSpeed =
                GetEffectiveMoveSpeed();

            // For example, a multiplier rising from 1 to 1.5 moves the effective speed from 0.03
            // to 0.045. Entering water at multiplier 1 drops it to 0.0075. Either change exceeds
            // the 0.0001 tolerance and ends this run.
            if (
                System.Math.Abs(
                    effectiveMoveSpeed -
                    LastAppliedMoveSpeed
                )
                >
                0.0001f
            )
            {
                moveSpeed = effectiveMoveSpeed;
                LastAppliedMoveSpeed = effectiveMoveSpeed;

                // Restart the seek so the changed movespeed takes effect
                // immediately rather than waiting for a new target.
                StopSeekMovement();
                return false;
            }

            if (
                Companion.CombatStance
                ==
                ECompanionCombatStance.Passive
            )
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (
                !Companion.CanContinueCombatWith(
                    targetEntity
                )
            )
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            // Only Aggressive companions lose their target when line of contact breaks. A
            // Defensive companion keeps chasing its attacker behind obstacles until the timeout.
            if (
                Companion.CombatStance
                ==
                ECompanionCombatStance.Aggressive
                &&
                !hasDirectContact(
                    targetEntity,
                    SeekingRange,
                    SeekingRange
                )
            )
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ClearCurrentTarget();
                Companion.ReturnToMovementOrder();
                return false;
            }

            // Distances are compared squared to avoid a square root. The default 7.5 stop distance
            // becomes 56.25.
            if (
                targetEntity != null
                &&
                entity.Pos.SquareDistanceTo(
                    targetEntity.Pos.X,
                    targetEntity.Pos.Y,
                    targetEntity.Pos.Z
                )
                <=
                RangedStopDistance * RangedStopDistance
            )
            {
                StopSeekMovement();
                return false;
            }

            Companion.SetCurrentTarget(
                targetEntity
            );

            return base.ContinueExecute(dt);
        }

        /// <summary>
        /// All three movement animations are stopped and the animation cache is cleared, so the
        /// next execution's UpdateMovementAnimation always starts an animation. The pursuit timer
        /// is reset only when the target is gone, dead or despawning, so re-entering the task for a
        /// living target keeps counting toward the same limit.
        /// </summary>
        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            StopSeekMovement();

            entity.AnimManager.StopAnimation(
                WalkMovementAnimation
            );

            entity.AnimManager.StopAnimation(
                RunMovementAnimation
            );

            entity.AnimManager.StopAnimation(
                SwimmingAnimation
            );

            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;

            if (Companion == null)
            {
                ResetPursuitTimer();
                return;
            }


            Entity currentTarget =
                Companion.GetCurrentTarget();

            if (
                currentTarget == null
                ||
                !currentTarget.Alive
                ||
                currentTarget.ShouldDespawn
            )
            {
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
            }
        }

        /// <summary>
        /// Used by the base task through OnIsSuitableTarget; without a companion no entity is ever
        /// suitable.
        /// </summary>
        private bool IsSuitableCompanionTarget(
            Entity target
        )
        {
            if (Companion == null)
            {
                return false;
            }

            return
                Companion.CanContinueCombatWith(
                    target
                );
        }

        /// <summary>
        /// The base speed is scaled by the companion's multiplier, then by the swimming factor.
        /// With the defaults, a multiplier of 1.2 gives 0.036 on land and 0.009 while swimming.
        /// </summary>
        private float GetEffectiveMoveSpeed()
        {
            float speed =
                Companion == null
                    ? BaseMoveSpeed
                    : BaseMoveSpeed
                      *
                      Companion.GetMovementSpeedMultiplier();

            if (entity.Swimming)
            {
                speed *= SwimmingSpeedMultiplier;
            }

            return speed;
        }

        private void ApplyCurrentMoveSpeed()
        {
            moveSpeed = GetEffectiveMoveSpeed();
            LastAppliedMoveSpeed = moveSpeed;
        }

        /// <summary>
        /// The start time is only replaced for a different target or when no timer is running.
        /// Pursuit restarts caused by a speed change or by reaching casting range therefore keep
        /// the original start time.
        /// </summary>
        private void BeginOrContinuePursuitTimer(
            Entity target
        )
        {
            if (target == null)
            {
                ResetPursuitTimer();
                return;
            }

            if (
                PursuitTargetEntityID == target.EntityId
                &&
                PursuitStartedMilliseconds > 0
            )
            {
                return;
            }

            PursuitTargetEntityID = target.EntityId;
            PursuitStartedMilliseconds =
                entity.World.ElapsedMilliseconds;
        }

        /// <summary>
        /// For example, started at 10000 ms with the 8000 ms default, it times out once elapsed
        /// time reaches 18000 ms.
        /// </summary>
        private bool HasPursuitTimedOut()
        {
            if (
                MaximumPursuitMilliseconds <= 0
                ||
                PursuitStartedMilliseconds <= 0
            )
            {
                return false;
            }

            return
                entity.World.ElapsedMilliseconds
                -
                PursuitStartedMilliseconds
                >=
                MaximumPursuitMilliseconds;
        }

        private void ResetPursuitTimer()
        {
            PursuitStartedMilliseconds = 0;
            PursuitTargetEntityID = 0;
        }

        /// <summary>
        /// Callers check that Companion is non-null first, because this calls ReturnToMovementOrder
        /// on it without a check. A true result means the chase has already been stopped and handed
        /// back.
        /// </summary>
        private bool StopTimedOutPursuit()
        {
            if (!HasPursuitTimedOut())
            {
                return false;
            }

            StopSeekMovement();

            ResetPursuitTimer();
            Companion.ReturnToMovementOrder();

            return true;
        }

        /// <summary>
        /// Swimming always selects the swim animation. On land, the run animation is used when the
        /// effective speed reaches RunAnimationSpeedThreshold, otherwise the walk animation.
        /// </summary>
        private void UpdateMovementAnimation()
        {
            bool isSwimming = entity.Swimming;

            float effectiveMoveSpeed =
                GetEffectiveMoveSpeed();

            bool useRunAnimation =
                !isSwimming
                &&
                effectiveMoveSpeed
                >=
                RunAnimationSpeedThreshold;

            float animationSpeed =
                GetMovementAnimationSpeed(
                    effectiveMoveSpeed,
                    isSwimming,
                    useRunAnimation
                );

            // Do not restart movement animations every tick. Restarting
            // with the same code and speed resets the animation to frame 0,
            // which is what creates mechanical motion.
            if (
                MovementAnimationInitialized
                &&
                isSwimming == WasSwimming
                &&
                useRunAnimation == WasUsingRunAnimation
                &&
                System.Math.Abs(
                    animationSpeed -
                    LastAppliedAnimationSpeed
                )
                <=
                0.01f
            )
            {
                return;
            }

            // The new state is recorded before the animations are switched, so the next tick's
            // comparison sees what is about to play.
            MovementAnimationInitialized = true;
            WasSwimming = isSwimming;
            WasUsingRunAnimation = useRunAnimation;
            LastAppliedAnimationSpeed = animationSpeed;

            // Change between walk/swim/run cleanly rather than layering
            // several movement animations at once.
            entity.AnimManager.StopAnimation(
                WalkMovementAnimation
            );

            entity.AnimManager.StopAnimation(
                RunMovementAnimation
            );

            entity.AnimManager.StopAnimation(
                SwimmingAnimation
            );

            if (isSwimming)
            {
                StartMovementAnimation(
                    SwimmingAnimation,
                    animationSpeed
                );
                return;
            }

            if (useRunAnimation)
            {
                StartMovementAnimation(
                    RunMovementAnimation,
                    animationSpeed
                );
                return;
            }

            StartMovementAnimation(
                WalkMovementAnimation,
                animationSpeed
            );
        }

        /// <summary>
        /// The animation is scaled by how fast the companion moves relative to the base speed for
        /// that mode. Running with a multiplier of 1.5 gives 0.045 / 0.03 = 1.5 ×
        /// BaseRunAnimationSpeed. Swimming at multiplier 1.2 gives 0.009 / 0.0075 = 1.2 × 1. The
        /// swim base ignores the configured walk and run speeds.
        /// </summary>
        private float GetMovementAnimationSpeed(
            float effectiveMoveSpeed,
            bool isSwimming,
            bool useRunAnimation
        )
        {
            float movementAnimationBaseMoveSpeed;
            float movementAnimationBaseAnimationSpeed;

            if (isSwimming)
            {
                movementAnimationBaseMoveSpeed =
                    BaseMoveSpeed
                    * SwimmingSpeedMultiplier;

                movementAnimationBaseAnimationSpeed = 1f;
            }
            else if (useRunAnimation)
            {
                movementAnimationBaseMoveSpeed =
                    BaseMoveSpeed;

                movementAnimationBaseAnimationSpeed =
                    BaseRunAnimationSpeed;
            }
            else
            {
                movementAnimationBaseMoveSpeed =
                    BaseMoveSpeed;

                movementAnimationBaseAnimationSpeed =
                    BaseWalkAnimationSpeed;
            }

            // Guards the division below; with a base speed of zero or below, the unscaled
            // animation speed is returned.
            if (movementAnimationBaseMoveSpeed <= 0f)
            {
                return movementAnimationBaseAnimationSpeed;
            }

            float ratio =
                effectiveMoveSpeed
                /
                movementAnimationBaseMoveSpeed;

            // The ratio is limited to between 0.5 and the configured maximum. A nearly stopped
            // companion still animates at half speed, and a very fast one at no more than 2.5× by
            // default.
            ratio = GameMath.Clamp(
                ratio,
                0.5f,
                MaximumAnimationSpeedMultiplier
            );

            return
                movementAnimationBaseAnimationSpeed
                *
                ratio;
        }

        /// <summary>
        /// An animation entry is matched by either its code or its animation name. It is cloned so
        /// the per-tick speed is not written into the entry held in entity.Properties.
        /// </summary>
        private void StartMovementAnimation(
            string animationCode,
            float animationSpeed
        )
        {
            AnimationMetaData defaultMetaData =
                entity.Properties?.Client?.Animations?.FirstOrDefault(
                    animation =>
                        animation.Code == animationCode
                        ||
                        animation.Animation == animationCode
                );

            // When no metadata matches, nothing plays and a message is logged. The cached state
            // still records the animation as applied, so the lookup is not retried until the mode
            // or speed changes.
            if (defaultMetaData == null)
            {
                RMReferences.Logger(
                    "Could not find seek movement animation metadata: "
                    +
                    animationCode
                );
                return;
            }

            AnimationMetaData tempAnimationMetaData =
                defaultMetaData.Clone();

            tempAnimationMetaData.AnimationSpeed =
                animationSpeed;

            entity.AnimManager.StartAnimation(
                tempAnimationMetaData
            );
        }

        /// <summary>
        /// Stops the path traverser, releases all directional controls and zeroes horizontal motion
        /// so the companion halts at once. Vertical motion is left untouched.
        /// </summary>
        private void StopSeekMovement()
        {
            pathTraverser.Stop();

            entity.Controls.Forward = false;
            entity.Controls.Backward = false;
            entity.Controls.Left = false;
            entity.Controls.Right = false;

            entity.Pos.Motion.X = 0;
            entity.Pos.Motion.Z = 0;
        }

        /// <summary>
        /// Returns false for a null target, so the caller never stops its chase on account of a
        /// missing target here.
        /// </summary>
        private bool IsWithinMinimumRangedDistance(
            Entity target
        )
        {
            if (target == null)
            {
                return false;
            }

            double square =
                entity.Pos.SquareDistanceTo(
                    target.Pos.X,
                    target.Pos.Y,
                    target.Pos.Z
                );

            return
                square
                <=
                MinimumRangedDistance
                *
                MinimumRangedDistance;
        }

        /// <summary>
        /// Candidates must pass both the combat-validity and direct-contact checks inside the
        /// SeekingRange box. The one with the smallest squared distance wins; on a tie the earlier
        /// candidate is kept, and an empty result gives null.
        /// </summary>
        private Entity FindNearestAggressiveTarget()
        {
            Entity[] candidates =
                entity.World.GetEntitiesAround(
                    entity.Pos.XYZ,
                    SeekingRange,
                    SeekingRange,
                    target =>
                    {
                        if (
                            !Companion
                                .CanContinueCombatWith(
                                    target
                                )
                        )
                        {
                            return false;
                        }

                        if (
                            !hasDirectContact(
                                target,
                                SeekingRange,
                                SeekingRange
                            )
                        )
                        {
                            return false;
                        }

                        return true;
                    }
                );

            if (
                candidates == null
                ||
                candidates.Length == 0
            )
            {
                return null;
            }

            Entity nearest = null;
            double nearestSquare = double.MaxValue;

            foreach (Entity candidate in candidates)
            {
                if (candidate == null)
                {
                    continue;
                }

                double square =
                    entity.Pos.XYZ.SquareDistanceTo(
                        candidate.Pos.XYZ
                    );

                if (square >= nearestSquare)
                {
                    continue;
                }

                nearestSquare = square;
                nearest = candidate;
            }

            return nearest;
        }
    }
}
