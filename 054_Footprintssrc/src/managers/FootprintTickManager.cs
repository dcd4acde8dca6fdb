/*
 * Keeps one shared list of footprint behaviors and drives all of them from a single game tick
 * listener. Register adds a behavior and registers the 100 ms listener on first use. Each tick
 * calls GlobalStepTick on the entries whose entity is alive, and Unregister removes an entry.
 * Dispose queues removal of the listener on the main thread and empties the list, so a later
 * Register starts over.
 */
using System;
using System.Collections.Generic;
using Footprints.src.behaviors.client;

namespace Footprints.src.managers
{
    public static class FootprintTickManager
    {
        private static List<EntityFootprintsBehavior> activeBehaviors = new List<EntityFootprintsBehavior>();
        private static bool tickRegistered = false;
        private static long tickListenerId = -1;

        public static void Register(EntityFootprintsBehavior behavior)
        {
            // Behaviors without an entity or API are ignored, so they never enter the list and
            // never start the listener.
            if (behavior == null || behavior.entity == null || behavior.entity.Api == null)
            {
                return;
            }

            // The Contains check keeps duplicates out, so a behavior registered twice is still
            // ticked once per tick.
            if (!activeBehaviors.Contains(behavior))
            {
                activeBehaviors.Add(behavior);
            }

            if (!tickRegistered)
            {
                tickRegistered = true;
                // The callback runs about every 100 ms. An exception from any behavior ends that
                // tick early and is logged here, and the listener stays registered.
                tickListenerId = Core.Api.Event.RegisterGameTickListener(dt =>
                {
                    try
                    {
                        OnGlobalTick(dt);
                    }
                    catch (Exception e)
                    {
                        Core.Api.Logger.Error($"[Footprints] Error in game tick listener: {e.Message}");
                        Core.Api.Logger.Error($"[Footprints] Stack Trace: {e.StackTrace}");
                    }
                }, 100);
            }
        }

        public static void Unregister(EntityFootprintsBehavior behavior)
        {
            activeBehaviors.Remove(behavior);
        }

        private static void OnGlobalTick(float dt)
        {
            var count = activeBehaviors.Count;

            if (count == 0)
            {
                return;
            }

            // Walking from the end means a behavior that removes itself inside GlobalStepTick does
            // not make the loop skip another entry. Dead or entity-less behaviors are skipped but
            // stay in the list until Unregister.
            for (var i = count - 1; i >= 0; i--)
            {
                var behavior = activeBehaviors[i];
                if (behavior != null && behavior.entity != null && behavior.entity.Alive)
                {
                    behavior.GlobalStepTick(dt);
                }
            }
        }

        public static void Dispose()
        {
            if (tickRegistered)
            {
                tickRegistered = false;
            }

            if (tickListenerId != -1)
            {
                // The id is copied to a local because the field is reset before the queued task
                // runs.
                var listenerId = tickListenerId;
                tickListenerId = -1;
                Core.Api.Event.EnqueueMainThreadTask(() =>
                {
                    Core.Api.Event.UnregisterGameTickListener(listenerId);
                }, "FootprintDisposeTickManager");
            }

            // Together with tickRegistered being false, the fresh list lets the next Register
            // register a new listener.
            activeBehaviors = new List<EntityFootprintsBehavior>();
        }
    }
}
