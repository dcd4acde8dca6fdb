using System;
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;


namespace InstantPickUp
{
    // this class holds all the state data for the instant pickup. I could have the patches do it all,
    // but I would have to add additional state properties on attach in the ModSystemMod class.
    internal static class InstantPickupState
    {
        // we keep the old information in a static object on an entity level.
        // state/config are accessible anywhere without a global "mod" singleton
        internal static ICoreServerAPI Sapi;             // set in ModSystem.StartServerSide
        /// <summary>
        /// Shared by every player; a config change takes effect for all on the next call.
        /// </summary>
        internal static InstantPickupConfig Config;      // loaded/created in ModSystem.StartServerSide

        /// <summary>
        /// Keyed by player UID and never pruned; concurrent because the network handler and game
        /// tick may touch it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, PlayerState> States = new();
        
        private sealed class PlayerState
        {
            public bool Enabled;
            /// <summary>
            /// Measured against World.ElapsedMilliseconds, so it resets with the server process,
            /// not the wall clock.
            /// </summary>
            public double? ExpiresAtMs; // null = forever
        }


        // Instant pickup handling
        public static bool IsOn(Entity byEntity)
        {
            // Always false on clients, where StartServerSide never sets these.
            if (Sapi == null || Config == null) return false;

            // First, we make sure it's a player we're dealing with (we also cast that information to be only a player)
            if (byEntity is not EntityPlayer p) return false;

            // We check the player UID.
            var uid = p.Player?.PlayerUID;
            if (string.IsNullOrEmpty(uid)) return false;

            // Assume untracked == off
            if (!States.TryGetValue(uid, out var st)) return false;
            if (!st.Enabled) return false;

            // auto-expire if time has passed when set
            if (st.ExpiresAtMs.HasValue && Sapi.World.ElapsedMilliseconds >= st.ExpiresAtMs.Value)
            {
                st.Enabled = false;
                st.ExpiresAtMs = null;

                // mirror for clients
                var tree = p.WatchedAttributes;
                tree.SetBool("instantpickup:on", false);
                // Marking the path dirty sends the change to clients, which fires their listener
                // and shows the disabled notice.
                p.WatchedAttributes.MarkPathDirty("instantpickup:on");
                return false;
            }
            return true;
        }

        // radius selection, clamped to non-decreasing
        public static float GetRadiusOrVanilla(Entity collector, float vanilla)
        {
            if (!IsOn(collector)) return vanilla;

            float r = Config?.InstantRadius ?? vanilla;
            // Example: vanilla 1.5 and config 4 gives 4; config 1 gives 1.5.
            return r > vanilla ? r : vanilla; // clamp to non-decreasing
        }

        // do we want to bypass sneak check?
        public static bool ShouldBypassSneak(Entity collector)
            => IsOn(collector) && (Config?.DisableSneakRequirement ?? false);

        // Called when a client requests a toggle
        public static void SetOn(string playerUid, bool enable)
        {
            // Look up the player UID if this exists (UIDs are immutable).
            var st = States.GetOrAdd(playerUid, _ => new PlayerState());
            // Any earlier deadline is cleared first, so toggling off and on restarts the full
            // timer.
            st.Enabled = enable;
            st.ExpiresAtMs = null;

            // Compute the expiration time.
            int seconds = Math.Max(0, Config?.AutoDisableSeconds ?? 0); // if the user is trying to inject a negative integer, we don't read it
            if (enable && seconds > 0 && Sapi != null)
            {
                // Example: 30 seconds at elapsed 10000 ms expires at 40000 ms.
                st.ExpiresAtMs = Sapi.World.ElapsedMilliseconds + (seconds * 1000.0);
            }

            // update the public state
            if (Sapi?.World?.AllPlayers != null)
            {
                // invoking the apiPlayer via Interface Method List. It's a temporary object when iterating.
                foreach (var ap in Sapi.World.AllPlayers)
                {
                    if (ap != null && ap.PlayerUID == playerUid)
                    {
                        var ep = ap.Entity;
                        if (ep != null)
                        {
                            // mirror the state to the clients so they can show the right message
                            var tree = ep.WatchedAttributes;
                            tree.SetBool("instantpickup:on", enable);
                            ep.WatchedAttributes.MarkPathDirty("instantpickup:on");
                        }
                        // UIDs are unique, so the search stops at the first match; an offline
                        // player just gets no mirror update.
                        break;
                    }
                }
            }
        }
    }
}
