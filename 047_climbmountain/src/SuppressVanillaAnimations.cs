using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace climbmountain
{
    /// <summary>
    /// While ClimbMountain is climbing, stop base-game locomotion animations (bare
    /// "walk" / "sprint" etc., plus any animation carrying a "walk" / "look" /
    /// "sprint" / "sneak" / "fly" / "creative" token in its code). Re-armed every
    /// tick during climb to catch fast bursts.
    /// </summary>
    internal static class SuppressVanillaAnimations
    {
        /// <summary>
        /// Codes we always stop while climbing.
        /// </summary>
        private static readonly string[] KnownLocomotion = new[]
        {
            "walk",
            "sprint",
            "sneakwalk",
            "sneakidle",
        };

        private static ICoreClientAPI capiRef;
        private static long tickId;
        private static bool registered;

        public static void Init(ICoreClientAPI capi)
        {
            // Init is idempotent; repeat calls keep the first API and listener.
            if (registered) return;
            capiRef = capi;
            // This runs every client tick but does nothing unless a climb is active, so animations
            // restarted in between are stopped again.
            tickId = capi.Event.RegisterGameTickListener(_ =>
            {
                if (!MountainClimbing.IsActive) return;
                EntityPlayer ep = capi.World.Player?.Entity;
                if (ep == null) return;
                Suppress(ep);
            }, 0, 0);
            registered = true;
        }

        public static void Shutdown()
        {
            ICoreClientAPI capi = capiRef;
            if (capi != null && registered)
            {
                try { capi.Event.UnregisterGameTickListener(tickId); } catch { }
            }
            registered = false;
            capiRef = null;
        }

        /// <summary>
        /// Whole-body wipe during climb. Bare codes go first, then any active
        /// animation with a "walk"/"look"/"sprint"/"sneak"/"fly"/"creative" token
        /// in its code is dropped.
        /// </summary>
        private static void Suppress(Entity e)
        {
            IAnimationManager mgr = e.AnimManager;
            if (mgr == null) return;

            for (int i = 0; i < KnownLocomotion.Length; i++)
            {
                string code = KnownLocomotion[i];
                if (mgr.IsAnimationActive(code)) mgr.StopAnimation(code);
            }

            // The keys are copied first because StopAnimation changes the active set during the
            // loop.
            List<string> active = mgr.ActiveAnimationsByAnimCode.Keys.ToList();
            for (int i = 0; i < active.Count; i++)
            {
                string code = active[i];
                string lower = code.ToLowerInvariant();
                // Codes containing "creative" are stopped even without a locomotion token.
                if (!(lower.Contains("walk") || lower.Contains("look") ||
                      lower.Contains("fly") || lower.Contains("sprint") ||
                      lower.Contains("sneak")) &&
                    !lower.Contains("creative"))
                {
                    continue;
                }
                mgr.StopAnimation(code);
            }
        }
    }
}
