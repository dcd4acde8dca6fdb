/*
 * Runs a companion's taunt as a melee-style AI task. When the companion is not passive and its
 * current target is within taunt range, the task strikes the target for light blunt damage, sends
 * a white world effect to the target and triggers an emotion state on it. ShouldExecute checks
 * stance, target, contact and timing, then picks the attack animation from the tool in the first
 * accessory slot. ContinueExecute keeps the base attack aimed at the companion's current target.
 * ShouldExecute, ContinueExecute and FinishExecute send the companion back to its movement order
 * once the target can no longer be fought.
 */
using System;
using System.Linq;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.common.entity.companion;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionWardenTauntRM : AiTaskMeleeAttackRM
    {
        public static new string NAME => "AiTaskCompanionWardenTauntRM";

        private readonly float TauntDamage;
        private readonly string TauntEmotionState;
        /// <summary>
        /// The configured swing speed. GetEffectiveAttackAnimation starts from it: a sword gets 1.5
        /// and an unlisted tool 1.0, while bare hands, pickaxe, spear and axe use the configured value.
        /// </summary>
        private readonly float AttackAnimationSpeed;

        private readonly string BareHandAttackAnimation;
        private readonly string SwordAttackAnimation;
        private readonly string PickaxeAttackAnimation;
        private readonly string SpearAttackAnimation;
        private readonly string AxeAttackAnimation;

        /// <summary>
        /// Null when the entity is not an EntityCompanionRM, which is why every override checks it
        /// before use.
        /// </summary>
        protected EntityCompanionRM Companion => entity as EntityCompanionRM;

        public AiTaskCompanionWardenTauntRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            TauntDamage = taskConfig["tauntDamage"].AsFloat(1f);
            TauntEmotionState = taskConfig["tauntEmotionState"].AsString("aggressiveondamage");

            // One config value sets both the horizontal and the vertical contact distance, so the
            // default of 4 reaches 4 in each direction.
            float configuredTauntRange = taskConfig["tauntRange"].AsFloat(4f);
            minDist = configuredTauntRange;
            minVerDist = configuredTauntRange;

            // Each tool animation falls back to the bare-hand code when its own key is missing, so
            // a config with only "animation" uses one animation for every tool.
            BareHandAttackAnimation = taskConfig["animation"].AsString("balanced-melee-attack");
            SwordAttackAnimation = taskConfig["swordAnimation"].AsString(BareHandAttackAnimation);
            PickaxeAttackAnimation = taskConfig["pickaxeAnimation"].AsString(BareHandAttackAnimation);
            SpearAttackAnimation = taskConfig["spearAnimation"].AsString(BareHandAttackAnimation);
            AxeAttackAnimation = taskConfig["axeAnimation"].AsString(BareHandAttackAnimation);

            AttackAnimationSpeed = taskConfig["animationSpeed"].AsFloat(1f);
        }

        public override bool ShouldExecute()
        {
            // A passive stance blocks the taunt without touching the movement order.
            if (Companion == null || Companion.CombatStance == ECompanionCombatStance.Passive) return false;

            var currentTarget = Companion.GetCurrentTarget();

            // When the target can no longer be fought, the companion is sent back to its movement
            // order here, so a failed check also ends the chase.
            if (!Companion.CanContinueCombatWith(currentTarget))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (!hasDirectContact(currentTarget, minDist, minVerDist))
            {
                return false;
            }

            var currentMilliseconds = entity.World.ElapsedMilliseconds;

            // Example: last attack at 10000 ms, attackDurationMs 1500, now 11000 ms gives 1000 <
            // 1500, so the task waits. It also waits while cooldownUntilMs is later than now.
            if (currentMilliseconds - lastCheckOrAttackMs < attackDurationMs || cooldownUntilMs > currentMilliseconds)
            {
                return false;
            }

            targetEntity = currentTarget;
            lastCheckOrAttackMs = currentMilliseconds;

            // Cleared so this run starts with no hit recorded.
            damageInflicted = false;

            // The animation is chosen when the task is picked, so it follows the tool held at that
            // moment, and a tool swapped mid-attack is only seen on the next run.
            SetEffectiveAttackAnimation();
            Companion.SetAttackingState();

            return true;
        }

        public override bool ContinueExecute(float dt)
        {
            if (Companion == null || Companion.CombatStance == ECompanionCombatStance.Passive) return false;

            var currentTarget = Companion.GetCurrentTarget();

            if (!Companion.CanContinueCombatWith(currentTarget))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            // The target is read again every tick, so the base attack follows a target switch made
            // on the companion during the run.
            targetEntity = currentTarget;

            return base.ContinueExecute(dt);
        }

        public override void FinishExecute(bool cancelled)
        {
            // Base cleanup runs first. Only a missing, dead or despawning target then returns the
            // companion to its movement order, so a live target keeps it in combat for the next
            // run.
            base.FinishExecute(cancelled);

            if (Companion == null) return;

            var currentTarget = Companion.GetCurrentTarget();

            if (currentTarget == null || !currentTarget.Alive || currentTarget.ShouldDespawn)
            {
                Companion.ReturnToMovementOrder();
            }
        }

        protected override void attackTarget()
        {
            if (targetEntity == null || !targetEntity.Alive) return;

            // Contact is checked again at the moment of the hit because the target may have moved
            // away since ShouldExecute. Out of range means no effect, no damage and no emotion.
            if (!hasDirectContact(targetEntity, minDist, minVerDist))
            {
                return;
            }

            Vec4f color = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));
            Vec4f secondaryColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));

            // The effect is placed at the target's position and facing, not at the companion's.
            RMHelpers.SendPacketShaderWorldEffectWithYaw(
                world,
                targetEntity.Pos.XYZ,
                targetEntity.Pos.Yaw,
                targetEntity.Pos.Dimension,
                EShaderWorldEffectType.AnimusWardenAbilityTaunt,
                color,
                secondaryColor,
                500,
                0.25f,
                64);

            DamageSource damageSource = new DamageSource
            {
                Source = EnumDamageSource.Internal,
                SourceEntity = entity,
                Type = EnumDamageType.BluntAttack,
                DamageTier = 0,
                KnockbackStrength = 0f
            };

            // Damage is scaled by the global creature modifier: for example, tauntDamage 2 with a
            // modifier of 0.5 deals 1. Zero knockback and tier 0 keep the hit light.
            targetEntity.ReceiveDamage(damageSource, TauntDamage * GlobalConstants.CreatureDamageModifier);

            EntityBehaviorEmotionStates emotionBehavior = targetEntity.GetBehavior<EntityBehaviorEmotionStates>();

            // The state names the companion's entity id as its source. A target without the
            // emotion behavior, or a blank configured state, only takes the damage.
            if (emotionBehavior != null && !string.IsNullOrWhiteSpace(TauntEmotionState))
            {
                emotionBehavior.TryTriggerState(TauntEmotionState, 1.0, entity.EntityId);
            }
        }

        private EntityBehaviorRideableAccessories GetAccessoriesBehavior()
        {
            // The companion-specific behavior is preferred, the generic rideable accessories
            // behavior is the fallback, and null comes back if neither exists.
            if (entity.GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>() is EntityBehaviorCompanionRideableAccessoriesRM companionAccessoriesBehavior)
            {
                return companionAccessoriesBehavior;
            }

            return entity.GetBehavior<EntityBehaviorRideableAccessories>();
        }

        private ItemSlot GetRightHandAccessorySlot()
        {
            EntityBehaviorRideableAccessories accessoriesBehavior = GetAccessoriesBehavior();

            if (accessoriesBehavior?.Inventory == null || accessoriesBehavior.Inventory.Count <= 0)
            {
                return null;
            }

            // Slot 0 is treated as the right hand. A missing or empty inventory yields null, which
            // the caller treats as bare hands.
            return accessoriesBehavior.Inventory[0];
        }

        private string GetEffectiveAttackAnimation(out float speed)
        {
            ItemSlot rightHandSlot = GetRightHandAccessorySlot();
            speed = AttackAnimationSpeed;

            if (rightHandSlot == null || rightHandSlot.Empty || rightHandSlot.Itemstack?.Collectible == null)
            {
                return BareHandAttackAnimation;
            }

            EnumTool? tool = rightHandSlot.Itemstack.Collectible.Tool;

            // An item that is not a tool is treated like an empty hand: it uses the bare-hand
            // animation and the configured speed.
            if (tool == null)
            {
                return BareHandAttackAnimation;
            }

            switch (tool)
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
            // The code is lowercased and the lookup below also ignores case, so configured codes
            // in any case match the entity's animations. A blank code leaves animMeta as it was.
            string animationCode = GetEffectiveAttackAnimation(out float speed)?.ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(animationCode))
            {
                return;
            }

            AnimationMetaData animation = entity
                .Properties
                .Client
                .Animations
                .FirstOrDefault(anim => string.Equals(anim.Code, animationCode, StringComparison.OrdinalIgnoreCase));

            if (animation != null)
            {
                // The entry is cloned before its speed is set, so the entity's shared animation
                // definition is not changed.
                animMeta = animation.Clone();
                animMeta.AnimationSpeed = speed;
            }
            else
            {
                // When the entity defines no such animation, a new entry is built from the code
                // alone, used as both code and animation name, with easing in and out at 1.
                animMeta = new AnimationMetaData
                {
                    Code = animationCode,
                    Animation = animationCode,
                    AnimationSpeed = speed
                }.Init();

                animMeta.EaseInSpeed = 1f;
                animMeta.EaseOutSpeed = 1f;
            }
        }
    }
}
