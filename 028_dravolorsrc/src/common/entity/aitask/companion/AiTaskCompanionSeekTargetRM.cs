/*
 * Chases combat targets by extending the game's seek-entity task and gating it on the companion's
 * CombatStance. Passive never runs. Defensive hands the companion's current target to the base
 * task. Aggressive keeps its current target or, at a throttled interval, scans for the nearest one
 * in direct contact. Both stances stop moving once within StartDistance. They drop pursuit of one
 * entity after MaximumPursuitMilliseconds and record the target and moving state on the companion.
 * While running, ContinueExecute rechecks the timeout, speed changes, stance, target validity and
 * stop distance, ending the task whenever one of them no longer allows the chase. Walk, run or
 * swim animations are chosen and scaled to the effective speed.
 */
using System;
using System.Linq;
using dravolor.src.system.enums.companions;
using dravolor.src.common.entity;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionSeekTargetRM : AiTaskSeekEntity
    {
        public static string NAME => "AiTaskCompanionSeekTargetRM";

        /// <summary>
        /// Null when the entity is not an EntityCompanionRM; every override returns early in that
        /// case.
        /// </summary>
        private EntityCompanionRM? Companion => entity as EntityCompanionRM;

        private readonly float StartDistance;
        private readonly float StopDistance;

        private readonly float BaseMoveSpeed;
        /// <summary>
        /// The speed last handed to the base task; ContinueExecute compares against it to detect
        /// multiplier or swimming changes.
        /// </summary>
        private float LastAppliedMoveSpeed;
        /// <summary>
        /// Applied on top of the companion multiplier while swimming; default 0.25.
        /// </summary>
        private readonly float SwimmingSpeedMultiplier;

        private readonly string WalkMovementAnimation;
        private readonly string RunMovementAnimation;
        private readonly string SwimmingAnimation;
        private readonly float RunAnimationSpeedThreshold;
        private readonly float BaseWalkAnimationSpeed;
        private readonly float BaseRunAnimationSpeed;
        private readonly float MaximumAnimationSpeedMultiplier;
        /// <summary>
        /// Cache for UpdateMovementAnimation so the animation restarts only on a change of mode or
        /// speed; -1 forces the first start.
        /// </summary>
        private bool WasSwimming;
        private bool WasUsingRunAnimation;
        private bool MovementAnimationInitialized;
        private float LastAppliedAnimationSpeed;

        /// <summary>
        /// Zero or negative disables the pursuit timeout; default 8000.
        /// </summary>
        private readonly long MaximumPursuitMilliseconds;
        /// <summary>
        /// A start of 0 means no pursuit is timed; the timer is keyed to one entity id so switching
        /// targets restarts it.
        /// </summary>
        private long PursuitStartedMilliseconds;
        private long PursuitTargetEntityID;

        private readonly float SeekingRange;

        private readonly long SearchWaitMilliseconds;
        /// <summary>
        /// The earliest time the aggressive stance may scan for a new target again.
        /// </summary>
        private long NextAggressiveSearchMilliseconds;

        public AiTaskCompanionSeekTargetRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            // Falls back to "minDist" and then to 2.5.
            StartDistance = taskConfig["startDistance"].AsFloat(taskConfig["minDist"].AsFloat(2.5f));
            // Defaults just inside StartDistance, e.g. 2.5 − 0.1 = 2.4, so a chase that began
            // outside the start radius stops a little closer.
            StopDistance = taskConfig["stopDistance"].AsFloat(StartDistance - 0.1f);

            // Routes the base task's target filtering through the companion's
            // CanContinueCombatWith.
            OnIsSuitableTarget = IsSuitableCompanionTarget;

            BaseMoveSpeed = taskConfig["movespeed"].AsFloat(0.03f);
            LastAppliedMoveSpeed = BaseMoveSpeed;
            SwimmingSpeedMultiplier = taskConfig["swimmingSpeedMultiplier"].AsFloat(0.25f);

            WalkMovementAnimation = taskConfig["walkAnimation"].AsString("balanced-walk");
            RunMovementAnimation = taskConfig["runAnimation"].AsString(taskConfig["animation"].AsString("balanced-run"));
            SwimmingAnimation = taskConfig["swimmingAnimation"].AsString("balanced-swim");
            RunAnimationSpeedThreshold = taskConfig["runAnimationSpeedThreshold"].AsFloat(0.035f);
            BaseWalkAnimationSpeed = taskConfig["walkAnimationSpeed"].AsFloat(1.0f);
            BaseRunAnimationSpeed = taskConfig["runAnimationSpeed"].AsFloat(taskConfig["animationSpeed"].AsFloat(1.0f));
            MaximumAnimationSpeedMultiplier = taskConfig["maximumAnimationSpeedMultiplier"].AsFloat(2.5f);
            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;

            MaximumPursuitMilliseconds = taskConfig["maximumPursuitMilliseconds"].AsInt(8000);
            PursuitStartedMilliseconds = 0;
            PursuitTargetEntityID = 0;

            SeekingRange = taskConfig["seekingRange"].AsFloat(16f);

            SearchWaitMilliseconds = taskConfig["searchWaitMs"].AsInt(500);
            NextAggressiveSearchMilliseconds = 0;
        }

        public override bool ShouldExecute()
        {
            if (Companion == null) return false;

            // A passive companion never chases; it drops any running timer and goes back to its
            // movement order.
            if (Companion.CombatStance == ECompanionCombatStance.Passive)
            {
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (Companion.CombatStance == ECompanionCombatStance.Defensive)
            {
                Entity? defensiveTarget = Companion.GetCurrentTarget();

                // Defensive only continues a fight with a target the companion already holds and
                // may still fight.
                if (!Companion.CanContinueCombatWith(defensiveTarget))
                {
                    ResetPursuitTimer();
                    Companion.ReturnToMovementOrder();
                    return false;
                }

                // Fills the base task's attacker fields with the defensive target, time-stamped
                // now, before base.ShouldExecute runs.
                attackedByEntity = defensiveTarget;
                attackedByEntityMs = entity.World.ElapsedMilliseconds;

                bool baseShouldExecute = base.ShouldExecute();
                if (!baseShouldExecute) return false;

                // base.ShouldExecute may have settled on a different targetEntity, so that one is
                // checked again.
                if (!Companion.CanContinueCombatWith(targetEntity))
                {
                    ResetPursuitTimer();
                    Companion.ReturnToMovementOrder();
                    return false;
                }

                // Already close enough: motion is halted and false is returned, so no chase
                // starts.
                if (IsWithinSeekStartDistance(targetEntity))
                {
                    StopSeekMovement();
                    return false;
                }
                // Keeps the original start time while the same entity is still pursued, so
                // repeated restarts cannot extend the chase.
                BeginOrContinuePursuitTimer(targetEntity);

                if (StopTimedOutPursuit()) return false;

                // Speed and animation are set before returning true, so the base task starts
                // moving with the current values.
                ApplyCurrentMoveSpeed();
                UpdateMovementAnimation();
                Companion.SetCurrentTarget(targetEntity);
                Companion.SetMovingToTargetState();

                return true;
            }

            if (Companion.CombatStance == ECompanionCombatStance.Aggressive)
            {
                // No new target is taken while the companion is returning.
                if (Companion.CurrentState == ECompanionState.Returning)
                {
                    return false;
                }

                Entity? currentAggressiveTarget = Companion.GetCurrentTarget();

                if (currentAggressiveTarget != null && !Companion.CanContinueCombatWith(currentAggressiveTarget))
                {
                    StopSeekMovement();
                    ResetPursuitTimer();
                    Companion.ClearCurrentTarget();
                    Companion.ReturnToMovementOrder();

                    return false;
                }

                // A held target without direct contact within SeekingRange is dropped together
                // with the chase.
                if (currentAggressiveTarget != null && !hasDirectContact(currentAggressiveTarget, SeekingRange, SeekingRange))
                {
                    StopSeekMovement();
                    ResetPursuitTimer();
                    Companion.ClearCurrentTarget();
                    Companion.ReturnToMovementOrder();

                    return false;
                }

                Entity? selectedTarget = currentAggressiveTarget;

                if (selectedTarget == null)
                {
                    long now = entity.World.ElapsedMilliseconds;

                    // Scans are throttled: with the default of 500, a scan at 1000 ms blocks the
                    // next one until 1500 ms, even when it finds nothing.
                    if (now < NextAggressiveSearchMilliseconds) return false;

                    NextAggressiveSearchMilliseconds = now + SearchWaitMilliseconds;

                    selectedTarget = FindNearestAggressiveTarget();

                    if (selectedTarget == null) return false;

                    Companion.SetCurrentTarget(selectedTarget);
                }

                attackedByEntity = selectedTarget;
                attackedByEntityMs = entity.World.ElapsedMilliseconds;

                bool shouldExecute = base.ShouldExecute();
                if (!shouldExecute) return false;

                // Forces the chosen target regardless of what base.ShouldExecute picked.
                targetEntity = selectedTarget;

                if (!Companion.CanContinueCombatWith(targetEntity))
                {
                    ResetPursuitTimer();
                    Companion.ReturnToMovementOrder();
                    return false;
                }

                // Uses the same squared StartDistance test as the defensive branch.
                if (IsWithinMinimumRangedDistance(targetEntity))
                {
                    StopSeekMovement();
                    return false; //keep aggressive ownership alive while close enough to attack
                }
                BeginOrContinuePursuitTimer(targetEntity);

                if (StopTimedOutPursuit()) return false;

                ApplyCurrentMoveSpeed();
                UpdateMovementAnimation();
                Companion.SetCurrentTarget(targetEntity);
                Companion.SetMovingToTargetState();

                return true;
            }

            return false;
        }


        public override bool ContinueExecute(float dt)
        {
            if (Companion == null) return false;

            // The timeout is checked before anything else, so an expired chase ends even if the
            // target is still valid.
            if (StopTimedOutPursuit()) return false;

            UpdateMovementAnimation();

            float effectiveMoveSpeed = GetEffectiveMoveSpeed();
            // A change of more than 0.0001, from a multiplier or swimming, stores the new
            // moveSpeed and ends the run; the next ShouldExecute starts navigation again with it.
            if (Math.Abs(effectiveMoveSpeed - LastAppliedMoveSpeed) > 0.0001f)
            {
                moveSpeed = effectiveMoveSpeed;
                LastAppliedMoveSpeed = effectiveMoveSpeed;
                StopSeekMovement();
                return false;
            }

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (!Companion.CanContinueCombatWith(targetEntity))
            {
                StopSeekMovement();
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
                return false;
            }

            // Within StopDistance the task ends without movement; with the defaults, squared 2.4
            // is 5.76.
            if (targetEntity != null && entity.Pos.SquareDistanceTo(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z) <= StopDistance * StopDistance)
            {
                StopSeekMovement();
                return false; //keep the close-range combat task alive, but without movement
            }

            // Refreshed on every tick so the companion's target follows whatever the base task is
            // seeking.
            Companion.SetCurrentTarget(targetEntity);

            return base.ContinueExecute(dt);
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            StopSeekMovement();
            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            entity.AnimManager.StopAnimation(SwimmingAnimation);
            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;

            // Without a companion, only the timer can be reset.
            if (Companion == null)
            {
                ResetPursuitTimer();
                return;
            }

            Entity? target = Companion.GetCurrentTarget();

            // For a target that is still alive, the timer and the target are kept, so a later
            // restart resumes the same pursuit clock.
            if (target == null || !target.Alive || target.ShouldDespawn)
            {
                ResetPursuitTimer();
                Companion.ReturnToMovementOrder();
            }
        }

        private bool IsSuitableCompanionTarget(Entity target)
        {
            if (Companion == null) return false;

            return Companion.CanContinueCombatWith(target);
        }
        /// <summary>
        /// Example: 0.03 × multiplier 1 × swimming 0.25 = 0.0075.
        /// </summary>
        private float GetEffectiveMoveSpeed()
        {
            float effectiveMoveSpeed = Companion == null ? BaseMoveSpeed : BaseMoveSpeed * Companion.GetMovementSpeedMultiplier();

            if (entity.Swimming)
            {
                effectiveMoveSpeed *= SwimmingSpeedMultiplier;
            }

            return effectiveMoveSpeed;
        }

        private void ApplyCurrentMoveSpeed()
        {
            moveSpeed = GetEffectiveMoveSpeed();
            LastAppliedMoveSpeed = moveSpeed;
        }

        private void BeginOrContinuePursuitTimer(Entity? target)
        {
            if (target == null)
            {
                ResetPursuitTimer();
                return;
            }

            // A start of 0 counts as not running, so a reset timer always restarts even for the
            // same entity id.
            if (PursuitTargetEntityID == target.EntityId && PursuitStartedMilliseconds > 0)
            {
                return;
            }

            PursuitTargetEntityID = target.EntityId;
            PursuitStartedMilliseconds = entity.World.ElapsedMilliseconds;
        }

        private bool HasPursuitTimedOut()
        {
            if (MaximumPursuitMilliseconds <= 0) return false;
            if (PursuitStartedMilliseconds <= 0) return false;

            return entity.World.ElapsedMilliseconds - PursuitStartedMilliseconds >= MaximumPursuitMilliseconds;
        }

        private void ResetPursuitTimer()
        {
            PursuitStartedMilliseconds = 0;
            PursuitTargetEntityID = 0;
        }
        private bool StopTimedOutPursuit()
        {
            if (!HasPursuitTimedOut()) return false;

            StopSeekMovement();
            ResetPursuitTimer();
            // Callers have already returned when Companion is null.
            Companion!.ReturnToMovementOrder();

            return true;
        }

        /// <summary>Selects walk/run/swim movement animation based on current movement state and scales the movement animation speed by movespeed multipliers (Buff or Debuffs).
        /// aggressive/defensive pursuit has doesn't populate the walk/run movement animation speed, so the configured Json movespeed is used as the base
        /// movement speed.</summary>
        private void UpdateMovementAnimation()
        {
            bool isSwimming = entity.Swimming;
            float effectiveMoveSpeed = GetEffectiveMoveSpeed();
            // Swimming overrides run, so the run animation is never chosen in water.
            bool useRunAnimation = !isSwimming && effectiveMoveSpeed >= RunAnimationSpeedThreshold;
            float animationSpeed = GetMovementAnimationSpeed(effectiveMoveSpeed, isSwimming, useRunAnimation);

            // Any change of swim or run mode, or a speed change above 0.01, restarts the
            // animation; otherwise the running one is left alone.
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

            // All three are stopped so a mode switch never leaves two animations playing.
            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            entity.AnimManager.StopAnimation(SwimmingAnimation);

            if (isSwimming)
            {
                StartMovementAnimation(SwimmingAnimation, animationSpeed);
            }
            else if (useRunAnimation)
            {
                StartMovementAnimation(RunMovementAnimation, animationSpeed);
            }
            else
            {
                StartMovementAnimation(WalkMovementAnimation, animationSpeed);
            }
        }

        private float GetMovementAnimationSpeed(float effectiveMoveSpeed, bool isSwimming, bool useRunAnimation)
        {
            float configuredMoveSpeed;
            float configuredAnimationSpeed;

            if (isSwimming)
            {
                // The swim baseline is the swim-scaled base speed with animation speed 1;
                // unmodified swimming gives 0.0075 / 0.0075 = 1, and a companion multiplier of 2
                // gives 2.
                configuredMoveSpeed = BaseMoveSpeed * SwimmingSpeedMultiplier;
                configuredAnimationSpeed = 1f;
            }
            else if (useRunAnimation)
            {
                configuredMoveSpeed = BaseMoveSpeed;
                configuredAnimationSpeed = BaseRunAnimationSpeed;
            }
            else
            {
                configuredMoveSpeed = BaseMoveSpeed;
                configuredAnimationSpeed = BaseWalkAnimationSpeed;
            }

            // A non-positive baseline skips the division and uses the configured animation speed
            // unchanged.
            if (configuredMoveSpeed <= 0f) return configuredAnimationSpeed;

            float speedMultiplier = effectiveMoveSpeed / configuredMoveSpeed;
            // Example: run at 0.09 against 0.03 gives 3, clamped to the default 2.5; walk at 0.012
            // gives 0.4, clamped to 0.5.
            speedMultiplier = GameMath.Clamp(speedMultiplier, 0.5f, MaximumAnimationSpeedMultiplier);

            return configuredAnimationSpeed * speedMultiplier;
        }

        private void StartMovementAnimation(string animationCode, float animationSpeed)
        {
            AnimationMetaData? animation =
                entity.Properties?.Client?.Animations?.FirstOrDefault(a => a.Code == animationCode || a.Animation == animationCode);

            if (animation == null)
            {
                RMReferences.Logger("Could not find seek movement animation metadata: " + animationCode);
                return;
            }

            // Works on a clone so that setting the speed does not alter the shared metadata.
            AnimationMetaData workingAnimation = animation.Clone();
            workingAnimation.AnimationSpeed = animationSpeed;

            entity.AnimManager.StartAnimation(workingAnimation);
        }

        /// <summary>Stops companion-owned seek movement controls without disturbing normal/idle AI tasks.</summary>
        private void StopSeekMovement()
        {
            // Besides stopping the traverser, this clears the directional controls and zeroes
            // horizontal motion so the companion halts at once; vertical motion is left as it is.
            pathTraverser.Stop();

            entity.Controls.Forward = false;
            entity.Controls.Backward = false;
            entity.Controls.Left = false;
            entity.Controls.Right = false;

            entity.Pos.Motion.X = 0;
            entity.Pos.Motion.Z = 0;
        }
        private bool IsWithinSeekStartDistance(Entity? target)
        {
            if (target == null) return false;

            // Squared comparison against squared StartDistance; the default 2.5 gives 6.25.
            double distanceSquared = entity.Pos.SquareDistanceTo(target.Pos.X, target.Pos.Y, target.Pos.Z);
            return distanceSquared <= StartDistance * StartDistance;
        }

        private Entity? FindNearestAggressiveTarget()
        {
            // Queries a box of SeekingRange horizontally and vertically, keeping only entities the
            // companion may fight and that are in direct contact.
            Entity[] entities = entity.World.GetEntitiesAround(
                entity.Pos.XYZ,
                SeekingRange,
                SeekingRange,
                candidate => Companion!.CanContinueCombatWith(candidate) && hasDirectContact(candidate, SeekingRange, SeekingRange)
            );

            if (entities == null || entities.Length == 0) return null;

            Entity? nearestTarget = null;
            double nearestDistanceSquared = double.MaxValue;

            // A linear scan for the smallest squared distance; on ties the first one found wins
            // because the comparison is >=.
            foreach (Entity? candidate in entities)
            {
                if (candidate == null) continue;

                double distanceSquared = entity.Pos.XYZ.SquareDistanceTo(candidate.Pos.XYZ);
                if (distanceSquared >= nearestDistanceSquared) continue;

                nearestDistanceSquared = distanceSquared;
                nearestTarget = candidate;
            }

            return nearestTarget;
        }

        /// <summary>
        /// Uses the same StartDistance radius as IsWithinSeekStartDistance.
        /// </summary>
        private bool IsWithinMinimumRangedDistance(Entity? target)
        {
            if (target == null) return false;

            double distanceSquared = entity.Pos.SquareDistanceTo(target.Pos.X, target.Pos.Y, target.Pos.Z);
            return distanceSquared <= StartDistance * StartDistance;
        }
    }
}
