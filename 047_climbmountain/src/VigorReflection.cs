/*
 * Bridges climbing to the optional Vigor stamina mod through reflection, so nothing here is
 * compiled against Vigor's types. On the server, a tick listener registered with a 1000 ms
 * interval drains stamina from every online player whose climb attribute is set. When a player can
 * no longer pay, it clears that attribute and notifies the player. On the client, jump gating
 * reads current stamina and answers true whenever Vigor is absent or unreadable. Reflected handles
 * are resolved lazily on first use and cached in static fields until Shutdown clears them.
 */
using System;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace climbmountain
{
    /// <summary>
    /// Optional integration with the Vigor mod.
    /// Reflectively calls Vigor's API methods so ClimbMountain doesn't take a hard compile-time
    /// dependency on the Vigor assembly. If Vigor isn't loaded, all calls no-op.
    /// </summary>
    internal static class VigorReflection
    {
        /// <summary>
        /// Server and client both look up the mod system by this full type name; if none matches,
        /// the Ensure methods return false and every caller falls back to a no-op or to true.
        /// </summary>
        private const string VigorModSystemId = "Vigor.VigorModSystem";
        /// <summary>
        /// Same key the client cling code sets and watches; its tick listener stops clinging as
        /// soon as this attribute is no longer true, which is how the server-side stamina cut-off
        /// ends a climb.
        /// </summary>
        private const string ClimbAttrKey     = "climbmountain:climbing";

        // ---------- Server-side ----------
        private static ICoreServerAPI sapi;
        /// <summary>
        /// Zero means no listener is registered; Shutdown relies on this to skip unregistering.
        /// </summary>
        private static long tickListenerId;
        /// <summary>
        /// Assigned only after both methods have been found, so a non-null value here means the
        /// server cache is complete.
        /// </summary>
        private static object vigorServerApi;
        private static MethodInfo consumeStaminaMethod;
        private static MethodInfo getCurrentStaminaMethod;
        /// <summary>
        /// One flag shared by every server-side warning path, both the Ensure failures and the
        /// invoke exceptions, so at most one server warning is logged until Shutdown resets it.
        /// </summary>
        private static bool vigorServerWarned;

        // ---------- Client-side ----------
        private static object vigorClientApi;
        private static MethodInfo clientGetCurrentStaminaMethod;
        private static bool vigorClientWarned;

        // ---------- Init / shutdown ----------

        public static void InitServer(ICoreServerAPI api)
        {
            // Stored because the tick handler and helpers take no API argument and need it for the
            // mod loader, world and logger.
            sapi = api;
            // 1 Hz tick — drain stamina for any climbing player with attribute set.
            tickListenerId = api.Event.RegisterGameTickListener(OnServerTick, 1000);
        }

        public static void InitClient(ICoreClientAPI capi)
        {
        }

        public static void Shutdown()
        {
            if (sapi != null && tickListenerId != 0)
            {
                try { sapi.Event.UnregisterGameTickListener(tickListenerId); } catch { }
                tickListenerId = 0;
            }
            sapi = null;
            vigorServerApi = null;
            consumeStaminaMethod = null;
            getCurrentStaminaMethod = null;
            // The warning flags are reset as well, so a later session logs its first failure
            // again.
            vigorServerWarned = false;
            vigorClientApi = null;
            clientGetCurrentStaminaMethod = null;
            vigorClientWarned = false;
        }

        // ---------- Public API ----------

        public static void TryConsumeJumpStamina(IServerPlayer serverPlayer)
        {
            // Uses the fixed jump cost from the synced config; does nothing when Vigor is disabled
            // or cannot be resolved.
            TryConsumeStamina(serverPlayer, ClimbMountainConfigSync.JumpStaminaCost);
        }

        /// <summary>
        /// Client-side stamina check — false only when Vigor is loaded and on-client stamina is
        /// below <see cref="ClimbMountainConfigSync.JumpStaminaCost"/>.
        /// </summary>
        public static bool HasClientStaminaForJump(ICoreClientAPI capi)
        {
            if (capi == null) return true;
            // The mod-enabled check runs before any reflection, so without Vigor the method
            // returns true and never touches the cache.
            if (!capi.ModLoader.IsModEnabled("vigor")) return true;
            IClientPlayer cp = capi.World?.Player;
            EntityPlayer ent = cp?.Entity;
            if (ent == null) return true;

            try
            {
                if (!EnsureClientApi(capi)) return true;
                object result = clientGetCurrentStaminaMethod.Invoke(vigorClientApi, new object[] { ent });
                if (result == null) return true;
                // A boxed float is unboxed directly; any other numeric type goes through
                // Convert.ToSingle, so a boxed double 12.5 becomes 12.5f.
                float stamina = result is float f ? f : Convert.ToSingle(result);
                if (stamina < 0f) return true; // no stamina allocated — behave as vanilla
                // With a cost of 5, stamina 3 gives false and stamina 5 gives true; every other
                // path in this method returns true, so a failure never blocks a jump.
                return stamina >= ClimbMountainConfigSync.JumpStaminaCost;
            }
            catch (Exception ex)
            {
                if (!vigorClientWarned)
                {
                    vigorClientWarned = true;
                    capi.Logger.Warning("[ClimbMountain] Vigor client integration failed: {0}", ex);
                }
                return true;
            }
        }

        // ---------- Tick ----------

        private static void OnServerTick(float dt)
        {
            ICoreServerAPI api = sapi;
            if (api == null) return;
            if (!api.ModLoader.IsModEnabled("vigor")) return;

            IPlayer[] online = api.World.AllOnlinePlayers;
            if (online == null) return;

            // Read once per tick and charged whole each tick, so at the 1000 ms listener interval
            // it acts as a per-second rate.
            float drainPerSec = ClimbMountainConfigSync.ClimbStaminaPerSecond;

            for (int i = 0; i < online.Length; i++)
            {
                // Players that are not IServerPlayer, or that have no entity or watched
                // attributes, are skipped.
                if (!(online[i] is IServerPlayer sp)) continue;
                EntityPlayer ent = sp.Entity;
                if (ent?.WatchedAttributes == null) continue;

                if (!ent.WatchedAttributes.GetBool(ClimbAttrKey)) continue;

                float stamina = GetCurrentServerStamina(ent);
                // Negative is the sentinel from GetCurrentServerStamina for unreadable stamina;
                // the consume attempt then does nothing if the API still cannot be resolved.
                if (stamina < 0f)
                {
                    // Couldn't read stamina (Vigor unavailable) — fall back to fire-and-forget consume.
                    TryConsumeStamina(sp, drainPerSec);
                    continue;
                }

                // The comparison is strict: with a drain of 2, stamina 1.5 ends the climb, while
                // stamina 2 pays for one more tick.
                if (stamina < drainPerSec)
                {
                    // Can't afford another tick → auto-clear climb state.
                    ent.WatchedAttributes.SetBool(ClimbAttrKey, false);
                    // The player is notified directly in addition to the attribute change, and the
                    // loop moves on without charging stamina for this tick.
                    ClimbMountainNetworking.SendClimbStateTo(sp, false);
                    continue;
                }

                TryConsumeStamina(sp, drainPerSec);
            }
        }

        // ---------- Helpers ----------

        /// <summary>
        /// Private helper. Resolves Vigor's <c>ConsumeStamina</c> on the server and invokes it
        /// with the given amount. Safe no-op if Vigor isn't loaded.
        /// </summary>
        private static void TryConsumeStamina(IServerPlayer serverPlayer, float amount)
        {
            ICoreServerAPI api = sapi;
            if (api == null) return;
            if (serverPlayer == null) return;
            if (!api.ModLoader.IsModEnabled("vigor")) return;

            EntityPlayer entity = serverPlayer.Entity;
            if (entity == null) return;

            try
            {
                if (!EnsureServerApi(api)) return;
                // The argument array must match the (EntityPlayer, float, bool) signature resolved
                // in EnsureServerApi; false is always passed for the bool.
                consumeStaminaMethod.Invoke(vigorServerApi, new object[] { entity, amount, false });
            }
            catch (Exception ex)
            {
                // Exceptions from the invoke are swallowed after at most one logged warning, so a
                // broken integration can't interrupt the tick loop.
                if (!vigorServerWarned)
                {
                    vigorServerWarned = true;
                    api.Logger.Warning("[ClimbMountain] Vigor server integration failed: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Private helper. Returns the player's current Vigor stamina, or <c>-1f</c> when Vigor
        /// isn't loaded or the call fails, so callers can distinguish "Vigor missing" from "0
        /// stamina".
        /// </summary>
        private static float GetCurrentServerStamina(EntityPlayer ent)
        {
            ICoreServerAPI api = sapi;
            // Every failure returns -1 rather than 0, because 0 is a real stamina value that
            // OnServerTick treats as unable to pay.
            if (api == null) return -1f;
            if (!api.ModLoader.IsModEnabled("vigor")) return -1f;

            try
            {
                if (!EnsureServerApi(api)) return -1f;
                object result = getCurrentStaminaMethod.Invoke(vigorServerApi, new object[] { ent });
                if (result == null) return -1f;
                return result is float f ? f : Convert.ToSingle(result);
            }
            catch (Exception ex)
            {
                if (!vigorServerWarned)
                {
                    vigorServerWarned = true;
                    api.Logger.Warning("[ClimbMountain] Vigor GetCurrentStamina failed: {0}", ex);
                }
                return -1f;
            }
        }

        /// <summary>
        /// Private helper. Idempotently resolves and caches Vigor's ServerAPI plus
        /// the two methods we need: <c>ConsumeStamina</c> and <c>GetCurrentStamina</c>.
        /// Both are required. Logs a single warning if anything is missing.
        /// </summary>
        private static bool EnsureServerApi(ICoreServerAPI api)
        {
            // consumeStaminaMethod is assigned before GetCurrentStamina is checked, so a partial
            // failure leaves vigorServerApi null. Each later call then repeats the full lookup,
            // while the shared flag keeps the warnings to one.
            if (vigorServerApi != null && consumeStaminaMethod != null && getCurrentStaminaMethod != null) return true;

            ModSystem modSys = api.ModLoader.GetModSystem(VigorModSystemId);
            if (modSys == null)
            {
                WarnOnceServer("Vigor mod system not found; climb stamina integration disabled.");
                return false;
            }

            Type sysType = modSys.GetType();
            // ServerAPI is preferred, with API as the fallback property name.
            PropertyInfo serverApiProp = sysType.GetProperty("ServerAPI") ?? sysType.GetProperty("API");
            if (serverApiProp == null)
            {
                WarnOnceServer("Vigor API property (ServerAPI/API) not found; climb stamina integration disabled.");
                return false;
            }

            object serverApi = serverApiProp.GetValue(modSys);
            if (serverApi == null)
            {
                WarnOnceServer("Vigor ServerAPI/API property is null; climb stamina integration disabled.");
                return false;
            }

            Type apiType = serverApi.GetType();
            // GetMethod with explicit parameter types only matches this exact public signature; an
            // overload with other parameter types is not accepted.
            consumeStaminaMethod = apiType.GetMethod("ConsumeStamina",
                new Type[] { typeof(EntityPlayer), typeof(float), typeof(bool) });
            if (consumeStaminaMethod == null)
            {
                WarnOnceServer("Vigor ConsumeStamina(EntityPlayer,float,bool) not found; climb stamina integration disabled.");
                return false;
            }

            getCurrentStaminaMethod = apiType.GetMethod("GetCurrentStamina",
                new Type[] { typeof(EntityPlayer) });
            if (getCurrentStaminaMethod == null)
            {
                WarnOnceServer("Vigor GetCurrentStamina(EntityPlayer) not found; climb stamina integration disabled.");
                return false;
            }

            vigorServerApi = serverApi;
            return true;
        }

        /// <summary>
        /// Client-side counterpart of <see cref="EnsureServerApi"/>. Resolves Vigor's
        /// <c>ClientAPI</c> (or <c>API</c> fallback) on the client <c>ModSystem</c> and caches the
        /// <c>GetCurrentStamina</c> method.
        /// </summary>
        private static bool EnsureClientApi(ICoreClientAPI capi)
        {
            // The client cache needs only the API instance and one method, because the client only
            // reads stamina and never consumes it.
            if (vigorClientApi != null && clientGetCurrentStaminaMethod != null) return true;

            ModSystem modSys = capi.ModLoader.GetModSystem(VigorModSystemId);
            if (modSys == null)
            {
                WarnOnceClient(capi, "Vigor mod system not found on client; climb stamina gating disabled.");
                return false;
            }

            Type sysType = modSys.GetType();
            // ClientAPI is preferred, then API, mirroring the server lookup.
            PropertyInfo clientApiProp = sysType.GetProperty("ClientAPI") ?? sysType.GetProperty("API");
            if (clientApiProp == null)
            {
                WarnOnceClient(capi, "Vigor ClientAPI/API property not found; climb stamina gating disabled.");
                return false;
            }

            object clientApi = clientApiProp.GetValue(modSys);
            if (clientApi == null)
            {
                WarnOnceClient(capi, "Vigor ClientAPI/API property is null; climb stamina gating disabled.");
                return false;
            }

            Type apiType = clientApi.GetType();
            // Resolved on the client's own API object, so it is separate from the server's cached
            // GetCurrentStamina handle.
            clientGetCurrentStaminaMethod = apiType.GetMethod("GetCurrentStamina",
                new Type[] { typeof(EntityPlayer) });
            if (clientGetCurrentStaminaMethod == null)
            {
                WarnOnceClient(capi, "Vigor GetCurrentStamina(EntityPlayer) not found on client; climb stamina gating disabled.");
                return false;
            }

            vigorClientApi = clientApi;
            return true;
        }

        /// <summary>Logs a one-shot warning on the server-side Vigor reflection failure path.</summary>
        private static void WarnOnceServer(string message)
        {
            // The flag is set before logging, so even if logging fails, no second attempt is made.
            if (vigorServerWarned) return;
            vigorServerWarned = true;
            sapi?.Logger.Warning("[ClimbMountain] {0}", message);
        }

        /// <summary>Client-side counterpart of <see cref="WarnOnceServer"/>.</summary>
        private static void WarnOnceClient(ICoreClientAPI capi, string message)
        {
            // A separate flag from the server one, so one client warning and one server warning
            // can each appear once.
            if (vigorClientWarned) return;
            vigorClientWarned = true;
            capi.Logger.Warning("[ClimbMountain] {0}", message);
        }
    }
}
