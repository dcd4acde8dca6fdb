/*
 * Gives a creature a ranged spell attack and decides when it may use it. The task system calls
 * ShouldExecute first, which filters cheaply on chance, emotion state, search wait and cooldown
 * before it looks for the nearest visible target within maxDist. It then drops players who carry a
 * concealing focus or lack unlocked magic, unless they are close, and targets of the same element.
 * StartExecute resets the timer and picks a turn speed. ContinueExecute turns the creature toward
 * the target each tick and spawns one projectile at the release time, and FinishExecute stops the
 * animation. The target, the elapsed time and the throw flag carry over between these calls, so
 * StartExecute must run before ContinueExecute.
 */
using System;
using System.Runtime.CompilerServices;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.item.tool.focus;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.aitask;

public class AiTaskShootMagicProjectileRM : AiTaskThrowAtEntity
{
    public static string NAME { get;  } = "AiTaskShootMagicProjectileRM";
    /// <summary>
    /// Both timings are in milliseconds and ContinueExecute compares them with seconds, so the
    /// default release of 1000 ms fires at accum &gt; 1.0 s.
    /// </summary>
    private int durationMs;
    private int releaseAtMs;
    /// <summary>
    /// Set on every search, even one that finds nothing, so the next search waits at least
    /// searchWaitMs.
    /// </summary>
    private long lastSearchTotalMs;
    
    private float minVertDist = 2.0f;
    private float minDist = 3.0f;
    /// <summary>
    /// Search radius. The constructor overrides it from the task config.
    /// </summary>
    private float maxDist = 15f;
    /// <summary>
    /// Concealed players and players without unlocked magic are only attacked when direct contact
    /// succeeds within this distance.
    /// </summary>
    private float restrictedAggroRange = 5f;
    
    /// <summary>
    /// Seconds since StartExecute. Together with didThrow, it limits each execution to one
    /// projectile.
    /// </summary>
    private float accum;
    private bool didThrow;

    /// <summary>
    /// Turn speeds are read in degrees per second. curTurnRadPerSec holds the chosen speed in
    /// radians per second.
    /// </summary>
    private float minTurnAnglePerSec;
    private float maxTurnAnglePerSec;
    private float curTurnRadPerSec;
    private double velocityPercent;
    private float damageDone;
    private String MagicDamageType;
    protected bool mustDirectlySeeTarget;

    public AiTaskShootMagicProjectileRM(EntityAgent entity, JsonObject taskConfig, JsonObject aiConfig) : base(entity,
        taskConfig, aiConfig)
    {
        Id = NAME;
        
        partitionUtil = entity.Api.ModLoader.GetModSystem<EntityPartitioning>(true);
        
        this.durationMs = taskConfig["durationMs"].AsInt(1500);
        this.releaseAtMs = taskConfig["releaseAtMs"].AsInt(1000);
        this.minDist = taskConfig["minDist"].AsFloat(1f);
        this.minVertDist = taskConfig["minVertDist"].AsFloat(2f);
        this.maxDist = taskConfig["maxDist"].AsFloat(15f);
        this.velocityPercent = taskConfig["velocityPercent"].AsDouble(1.0);
        this.damageDone = taskConfig["damageDone"].AsFloat(1f);
        this.MagicDamageType = taskConfig["magicDamageType"].AsString("fire");
        this.mustDirectlySeeTarget = taskConfig["mustDirectlySeeTarget"].AsBool(true);
        // If the key lookup yields null, the cooldown part is 0. Otherwise a missing value falls
        // back to 3000 or 3100 ms.
        int initialMinCooldown = taskConfig["initialMinCoolDown"]?.AsInt(3000) ?? 0;
        int initialMaxCooldown = taskConfig["initialMaxCoolDown"]?.AsInt(3100) ?? 0;
        
        // With the defaults, the first attack is possible 3000 to 3099 ms after creation, since
        // Rand.Next(100) returns 0 to 99.
        cooldownUntilMs = entity.World.ElapsedMilliseconds + initialMinCooldown +
                          entity.World.Rand.Next(initialMaxCooldown - initialMinCooldown);
    }

