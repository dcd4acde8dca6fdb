/*
 * Drives a companion toward its owner while it is under a follow order, on top of the inherited
 * stay-close behaviour. ShouldExecute picks the owner as target once it is at least
 * FollowStartDistance away and sets the move speed. ContinueExecute hands each tick to the base
 * task until the companion is within FollowStopDistance, the target is lost or the required speed
 * changes; a speed change ends the run so the next ShouldExecute applies the new speed. Speed is
 * walk or run, scaled by the companion's multiplier and reduced while swimming, and a matching
 * walk, run or swim clip is played at a matching rate. Approach progress is timed, and a companion
 * that stops closing distance for too long is moved to its owner through TeleportToOwner.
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
    public class AiTaskCompanionFollowOwnerRM : AiTaskStayCloseToEntity
    {
        /// <summary>
        /// Null when the entity is not an EntityCompanionRM; CanFollowOwner rejects that case,
        /// while GetEffectiveMoveSpeed falls back to the unscaled speed.
        /// </summary>
        private EntityCompanionRM Companion => entity as EntityCompanionRM;


        public static string NAME => "AiTaskCompanionFollowOwnerRM";

        private readonly float WalkMoveSpeed;
        private readonly float RunMoveSpeed;
        /// <summary>
        /// Speed last written to the inherited moveSpeed; ContinueExecute compares it with a
        /// freshly computed speed to notice a change in walk or run choice, multiplier or swimming.
        /// </summary>
        private float LastAppliedMoveSpeed;

        private readonly float SwimmingSpeedMultiplier;
        private readonly string WalkMovementAnimation;
        private readonly string RunMovementAnimation;
        private readonly string SwimmingAnimation;

        /// <summary>
        /// Clip state last started by UpdateMovementAnimation; with MovementAnimationInitialized
        /// and LastAppliedAnimationSpeed it lets unchanged ticks skip restarting the clip.
        /// </summary>
        private bool WasSwimming;
        private bool WasUsingRunAnimation;
        /// <summary>
        /// -1 marks that no clip speed has been applied yet.
        /// </summary>
        private float LastAppliedAnimationSpeed;

        private readonly float RunAnimationSpeedThreshold;
        private readonly float BaseWalkAnimationSpeed;
        private readonly float BaseRunAnimationSpeed;
        private readonly float MaximumAnimationSpeedMultiplier;
        private bool MovementAnimationInitialized;

        private readonly long StuckTeleportDelayMilliseconds;
        private readonly double MinimumProgressDistance;
        /// <summary>
        /// Game time of the last measured approach toward the owner; 0 here together with
        /// LastDistanceToOwner of -1 means tracking is unset and will be seeded by ShouldExecute.
        /// </summary>
        private long LastProgressMilliseconds;
        private double LastDistanceToOwner;

        /// <summary>
        /// Run band: walking switches to running at RunStartDistance (default 6), and running drops
        /// back only at RunStopDistance (default 5), so a companion hovering around 5.5 blocks does
        /// not flip between the two every tick.
        /// </summary>
        private readonly double RunStartDistance;
        private readonly double RunStopDistance;
        private bool RunningToCatchUp;

        /// <summary>
        /// Follow band: a run starts only when the owner is at least FollowStartDistance away
        /// (default 4, or the base maxDistance key) and stops at FollowStopDistance (default 2.5)
        /// or closer.
        /// </summary>
        private readonly double FollowStartDistance;
        private readonly double FollowStopDistance;
        public AiTaskCompanionFollowOwnerRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            WalkMoveSpeed = taskConfig["walkMovespeed"].AsFloat(0.025f);
            // Run speed and run clip accept the generic movespeed and animation keys as fallbacks,
            // so a config that sets only those still drives the run.
            RunMoveSpeed = taskConfig["runMovespeed"].AsFloat(taskConfig["movespeed"].AsFloat(0.052f));

            // Baseline for the speed comparison until ShouldExecute applies the real speed.
            LastAppliedMoveSpeed = WalkMoveSpeed;

            SwimmingSpeedMultiplier = taskConfig["swimmingSpeedMultiplier"].AsFloat(0.25f);
            WalkMovementAnimation = taskConfig["walkAnimation"].AsString("balanced-walk");
            RunMovementAnimation = taskConfig["runAnimation"].AsString(taskConfig["animation"].AsString("balanced-run"));
            SwimmingAnimation = taskConfig["swimmingAnimation"].AsString("balanced-swim");

            WasSwimming = false;

            RunAnimationSpeedThreshold = taskConfig["runAnimationSpeedThreshold"].AsFloat(0.035f);
            BaseWalkAnimationSpeed = taskConfig["walkAnimationSpeed"].AsFloat(1.0f);
            BaseRunAnimationSpeed = taskConfig["runAnimationSpeed"].AsFloat(1.0f);
            MaximumAnimationSpeedMultiplier = taskConfig["maximumAnimationSpeedMultiplier"].AsFloat(2.5f);

            WasUsingRunAnimation = false;
            LastAppliedAnimationSpeed = -1f;
            MovementAnimationInitialized = false;

            StuckTeleportDelayMilliseconds = taskConfig["stuckTeleportDelayMilliseconds"].AsInt(8000);
            MinimumProgressDistance = taskConfig["minimumProgressDistance"].AsDouble(0.5);
            LastProgressMilliseconds = 0;
            LastDistanceToOwner = -1;

            RunStartDistance = taskConfig["runStartDistance"].AsDouble(6.0);
            RunStopDistance = taskConfig["runStopDistance"].AsDouble(5.0);
            RunningToCatchUp = false;

            FollowStartDistance = taskConfig["followStartDistance"].AsDouble(taskConfig["maxDistance"].AsDouble(4.0));
            FollowStopDistance = taskConfig["followStopDistance"].AsDouble(2.5);
        }

        public override bool ShouldExecute()
        {
            // Clearing the target here also makes ShouldRunToCatchUp and IsOwnerSprinting report
            // false until a new target is picked.
            if (!CanFollowOwner())
            {
                targetEntity = null;
                return false;
            }

            // Checked after CanFollowOwner, so a companion that may not follow always drops its
            // target, while one that only fails the preconditions keeps it.
            if (!PreconditionsSatisfied()) return false;

            targetEntity = Companion.GetOwner()?.Entity;

            if (targetEntity == null || !targetEntity.Alive || targetEntity.ShouldDespawn)
            {
                targetEntity = null;
                return false;
            }

            double squaredDistance = entity.Pos.SquareDistanceTo(
                targetEntity.Pos.X,
                targetEntity.Pos.Y,
                targetEntity.Pos.Z
            );

            // Already close: the companion is held still and stuck tracking is cleared, so a later
            // approach starts its timer from zero.
            if (squaredDistance < FollowStartDistance * FollowStartDistance)
            {
                StopFollowMovement();
                ResetStuckTracking();
                return false;
            }

            double distance = Math.Sqrt(squaredDistance);

            // Seeds tracking only when unset, so a run that ended with the base task returning
            // false keeps its approach timer across the restart.
            if (LastProgressMilliseconds <= 0 || LastDistanceToOwner < 0)
            {
                LastProgressMilliseconds = entity.World.ElapsedMilliseconds;
                LastDistanceToOwner = distance;
            }

            // Applied here so moveSpeed and the clip are current before execution begins.
            ApplyCurrentMoveSpeed();
            UpdateMovementAnimation();

            return true;
        }

        public override bool ContinueExecute(float dt)
        {
            if (!CanFollowOwner())
            {
                StopFollowMovement();
                ResetStuckTracking();
                return false;
            }

            UpdateMovementAnimation();

            // A change in required speed (owner starts or stops sprinting, run band crossed,
            // swimming toggled, multiplier changed) stores the new speed and ends this run; the
            // next ShouldExecute then starts a fresh run with it.
            float expectedMoveSpeed = GetEffectiveMoveSpeed();

            if (Math.Abs(expectedMoveSpeed - LastAppliedMoveSpeed) > 0.0001f)
            {
                moveSpeed = expectedMoveSpeed;
                LastAppliedMoveSpeed = expectedMoveSpeed;

                StopFollowMovement();
                ResetStuckTracking();
                return false;
            }

            if (targetEntity == null || !targetEntity.Alive || targetEntity.ShouldDespawn)
            {
                StopFollowMovement();
                targetEntity = null;
                ResetStuckTracking();
                return false;
            }

            double squaredDistance = entity.Pos.SquareDistanceTo(
                targetEntity.Pos.X,
                targetEntity.Pos.Y,
                targetEntity.Pos.Z
            );

            // The stop band is tighter than the start band, so between 2.5 and 4 blocks the
            // companion neither starts nor stops following.
            if (squaredDistance <= FollowStopDistance * FollowStopDistance)
            {
                StopFollowMovement();
                ResetStuckTracking();
                return false;
            }

            // Uses the inherited teleport settings: beyond teleportAfterRange the stuck routine
            // runs at once instead of pathing.
            if (allowTeleport && squaredDistance > teleportAfterRange * teleportAfterRange)
            {
                TeleportToOwner();
                return false;
            }

            // Distance is measured again after the base step so progress reflects this tick's
            // movement.
            bool continued = base.ContinueExecute(dt);

            double newSquaredDistance = entity.Pos.SquareDistanceTo(
                targetEntity.Pos.X,
                targetEntity.Pos.Y,
                targetEntity.Pos.Z
            );

            double newDistance = Math.Sqrt(newSquaredDistance);

            // Example with defaults: last recorded distance 10; 9.6 is not progress, 9.5 is and
            // restarts the 8000 ms timer. Without progress the timer keeps counting from the last
            // real approach.
            if (HasMadeProgress(newDistance))
            {
                LastDistanceToOwner = newDistance;
                LastProgressMilliseconds = entity.World.ElapsedMilliseconds;
            }
            else if (HasBeenStuckTooLong())
            {
                TeleportToOwner();
                return false;
            }

            // When the base task ends on its own, controls and horizontal motion are still cleared
            // here.
            if (!continued)
            {
                StopFollowMovement();
            }

            return continued;
        }

        public override void FinishExecute(bool cancelled)
        {
            // Base finish runs first, so the stop below leaves controls and motion cleared last.
            base.FinishExecute(cancelled);

            StopFollowMovement();

            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            entity.AnimManager.StopAnimation(SwimmingAnimation);

            WasSwimming = false;
            WasUsingRunAnimation = false;
            MovementAnimationInitialized = false;
            LastAppliedAnimationSpeed = -1f;
            // The next run starts walking unless the owner is again past RunStartDistance or
            // sprinting.
            RunningToCatchUp = false;
        }

        /// <summary>
        /// Clears path, controls and horizontal motion, stops all three movement clips, moves the
        /// companion to the owner's position and resets stuck tracking so the timer starts over;
        /// both callers then return false, ending the run.
        /// </summary>
        private void TeleportToOwner()
        {
            StopFollowMovement();

            entity.AnimManager.StopAnimation(WalkMovementAnimation);
            entity.AnimManager.StopAnimation(RunMovementAnimation);
            entity.AnimManager.StopAnimation(SwimmingAnimation);

            entity.Pos.Motion.X = 0;
            entity.Pos.Motion.Z = 0;

            entity.TeleportToDouble(targetEntity.Pos.X, targetEntity.Pos.Y, targetEntity.Pos.Z);

            ResetStuckTracking();
        }

        private float GetEffectiveMoveSpeed()
        {
            // Sprinting is tested first, and the short-circuit means the run band in
            // ShouldRunToCatchUp is not updated while the owner sprints. Example: walk 0.025,
            // multiplier 1.2, swimming 0.25 gives 0.025 × 1.2 × 0.25 = 0.0075.
            float baseMoveSpeed = IsOwnerSprinting() || ShouldRunToCatchUp()
                ? RunMoveSpeed
                : WalkMoveSpeed;

            float effectiveMoveSpeed = Companion == null
                ? baseMoveSpeed
                : baseMoveSpeed * Companion.GetMovementSpeedMultiplier();

            if (entity.Swimming)
            {
                effectiveMoveSpeed *= SwimmingSpeedMultiplier;
            }

            return effectiveMoveSpeed;
        }

        /// <summary>
        /// Updates RunningToCatchUp on every call, so each speed computation also advances the run
        /// band state.
        /// </summary>
        private bool ShouldRunToCatchUp()
        {
            if (targetEntity == null)
            {
                RunningToCatchUp = false;
                return false;
            }

            double squaredDistance = entity.Pos.SquareDistanceTo(
                targetEntity.Pos.X,
                targetEntity.Pos.Y,
                targetEntity.Pos.Z
            );

            if (RunningToCatchUp)
            {
                if (squaredDistance <= RunStopDistance * RunStopDistance)
                {
                    RunningToCatchUp = false;
                }
            }
            else
            {
                if (squaredDistance >= RunStartDistance * RunStartDistance)
                {
                    RunningToCatchUp = true;
                }
            }

            return RunningToCatchUp;
        }

        private void ApplyCurrentMoveSpeed()
        {
            moveSpeed = GetEffectiveMoveSpeed();
            LastAppliedMoveSpeed = moveSpeed;
        }

        private bool CanFollowOwner()
        {
            if (Companion == null) return false;

            if (Companion.MovementOrder != ECompanionMovementOrder.Follow) return false;

            if (Companion.CurrentState != ECompanionState.Following &&
                Companion.CurrentState != ECompanionState.Returning) return false;


            return true;
        }

        private bool HasMadeProgress(double currentDistance)
        {
            // No baseline counts as progress, which records the current distance as the new
            // baseline.
            if (LastDistanceToOwner < 0)
            {
                return true;
            }

            return currentDistance <= LastDistanceToOwner - MinimumProgressDistance;
        }

        private bool HasBeenStuckTooLong()
        {
            // A delay of zero or less turns stuck recovery off, as does disallowing teleport in
            // the base config.
            if (!allowTeleport || StuckTeleportDelayMilliseconds <= 0) return false;

            // An unseeded timer never triggers recovery.
            if (LastProgressMilliseconds <= 0) return false;

            return entity.World.ElapsedMilliseconds - LastProgressMilliseconds >= StuckTeleportDelayMilliseconds;
        }

        private void ResetStuckTracking()
        {
            LastProgressMilliseconds = 0;
            LastDistanceToOwner = -1;
        }

        /// <summary>
        /// Runs every tick; the comparison below keeps an unchanged state from restarting the clip
        /// each tick.
        /// </summary>
        private void UpdateMovementAnimation()
        {
            bool isSwimming = entity.Swimming;

            float effectiveMoveSpeed = GetEffectiveMoveSpeed();

            // The run clip follows actual speed, not the reason for running: a walk speed pushed
            // past the threshold by a high multiplier (0.025 × 1.5 = 0.0375 ≥ 0.035) plays the run
            // clip.
            bool useRunAnimation = !isSwimming && effectiveMoveSpeed >= RunAnimationSpeedThreshold;

            float animationSpeed = GetMovementAnimationSpeed(effectiveMoveSpeed, isSwimming, useRunAnimation);

            // Restarts only when swimming or run choice changes, or the clip speed drifts by more
            // than 0.01.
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

            // All three are stopped first so exactly one movement clip plays after a switch.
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
        /// Clip rate is the clip's base rate times effective speed over the clip's base speed.
        /// Swimming measures against walk speed times the swim multiplier at rate 1: running in
        /// water with multiplier 1 gives 0.052 × 0.25 = 0.013 against 0.00625, a ratio of 2.08.
        /// </summary>
        private float GetMovementAnimationSpeed(float effectiveMoveSpeed, bool isSwimming, bool useRunAnimation)
        {
            float baseMoveSpeed;
            float baseAnimationSpeed;

            if (isSwimming)
            {
                baseMoveSpeed = WalkMoveSpeed * SwimmingSpeedMultiplier;
                baseAnimationSpeed = 1f;
            }
            else if (useRunAnimation)
            {
                baseMoveSpeed = RunMoveSpeed;
                baseAnimationSpeed = BaseRunAnimationSpeed;
            }
            else
            {
                baseMoveSpeed = WalkMoveSpeed;
                baseAnimationSpeed = BaseWalkAnimationSpeed;
            }

            // Avoids dividing by a base speed configured as zero or less.
            if (baseMoveSpeed <= 0)
            {
                return baseAnimationSpeed;
            }

            float speedRatio = effectiveMoveSpeed / baseMoveSpeed;

            // Example: run clip at 0.0375 against 0.052 gives 0.72; a ratio above
            // MaximumAnimationSpeedMultiplier (default 2.5) is capped there, one below 0.5 raised
            // to 0.5.
            speedRatio = GameMath.Clamp(
                speedRatio,
                0.5f,
                MaximumAnimationSpeedMultiplier
            );

            return baseAnimationSpeed * speedRatio;
        }

        private bool IsOwnerSprinting()
        {
            EntityPlayer ownerPlayer = targetEntity as EntityPlayer;

            if (ownerPlayer == null) return false;

            // Null controls count as not sprinting.
            return ownerPlayer.Controls?.Sprint ?? false;
        }

        private void StopFollowMovement()
        {
            // Clears the path, the movement inputs and horizontal motion; vertical motion is left
            // as it is.
            pathTraverser.Stop();

            entity.Controls.Forward = false;
            entity.Controls.Backward = false;
            entity.Controls.Left = false;
            entity.Controls.Right = false;

            entity.Pos.Motion.X = 0;
            entity.Pos.Motion.Z = 0;
        }

        private void StartMovementAnimation(string animationCode, float animationSpeed)
        {
            // Matches either the clip's code or its animation name and takes the first such entry
            // from the entity's client properties.
            AnimationMetaData animationMetaData = entity.Properties?.Client?.Animations
                ?.FirstOrDefault(animation =>
                    animation.Code == animationCode ||
                    animation.Animation == animationCode
                );

            if (animationMetaData == null)
            {
                // A missing clip is logged and skipped; movement goes on without it.
                RMReferences.Logger("Could not find movement animation metadata: " + animationCode);
                return;
            }

            // The speed is set on the clone rather than on the entry held in the entity's
            // properties.
            AnimationMetaData clonedMetaData = animationMetaData.Clone();
            clonedMetaData.AnimationSpeed = animationSpeed;

            entity.AnimManager.StartAnimation(clonedMetaData);
        }
    }
}
