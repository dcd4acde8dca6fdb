/*
 * Keeps per-entity bleeding state on the server. A hit above the damage threshold, optionally only
 * from a player, may start bleeding after a chance roll. Starting sets a watched attribute that
 * clients receive, restarts a stop timer of BleedingDuration seconds, and enrolls the behavior in
 * the shared tick manager, whose ticks call GlobalBleedTick for damage over time. Stopping clears
 * the attribute, unregisters and raises OnStopBleeding. Death and despawn also try to stop the
 * bleeding and remove the behavior from the manager.
 */
using System;
using BloodTrail.src.managers;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace BloodTrail.src.Server;

public class BleedingEventArgs : EventArgs
{
    public Entity Entity { get; }
    public long StartTime { get; }
    public long? StopTime { get; }

    public BleedingEventArgs(Entity entity, long startTime, long? stopTime = null)
    {
        Entity = entity;
        StartTime = startTime;
        StopTime = stopTime;
    }
}
public class EntityBleedingBehavior : EntityBehavior
{
    private bool isBleeding = false;
    private long? bleedingStartTime = null;
    /// <summary>
    /// Key of the synced flag in the entity's WatchedAttributes.
    /// </summary>
    public static string WA_isBleeding = "isBleeding";
    private static Random random = new Random();

    /// <summary>
    /// Seconds gathered since the last damage application; the overshoot past one interval is
    /// carried over.
    /// </summary>
    private float bleedDamageAccumulator = 0f;

    /// <summary>
    /// Id of the pending stop timer listener, or null when none is registered.
    /// </summary>
    long? timerID = null;

    public EntityBleedingBehavior(Entity entity) : base(entity) { }

    public override string PropertyName()
    {
        return "isBleeding";
    }

    public event EventHandler<BleedingEventArgs> OnStartBleeding;
    public event EventHandler<BleedingEventArgs> OnStopBleeding;

    public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
    {
        base.OnEntityReceiveDamage(damageSource, ref damage);
        // Strictly greater: damage equal to the threshold does not cause bleeding.
        if (damage > Core.ConfigServer.DamageThreshold)
        {
            // With CausedByPlayer on, either the direct source or the causing entity must be a
            // player, e.g. a projectile whose cause entity is a player.
            if (!Core.ConfigServer.CausedByPlayer || (Core.ConfigServer.CausedByPlayer && (damageSource.SourceEntity is EntityPlayer || damageSource.CauseEntity is EntityPlayer)))
            {
                StartBleeding();
            }
        }
    }

    public void GlobalBleedTick(float dt)
    {
        if (!Core.ConfigServer.BleedDamageEnabled || !isBleeding)
        {
            return;
        }
        // Drop the tick if the entity is already dead
        if (!entity.Alive) return;
        // Example: with dt 0.1 and BleedDamageTick 1, damage lands about every tenth call; at most
        // one application happens per call.
        bleedDamageAccumulator += dt;
        if (bleedDamageAccumulator >= Core.ConfigServer.BleedDamageTick)
        {
            bleedDamageAccumulator -= Core.ConfigServer.BleedDamageTick;
            var health = entity.WatchedAttributes.GetTreeAttribute("health");
            if (health == null) return;
            
            float hp = health.GetFloat("currenthealth");
            float amount = Core.ConfigServer.BleedDamage;
            // A hit that would be lethal goes through ReceiveDamage with a Bleed source so the
            // normal damage and death handling runs.
            if (hp <= amount)
            {
                DamageSource src = new()
                {
                    Source = EnumDamageSource.Bleed,
                    Type = EnumDamageType.Injury
                };
                entity.ReceiveDamage(src, amount);
            }
            else
            {
                // Non-lethal damage writes health directly, e.g. hp 5 and amount 0.17 give 4.83;
                // marking the path dirty sends the change to clients.
                float updateAmount = hp - amount;
                health.SetFloat("currenthealth", updateAmount);
                entity.WatchedAttributes.MarkPathDirty("health");
            }
        }
    }

    private void StartBleeding()
    {
        if (Core.ConfigServer.BleedingChance < 100)
        {
            // Next(0, 101) yields 0–100 and bleeding proceeds only when the roll is below the
            // chance, e.g. chance 30 passes on 30 of 101 outcomes; chance 0 never passes.
            if (random.Next(0, 101) >= Core.ConfigServer.BleedingChance)
            {
                return;
            }
        }
        // Every qualifying hit resets the start time, which pushes the computed stop time later.
        bleedingStartTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // The flag, the attribute and OnStartBleeding change only on the transition from not
        // bleeding.
        if (!isBleeding)
        {
            isBleeding = true;
            entity.WatchedAttributes.SetBool(WA_isBleeding, true);
            entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
            OnStartBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime.Value));
        }
        // The old timer is cancelled so only one stop timer is ever pending.
        if (timerID != null)
        {
            entity.Api.World.UnregisterGameTickListener((long)timerID);
            timerID = null;
        }
        // The listener repeats every BleedingDuration * 1000 ms, e.g. 13 gives 13000 ms, and
        // StopBleeding checks the elapsed time itself.
        timerID = entity.Api.World.RegisterGameTickListener(StopBleeding, Core.ConfigServer.BleedingDuration * 1000);
        BloodTrailTickManager.Register(this);
    }

    private void StopBleeding(float gameTick_ignored = -1)
    {
        if (isBleeding)
        {
            long currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Without a recorded start time, the stop time is now, so the check below passes
            // immediately.
            long stopTime = (bleedingStartTime != null) ? (long)(bleedingStartTime + (Core.ConfigServer.BleedingDuration * 1000)) : currentTime;
            // When called before the duration has elapsed, e.g. from death or despawn, this check
            // fails and the state is left as it is.
            if (currentTime >= stopTime)
            {
                isBleeding = false;
                if (timerID != null)
                {
                    entity.Api.World.UnregisterGameTickListener((long)timerID);
                    BloodTrailTickManager.Unregister(this);
                    timerID = null;
                }
                entity.WatchedAttributes.SetBool(WA_isBleeding, false);
                entity.WatchedAttributes.MarkPathDirty(WA_isBleeding);
                // A missing start time is reported as 0.
                OnStopBleeding?.Invoke(this, new BleedingEventArgs(entity, bleedingStartTime ?? 0, stopTime));
            }
        }
    }

    public override void OnEntityDespawn(EntityDespawnData despawn)
    {
        base.OnEntityDespawn(despawn);
        StopBleeding();
        Dispose();
    }
    public override void OnEntityDeath(DamageSource damageSourceForDeath)
    {
        base.OnEntityDeath(damageSourceForDeath);
        StopBleeding();
        Dispose();
    }
    /// <summary>
    /// Removes only the manager entry; removing an entry that is not present does nothing.
    /// </summary>
    public void Dispose()
    {
        BloodTrailTickManager.Unregister(this);
    }

}
