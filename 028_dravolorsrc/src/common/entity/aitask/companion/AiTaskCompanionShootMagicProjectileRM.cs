/*
 * Runs a ranged attack for a companion. While a non-passive companion has a valid target within
 * MaximumCastDistance and in direct contact, it turns toward the target each tick and plays the
 * configured animation. Once ReleaseAtMs has elapsed, it spawns one elemental orb aimed at the
 * middle of the target. The orb's element comes from whatever companionmageweapon item sits in the
 * companion's accessory inventory, with rust as the fallback, and the orb's damage rises when such
 * a weapon is present. ShouldExecute picks the target and sets the attacking state, StartExecute
 * resets the per-cast timer, ContinueExecute re-checks range every tick, and FinishExecute sends
 * the companion back to chasing or to its movement order.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.system.enums.companions;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionShootMagicProjectileRM : AiTaskThrowAtEntity
    {
        public static string NAME { get; } = nameof(AiTaskCompanionShootMagicProjectileRM);

        /// <summary>
        /// Both timings are read in milliseconds but compared against Accum in seconds; with the
        /// defaults the orb leaves at 0.8 s and the cast ends at 1.0 s.
        /// </summary>
        private readonly int DurationMs;
        private readonly int ReleaseAtMs;
        private readonly float MaximumCastDistance;
        private readonly double VelocityPercent;
        private readonly string MagicDamageType;
        private readonly float DamageDone;
        private readonly int DamageTier;

        /// <summary>
        /// Seconds elapsed in the current cast, summed from dt. DidShoot keeps the release to once
        /// per cast even though Accum stays past ReleaseAtMs for several ticks.
        /// </summary>
        private float Accum;
        protected bool DidShoot;

        /// <summary>
        /// Null when the task runs on an entity that is not an EntityCompanionRM; every entry point
        /// checks this before using it.
        /// </summary>
        protected EntityCompanionRM Companion => entity as EntityCompanionRM;

        public AiTaskCompanionShootMagicProjectileRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;

            DurationMs = taskConfig["durationMs"].AsInt(1000);
            ReleaseAtMs = taskConfig["releaseAtMs"].AsInt(800);
            MaximumCastDistance = taskConfig["maxDist"].AsFloat(10);
            VelocityPercent = taskConfig["velocityPercent"].AsDouble(0.25);
            MagicDamageType = taskConfig["magicDamageType"].AsString("fire");
            DamageDone = taskConfig["damageDone"].AsFloat(1);
            DamageTier = taskConfig["damageTier"].AsInt(0);
        }

        public override bool ShouldExecute()
        {
            if (Companion == null)
                return false;

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            Entity target = Companion.GetCurrentTarget();
            if (!Companion.CanContinueCombatWith(target))
                return false;

            // Squared distances avoid a square root: the default maxDist of 10 compares against
            // 100, so a target 9 away (81) passes and one 11 away (121) does not.
            double distSq = entity.Pos.XYZ.SquareDistanceTo(target.Pos.XYZ);

            if (distSq > MaximumCastDistance * MaximumCastDistance)
                return false;

            if (!hasDirectContact(target, MaximumCastDistance, MaximumCastDistance))
                return false;

            // The cooldown is only consulted here, so a cast already under way is never cut short
            // by it.
            if (cooldownUntilMs > entity.World.ElapsedMilliseconds)
                return false;

            // Setting targetEntity here lets TurnTowardTarget and ShootMagicProjectile work on the
            // same entity that passed these checks.
            targetEntity = target;
            Companion.SetAttackingState();
            return true;
        }

        public override void StartExecute()
        {
            Accum = 0f;
            DidShoot = false;
        }

        /// <summary>
        /// Repeats the ShouldExecute checks every tick, so the cast is abandoned, before or after
        /// the shot, as soon as the target dies, leaves range or loses direct contact. The target
        /// is re-read from the companion in case it switched.
        /// </summary>
        public override bool ContinueExecute(float dt)
        {
            if (Companion == null || Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            Entity target = Companion.GetCurrentTarget();
            if (!Companion.CanContinueCombatWith(target))
                return false;

            double distSq = entity.Pos.XYZ.SquareDistanceTo(target.Pos.XYZ);
            if (distSq > MaximumCastDistance * MaximumCastDistance)
                return false;

            if (!hasDirectContact(target, MaximumCastDistance, MaximumCastDistance))
                return false;

            targetEntity = target;

            TurnTowardTarget(dt);

            // animMeta comes from the inherited task setup and may be null, in which case the cast
            // runs without an animation; otherwise the animation is requested every tick.
            if (animMeta != null)
                entity.AnimManager.StartAnimation(animMeta);

            Accum += dt;

            // Example with dt 0.05: Accum reaches 0.8 after about sixteen ticks and the orb fires
            // then; the method returns false once Accum reaches 1.0, after about twenty ticks.
            if (!DidShoot && Accum >= ReleaseAtMs / 1000f)
            {
                ShootMagicProjectile();
                DidShoot = true;
            }

            return Accum < DurationMs / 1000f;
        }

        public override void FinishExecute(bool cancelled)
        {
            // The inherited finish logic runs before the companion's state is changed below.
            base.FinishExecute(cancelled);

            if (Companion == null)
                return;

            Entity target = Companion.GetCurrentTarget();

            // A gone or invalid target sends the companion back to its movement order; otherwise
            // it resumes moving toward the same target.
            if (!Companion.CanContinueCombatWith(target))
            {
                Companion.ReturnToMovementOrder();
                return;
            }

            Companion.SetMovingToTargetState();
        }

        private void TurnTowardTarget(float dt)
        {
            if (targetEntity == null)
                return;

            Vec3f dir = new Vec3f();

            dir.Set(
                (float)(targetEntity.Pos.X - entity.Pos.X),
                (float)(targetEntity.Pos.Y - entity.Pos.Y),
                (float)(targetEntity.Pos.Z - entity.Pos.Z)
            );

            // Atan2(dx, dz) gives the yaw that faces the target. The turn applied per tick is
            // clamped to yawDist times dt radians, so the companion turns gradually instead of
            // snapping, and the modulo keeps the yaw within one full turn.
            float desiredYaw = (float)Math.Atan2(dir.X, dir.Z);
            float yawDiff = GameMath.AngleRadDistance(entity.Pos.Yaw, desiredYaw);
            float yawDist = 7.8539815f;

            entity.Pos.Yaw += GameMath.Clamp(yawDiff, -yawDist * dt, yawDist * dt);
            entity.Pos.Yaw %= GameMath.TWOPI;
        }

        private void ShootMagicProjectile()
        {
            if (targetEntity == null || !targetEntity.Alive)
                return;

            // An element of fire yields dravolor:spellprojectilerustorb-tier1-fire. A
            // missing entity type, or one whose class is not EntityProjectileSpellRustOrbRM, is
            // logged and the shot is skipped.
            string element = GetMageWeaponElement();
            AssetLocation projectileCode = new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + element);

            EntityProperties projectileType = entity.World.GetEntityType(projectileCode);
            if (projectileType == null)
            {
                RMReferences.Logger("Could not find companion magic projectile entity: " + projectileCode);
                return;
            }

            if (entity.World.ClassRegistry.CreateEntity(projectileType) is not EntityProjectileSpellRustOrbRM projectile)
            {
                RMReferences.Logger("Could not create companion magic projectile entity: " + projectileCode);
                return;
            }

            entity.World.PlaySoundAt(
                new AssetLocation("dravolor:sounds/energyball-bounce"),
                entity,
                null,
                false,
                8f,
                0.5f
            );

            Vec3d origin = entity.Pos.XYZ.AddCopy(0, entity.LocalEyePos.Y - 0.25, 0);
            // Aims at the vertical middle of the target's collision box: a box from 0 to 1.8 puts
            // the aim point 0.9 above the target's position. The normalized direction is scaled by
            // VelocityPercent, so the default 0.25 gives a motion vector of length 0.25 whatever
            // the distance.
            double targetHeight = (targetEntity.CollisionBox.Y1 + targetEntity.CollisionBox.Y2) * 0.5;
            Vec3d targetPos = targetEntity.Pos.XYZ.AddCopy(0, targetHeight, 0);
            Vec3d vel = (targetPos - origin).Normalize() * VelocityPercent;

            projectile.FiredBy = entity;
            projectile.Damage = GetEffectiveDamage();

            if (Companion != null)
                projectile.IgnoredPlayerUID = Companion.OwnerPlayerUID;

            projectile.Pos.SetPos(
                entity.Pos.BehindCopy(0.21).XYZ.AddCopy(0, entity.LocalEyePos.Y, 0)
            );

            projectile.Pos.Motion.Set(vel);
            projectile.Pos.SetFrom(projectile.Pos);
            projectile.World = entity.World;
            entity.World.SpawnEntity(projectile);
        }

        protected virtual float GetEffectiveDamage()
        {
            // Damage is 5 without a mage weapon and 8 with one, then scaled by the companion's
            // tier multiplier; with a weapon and a multiplier of 1.5 the orb carries 12.
            float baseDamage = 5f;

            if (GetMageWeaponSlot() != null)
                baseDamage = 8f;

            if (Companion != null)
                baseDamage *= Companion.GetCompanionTierMultiplier();

            return baseDamage;
        }

        protected virtual ItemSlot GetMageWeaponSlot()
        {
            if (Companion == null)
                return null;

            var accessories = Companion.GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();

            if (accessories?.Inventory == null)
                return null;

            // Returns the first filled accessory slot whose item's attachableToEntity.categoryCode
            // equals companionmageweapon, ignoring case. The empty-string fallbacks keep the
            // comparison from running on null when the attribute path is missing.
            for (int i = 0; i < accessories.Inventory.Count; i++)
            {
                ItemSlot slot = accessories.Inventory[i];

                if (slot == null || slot.Empty || slot.Itemstack?.Collectible == null)
                    continue;

                string category = slot.Itemstack.Collectible.Attributes?["attachableToEntity"]?["categoryCode"].AsString(string.Empty) ?? string.Empty;

                if (category.Equals("companionmageweapon", StringComparison.OrdinalIgnoreCase))
                    return slot;
            }

            return null;
        }

        protected virtual string GetMageWeaponElement()
        {
            ItemSlot slot = GetMageWeaponSlot();

            if (slot == null)
                return "rust";

            // Reads the item's element variant; a weapon without that variant, or with a blank
            // one, falls back to rust, the same as having no weapon.
            string element = slot.Itemstack.Collectible.Variant?["element"];

            if (string.IsNullOrWhiteSpace(element))
                return "rust";

            return element;
        }
    }
}
