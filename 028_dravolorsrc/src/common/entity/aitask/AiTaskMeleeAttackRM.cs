/*
 * Runs a creature's melee attack as an AI task. The constructor reads damage, timing, range and
 * elemental settings from the task config. ShouldExecute picks a target, either a recent attacker
 * or the nearest suitable entity, and ContinueExecute turns the creature toward it and lands at
 * most one hit per swing. The timestamp lastCheckOrAttackMs links these steps: it spaces out
 * target searches and also times the hit and the end of each swing. attackTarget applies the
 * damage, optional temporal stability and body temperature loss on players, and bookkeeping when
 * the hit kills.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask
{
    public class AiTaskMeleeAttackRM : AiTaskBaseTargetable
    {
        /// <summary>
        /// Set on every search that gets past the early rejections, found or not, and reused as the
        /// start time of the swing that follows.
        /// </summary>
        protected long lastCheckOrAttackMs;
        /// <summary>
        /// Copied from the path traverser at the start of each execution and used as the turning
        /// speed limit while aiming.
        /// </summary>
        private float curTurnRadPerSec;
        /// <summary>
        /// Keeps the base start logic, run once the creature faces its target, from repeating
        /// within one swing.
        /// </summary>
        private bool didStartAnim;

        /// <summary>
        /// Read from config, but the checks in this class use hasDirectContact instead.
        /// </summary>
        protected bool mustDirectlySeeTarget;
        protected float damage = 2;
        protected float knockbackStrength = 1f;
        /// <summary>
        /// Horizontal and vertical reach passed to hasDirectContact, both when searching and again
        /// at the moment of the hit.
        /// </summary>
        protected float minDist = 1.5f;
        protected float minVerDist = 1f;
        protected bool damageInflicted = false;
        protected bool stabilityDamageInflicted = false;
        protected float stabilityDamageInflictedAmount = 1;
        protected bool frostDamageInflicted = false;

        protected int attackDurationMs = 1500;
        /// <summary>
        /// The initializer value is replaced in the constructor, where the config default is 1000.
        /// </summary>
        protected int damagePlayerAtMs = 500;

        public bool IsMagicDamageType = false;
        public EnumMagicElement MagicDamageType = EnumMagicElement.rust;
        public EnumDamageType damageType = EnumDamageType.BluntAttack;

        public int damageTier = 0;
        /// <summary>
        /// A generation at or above this value makes tamedMul zero in ShouldExecute. Without an
        /// emotion state, such a creature never attacks.
        /// </summary>
        float tamingGenerations = 10f;

        public static string NAME { get; } = "AiTaskMeleeAttackRM";
        protected bool turnToTarget = true;
        protected float attackAngleRangeDeg = 20f;
        /// <summary>
        /// Not read from config. It is scaled by tamedMul to give the search radius.
        /// </summary>
        protected float attackRange = 3f;

        public AiTaskMeleeAttackRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;

            damage = taskConfig["damage"].AsFloat(2);
            // The default knockback grows with the square root of damage: 4 damage gives 1, and
            // the default 2 gives about 0.71.
            knockbackStrength = taskConfig["knockbackStrength"].AsFloat(GameMath.Sqrt(damage / 4f));
            attackAngleRangeDeg = taskConfig["attackAngleRangeDeg"].AsFloat(20f);
            attackDurationMs = taskConfig["attackDurationMs"].AsInt(1500);
            damagePlayerAtMs = taskConfig["damagePlayerAtMs"].AsInt(1000);

            stabilityDamageInflicted = taskConfig["stabilityDamageInflicted"].AsBool(false);
            stabilityDamageInflictedAmount = taskConfig["stabilityDamageInflictedAmount"].AsFloat(0.15f);
            frostDamageInflicted = taskConfig["frostDamageInflicted"].AsBool(false);

            minDist = taskConfig["minDist"].AsFloat(2f);
            minVerDist = taskConfig["minVerDist"].AsFloat(1f);

            string damageTypeCode = taskConfig["damageType"].AsString(null);
            // Enum.Parse ignores case here, and a name that matches no member throws during
            // construction.
            if (damageTypeCode != null) damageType = (EnumDamageType)Enum.Parse(typeof(EnumDamageType), damageTypeCode, true);

            damageTier = taskConfig["damageTier"].AsInt(0);

            // Writes the damage tier into the entity's watched info text so it can be shown with
            // the creature.
            entity.WatchedAttributes.GetTreeAttribute("extraInfoText").SetString("dmgTier", Lang.Get("Damage tier: {0}", damageTier));

            IsMagicDamageType = taskConfig["isMagicDamageType"].AsBool(false);

            string MagicDamageTypeCode = taskConfig["magicDamageType"].AsString(null);
            if (MagicDamageTypeCode != null) MagicDamageType = (EnumMagicElement)Enum.Parse(typeof(EnumMagicElement), MagicDamageTypeCode, true);

            mustDirectlySeeTarget = taskConfig["mustDirectlySeeTarget"].AsBool(true);

            int minCd = (int)taskConfig["initialMinCoolDown"]?.AsInt(3000);
            int maxCd = (int)taskConfig["initialMaxCoolDown"]?.AsInt(3100);

            // The first attack waits minCd plus a random 0 to maxCd-minCd-1 ms. With the defaults
            // that is 3000 to 3099 ms after creation. Random.Next needs maxCd at or above minCd.
            cooldownUntilMs = entity.World.ElapsedMilliseconds + minCd + entity.World.Rand.Next(maxCd - minCd);
        }

        /// <summary>
        /// Gates the attack: waits out both the previous swing (attackDurationMs since the last
        /// check or attack) and the cooldown before doing any target search.
        /// </summary>
        /// <summary>The damage one hit deals; companions add their weapon and training to it.</summary>
        protected virtual float GetEffectiveDamage() => damage;

        /// <summary>The damage tier of one hit.</summary>
        protected virtual int GetEffectiveDamageTier() => damageTier;

        public override bool ShouldExecute()
        {
            long elapsedMilliseconds = entity.World.ElapsedMilliseconds;
            if (elapsedMilliseconds - lastCheckOrAttackMs < attackDurationMs || cooldownUntilMs > elapsedMilliseconds)
            {
                return false;
            }


            if (!PreconditionsSatisfied())
            {
                return false;
            }
            
            // The search centre sits at half the entity's height and half its width ahead along
            // its yaw, roughly in front of its body.
            Vec3d pos = entity.Pos.XYZ.Add(0, entity.SelectionBox.Y2 / 2, 0).Ahead(entity.SelectionBox.XSize / 2, 0, entity.Pos.Yaw);

            int gen = GetOwnGeneration();
            bool fullyTamed = gen >= tamingGenerations;

            // With 10 taming generations, generation 3 gives (10-3)/10 = 0.7, so the search radius
            // shrinks from 3 to 2.1 blocks. Generation 10 or more gives 0.
            float tamedMul = Math.Max(0, (tamingGenerations - gen) / tamingGenerations);
            // An active emotion state restores the full radius regardless of generation.
            if (WhenInEmotionState != null) tamedMul = 1;
            if (tamedMul <= 0) return false;

            // An attacker is only remembered for 30 seconds after its last hit.
            if (entity.World.ElapsedMilliseconds - attackedByEntityMs > 30000)
            {
                attackedByEntity = null;
            }
         

            // The retaliation path skips the player and same-element checks that the search path
            // applies below.
            if (retaliateAttacks && attackedByEntity != null && attackedByEntity.Alive && attackedByEntity.IsInteractable && IsTargetableEntity(attackedByEntity, 15) && hasDirectContact(attackedByEntity, minDist, minVerDist))
            {
                targetEntity = attackedByEntity;
            }
            else
            {
                targetEntity = entity.World.GetNearestEntity(pos, attackRange * tamedMul, attackRange * tamedMul, (Entity e) => {
                    return (!fullyTamed || !isNonAttackingPlayer(e)) && IsTargetableEntity(e, 15) && hasDirectContact(e, minDist, minVerDist);
                });

                // Outside the aggressiveondamage state, a player is only attacked when their
                // unlocked-magic attribute exists and is true.
                if(targetEntity is EntityPlayer player)
                {
                    if (IsInEmotionState("aggressiveondamage")) { }
                    else {
                        if(
                        !player.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                        || (
                            player.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                            && player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm") == false
                            )){
                            // Returning here leaves lastCheckOrAttackMs unchanged, so the search
                            // runs again on the next check instead of waiting a full swing.
                            return false;
                        }
                    }

                }

                // Skips targets whose code contains a dash plus this creature's element name, e.g.
                // "-rust" for the default element.
                if(targetEntity != null && targetEntity.Code.Path.Contains($"-{MagicDamageType.ToString()}"))
                {
                    return false;
                }
            }



            // Stamped even when no target was found, so a failed search also waits
            // attackDurationMs before the next one.
            lastCheckOrAttackMs = entity.World.ElapsedMilliseconds;
            damageInflicted = false;
            return targetEntity != null;
        }

        public override void StartExecute()
        {
            didStartAnim = false;
            curTurnRadPerSec = entity.GetBehavior<EntityBehaviorTaskAI>().PathTraverser.curTurnRadPerSec;                        
            // When turning is enabled, the base start is delayed until ContinueExecute finds the
            // target inside the attack angle.
            if (!turnToTarget) base.StartExecute();
        }

        public override bool ContinueExecute(float dt)
        {
            EntityPos ownPos = entity.Pos;
            EntityPos targetPos = targetEntity.Pos;

            if (ownPos.Dimension != targetPos.Dimension) return false;

            bool isInRange = true;

            if (turnToTarget)
            {
                // Atan2 of the X and Z offsets gives the yaw that faces the target.
                float desiredyaw = (float)Math.Atan2(targetPos.X - ownPos.X, targetPos.Z - ownPos.Z);

                float yawDist = GameMath.AngleRadDistance(entity.Pos.Yaw, desiredyaw);
                // Each tick the yaw moves toward the target by at most the turn speed times dt and
                // the global speed multiplier, so wide turns take several ticks.
                entity.Pos.Yaw += GameMath.Clamp(yawDist, -curTurnRadPerSec * dt * GlobalConstants.OverallSpeedMultiplier, curTurnRadPerSec * dt * GlobalConstants.OverallSpeedMultiplier);
                entity.Pos.Yaw = entity.Pos.Yaw % GameMath.TWOPI;
                // With the default 20 degrees, the creature counts as facing once within about
                // 0.35 rad.
                isInRange = Math.Abs(yawDist) < attackAngleRangeDeg * GameMath.DEG2RAD;
            
                if (isInRange && !didStartAnim)
                {
                    didStartAnim = true;
                    base.StartExecute();
                }
            }

            // With default timings, the first 1000 ms of the swing only turn the creature.
            if (lastCheckOrAttackMs + damagePlayerAtMs > entity.World.ElapsedMilliseconds) return true;

            // If the creature is not yet facing the target, the hit is retried each tick until the
            // swing ends at attackDurationMs, 1500 ms by default.
            if (!damageInflicted && isInRange)
            {
                attackTarget();
                damageInflicted = true;
            }

            return lastCheckOrAttackMs + attackDurationMs > entity.World.ElapsedMilliseconds;
        }

        protected virtual void attackTarget()
        {
            // Reach is checked again at the moment of the hit, so a target that moved away during
            // the wind-up takes no damage.
            if (!hasDirectContact(targetEntity, minDist, minVerDist))
            {
                return;
            }

            // Liveness is sampled before the damage so a kill by this hit can be detected
            // afterwards.
            bool targetAlive = targetEntity.Alive;
            if (IsMagicDamageType)
            {
                float dmg = GetEffectiveDamage();
                // Elemental hits always use the Injury type and carry the configured element. Both
                // branches scale damage by the global creature damage modifier.
                targetEntity.ReceiveDamage(new ElementalDamageSource()
                {
                    Source = EnumDamageSource.Entity,
                    SourceEntity = entity,
                    Type = EnumDamageType.Injury,
                    DamageTier = GetEffectiveDamageTier(),
                    KnockbackStrength = knockbackStrength,
                    ElementalType = MagicDamageType
                }, dmg * GlobalConstants.CreatureDamageModifier);
            }
            else
            {
                targetEntity.ReceiveDamage(new DamageSource()
                {
                    Source = EnumDamageSource.Entity,
                    SourceEntity = entity,
                    Type = damageType,
                    DamageTier = GetEffectiveDamageTier(),
                    KnockbackStrength = knockbackStrength
                }, GetEffectiveDamage() * GlobalConstants.CreatureDamageModifier);
            }

            // apply stability damage on player hit
            if (stabilityDamageInflicted)
            {
                // The world config must have temporal stability turned on, and the player's
                // stability must be above zero.
                if (targetEntity is EntityPlayer)
                {
                    EntityPlayer player = targetEntity as EntityPlayer;
                    if (player.Api.World.Config.HasAttribute("temporalStability") && player.Api.World.Config.GetBool("temporalStability"))
                    {
                        if (player.WatchedAttributes.GetDouble("temporalStability") > 0)
                        {
                            // The amount is a percentage: the default 0.15 removes 0.0015
                            // stability per hit.
                            player.WatchedAttributes.SetDouble("temporalStability", player.WatchedAttributes.GetDouble("temporalStability") - stabilityDamageInflictedAmount / 100);
                        }
                    }

                }

            }
            //Apply frost damage on player hit
            if (frostDamageInflicted)
            {
                if (targetEntity is EntityPlayer)
                {
                    EntityPlayer player = targetEntity as EntityPlayer;
                    var bh = player.GetBehavior<EntityBehaviorBodyTemperature>();
                    float currenttemp = bh.CurBodyTemperature;
                    // Lowers the player's body temperature by one degree per hit, only while it is
                    // above zero.
                    if ( currenttemp > 0 )
                    {
                        player.GetBehavior<EntityBehaviorBodyTemperature>().CurBodyTemperature = currenttemp - 1;
                    }
                }

            }

         
            (entity as IMeleeAttackListener)?.DidAttack(targetEntity);

            // True only when this hit turned a living target dead.
            if (targetAlive && !targetEntity.Alive)
            {
                if (!(targetEntity is EntityPlayer))
                {
                    // Killing a non-player counts as a meal, resetting the creature's last meal
                    // time to the current calendar hour.
                    entity.WatchedAttributes.SetDouble("lastMealEatenTotalHours", entity.World.Calendar.TotalHours);
                }
                bhEmo?.TryTriggerState("saturated", targetEntity.EntityId);
            }
        }
    }
}
