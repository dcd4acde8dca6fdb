/*
 * Extends the companion melee attack so each swing's damage, damage tier and animation follow the
 * item in the companion's first accessory slot. A landed hit also strikes a few other hostile
 * entities around the target. ShouldExecute checks stance, target, reach and timing, then picks
 * the animation before the swing begins. ContinueExecute lets the inherited attack run and watches
 * its damageInflicted flag, firing the cleave effect and the area damage on the tick the flag
 * flips to true. The primary hit and the cleave read the same overridden damage and tier methods,
 * so changing the held item affects both.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using System.Linq;
using System;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using dravolor.src.system;
using Vintagestory.API.MathTools;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using dravolor.src.common.entitybehavior.companion;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionCleaveRM : AiTaskCompanionMeleeAttackRM
    {
        public static string NAME { get; } = "AiTaskCompanionCleaveRM";

        /// <summary>
        /// The configured swing speed. GetEffectiveAttackAnimation starts each swing from it and
        /// overrides it for swords and for the fallback case.
        /// </summary>
        private readonly float AttackAnimationSpeed;

        private readonly string BareHandAttackAnimation;
        private readonly string SwordAttackAnimation;
        private readonly string PickaxeAttackAnimation;
        private readonly string SpearAttackAnimation;
        private readonly string AxeAttackAnimation;

        private readonly float CleaveRadius;
        private readonly float CleaveDamageMultiplier;
        private readonly int MaximumCleaveTargets;
        private readonly float CleaveKnockbackStrength;

        public AiTaskCompanionCleaveRM(
            EntityAgent entity,
            JsonObject taskConfig,
            JsonObject aiConfig
        ) : base(entity, taskConfig, aiConfig)
        {
            // Every weapon-specific animation falls back to the bare-hand one when it is not
            // configured.
            BareHandAttackAnimation = taskConfig["animation"]
                .AsString("balanced-melee-attack");

            SwordAttackAnimation = taskConfig["swordAnimation"]
                .AsString(BareHandAttackAnimation);

            PickaxeAttackAnimation = taskConfig["pickaxeAnimation"]
                .AsString(BareHandAttackAnimation);

            SpearAttackAnimation = taskConfig["spearAnimation"]
                .AsString(BareHandAttackAnimation);

            AxeAttackAnimation = taskConfig["axeAnimation"]
                .AsString(BareHandAttackAnimation);

            AttackAnimationSpeed = taskConfig["animationSpeed"].AsFloat(1.0f);

            CleaveRadius = taskConfig["cleaveRadius"].AsFloat(2.5f);
            CleaveDamageMultiplier = taskConfig["cleaveDamageMultiplier"].AsFloat(0.5f);
            // Extra targets per hit, not counting the primary target.
            MaximumCleaveTargets = taskConfig["maximumCleaveTargets"].AsInt(2);
            CleaveKnockbackStrength = taskConfig["cleaveKnockbackStrength"].AsFloat(0.5f);
        }

        public override bool ShouldExecute()
        {
            if (Companion == null)
                return false;

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            Entity currentTarget = Companion.GetCurrentTarget();

            // A target that can no longer be fought sends the companion back to its movement order
            // instead of leaving it waiting here.
            if (!Companion.CanContinueCombatWith(currentTarget))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (!hasDirectContact(currentTarget, minDist, minVerDist))
                return false;

            long currentWorldTimeMilliseconds =
                entity.World.ElapsedMilliseconds;

            // A new swing needs both conditions: the previous attack duration must have passed
            // since lastCheckOrAttackMs, and any cooldown must have expired.
            if (
                currentWorldTimeMilliseconds - lastCheckOrAttackMs <
                attackDurationMs ||
                cooldownUntilMs > currentWorldTimeMilliseconds
            )
                return false;

            targetEntity = currentTarget;
            lastCheckOrAttackMs = currentWorldTimeMilliseconds;
            damageInflicted = false;

            // The animation is chosen here, so animMeta reflects the item held at the moment the
            // swing is accepted.
            SetEffectiveAttackAnimation();
            Companion.SetAttackingState();

            return true;
        }

    public override bool ContinueExecute(float dt)
    {
        if (
            Companion == null ||
            Companion.CombatStance ==
            ECompanionCombatStance.Passive
        )
            return false;

        Entity currentTarget =
            Companion.GetCurrentTarget();

        if (!Companion.CanContinueCombatWith(currentTarget))
        {
            Companion.ReturnToMovementOrder();
            return false;
        }

        // Re-read each tick, so the inherited attack hits the companion's current target even if
        // it changed mid-swing.
        targetEntity = currentTarget;

        // damageInflicted is set inside the inherited ContinueExecute. Comparing it before and
        // after catches the single tick on which the primary hit lands, so the cleave runs once
        // per swing.
        bool damageInflictedBefore = damageInflicted;

        bool keepExecuting = base.ContinueExecute(dt);

        if (!damageInflictedBefore && damageInflicted)
        {
            // this allows the primary hit to still go through.
            RunCleaveShader();

            ApplyCleaveDamage(currentTarget);
        }

        return keepExecuting;
    }

        public override void FinishExecute(bool cancelled)
        {
            // Base cleanup runs first. Afterwards, a missing, dead or despawning target sends the
            // companion back to its movement order, while a living target leaves its state alone.
            base.FinishExecute(cancelled);

            if (Companion == null)
                return;

            Entity currentTarget = Companion.GetCurrentTarget();

            if (
                currentTarget == null ||
                !currentTarget.Alive ||
                currentTarget.ShouldDespawn
            )
            {
                Companion.ReturnToMovementOrder();
            }
        }

        /// <summary>
        /// Prefers the companion-specific accessories behaviour, falling back to the generic
        /// rideable accessories behaviour; both are read through the same base type.
        /// </summary>
        private EntityBehaviorRideableAccessories GetAccessoriesBehavior()
        {
            var companionAccessoriesBehavior =
                entity.GetBehavior<
                    EntityBehaviorCompanionRideableAccessoriesRM>();

            if (companionAccessoriesBehavior != null)
                return companionAccessoriesBehavior;

            return entity.GetBehavior<
                EntityBehaviorRideableAccessories>();
        }

        private ItemSlot GetRightHandAccessorySlot()
        {
            var accessoriesBehavior = GetAccessoriesBehavior();

            if (
                accessoriesBehavior?.Inventory == null ||
                accessoriesBehavior.Inventory.Count <= 0
            )
                return null;

            // Slot 0 is used as the weapon slot for damage, tier and animation.
            return accessoriesBehavior.Inventory[0];
        }

        protected override float GetEffectiveDamage()
        {
            // Example: base damage 3 plus a held item with attack power 4 gives 7, and a tier
            // multiplier of 1.5 makes 10.5. Items with zero or negative attack power add nothing.
            float effectiveDamage = base.GetEffectiveDamage();

            ItemSlot rightHandAccessorySlot =
                GetRightHandAccessorySlot();

            if (
                rightHandAccessorySlot != null &&
                !rightHandAccessorySlot.Empty &&
                rightHandAccessorySlot.Itemstack?.Collectible != null
            )
            {
                float accessoryAttackPower =
                    rightHandAccessorySlot
                        .Itemstack
                        .Collectible
                        .GetAttackPower(
                            rightHandAccessorySlot.Itemstack
                        );

                if (accessoryAttackPower > 0f)
                {
                    effectiveDamage += accessoryAttackPower;
                }
            }

            if (Companion != null)
            {
                effectiveDamage *=
                    Companion.GetCompanionTierMultiplier();
            }

            return effectiveDamage;
        }

        protected override int GetEffectiveDamageTier()
        {
            ItemSlot rightHandAccessorySlot =
                GetRightHandAccessorySlot();

            if (
                rightHandAccessorySlot == null ||
                rightHandAccessorySlot.Empty ||
                rightHandAccessorySlot.Itemstack?.Collectible == null
            )
            {
                return base.GetEffectiveDamageTier();
            }

            // The higher of the companion's own tier and the item's tool tier wins. Base 1 with a
            // tier-3 item gives 3, and an item with a lower tier never lowers it.
            int accessoryToolTier =
                rightHandAccessorySlot.Itemstack.Collectible.GetToolTier(
                    rightHandAccessorySlot
                );

            return Math.Max(
                base.GetEffectiveDamageTier(),
                accessoryToolTier
            );
        }

        private string GetEffectiveAttackAnimation(out float speed)
        {
            speed = AttackAnimationSpeed;

            ItemSlot rightHandAccessorySlot =
                GetRightHandAccessorySlot();

            if (
                rightHandAccessorySlot == null ||
                rightHandAccessorySlot.Empty ||
                rightHandAccessorySlot.Itemstack?.Collectible == null
            )
            {
                return BareHandAttackAnimation;
            }

            // Items with no tool type use the bare-hand animation.
            EnumTool? tool =
                rightHandAccessorySlot
                    .Itemstack
                    .Collectible
                    .Tool;

            if (!tool.HasValue)
            {
                return BareHandAttackAnimation;
            }

            // Only the sword and fallback branches change the speed. Pickaxe, spear and axe keep
            // the configured speed.
            switch (tool.Value)
            {
                case EnumTool.Sword:
                    speed = 1.5f;
                    return SwordAttackAnimation;

                case EnumTool.Pickaxe:
                    return PickaxeAttackAnimation;

                case EnumTool.Spear:
                    return SpearAttackAnimation;

                case EnumTool.Axe:
                    return AxeAttackAnimation;

                default:
                    speed = 1.0f;
                    return BareHandAttackAnimation;
            }
        }

        private void SetEffectiveAttackAnimation()
        {
            // The chosen name is lowercased and matched case-insensitively against animation codes
            // only.
            string animationCode =
                GetEffectiveAttackAnimation(out float speed)?.ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(animationCode))
                return;

            AnimationMetaData animationMetadata =
                entity.Properties.Client.Animations
                    .FirstOrDefault(
                        animation =>
                            string.Equals(
                                animation.Code,
                                animationCode,
                                StringComparison.OrdinalIgnoreCase
                            )
                    );

            // A clone is used so the speed override does not change the entity type's shared
            // metadata.
            if (animationMetadata != null)
            {
                animMeta =
                    animationMetadata.Clone();

                animMeta.AnimationSpeed =
                    speed;
            }
            else
            {
                // When the entity type lists no matching animation, a metadata entry is built from
                // the code alone, with ease-in and ease-out speeds fixed at 1.
                animMeta =
                    new AnimationMetaData()
                    {
                        Code =
                            animationCode,
                        Animation =
                            animationCode,
                        AnimationSpeed =
                            speed
                    }.Init();

                animMeta.EaseInSpeed = 1.0f;
                animMeta.EaseOutSpeed = 1.0f;
            }
        }

        private void ApplyCleaveDamage(
            Entity primaryTarget
        )
        {
            if (primaryTarget == null)
                return;

            // The search uses CleaveRadius as both the horizontal and the vertical range around
            // the primary target. It skips the primary target and anything the companion cannot
            // fight.
            Entity[] targetsAroundPrimaryTarget =
                entity.World.GetEntitiesAround(
                    primaryTarget.Pos.XYZ,
                    CleaveRadius,
                    CleaveRadius,
                    target =>
                    {
                        if (target == null)
                            return false;

                        if (
                            target.EntityId ==
                            primaryTarget.EntityId
                        )
                        {
                            return false;
                        }

                        return Companion.CanContinueCombatWith(
                            target
                        );
                    }
                );

            if (
                targetsAroundPrimaryTarget == null ||
                targetsAroundPrimaryTarget.Length == 0
            )
            {
                return;
            }

            int damagedTargetCount = 0;

            // Candidates nearest the primary target are hit first. With four candidates and the
            // default cap of 2, only the two closest take damage.
            foreach (Entity target in
                targetsAroundPrimaryTarget
                    .OrderBy(
                        target =>
                            target.Pos.XYZ.SquareDistanceTo(
                                primaryTarget.Pos.XYZ
                            )
                    )
            )
            {
                if (damagedTargetCount >= MaximumCleaveTargets)
                    break;

                // Each extra target takes the full effective damage times the multiplier, so 10.5
                // at the default 0.5 gives 5.25. The hit carries the same weapon-derived tier as
                // the primary hit.
                float cleaveDamage =
                    GetEffectiveDamage() *
                    CleaveDamageMultiplier;

                // The companion is both source and cause, and damageType comes from the inherited
                // attack settings.
                DamageSource damageSource =
                    new DamageSource()
                    {
                        Source =
                            EnumDamageSource.Entity,

                        SourceEntity =
                            entity,

                        CauseEntity =
                            entity,

                        Type =
                            damageType,

                        DamageTier =
                            GetEffectiveDamageTier(),

                        KnockbackStrength =
                            CleaveKnockbackStrength
                    };

                target.ReceiveDamage(
                    damageSource,
                    cleaveDamage
                );

                damagedTargetCount++;
            }
        }

        /// <summary>
        /// Sends the cleave world effect at the companion's position, oriented by its current
        /// facing. Being virtual, it can be overridden to send a different effect.
        /// </summary>
        protected virtual void RunCleaveShader()
        {
            var color = ColorUtil.ToRGBAVec4f(
                ColorUtil.ToRgba(255, 255, 255, 255)
            );

            var particleColor = ColorUtil.ToRGBAVec4f(
                ColorUtil.ToRgba(255, 255, 255, 255)
            );

            RMHelpers.SendPacketShaderWorldEffectWithYaw(
                world,
                Companion.Pos.XYZ,
                Companion.Pos.Yaw,
                Companion.Pos.Dimension,
                EShaderWorldEffectType.AnimusWarriorAbilityCleave,
                color,
                particleColor,
                500,
                1.0f,
                64
            );
        }

        /// <summary>
        /// The hit is refused unless the target is still in contact, with minDist widened by half a
        /// block over the range used to start the swing. A target that steps back slightly is
        /// therefore still struck.
        /// </summary>
        protected override void attackTarget()
        {
            if (!hasDirectContact(
                targetEntity,
                minDist + 0.5f,
                minVerDist
            ))
                return;

            base.attackTarget();
        }
    }
}
