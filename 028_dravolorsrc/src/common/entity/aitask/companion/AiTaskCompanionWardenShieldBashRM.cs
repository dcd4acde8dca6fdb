/*
 * Extends the companion melee attack into a shield bash. On each attack, once the inherited melee
 * logic reports that its hit landed, it sends a world shader effect, dazes the primary target, and
 * damages, knocks back and dazes up to MaximumBashTargets other hostile entities within
 * BashRadius. ShouldExecute picks the target, records the attack time, clears damageInflicted and
 * chooses the attack animation from the tool in the first accessory slot. ContinueExecute watches
 * damageInflicted flip to true so the bash fires exactly once per attack. Dazing stops the
 * victim's active AI tasks, runs a daze task on it, and stops that task again from a timed
 * callback.
 */
using dravolor.src.common.entity.aitask.unique;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.companion
{
    public class AiTaskCompanionWardenShieldBashRM : AiTaskCompanionMeleeAttackRM
    {
        public static string NAME { get; } = nameof(AiTaskCompanionWardenShieldBashRM);

        private readonly float BashDamage;
        private readonly float BashRadius;
        private readonly int MaximumBashTargets;
        private readonly float BashKnockbackStrength;
        private readonly int DazeDurationMilliseconds;

        /// <summary>
        /// The configured swing speed. GetEffectiveAttackAnimation starts from it: a sword gets 1.5
        /// and an unmatched tool 1, while bare hand, pickaxe, spear and axe use the configured value.
        /// </summary>
        private readonly float AttackAnimationSpeed;

        private readonly string BareHandAttackAnimation;
        private readonly string SwordAttackAnimation;
        private readonly string PickaxeAttackAnimation;
        private readonly string SpearAttackAnimation;
        private readonly string AxeAttackAnimation;

        public AiTaskCompanionWardenShieldBashRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig)
            : base(entity, taskConfig, aiConfig)
        {
            BashDamage = taskConfig["bashDamage"].AsFloat(1f);
            BashRadius = taskConfig["bashRadius"].AsFloat(2.5f);
            MaximumBashTargets = taskConfig["maximumBashTargets"].AsInt(3);
            BashKnockbackStrength = taskConfig["bashKnockbackStrength"].AsFloat(0.75f);
            DazeDurationMilliseconds = taskConfig["dazeDurationMs"].AsInt(4000);

            // Each tool-specific animation falls back to the bare-hand one, so a config that only
            // sets animation uses it for every tool.
            BareHandAttackAnimation = taskConfig["animation"].AsString("balanced-melee-attack");

            SwordAttackAnimation = taskConfig["swordAnimation"].AsString(BareHandAttackAnimation);
            PickaxeAttackAnimation = taskConfig["pickaxeAnimation"].AsString(BareHandAttackAnimation);
            SpearAttackAnimation = taskConfig["spearAnimation"].AsString(BareHandAttackAnimation);
            AxeAttackAnimation = taskConfig["axeAnimation"].AsString(BareHandAttackAnimation);

            AttackAnimationSpeed = taskConfig["animationSpeed"].AsFloat(1f);
        }

        public override bool ShouldExecute()
        {
            if (Companion == null)
                return false;

            if (Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            // A missing or invalid target also sends the companion back to its movement order
            // here, and that happens every time the task is polled.
            Entity target = Companion.GetCurrentTarget();
            if (!Companion.CanContinueCombatWith(target))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            if (!hasDirectContact(target, minDist, minVerDist))
                return false;

            long currentTime = entity.World.ElapsedMilliseconds;

            // There are two gates: attacks must be at least attackDurationMs apart, and the
            // cooldown must have passed. With attackDurationMs 1000 and a last attack at 5000, a
            // poll at 5600 is refused and one at 6000 proceeds.
            if (currentTime - lastCheckOrAttackMs < attackDurationMs || cooldownUntilMs > currentTime)
                return false;

            targetEntity = target;
            // Stamping lastCheckOrAttackMs and clearing damageInflicted here is what lets
            // ContinueExecute detect the single hit of this attack.
            lastCheckOrAttackMs = currentTime;
            damageInflicted = false;

            SetEffectiveAttackAnimation();
            Companion.SetAttackingState();
            return true;
        }

        public override bool ContinueExecute(float dt)
        {
            if (Companion == null || Companion.CombatStance == ECompanionCombatStance.Passive)
                return false;

            Entity target = Companion.GetCurrentTarget();
            if (!Companion.CanContinueCombatWith(target))
            {
                Companion.ReturnToMovementOrder();
                return false;
            }

            targetEntity = target;

            // Comparing the flag before and after base.ContinueExecute catches the tick on which
            // the inherited melee hit landed. Because damageInflicted stays true afterwards, the
            // shader and bash run once per attack.
            bool wasDamageInflictedBefore = damageInflicted;
            bool continueExecute = base.ContinueExecute(dt);

            if (!wasDamageInflictedBefore && damageInflicted)
            {
                RunShieldBashShader();
                ApplyShieldBash(target);
            }

            return continueExecute;
        }

        public override void FinishExecute(bool cancelled)
        {
            base.FinishExecute(cancelled);

            if (Companion == null)
                return;

            Entity currentTarget = Companion.GetCurrentTarget();

            // Only a dead, despawning or missing target ends the engagement; a living target
            // leaves the companion's state untouched here.
            if (currentTarget == null ||
                !currentTarget.Alive ||
                currentTarget.ShouldDespawn)
            {
                Companion.ReturnToMovementOrder();
            }
        }

        /// <summary>
        /// Inherited melee code that asks for damage gets BashDamage at tier 0, so the primary hit
        /// uses the same amount as the splash hits.
        /// </summary>
        protected override float GetEffectiveDamage()
        {
            return BashDamage;
        }

        protected override int GetEffectiveDamageTier()
        {
            return 0;
        }

        private void ApplyShieldBash(Entity primaryTarget)
        {
            if (primaryTarget == null)
                return;

            // The primary target is only dazed here; its damage comes from the inherited melee hit
            // that triggered this call.
            if (primaryTarget is EntityAgent primaryAgent)
            {
                ApplyDaze(primaryAgent);
            }

            // The search extends BashRadius both horizontally and vertically around the companion.
            // The filter drops the primary target and the companion itself and keeps only entities
            // the companion may fight.
            Entity[] nearbyEntities = entity.World.GetEntitiesAround(
                entity.Pos.XYZ,
                BashRadius,
                BashRadius,
                (Entity target) =>
                {
                    if (target == null)
                        return false;

                    if (target.EntityId == primaryTarget.EntityId)
                        return false;

                    if (target.EntityId == entity.EntityId)
                        return false;

                    return Companion.CanContinueCombatWith(target);
                }
            );

            if (nearbyEntities == null || nearbyEntities.Length == 0)
                return;

            int targetCount = 0;

            // Hits go nearest first and are capped: with five valid entities and the default cap
            // of 3, only the three closest are hit.
            foreach (Entity nearbyEntity in nearbyEntities.OrderBy(target => target.Pos.XYZ.SquareDistanceTo(entity.Pos.XYZ)))
            {
                if (targetCount >= MaximumBashTargets)
                    break;

                // Each splash hit carries the inherited damageType, tier 0 and
                // BashKnockbackStrength, with the companion as both source and cause.
                DamageSource damageSource = new DamageSource
                {
                    Source = EnumDamageSource.Entity,
                    SourceEntity = this.entity,
                    CauseEntity = this.entity,
                    Type = damageType,
                    DamageTier = 0,
                    KnockbackStrength = BashKnockbackStrength
                };

                nearbyEntity.ReceiveDamage(damageSource, BashDamage);

                if (nearbyEntity is EntityAgent nearbyAgent)
                {
                    ApplyDaze(nearbyAgent);
                }

                targetCount++;
            }
        }

        private void ApplyDaze(EntityAgent target)
        {
            // Runs only on the server and only on entities driven by task AI; anything else can
            // still take damage but is not dazed.
            if (target == null || !target.Alive || target.World.Side.IsClient())
                return;

            if (!target.HasBehavior<EntityBehaviorTaskAI>())
                return;

            AiTaskManager taskManager = target.GetBehavior<EntityBehaviorTaskAI>().TaskManager;

            // Every active task is stopped by its type, so the entity drops what it was doing
            // before the daze starts.
            if (taskManager.ActiveTasksBySlot.Length != 0)
            {
                foreach (IAiTask activeTask in taskManager.ActiveTasksBySlot)
                {
                    if (activeTask != null)
                        taskManager.StopTask(activeTask.GetType());
                }
            }

            // The daze task is added only long enough to fetch and execute it, then removed from
            // the manager's list; if it cannot be fetched back, it is removed and nothing is
            // dazed. targetEntity is also set on the fetched instance because GetTask may return
            // an instance other than the one just added.
            JToken emptyConfig = JToken.Parse("{\"code\":\"EntityDecoBehavior\"}");
            JsonObject jsonObject = new JsonObject(emptyConfig);

            AiTaskSpellEffectDazeRM aiTask = new AiTaskSpellEffectDazeRM(target, jsonObject, jsonObject)
            {
                targetEntity = this.entity
            };

            taskManager.AddTask(aiTask);

            AiTaskSpellEffectDazeRM task = taskManager.GetTask<AiTaskSpellEffectDazeRM>();

            if (task == null)
            {
                taskManager.RemoveTask(aiTask);
                return;
            }

            task.targetEntity = this.entity;

            taskManager.ExecuteTask(task, 0);

            taskManager.RemoveTask(aiTask);

            // The daze ends after DazeDurationMilliseconds (4000 by default, so 4 seconds) by
            // stopping the task by type. The callback re-checks that the entity is still alive and
            // has task AI, since it may have died in the meantime.
            target.World.RegisterCallback((float a) =>
            {
                if (target == null || !target.Alive || !target.HasBehavior<EntityBehaviorTaskAI>())
                    return;

                target.GetBehavior<EntityBehaviorTaskAI>().TaskManager.StopTask(typeof(AiTaskSpellEffectDazeRM));
            }, DazeDurationMilliseconds);
        }

        /// <summary>
        /// Prefers the companion-specific accessories behavior and falls back to the generic
        /// rideable one; slot 0 of that inventory is treated as the right hand.
        /// </summary>
        private EntityBehaviorRideableAccessories GetAccessoriesBehavior()
        {
            var companionAccessories = this.entity.GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();

            if (companionAccessories != null)
                return companionAccessories;

            return this.entity.GetBehavior<EntityBehaviorRideableAccessories>();
        }

        private ItemSlot GetRightHandAccessorySlot()
        {
            EntityBehaviorRideableAccessories accessories = GetAccessoriesBehavior();

            if (accessories?.Inventory == null || accessories.Inventory.Count <= 0)
                return null;

            return accessories.Inventory[0];
        }

        private string GetEffectiveAttackAnimation(out float speed)
        {
            speed = AttackAnimationSpeed;

            ItemSlot rightHandSlot = GetRightHandAccessorySlot();

            if (rightHandSlot == null ||
                rightHandSlot.Empty ||
                rightHandSlot.Itemstack == null ||
                rightHandSlot.Itemstack.Collectible == null)
            {
                return BareHandAttackAnimation;
            }

            // Items with no tool type use the bare-hand animation; for example, a sword picks
            // SwordAttackAnimation at speed 1.5.
            EnumTool? heldTool = rightHandSlot.Itemstack.Collectible.Tool;

            if (heldTool == null)
                return BareHandAttackAnimation;

            switch (heldTool.Value)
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
                    speed = 1f;
                    return BareHandAttackAnimation;
            }
        }

        private void SetEffectiveAttackAnimation()
        {
            string animationCode = GetEffectiveAttackAnimation(out float speed);

            // A blank code leaves animMeta as it was.
            if (string.IsNullOrWhiteSpace(animationCode))
                return;

            animationCode = animationCode.ToLowerInvariant();

            // The lookup is case-insensitive against the entity's client animation list. A match
            // is cloned so that changing its speed does not alter the shared entry. A miss builds
            // fresh metadata that uses the code as both code and animation name, with ease speeds
            // of 1.
            AnimationMetaData vanillaAnimation =
                entity.Properties.Client.Animations.FirstOrDefault((AnimationMetaData animation) =>
                    string.Equals(animation.Code, animationCode, StringComparison.OrdinalIgnoreCase));

            if (vanillaAnimation != null)
            {
                animMeta = vanillaAnimation.Clone();
                animMeta.AnimationSpeed = speed;
                return;
            }

            animMeta = new AnimationMetaData()
            {
                Code = animationCode,
                Animation = animationCode,
                AnimationSpeed = speed
            }.Init();

            animMeta.EaseInSpeed = 1f;
            animMeta.EaseOutSpeed = 1f;
        }

        protected virtual void RunShieldBashShader()
        {
            // Start and end colours are both opaque white; the effect carries the companion's
            // position, yaw and dimension.
            Vec4f startColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));
            Vec4f endColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(255, 255, 255, 255));

            RMHelpers.SendPacketShaderWorldEffectWithYaw(
            world,
            Companion.Pos.XYZ,
            Companion.Pos.Yaw,
            Companion.Pos.Dimension,
            EShaderWorldEffectType.AnimusWardenAbilityShieldBash,
            startColor,
            endColor,
            500f,
            1f,
            64f);
        }

        protected override void attackTarget()
        {
            // The reach for the actual hit is 0.5 more than the minDist needed to start the
            // attack, so a target that steps slightly back is still struck.
            if (!hasDirectContact(targetEntity, minDist + 0.5f, minVerDist))
                return;

            base.attackTarget();
        }
    }
}