    public override bool ShouldExecute()
    {
        //Common last-chance bailout
        if (rand.NextDouble() > .1)
        {
            // Nine calls in ten stop here unless the required emotion state is active. In that
            // case the remaining checks still apply.
            if (WhenInEmotionState != null && ((bhEmo?.IsInEmotionState(WhenInEmotionState)) == true))
            { }
            else { return false; }
        }
        
        // Behavior mode specific bailout
        //Require specific emotion state to be in
        if (WhenInEmotionState != null && ((bhEmo?.IsInEmotionState(WhenInEmotionState)) != true))
        {
            return false;
        }

        //Disallow if they are in a specific emotion state
        if (WhenNotInEmotionState != null && ((bhEmo?.IsInEmotionState(WhenNotInEmotionState)) == true))
        {
            return false;
        }

        //Don't search for a new target if we had one recently
        if (lastSearchTotalMs + searchWaitMs > entity.World.ElapsedMilliseconds)
        {
            return false;
        }

        //Must pass a random chance
        if (WhenInEmotionState == null && rand.NextDouble() > .5)
        {
            return false;
        }

        //Do we need to wait until our cooldown expires?
        if (cooldownUntilMs > entity.World.ElapsedMilliseconds)
        {
            return false;
        }

        float range = maxDist;
        // Stamped before the search, so a failed search also counts toward the wait.
        lastSearchTotalMs = entity.World.ElapsedMilliseconds;
        targetEntity = partitionUtil.GetNearestInteractableEntity(entity.Pos.XYZ, range,
            (e) => IsTargetableEntity(e, range) && this.hasDirectContact(e, range, range / 2));

        if (targetEntity != null)
        {
            if (mustDirectlySeeTarget == true)
            {
                // The filter above passes range / 2 as the third argument. This repeats the check
                // with the full range when direct sight is required.
                if (!hasDirectContact(targetEntity, range, range))
                {
                    return false;
                }
            }

            if (targetEntity is EntityPlayer) //extra check - this entity doesn't just agro if you are holding focus, it agro's if you are actually targeting it too
            {
                EntityPlayer ep = (EntityPlayer)targetEntity;
                // The focus and magic checks are skipped in this emotion state.
                if (!this.IsInEmotionState("aggressiveondamage"))
                {
                    // A concealing focus in the active hand keeps the creature passive while the
                    // player is beyond restrictedAggroRange. On the server, for non-creative
                    // players, each such rejection costs the focus 1 durability.
                    if ((!ep.ActiveHandItemSlot.Empty) && ep.ActiveHandItemSlot.Itemstack.Class == EnumItemClass.Item && ep.ActiveHandItemSlot.Itemstack.Item is ItemToolFocusEnshroudingRM)
                    {
                        if (!hasDirectContact(targetEntity, restrictedAggroRange, restrictedAggroRange))
                        {
                            if (ep.World.Side.IsServer() && ep.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                            {
                                ItemSlot droppedslot = ep.ActiveHandItemSlot;
                                ItemStack sourceItemStack = droppedslot.Itemstack;
                                sourceItemStack.Collectible.DamageItem(ep.World, ep, droppedslot, 1);
                                droppedslot.MarkDirty();
                            }
                            return false;
                        }
                    }
                    // Same rule for the left hand. Only one hand is charged per call, because the
                    // first match returns.
                    if ((!ep.LeftHandItemSlot.Empty) && ep.LeftHandItemSlot.Itemstack.Class == EnumItemClass.Item && ep.LeftHandItemSlot.Itemstack.Item is ItemToolFocusEnshroudingRM)
                    {
                        if (!hasDirectContact(targetEntity, restrictedAggroRange, restrictedAggroRange))
                        {
                            if (ep.World.Side.IsServer() && ep.Player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                            {
                                ItemSlot droppedslot = ep.LeftHandItemSlot;
                                ItemStack sourceItemStack = droppedslot.Itemstack;
                                sourceItemStack.Collectible.DamageItem(ep.World, ep, droppedslot, 1);
                                droppedslot.MarkDirty();
                            }
                            return false;
                        }
                    }

                    // A missing attribute counts the same as false, so the player is treated as
                    // not unlocked.
                    if (!ep.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || (ep.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && !ep.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm")))
                    {
                        if (!hasDirectContact(targetEntity, restrictedAggroRange, restrictedAggroRange))
                        {
                            return false;
                        }
                    }
                }
            }
            //don't attack targets that are a variant of the same magic damage type
            if (targetEntity.Code.Path.Contains($"-{MagicDamageType}"))
            {
                return false;
            }
        }
        return targetEntity != null;
    }

    public override void StartExecute()
    {
        accum = 0;
        didThrow = false;

        // The 250/450 defaults apply when the server attributes or their pathfinder tree are
        // missing.
        var pf = entity?.Properties.Server?.Attributes?.GetTreeAttribute("pathfinder");
        minTurnAnglePerSec = pf?.GetFloat("minTurnAnglePerSec", 250) ?? 250;
        maxTurnAnglePerSec = pf?.GetFloat("maxTurnAnglePerSec", 450) ?? 450;

        // For example, a random 0.5 with the defaults gives 350°/s, about 6.11 rad/s after
        // conversion.
        curTurnRadPerSec = minTurnAnglePerSec +
                           (float)entity.World.Rand.NextDouble() * (maxTurnAnglePerSec - minTurnAnglePerSec);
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


        // Atan2(X, Z) gives the yaw that faces the target on the horizontal plane.
        float desiredYaw = (float)Math.Atan2(targetVec.X, targetVec.Z);
        float yawDist = GameMath.AngleRadDistance(entity.Pos.Yaw, desiredYaw);
        // Limits the turn per tick. At 6.11 rad/s and dt 0.05, the creature turns at most about
        // 0.31 rad toward desiredYaw.
        entity.Pos.Yaw += GameMath.Clamp(yawDist, -curTurnRadPerSec * dt, curTurnRadPerSec * dt);
        // Keeps yaw within one full turn either side of zero, so it does not grow without bound.
        entity.Pos.Yaw = entity.Pos.Yaw % GameMath.TWOPI;

        if (animMeta != null)
        {
            animMeta.EaseInSpeed = 1f;
            animMeta.EaseOutSpeed = 1f;
            // Called every tick. The ease speeds are set on the shared animMeta before each start.
            entity.AnimManager.StartAnimation(animMeta);
        }

        accum += dt;
        // didThrow stops a second projectile once accum stays past the release time.
        if (accum > releaseAtMs / 1000f && !didThrow)
        {
            float damage = this.damageDone;
            world.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entity, null, false,
                8, 0.5f);

            // The entity type code is built from the configured element, so each element maps to
            // its own projectile type.
            EntityProperties type = world.GetEntityType(new AssetLocation($"dravolor:spellprojectilerustorb-tier1-{MagicDamageType}")); //Golems can attack with all four types of magic emitted focus projectile
            var eprops = world.ClassRegistry.CreateEntity(type) as EntityProjectileSpellRustOrbRM;
            eprops.FiredBy = entity;
            eprops.Damage = damage;
            eprops.ProjectileStack = new ItemStack();

            Vec3d fromhere = entity.Pos.XYZ.Add(0, entity.LocalEyePos.Y, 0);
            Vec3d tothere = targetEntity.Pos.XYZ.Add(0, targetEntity.LocalEyePos.Y, 0);
            // Aims from eye height to the target's eye height. After Normalize, the speed equals
            // velocityPercent, for example 1.0.
            Vec3d velocity = (tothere - fromhere).Normalize() * this.velocityPercent;


            // Spawns at the creature's eye height from the position given by BehindCopy(0.21).
            eprops.Pos.SetPos(entity.Pos.BehindCopy(0.21).XYZ.Add(0, entity.LocalEyePos.Y, 0));
            eprops.Pos.Motion.Set(velocity);
            eprops.Pos.SetFrom(eprops.Pos);
            eprops.World = entity.World;
            entity.World.SpawnEntity(eprops);
            didThrow = true;
        }

        // The task stays active until durationMs has passed, for example 1.5 s with the projectile
        // at 1.0 s. If releaseAtMs is not below durationMs, the task ends without throwing.
        return accum < durationMs / 1000f;
    }

    public override void FinishExecute(bool cancelled)
    {
        if (animMeta != null)
        {
            // Stops the looping animation that ContinueExecute restarted each tick, then lets the
            // base class finish.
            entity.AnimManager.StopAnimation(animMeta.Animation);
        }
        base.FinishExecute(cancelled);
    }
}
