/*
 * An AI melee task for an animated object that fights on behalf of a guarded entity. ShouldExecute
 * refreshes the guarded entity from time to time, expires the remembered attacker after 30
 * seconds, and clears the inherited attacker when it is the guarded entity or a player before
 * handing over to the base task. Targets pass through IsTargetableEntity and IsValidTarget, which
 * exclude players, traders, pets, the guarded entity and a fixed set of spell and projectile
 * entity types. attackTarget builds damage and element from the item code in the entity's primary
 * pet-inventory slot, halves it for tier1 entities, and applies it as either an elemental or a
 * plain damage source.
 */
using dravolor.src.common.entity.familiar;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.entitybehavior;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask.spell.animateobject
{
    // this is used to guard important entities like pets 
    // from interruption (which causes their disappearance and a despawning timer)
    public class AiTaskAnimateObjectMeleeAttackTargetedEntityRM : AiTaskMeleeAttack
    {
        /// <summary>
        /// Cached result of GetGuardedEntity. It is refreshed only on the random tenth of
        /// ShouldExecute calls, so it can lag behind. It starts null, and while it is null the task
        /// never runs.
        /// </summary>
        private Entity guardedEntity;

        public static string NAME { get; } = "AiTaskAnimateObjectMeleeAttackTargetedEntityRM";
        /// <summary>
        /// Set in StartExecute together with lastattackingEntityFoundMs, and reset to null by
        /// ShouldExecute once 30000 ms of game time have passed since that timestamp.
        /// </summary>
        Entity lastattackingEntity;
        long lastattackingEntityFoundMs;

        public AiTaskAnimateObjectMeleeAttackTargetedEntityRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {

        }

        public override bool ShouldExecute()
        {
            // About one call in ten looks the guarded entity up again; every other call reuses the
            // value cached on the last refresh.
            if (this.entity.World.Rand.NextDouble() < 0.1) // Reduce to improve performance on biggish servers
            {
                this.guardedEntity = this.GetGuardedEntity();
            }

            if (guardedEntity == null)
            {
                return false;
            }

            // 30000 ms is 30 seconds of world elapsed time, measured from the last StartExecute
            // that accepted a target.
            if (entity.World.ElapsedMilliseconds - lastattackingEntityFoundMs > 30000)
            {
                lastattackingEntity = null;
            }

            // attackedByEntity is the inherited record of who hurt this entity; clearing it here
            // keeps the base task from picking the guarded entity as a retaliation target.
            if (attackedByEntity == guardedEntity)
            {
                attackedByEntity = null;
            }

            // Don't attack players.
            if (attackedByEntity is EntityPlayer)
            {
                attackedByEntity = null;
            }

            // The base decision runs on the cleaned-up attacker, so neither the guarded entity nor
            // a player can be chosen through retaliation.
            return base.ShouldExecute();
        }

        public override void StartExecute()
        {
            // targetEntity has already been chosen by the base task. For an invalid target this
            // returns before base.StartExecute, so the base start-up steps and the timestamp
            // update below are both skipped.
            if (!IsValidTarget(targetEntity))
            {
                return;
            }

            base.StartExecute();
            lastattackingEntityFoundMs = entity.World.ElapsedMilliseconds;
            lastattackingEntity = targetEntity;
        }

        /// <summary>
        /// Applies the base range and visibility rules first, then turns down players, anything
        /// IsValidTarget rejects, and the guarded entity itself.
        /// </summary>
        public override bool IsTargetableEntity(Entity e, float range)
        {
            if (!base.IsTargetableEntity(e, range))
            {
                return false;
            }

            if (e is EntityPlayer)
            {
                return false;
            }

            if (!IsValidTarget(e))
            {
                return false;
            }

            if (e == guardedEntity)
            {
                return false;
            }

            return base.IsTargetableEntity(e, range);
        }

        // If reachable
        protected override void attackTarget()
        {
            // Uses minDist and minVerDist from the task config; when the target is out of reach,
            // no damage is dealt and no listener is notified.
            if (!this.hasDirectContact(targetEntity, minDist, minVerDist))
            {
                return;
            }

            // Defaults before item lookup: non-elemental, rust element, and the configured damage.
            // Entities without a pet inventory, or empty slots, keep these values.
            bool isElementalAttack = false;
            EnumMagicElement elementIn = EnumMagicElement.rust;
            float pureDamage = damage;

            // Item-based damage applies only when the entity has the pet inventory behaviour and
            // is an EntitySpellAnimateObjectRM, since ItemSlotPrimary comes from that type.
            if (entity.HasBehavior<EntityBehaviorPetInventoryRM>() && entity is EntitySpellAnimateObjectRM self)
            {
                EntityBehaviorPetInventoryRM sbi = entity.GetBehavior<EntityBehaviorPetInventoryRM>();
                ItemSlot slot = sbi.petInv[self.ItemSlotPrimary];

                if (!slot.Empty)
                {
                    // When any part of the code chain is missing, the fallback code is used, and
                    // it matches none of the substrings below.
                    string itemcode = slot?.Itemstack?.Collectible?.Code?.ToString() ?? "dravolor:rusticcompound";

                    //rustityvariant-burlap1-food1-1
                    if (itemcode.Contains("-bag1") == true)
                    {
                        pureDamage = 2f;
                    }

                    if (itemcode.Contains("-food1") == true ||
                        itemcode.Contains("-food2") == true)
                    {
                        elementIn = EnumMagicElement.frost;
                        isElementalAttack = true;
                        pureDamage = 2f;

                        // 1% chance of extra damage.
                        int severityInt = entity.World.Rand.Next(1, 101);
                        if (severityInt <= 1)
                        {
                            pureDamage = 10f;
                        }
                    }

                    if (itemcode.Contains("-knife1") == true ||
                        itemcode.Contains("-knife2") == true)
                    {
                        pureDamage = 2f;
                    }

                    if (itemcode.Contains("-pickaxe1") == true ||
                        itemcode.Contains("-pickaxe2") == true)
                    {
                        pureDamage = 2.5f;
                    }

                    if (itemcode.Contains("-axe1") == true ||
                        itemcode.Contains("-axe2") == true)
                    {
                        pureDamage = 3f;
                    }

                    if (itemcode.Contains("-shovel1") == true ||
                        itemcode.Contains("-shovel2") == true)
                    {
                        pureDamage = 3f;
                    }

                    if (itemcode.Contains("-hoe1") == true ||
                        itemcode.Contains("-hoe2") == true)
                    {
                        pureDamage = 3f;
                    }

                    if (itemcode.Contains("-saw1") == true ||
                        itemcode.Contains("-saw2") == true)
                    {
                        pureDamage = 3f;
                    }

                    if (itemcode.Contains("-weapon1") == true)
                    {
                        pureDamage = 3.5f;
                    }

                    if (itemcode.Contains("-weapon2") == true)
                    {
                        pureDamage = 5f;
                    }

                    // Example: a code containing "-elementalweaponfire" also contains
                    // "-elementalweapon", so it gets 4f and then the fire element.
                    if (itemcode.Contains("-elementalweapon") == true)
                    {
                        pureDamage = 4f;

                        if (itemcode.Contains("-elementalweaponfire") == true)
                        {
                            elementIn = EnumMagicElement.fire;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponwater") == true)
                        {
                            elementIn = EnumMagicElement.water;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponwind") == true)
                        {
                            elementIn = EnumMagicElement.wind;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponearth") == true)
                        {
                            elementIn = EnumMagicElement.earth;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponlightning") == true)
                        {
                            elementIn = EnumMagicElement.lightning;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponfrost") == true)
                        {
                            elementIn = EnumMagicElement.frost;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponnature") == true)
                        {
                            elementIn = EnumMagicElement.nature;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-elementalweaponarcane") == true)
                        {
                            elementIn = EnumMagicElement.arcane;
                            isElementalAttack = true;
                        }
                    }                    

                    // Ultimate weapons use 7f, and their element is picked the same way as for
                    // elemental weapons.
                    if (itemcode.Contains("-ultimateweapon") == true)
                    {
                        pureDamage = 7f;

                        if (itemcode.Contains("-ultimateweaponfire") == true)
                        {
                            elementIn = EnumMagicElement.fire;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponwater") == true)
                        {
                            elementIn = EnumMagicElement.water;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponwind") == true)
                        {
                            elementIn = EnumMagicElement.wind;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponearth") == true)
                        {
                            elementIn = EnumMagicElement.earth;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponlightning") == true)
                        {
                            elementIn = EnumMagicElement.lightning;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponfrost") == true)
                        {
                            elementIn = EnumMagicElement.frost;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponnature") == true)
                        {
                            elementIn = EnumMagicElement.nature;
                            isElementalAttack = true;
                        }

                        if (itemcode.Contains("-ultimateweaponarcane") == true)
                        {
                            elementIn = EnumMagicElement.arcane;
                            isElementalAttack = true;
                        }
                    }                    
                }                
            }

            // Captured before damage is applied so that the check below can tell whether this hit
            // made the kill.
            bool alive = targetEntity.Alive;

            // Tier1 entities deal half damage. Example: a "-weapon2" item gives 5f, which becomes
            // 2.5f here, and then both branches below scale it by CreatureDamageModifier.
            if (this.entity.Code.Path.Contains("-tier1") == true)
            {
                pureDamage *= 0.5f;
            }

            // An elemental hit carries elementIn and no damage type. The plain hit uses the
            // configured damageType instead.
            if (isElementalAttack == true)
            {
                targetEntity.ReceiveDamage(new ElementalDamageSource()
                {
                    Source = EnumDamageSource.Entity,
                    SourceEntity = entity,
                    ElementalType = elementIn,
                    DamageTier = damageTier,
                    KnockbackStrength = knockbackStrength
                }, pureDamage * GlobalConstants.CreatureDamageModifier);                
            }
            else
            {
                targetEntity.ReceiveDamage(new DamageSource()
                {
                    Source = EnumDamageSource.Entity,
                    SourceEntity = entity,
                    Type = damageType,
                    DamageTier = damageTier,
                    KnockbackStrength = knockbackStrength
                }, pureDamage * GlobalConstants.CreatureDamageModifier);
            }

            // Only entities that implement IMeleeAttackListener are told about the hit.
            IMeleeAttackListener attackListener = entity as IMeleeAttackListener;
            if (attackListener != null)
            {
                attackListener.DidAttack(targetEntity);
            }

            // Detects a kill by this hit: the target was alive before the damage and is not alive
            // now.
            if (alive && !targetEntity.Alive)
            {
                // the target is good for breeding.
                if ((targetEntity is EntityPlayer) == false)
                {
                    // Stores the current total game hours in the "lastMealEatenTotalHours" watched
                    // attribute, which is skipped when the victim is a player.
                    this.entity.WatchedAttributes.SetDouble("lastMealEatenTotalHours", this.entity.World.Calendar.TotalHours);
                }

                // bhEmo may be null, in which case no emotion state is triggered.
                this.bhEmo?.TryTriggerState("saturated", targetEntity.EntityId);
            }

            return;
        }

        /// <summary>
        /// A null entity is invalid. Each listed type is rejected, and every other entity is
        /// accepted.
        /// </summary>
        private bool IsValidTarget(Entity targetEntity)
        {
            if (targetEntity == null)
            {
                return false;
            }

            if (targetEntity is EntityPlayer || targetEntity is EntityTrader)
            {
                return false;
            }

            if (targetEntity is EntityPetRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileBaseRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellCleansingLightRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellCorpseExplosionRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellMagicMissilesRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellRegenerationBubbleRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellRegenerationOrbRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellRustNovaRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellRustOrbRM)
            {
                return false;
            }

            if (targetEntity is EntityProjectileSpellSummonLightRM)
            {
                return false;
            }

            if (targetEntity is EntityThrownMagiciansBrickRM)
            {
                return false;
            }

            if (targetEntity is EntitySpellAnimateObjectRM)
            {
                return false;
            }

            if (targetEntity is EntitySpellManaRegenObjectRM)
            {
                return false;
            }

            if (targetEntity is EntitySpellSummonedObjectRM)
            {
                return false;
            }

            if (targetEntity is EntitySpellAttackingObjectRM)
            {
                return false;
            }

            if (targetEntity is EntityDummySpellEffectsRM)
            {
                return false;
            }

            if (targetEntity is EntitySpellDebug1RM)
            {
                return false;
            }

            return true;
        }
    }
}
