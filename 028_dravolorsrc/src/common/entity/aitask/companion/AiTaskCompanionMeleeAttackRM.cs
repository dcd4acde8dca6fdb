/*
 * Runs melee attacks for a companion on top of AiTaskMeleeAttackRM. ShouldExecute fires only when
 * every gate passes: the companion is not Passive, its current target can still be fought and is
 * in direct contact within minDist and minVerDist, and both the attack duration and the cooldown
 * have elapsed. It then picks the attack animation from the item in the right-hand accessory slot.
 * Damage is passed through the companion's GetEffectiveMeleeDamage, and the damage tier is the
 * higher of the base tier and the held weapon's tool tier. The right-hand item is slot 0 of the
 * rideable accessories inventory, with the companion-specific accessories behaviour preferred over
 * the generic one.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.system.enums.companions;

namespace dravolor.src.common.entity.aitask.companion
{
    // Companion-aware melee attack task. The attack animation, damage and
    // damage tier follow the weapon in the companion's right hand.
    // Passive companions do not attack.
    public class AiTaskCompanionMeleeAttackRM : AiTaskMeleeAttackRM
    {
        public static string NAME
        {
            get
            {
                return "AiTaskCompanionMeleeAttackRM";
            }
        }

        /// <summary>
        /// Rewritten by GetEffectiveAttackAnimation on every attack selection, before
        /// SetEffectiveAttackAnimation copies it into animMeta.
        /// </summary>
        private float AttackAnimationSpeed;

        private readonly string BareHandAttackAnimation;
        private readonly string SwordAttackAnimation;
        private readonly string PickaxeAttackAnimation;
        private readonly string SpearAttackAnimation;
        private readonly string AxeAttackAnimation;

        protected EntityCompanionRM Companion
        {
            get { return entity as EntityCompanionRM; }
        }

        public AiTaskCompanionMeleeAttackRM(
            EntityAgent entity,
            JsonObject taskConfig,
            JsonObject aiConfig
        ) : base(entity, taskConfig, aiConfig)
        {
            // Each weapon-specific animation falls back to the bare-hand animation when not
            // configured, so a minimal config plays one animation for everything.
            BareHandAttackAnimation =
                taskConfig["animation"].AsString(
                    "balanced-melee-attack"
                );

            SwordAttackAnimation =
                taskConfig["swordAnimation"].AsString(
                    BareHandAttackAnimation
                );

            PickaxeAttackAnimation =
                taskConfig["pickaxeAnimation"].AsString(
                    BareHandAttackAnimation
                );

            SpearAttackAnimation =
                taskConfig["spearAnimation"].AsString(
                    BareHandAttackAnimation
                );

            AxeAttackAnimation =
                taskConfig["axeAnimation"].AsString(
                    BareHandAttackAnimation
                );

            AttackAnimationSpeed =
                taskConfig["animationSpeed"].AsFloat(1f);
        }

        public override bool ShouldExecute()
        {
            if (Companion == null)
            {
                return false;
            }

            if (
                Companion.CombatStance
                ==
                ECompanionCombatStance.Passive
            )
            {
                return false;
            }

            Entity target =
                Companion.GetCurrentTarget();

            // An unusable target also sends the companion back to its movement order, so a killed
            // or invalid target does not leave it standing in combat.
            if (!Companion.CanContinueCombatWith(target))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (
                !hasDirectContact(
                    target,
                    minDist,
                    minVerDist
                )
            )
            {
                return false;
            }

            long currentMilliseconds =
                entity.World.ElapsedMilliseconds;

            // One attack must finish before another begins. With lastCheckOrAttackMs 5000 and
            // attackDurationMs 1000, a call at 5600 ms returns false and one at 6000 ms can
            // proceed.
            if (
                currentMilliseconds - lastCheckOrAttackMs
                <
                attackDurationMs
            )
            {
                return false;
            }

            if (cooldownUntilMs > currentMilliseconds)
            {
                return false;
            }

            // The attack time is stamped and damageInflicted is cleared, so the base task can deal
            // damage once for this swing.
            targetEntity = target;
            lastCheckOrAttackMs = currentMilliseconds;
            damageInflicted = false;

            // The animation is chosen here, before true is returned, so the base task plays the
            // weapon-matched animMeta.
            SetEffectiveAttackAnimation();
            Companion.SetAttackingState();
            return true;
        }

        public override bool ContinueExecute(float dt)
        {
            if (
                Companion == null
                ||
                Companion.CombatStance
                ==
                ECompanionCombatStance.Passive
            )
            {
                return false;
            }

            Entity target =
                Companion.GetCurrentTarget();

            if (!Companion.CanContinueCombatWith(target))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            // The target is re-read from the companion each tick, so a target switched elsewhere
            // is followed by the running attack.
            targetEntity = target;

            return base.ContinueExecute(dt);
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            if (Companion == null)
            {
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
                Companion.ReturnToMovementOrder();
            }
        }

        /// <summary>
        /// The companion-specific behaviour is checked first. When it is absent, the generic
        /// rideable accessories behaviour is used.
        /// </summary>
        private EntityBehaviorRideableAccessories GetAccessoriesBehavior()
        {
            EntityBehaviorCompanionRideableAccessoriesRM accessoriesBehavior =
                entity.GetBehavior<
                    EntityBehaviorCompanionRideableAccessoriesRM
                >();

            if (accessoriesBehavior != null)
            {
                return accessoriesBehavior;
            }

            return
                entity.GetBehavior<EntityBehaviorRideableAccessories>();
        }

        /// <summary>
        /// A missing behaviour or empty inventory gives null, which the callers treat the same as
        /// an empty hand.
        /// </summary>
        private ItemSlot GetRightHandAccessorySlot()
        {
            EntityBehaviorRideableAccessories accessoriesBehavior =
                GetAccessoriesBehavior();

            if (
                accessoriesBehavior?.Inventory == null
                ||
                accessoriesBehavior.Inventory.Count <= 0
            )
            {
                return null;
            }

            return accessoriesBehavior.Inventory[0];
        }

        private ItemSlot GetLeftHandAccessorySlot()
        {
            EntityBehaviorRideableAccessories accessoriesBehavior =
                GetAccessoriesBehavior();

            if (
                accessoriesBehavior?.Inventory == null
                ||
                accessoriesBehavior.Inventory.Count <= 1
            )
            {
                return null;
            }

            return accessoriesBehavior.Inventory[1];
        }

        protected override float GetEffectiveDamage()
        {
            float baseDamage = base.GetEffectiveDamage();

            if (Companion == null)
            {
                return baseDamage;
            }

            return
                Companion.GetEffectiveMeleeDamage(
                    baseDamage
                );
        }

        /// <summary>
        /// A weapon can only raise the tier, never lower it: a base tier of 2 with a tier-3 tool
        /// gives 3, and a tier-1 tool leaves it at 2.
        /// </summary>
        protected override int GetEffectiveDamageTier()
        {
            ItemSlot rightHandSlot =
                GetRightHandAccessorySlot();

            if (
                rightHandSlot == null
                ||
                rightHandSlot.Empty
                ||
                rightHandSlot.Itemstack?.Collectible == null
            )
            {
                return base.GetEffectiveDamageTier();
            }

            int weaponTier =
                rightHandSlot.Itemstack.Collectible.GetToolTier(
                    rightHandSlot
                );

            return System.Math.Max(
                base.GetEffectiveDamageTier(),
                weaponTier
            );
        }

        /// <summary>
        /// A held item that is not a tool uses the sword animation. Swords alone play at 1.5×
        /// speed; every other case, including an empty hand, uses 1×.
        /// </summary>
        private string GetEffectiveAttackAnimation()
        {
            ItemSlot rightHandSlot =
                GetRightHandAccessorySlot();

            if (
                rightHandSlot == null
                ||
                rightHandSlot.Empty
                ||
                rightHandSlot.Itemstack?.Collectible == null
            )
            {
                AttackAnimationSpeed = 1f;
                return BareHandAttackAnimation;
            }

            EnumTool? heldTool =
                rightHandSlot.Itemstack.Collectible.Tool;

            if (!heldTool.HasValue)
            {
                AttackAnimationSpeed = 1f;
                return SwordAttackAnimation;
            }

            switch (heldTool.Value)
            {
                case EnumTool.Sword:
                    AttackAnimationSpeed = 1.5f;
                    return SwordAttackAnimation;

                case EnumTool.Pickaxe:
                    AttackAnimationSpeed = 1f;
                    return PickaxeAttackAnimation;

                case EnumTool.Spear:
                    AttackAnimationSpeed = 1f;
                    return SpearAttackAnimation;

                case EnumTool.Axe:
                    AttackAnimationSpeed = 1f;
                    return AxeAttackAnimation;

                default:
                    AttackAnimationSpeed = 1f;
                    return BareHandAttackAnimation;
            }
        }

        /// <summary>
        /// The chosen code is lower-cased and matched to the entity's animations ignoring case.
        /// When no entry exists, a fresh metadata object is built with that code, the selected
        /// speed, and ease-in/out of 1.
        /// </summary>
        private void SetEffectiveAttackAnimation()
        {
            string animationCode =
                GetEffectiveAttackAnimation()?.ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(animationCode))
            {
                return;
            }

            AnimationMetaData defaultMetaData =
                entity.Properties.Client.Animations.FirstOrDefault(
                    animation =>
                        string.Equals(
                            animation.Code,
                            animationCode,
                            StringComparison.OrdinalIgnoreCase
                        )
                );

            if (defaultMetaData != null)
            {
                animMeta = defaultMetaData.Clone();
                animMeta.AnimationSpeed = AttackAnimationSpeed;
                return;
            }


            animMeta = new AnimationMetaData()
            {
                Code = animationCode,
                Animation = animationCode,
                AnimationSpeed = AttackAnimationSpeed
            }.Init();

            animMeta.EaseInSpeed = 1f;
            animMeta.EaseOutSpeed = 1f;
        }

        /// <summary>
        /// A final contact check gives half a block of extra horizontal reach over ShouldExecute,
        /// so a target that steps back slightly mid-swing can still be hit.
        /// </summary>
        protected override void attackTarget()
        {
            if (
                !hasDirectContact(
                    targetEntity,
                    minDist + 0.5f,
                    minVerDist
                )
            )
            {
                return;
            }

            base.attackTarget();
        }
    }
}
