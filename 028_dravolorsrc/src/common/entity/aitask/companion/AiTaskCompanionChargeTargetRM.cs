/*
 * Makes a combat companion dash in a re-aimed flight at its current target when that target is
 * between a minimum and a maximum distance. The dash ends on contact, overshoot or a time limit,
 * and then a cooldown is put on the next one. ShouldExecute picks and stores the target.
 * StartExecute saves the companion's flying and detached control flags, switches both on, starts
 * the animation and applies the first push. ContinueExecute repeats the push and sends a world
 * effect each tick, and FinishExecute restores the saved flags, zeroes motion and schedules the
 * next charge. ApplyChargeMotion holds the steering and speed math used at the start and on every
 * tick.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionChargeTargetRM : AiTaskBase
    {
        public static string NAME { get; } = "AiTaskCompanionChargeTargetRM";

        private readonly double ChargeSpeed;
        private readonly double MinimumChargeDistance;
        private readonly double MaximumChargeDistance;
        private readonly double ImpactDistance;
        private readonly double TargetHeightOffset;

        private readonly long MinimumChargeCooldownMilliseconds;
        private readonly long MaximumChargeCooldownMilliseconds;
        private readonly long MaximumChargeDurationMilliseconds;

        private readonly string ChargeAnimation;
        private readonly float ChargeAnimationSpeed;

        /// <summary>
        /// Squared distance to the target on the previous tick, used to notice when the companion
        /// stops closing in.
        /// </summary>
        private double PreviousDistanceSquared;

        private Entity TargetEntity;
        /// <summary>
        /// Unit vector from the companion toward the target's offset position. Every
        /// ApplyChargeMotion call rewrites it, and the effect's yaw is read from it.
        /// </summary>
        private Vec3d ChargeDirection;

        private long ChargeStartedMilliseconds;
        private long NextChargeMilliseconds;
        /// <summary>
        /// Guards ApplyChargeImpact so it acts at most once per charge.
        /// </summary>
        private bool ImpactApplied;

        /// <summary>
        /// Control flags saved at the start so FinishExecute can put them back after the charge has
        /// forced flight and detached mode on.
        /// </summary>
        private bool PreviousIsFlying;
        private bool PreviousDetachedMode;

        private EntityCompanionRM Companion => entity as EntityCompanionRM;

        public AiTaskCompanionChargeTargetRM(
            EntityAgent entity,
            JsonObject taskConfig,
            JsonObject aiConfig
        ) : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;

            ChargeSpeed = taskConfig["chargeSpeed"].AsDouble(0.35);
            MinimumChargeDistance = taskConfig["minimumChargeDistance"].AsDouble(5);
            MaximumChargeDistance = taskConfig["maximumChargeDistance"].AsDouble(12);
            ImpactDistance = taskConfig["impactDistance"].AsDouble(1.5);
            TargetHeightOffset = taskConfig["targetHeightOffset"].AsDouble(0.5);

            MinimumChargeCooldownMilliseconds = taskConfig["minimumChargeCooldownMilliseconds"].AsInt(8000);
            MaximumChargeCooldownMilliseconds = taskConfig["maximumChargeCooldownMilliseconds"].AsInt(12000);
            MaximumChargeDurationMilliseconds = taskConfig["maximumChargeDurationMilliseconds"].AsInt(1500);

            ChargeAnimation = taskConfig["chargeAnimation"].AsString("balanced-run");
            ChargeAnimationSpeed = taskConfig["chargeAnimationSpeed"].AsFloat(1.5f);
        }

        public override bool ShouldExecute()
        {
            if (Companion == null)
                return false;

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            if (entity.World.ElapsedMilliseconds < NextChargeMilliseconds)
                return false;

            Entity currentTarget = Companion.GetCurrentTarget();

            if (!Companion.CanContinueCombatWith(currentTarget))
                return false;

            // All distances are compared squared to avoid square roots. With the defaults, a
            // target at 8 blocks gives 64, inside the 25 to 144 window, while one at 4 blocks
            // gives 16 and is too close to charge.
            double distanceToTargetSquared =
                entity.Pos.XYZ.SquareDistanceTo(currentTarget.Pos.XYZ);

            double minimumChargeDistanceSquared =
                MinimumChargeDistance * MinimumChargeDistance;

            double maximumChargeDistanceSquared =
                MaximumChargeDistance * MaximumChargeDistance;

            if (distanceToTargetSquared < minimumChargeDistanceSquared)
                return false;

            if (distanceToTargetSquared > maximumChargeDistanceSquared)
                return false;

            // Stored for StartExecute, which reads the target without checking it again.
            TargetEntity = currentTarget;

            return true;
        }

        public override void StartExecute()
        {
            ChargeStartedMilliseconds = entity.World.ElapsedMilliseconds;
            ImpactApplied = false;

            Vec3d targetPosition =
                TargetEntity.Pos.XYZ.AddCopy(0, TargetHeightOffset, 0);

            // Aims from slightly above the companion's feet toward a point TargetHeightOffset
            // above the target's feet.
            Vec3d entityPosition =
                entity.Pos.XYZ.AddCopy(0, 0.25, 0);

            ChargeDirection = targetPosition.SubCopy(entityPosition);

            if (ChargeDirection.LengthSq() > 0.0001)
            {
                ChargeDirection.Normalize();
            }

            // Seeded with the plain feet-to-feet distance, the same measure that ContinueExecute
            // compares against.
            PreviousDistanceSquared =
                entity.Pos.XYZ.SquareDistanceTo(TargetEntity.Pos.XYZ);

            Companion.SetCurrentTarget(TargetEntity);
            Companion.SetMovingToTargetState();

            PreviousIsFlying = entity.Controls.IsFlying;
            PreviousDetachedMode = entity.Controls.DetachedMode;

            // Both flags are forced on for the whole charge and restored in FinishExecute; Dirty
            // marks the controls as changed.
            entity.Controls.IsFlying = true;
            entity.Controls.DetachedMode = true;
            entity.Controls.Dirty = true;

            StartChargeAnimation();
            ApplyChargeMotion();
        }

        public override bool ContinueExecute(float dt)
        {
            if (Companion == null || TargetEntity == null || ChargeDirection == null)
                return false;

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            if (!Companion.CanContinueCombatWith(TargetEntity))
                return false;

            // Elapsed time is measured in world milliseconds, so with the default 1500 the charge
            // ends after one and a half seconds even if the target was never reached.
            bool chargeDurationExceeded =
                entity.World.ElapsedMilliseconds - ChargeStartedMilliseconds >=
                MaximumChargeDurationMilliseconds;

            if (chargeDurationExceeded)
                return false;

            double distanceToTargetSquared =
                entity.Pos.XYZ.SquareDistanceTo(TargetEntity.Pos.XYZ);

            double impactDistanceSquared =
                ImpactDistance * ImpactDistance;

            // Within ImpactDistance (1.5 blocks, or 2.25 squared, by default) the charge halts and
            // the impact is applied.
            if (distanceToTargetSquared <= impactDistanceSquared)
            {
                StopChargeMotion();
                ApplyChargeImpact();
                return false;
            }

            // A distance larger than on the last tick means the companion has passed the target or
            // is losing ground. The charge then also ends with an impact instead of turning
            // around.
            if (distanceToTargetSquared > PreviousDistanceSquared)
            {
                StopChargeMotion();
                ApplyChargeImpact();
                return false;
            }

            PreviousDistanceSquared = distanceToTargetSquared;

            // The yaw comes from the direction computed on the previous push, so the effect faces
            // where the companion was last sent.
            float yaw = (float)Math.Atan2(ChargeDirection.X, ChargeDirection.Z);

            var chargeColor = ColorUtil.ToRGBAVec4f(
                ColorUtil.ToRgba(255, 255, 255, 255)
            );

            var chargeParticleColor = ColorUtil.ToRGBAVec4f(
                ColorUtil.ToRgba(255, 255, 255, 255)
            );

            // The effect is sent on every tick of the charge, at the companion's current position.
            RMHelpers.SendPacketShaderWorldEffectWithYaw(
                world,
                Companion.Pos.XYZ,
                yaw,
                Companion.Pos.Dimension,
                EShaderWorldEffectType.AnimusWarriorAbilityCharge,
                chargeColor,
                chargeParticleColor,
                100,
                0.5f,
                64
            );

            // Steering is recomputed each tick, so a moving target is followed rather than the
            // first direction being kept.
            ApplyChargeMotion();
            Companion.SetCurrentTarget(TargetEntity);

            return true;
        }

        /// <summary>
        /// FinishExecute runs after every ending path, including the impact returns above, so the
        /// flags, motion and cooldown are always restored and set here.
        /// </summary>
        public override void FinishExecute(bool cancelled)
        {
            string chargeAnimationCode = FindChargeAnimation()?.Code ?? ChargeAnimation;

            entity.AnimManager.StopAnimation(chargeAnimationCode);

            entity.Controls.IsFlying = PreviousIsFlying;
            entity.Controls.DetachedMode = PreviousDetachedMode;
            entity.Controls.Dirty = true;

            StopChargeMotion();
            SetNextChargeCooldown();

            // Clearing the per-charge state makes ContinueExecute's null check fail if it is
            // reached without a new StartExecute.
            TargetEntity = null;
            ChargeDirection = null;
            ChargeStartedMilliseconds = 0;
            PreviousDistanceSquared = 0;
            ImpactApplied = false;

            base.FinishExecute(cancelled);
        }

        private void StopChargeMotion()
        {
            entity.Pos.Motion.X = 0;
            entity.Pos.Motion.Y = 0;
            entity.Pos.Motion.Z = 0;
        }

        private void ApplyChargeMotion()
        {
            if (TargetEntity == null)
                return;

            Vec3d targetPosition =
                TargetEntity.Pos.XYZ.AddCopy(0, TargetHeightOffset, 0);

            Vec3d entityPosition =
                entity.Pos.XYZ.AddCopy(0, 0.25, 0);

            ChargeDirection = targetPosition.SubCopy(entityPosition);

            // When the companion is essentially at the aim point, motion is left unchanged and the
            // direction stays unnormalised.
            if (ChargeDirection.LengthSq() < 0.0001)
            {
                return;
            }

            double distanceToTarget = ChargeDirection.Length();
            ChargeDirection.Normalize();

            double speedMultiplier =
                Companion?.GetMovementSpeedMultiplier() ?? 1;

            // Within 3 blocks the speed tapers with distance but never drops below 35 percent. At
            // 1.5 blocks the factor is 0.5; at 0.9 blocks it would be 0.3 and is raised to 0.35.
            double distanceMultiplier = 1.0;

            if (distanceToTarget < 3.0)
            {
                distanceMultiplier = Math.Max(
                    0.35,
                    distanceToTarget / 3.0
                );
            }

            // With the default speed of 0.35, a movement multiplier of 1 and a target 6 blocks
            // away, the companion is pushed at 0.35 along the direction.
            double finalSpeed =
                ChargeSpeed *
                speedMultiplier *
                distanceMultiplier;

            // Vertical motion is clamped on its own, so the charge climbs by at most 0.12 and
            // sinks by at most 0.05. A direction Y of 0.5 at speed 0.35 would give 0.175 and is
            // cut to 0.12.
            double verticalMotion = GameMath.Clamp(
                ChargeDirection.Y * finalSpeed,
                -0.05,
                0.12
            );

            entity.Pos.Motion.X = ChargeDirection.X * finalSpeed;
            entity.Pos.Motion.Y = verticalMotion;
            entity.Pos.Motion.Z = ChargeDirection.Z * finalSpeed;

            // The body turns to face the charge, using the same atan2(X, Z) yaw as the effect.
            entity.Pos.Yaw = (float)Math.Atan2(
                ChargeDirection.X,
                ChargeDirection.Z
            );
        }

        private void ApplyChargeImpact()
        {
            if (ImpactApplied)
                return;

            if (TargetEntity == null)
                return;

            // Set before logging so a second call from another ending path does nothing.
            ImpactApplied = true;

            RMReferences.Logger(
                "Companion charge hit target: " +
                TargetEntity.EntityId
            );
        }

        /// <summary>
        /// Looks up metadata by either code or animation name among the entity type's client
        /// animations; null when none matches.
        /// </summary>
        private AnimationMetaData FindChargeAnimation()
        {
            return entity.Properties?.Client?.Animations?.FirstOrDefault(
                animation =>
                    animation.Code == ChargeAnimation ||
                    animation.Animation == ChargeAnimation
            );
        }

        private void StartChargeAnimation()
        {
            // If no charge animation metadata is found, the charge goes ahead with no animation
            // and a log line.
            var animation = FindChargeAnimation();

            if (animation == null)
            {
                RMReferences.Logger(
                    "Could not find charge animation metadata: " +
                    ChargeAnimation
                );

                return;
            }

            // The clone carries the speed override, so the shared metadata keeps its own speed.
            var clonedAnimation = animation.Clone();
            clonedAnimation.AnimationSpeed = ChargeAnimationSpeed;

            entity.AnimManager.StartAnimation(clonedAnimation);
        }

        private void SetNextChargeCooldown()
        {
            long cooldown =
                MinimumChargeCooldownMilliseconds;

            if (
                MaximumChargeCooldownMilliseconds >
                MinimumChargeCooldownMilliseconds
            )
            {
                // Adding one makes the maximum reachable. With 8000 and 12000, Rand.Next(4001)
                // adds 0 to 4000, giving a cooldown between 8 and 12 seconds inclusive.
                cooldown +=
                    entity.World.Rand.Next(
                        (int)
                        (
                            MaximumChargeCooldownMilliseconds -
                            MinimumChargeCooldownMilliseconds +
                            1
                        )
                    );
            }

            NextChargeMilliseconds =
                entity.World.ElapsedMilliseconds + cooldown;
        }
    }
}
