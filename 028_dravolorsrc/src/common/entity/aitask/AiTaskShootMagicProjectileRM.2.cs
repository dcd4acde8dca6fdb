/*
 * Runs a ranged AI attack: the creature looks for a nearby visible target, turns to face it, and
 * part-way through an attack window spawns one elemental orb aimed at the target's eye height.
 * ShouldExecute applies emotion-state checks, random chance, a search throttle and a cooldown. It
 * then picks the nearest valid target, with extra limits on players, and stores it in targetEntity
 * for the later calls. After StartExecute resets the timer and picks a turn speed, ContinueExecute
 * runs each tick on the shared accum and didThrow state until the window ends. FinishExecute stops
 * the animation.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask
{
    public class AiTaskShootMagicProjectileRM : AiTaskThrowAtEntity
    {
        /// <summary>
        /// Both are milliseconds, while accum counts seconds, so ContinueExecute divides these by
        /// 1000 before comparing.
        /// </summary>
        int durationMs;
        int releaseAtMs;
        
        /// <summary>
        /// World time of the last real target search, used with searchWaitMs to throttle searches.
        /// </summary>
        long lastSearchTotalMs;
        float accum;

        bool didThrow;

        float minTurnAnglePerSec;
        float maxTurnAnglePerSec;
        /// <summary>
        /// Drawn in degrees per second from the two bounds above, then stored in radians per
        /// second.
        /// </summary>
        float curTurnRadPerSec;

        /// <summary>
        /// Scales a unit direction vector, so it is exactly the length of the projectile's starting
        /// motion.
        /// </summary>
        double velocityPercent;
        float minVertDist = 2;
        float minDist = 3;
        float maxDist = 15;
        float damageDone = 1;

        public static string NAME { get; } = "AiTaskShootMagicProjectileRM";
        private string MagicDamageType;

        protected bool mustDirectlySeeTarget;

        /// <summary>
        /// Distance used for both limits when a player is only attacked up close.
        /// </summary>
        private float restrictedAggroRange = 5f;

        public AiTaskShootMagicProjectileRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity, taskConfig, aiConfig)
        {
            Id = NAME;
            partitionUtil = entity.Api.ModLoader.GetModSystem<EntityPartitioning>();

            durationMs = taskConfig["durationMs"].AsInt(1500);
            releaseAtMs = taskConfig["releaseAtMs"].AsInt(1000);

            minDist = taskConfig["minDist"].AsFloat(1f);
            minVertDist = taskConfig["minVertDist"].AsFloat(2f);
            maxDist = taskConfig["maxDist"].AsFloat(15);
            velocityPercent = taskConfig["velocityPercent"].AsDouble(1);
            damageDone = taskConfig["damageDone"].AsFloat(1);
            MagicDamageType = taskConfig["magicDamageType"].AsString("fire");
            mustDirectlySeeTarget = taskConfig["mustDirectlySeeTarget"].AsBool(true);

            // Initial max must not be below min, since Random.Next throws on a negative bound.
            int initialMinCooldown = taskConfig["initialMinCoolDown"]?.AsInt(3000) ?? 3000;
            int initialMaxCooldown = taskConfig["initialMaxCoolDown"]?.AsInt(3100) ?? 3100;
            // With the defaults the first attack is possible 3000 to 3099 ms after spawn, because
            // Next(100) yields 0 to 99.
            cooldownUntilMs = entity.World.ElapsedMilliseconds + initialMinCooldown + entity.World.Rand.Next(initialMaxCooldown - initialMinCooldown);
        }

        public override bool ShouldExecute()
        {
            // Without a required emotion state this rejects 90% of calls, and the 50% roll below
            // leaves about 5% (0.1 × 0.5). With the state required and active, the chance roll
            // here is skipped.
            if (rand.NextDouble() > 0.1f && (WhenInEmotionState == null || !(bhEmo != null && bhEmo.IsInEmotionState(WhenInEmotionState)))) return false;
            if (WhenInEmotionState != null && !(bhEmo != null && bhEmo.IsInEmotionState(WhenInEmotionState))) return false;
            if (WhenNotInEmotionState != null && bhEmo != null && bhEmo.IsInEmotionState(WhenNotInEmotionState)) return false;

            // The timestamp is set only once all cheaper checks pass, so rejected calls do not
            // delay the next search.
            if (lastSearchTotalMs + searchWaitMs > entity.World.ElapsedMilliseconds) return false;

            if (WhenInEmotionState == null && rand.NextDouble() > 0.5) return false;

            if (cooldownUntilMs > entity.World.ElapsedMilliseconds) return false;
            float range = maxDist;
            lastSearchTotalMs = entity.World.ElapsedMilliseconds;

            // The filter passes range and half of it as the two distance limits for contact, e.g.
            // 15 and 7.5 with the default maxDist.
            targetEntity = partitionUtil.GetNearestInteractableEntity(entity.Pos.XYZ, range, e => IsTargetableEntity(e, range) && hasDirectContact(e, range, range / 2));
            if (targetEntity != null)
            {
                if (mustDirectlySeeTarget) {
                    // Checked again with the full range for both limits.
                    if (!hasDirectContact(targetEntity, range, range)) return false;
                }
                if(targetEntity is EntityPlayer player) {

                    // Once this creature is in the aggressiveondamage state, none of the player
                    // limits below apply.
                    if(!IsInEmotionState("aggressiveondamage")) {

                        // Each of the three checks below narrows the attack distance for a player
                        // to restrictedAggroRange. Holding a focus in either hand, or not having
                        // magic unlocked, is enough.
                        if(!player.ActiveHandItemSlot.Empty && player.ActiveHandItemSlot.Itemstack.Class == EnumItemClass.Item 
                            && player.ActiveHandItemSlot.Itemstack.Item is dravolor.src.common.item.tool.ItemToolFocusRM) { //if the player has a focus in primary they will not shoot at the player if they are to far away
                        if(!hasDirectContact(targetEntity, restrictedAggroRange, restrictedAggroRange)) return false; //if we can't see them and their focus is readied up we are not shooting at it
                        }

                        if(!player.LeftHandItemSlot.Empty && player.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item
                            && player.LeftHandItemSlot.Itemstack.Item is dravolor.src.common.item.tool.ItemToolFocusRM) { //if the player has a focus in off hand they will not shoot at the player if they are to far away
                        if(!hasDirectContact(targetEntity, restrictedAggroRange, restrictedAggroRange)) return false; //if we can't see them and their focus is readied up we are not shooting at it
                        }

                        // A missing attribute and one set to false are treated the same.
                        if(!player.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || (player.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && !player.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))) { //not if the player has not unlocked magic yet, sorry your magic is just not deadly enough
                        if(!hasDirectContact(targetEntity, restrictedAggroRange, restrictedAggroRange)) return false;
                        }
                    }
                }
                // With "fire", any entity whose code path contains "-fire" is skipped.
                if(targetEntity.Code.Path.Contains("-" + MagicDamageType)) return false; //do not aggro something of the same magic type
            }
            return targetEntity != null;
        }


        public override void StartExecute()
        {
            accum = 0;
            didThrow = false;

            var pf = entity?.Properties.Server?.Attributes?.GetTreeAttribute("pathfinder");
            minTurnAnglePerSec = pf?.GetFloat("minTurnAnglePerSec", 250) ?? 250;
            maxTurnAnglePerSec = pf?.GetFloat("maxTurnAnglePerSec", 450) ?? 450;

            // E.g. a roll of 0.5 with defaults gives 250 + 0.5 × 200 = 350 degrees per second,
            // about 6.11 rad/s after conversion.
            curTurnRadPerSec = minTurnAnglePerSec + (float)entity.World.Rand.NextDouble() * (maxTurnAnglePerSec - minTurnAnglePerSec);
            curTurnRadPerSec *= GameMath.DEG2RAD;
        }


        public override bool ContinueExecute(float dt)
        {


            Vec3f targetVec = new Vec3f();
            targetVec.Set(
                (float)(targetEntity.Pos.X - entity.Pos.X),
                (float)(targetEntity.Pos.Y - entity.Pos.Y),
                (float)(targetEntity.Pos.Z - entity.Pos.Z)
            );

            float desiredYaw = (float)Math.Atan2(targetVec.X, targetVec.Z);

            float yawDist = GameMath.AngleRadDistance(entity.Pos.Yaw, desiredYaw);
            // Limits turning to the rate times dt, e.g. about 0.31 rad at 6.11 rad/s and dt 0.05.
            // The creature may still be turning when it fires.
            entity.Pos.Yaw += GameMath.Clamp(yawDist, -curTurnRadPerSec * dt, curTurnRadPerSec * dt);
            // C# % keeps the sign, so yaw stays between -2π and 2π rather than 0 to 2π.
            entity.Pos.Yaw = entity.Pos.Yaw % GameMath.TWOPI;
            if (animMeta != null)
            {
                animMeta.EaseInSpeed = 1f;
                animMeta.EaseOutSpeed = 1f;

                entity.AnimManager.StartAnimation(animMeta);
            }

            accum += dt;
            // With releaseAtMs 1000 the orb fires on the first tick past one second. didThrow
            // keeps it to one shot per run.
            if (accum > releaseAtMs / 1000f && !didThrow)
            {

                float damage = damageDone;

                entity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entity, null, false, 8);

                // The projectile type is chosen by element. For example "fire" gives
                // dravolor:spellprojectilerustorb-tier1-fire.
                EntityProperties type = entity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + MagicDamageType));
                var proProperties = entity.World.ClassRegistry.CreateEntity(type);
                // The registered type must create this projectile class, since the result is used
                // without a null check.
                dravolor.src.common.entity.projectile.EntityProjectileSpellRustOrbRM projectile = proProperties as dravolor.src.common.entity.projectile.EntityProjectileSpellRustOrbRM;
                projectile.FiredBy = entity;
                projectile.Damage = damage;
                projectile.ProjectileStack = new ItemStack();


                Vec3d from = entity.Pos.XYZ.Add(0, entity.LocalEyePos.Y, 0);
                Vec3d to = targetEntity.Pos.XYZ.Add(0, targetEntity.LocalEyePos.Y, 0);
                // Aims eye to eye, so a taller or lower target tilts the shot.
                Vec3d velocity = (to - from).Normalize() * velocityPercent;

                // Starts at the creature's eye height, moved 0.21 by BehindCopy, not at the exact
                // eye point used for aiming.
                projectile.Pos.SetPos(entity.Pos.BehindCopy(0.21).XYZ.Add(0, entity.LocalEyePos.Y, 0));
                projectile.Pos.Motion.Set(velocity);
                projectile.Pos.SetFrom(projectile.Pos);
                projectile.World = entity.World;
                entity.World.SpawnEntity(projectile);

                didThrow = true;
            }


            // With the defaults the task runs 1.5 s. If releaseAtMs is not below durationMs, the
            // task can end before anything is fired.
            return accum < durationMs / 1000f;
        }


        public override void FinishExecute(bool cancelled)
        {
            if (animMeta != null)
            {
                // Stops the animation by name, which is needed because ContinueExecute started it
                // again every tick.
                entity.AnimManager.StopAnimation(animMeta.Animation);
            }
            base.FinishExecute(cancelled);
        }


    }
}
