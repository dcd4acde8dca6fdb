/*
 * Runs one shared 100 ms game tick for every bleeding behavior instead of one tick per entity.
 * Register adds a behavior once and, on first use, queues a main-thread task that registers the
 * listener through Core.Api. Each tick walks the list and calls GlobalBleedTick on behaviors whose
 * entity is alive. Dispose queues removal of the listener and replaces the list.
 */
using System.Collections.Generic;
using BloodTrail.src.Server;

namespace BloodTrail.src.managers;

public static class BloodTrailTickManager
{
    private static List<EntityBleedingBehavior> activeBehaviors = [];
    private static bool tickRegistered = false;
    private static long tickListenerId = -1;

    public static void Register(EntityBleedingBehavior behavior)
    {
        // Behaviors whose entity or API is not set up are ignored.
        if (behavior?.entity == null || behavior.entity.Api == null) return;

        if (!activeBehaviors.Contains(behavior))
        {
            activeBehaviors.Add(behavior);
        }

        if (!tickRegistered)
        {
            // The flag is set before the queued task runs, so further Register calls in the
            // meantime do not queue a second listener.
            tickRegistered = true;
            Core.Api.Event.EnqueueMainThreadTask(() =>
            {
                tickListenerId = Core.Api.Event.RegisterGameTickListener((dt) =>
                {
                    try
                    {
                        OnGlobalTick(dt);
                    }
                    catch (System.Exception ex)
                    {
                        // Exceptions are logged and swallowed so the listener keeps ticking.
                        Core.Api.Logger.Error("[BloodTrail] Error in game tick listener: " + ex.Message);
                        Core.Api.Logger.Error("[BloodTrail] Stack Trace: " + ex.StackTrace);
                    }
                }, 100);
            }, "BloodTrailRegisterTickManager");
        }
    }

    public static void Unregister(EntityBleedingBehavior behavior)
    {
        activeBehaviors.Remove(behavior);
    }

    private static void OnGlobalTick(float dt)
    {
        if (activeBehaviors.Count == 0)
        {
            return;
        }

        // Iterate backwards because entities might despawn and unregister themselves while iterating
        for (int i = activeBehaviors.Count - 1; i >= 0; i--)
        {
            var behavior = activeBehaviors[i];
            // Dead or missing entities are skipped but stay listed until their behavior
            // unregisters.
            if (behavior == null || behavior.entity == null || !behavior.entity.Alive)
            {
                continue;
            }
            behavior.GlobalBleedTick(dt);
        }
    }

    public static void Dispose()
    {
        if (tickRegistered)
        {
            tickRegistered = false;
        }

        // -1 means the queued registration has not yet stored a listener id.
        if (tickListenerId != -1)
        {
            Core.Api.Event.EnqueueMainThreadTask(() =>
            {
                Core.Api.Event.UnregisterGameTickListener(tickListenerId);
            }, "BloodTrailDisposeTickManager");
        }

        // A new list replaces the old one, so entries registered before Dispose are no longer
        // ticked.
        activeBehaviors = new List<EntityBleedingBehavior>();
    }
}
