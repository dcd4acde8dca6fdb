/*
 * Registers one "catchledge" network channel on both client and server with the same three message
 * types. The client sends animation start/stop and locomotion-purge requests, and the server
 * applies them to the sending player's own animation manager. When a player starts playing, the
 * server pushes a CfgSync snapshot of its config, and the client copies it into the static Auth
 * fields. Those statics and the channel fields are shared by every instance of this class.
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace CatchingLedge
{
    public sealed class CatchingLedgeModSystem : ModSystem
    {
        private ICoreClientAPI capi;
        private ICoreServerAPI sapi;

        // Channels + sync cache
        static IClientNetworkChannel cch;
        static IServerNetworkChannel sch;
        /// <summary>
        /// These defaults stay in effect on the client until the first server snapshot overwrites
        /// them.
        /// </summary>
        internal static bool RequireEmptyHandsAuth = true;
        internal static double LeapSideSpeedAuth = 0.13;
        internal static double LeapUpSpeedAuth = 0.18;
        internal static double LateralSpeedAuth = 0.03;
        internal static double GrabActionLockSecAuth = 0.0;

        /// <summary>
        /// Set true only by OnCfgSyncClient, so false means the Auth fields still hold local
        /// defaults.
        /// </summary>
        internal static bool ConfigReady = false;

        public override void StartClientSide(ICoreClientAPI api)
        {
            capi = api;

            cch = api.Network
                .RegisterChannel("catchledge")
                .RegisterMessageType<AnimCmd>()
                .RegisterMessageType<PurgeLocomotion>()
                .RegisterMessageType<CfgSync>()
                .SetMessageHandler<CfgSync>(OnCfgSyncClient);

            api.Event.LevelFinalize += OnClientLevelFinalize;
            api.Event.LeaveWorld += OnClientLeaveWorld;

            // The client config loads before Init, and OnClientLevelFinalize repeats the same two
            // calls.
            CatchingLedgeConfig.LoadOrCreate(api); // file remains client convenience
            CatchingLedgeClient.Init(api);

            // Patching runs only in StartClientSide, so server-side code is never patched here.
            var harmony = new Harmony("catchledge.alwaysifp");
            harmony.PatchAll();
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            sch = api.Network
                .RegisterChannel("catchledge")
                .RegisterMessageType<AnimCmd>()
                .RegisterMessageType<PurgeLocomotion>()
                .RegisterMessageType<CfgSync>()
                .SetMessageHandler<AnimCmd>(OnAnimCmdServer)
                .SetMessageHandler<PurgeLocomotion>(OnPurgeLocomotionServer);

            CatchingLedgeServerConfig.LoadOrCreate(api);

            // Sends the snapshot to the joining player alone; the empty catch keeps a failed send
            // from breaking the join event.
            api.Event.PlayerNowPlaying += (IServerPlayer player) =>
            {
                try { sch?.SendPacket(BuildSnapshotServer(), player); }
                catch { }
            };
        }

        // Client lifecycle hooks
        private void OnClientLevelFinalize()
        {
            if (capi == null) return;
            CatchingLedgeConfig.LoadOrCreate(capi);
            CatchingLedgeClient.Init(capi);
            HangingState.Reset(capi);
        }

        private void OnClientLeaveWorld()
        {
            if (capi == null) return;
            CatchingLedgeClient.Shutdown();
            HangingState.Reset(capi);
        }

        // Server handlers
        private static void OnAnimCmdServer(IServerPlayer fromPlayer, AnimCmd msg)
        {
            var p = fromPlayer?.Entity;
            var mgr = p?.AnimManager;
            if (mgr == null) return;

            // Start skips an animation that is already running, and stop acts only when it is
            // active, so repeated commands are harmless.
            if (msg.Start)
            {
                if (!mgr.IsAnimationActive(msg.Code))
                    mgr.StartAnimation(msg.Code);

                // Speed changes only when it is positive and the animation is found among the
                // active ones, so SendAnimStop's speed of 0 never resets it.
                if (msg.Speed > 0 && mgr.ActiveAnimationsByAnimCode.TryGetValue(msg.Code, out var meta))
                    meta.AnimationSpeed = msg.Speed;
            }
            else
            {
                if (mgr.IsAnimationActive(msg.Code))
                    mgr.StopAnimation(msg.Code);
            }
        }

        private static void OnPurgeLocomotionServer(IServerPlayer fromPlayer, PurgeLocomotion _)
        {
            var mgr = fromPlayer?.Entity?.AnimManager;
            if (mgr == null) return;
            string[] keep = { "walk", "sprint", "sneakwalk", "sneakidle", "idle", "idle1", "idle2", "idle3" };
            string[] locomotionLike = { "walk", "idle", "look", "sprint", "sneak", "fly", "creative" };

            // The keys are copied to a list first, so stopping animations inside the loop does not
            // alter the collection being enumerated.
            foreach (var kv in System.Linq.Enumerable.ToList(mgr.ActiveAnimationsByAnimCode.Keys))
            {
                var lower = kv.ToLowerInvariant();
                // A code is stopped when its lowercase form is in keep or contains a
                // locomotionLike fragment. For example, "LookAround" becomes "lookaround", which
                // contains "look", so it stops.
                bool kill =
                    System.Linq.Enumerable.Contains(keep, lower) ||
                    System.Linq.Enumerable.Any(locomotionLike, t => lower.Contains(t));

                if (kill) mgr.StopAnimation(kv);
            }
        }

        // Public send helpers (client → server)
        public static void SendAnimStart(string code, float speed = 1f)
        {
            // EntityId is always 0 because the server handler acts on the sender's entity, not on
            // this field.
            cch?.SendPacket(new AnimCmd { EntityId = 0, Code = code, Start = true, Speed = speed });
        }
        public static void SendAnimStop(string code)
        {
            cch?.SendPacket(new AnimCmd { EntityId = 0, Code = code, Start = false, Speed = 0f });
        }
        public static void SendPurgeLocomotion()
        {
            cch?.SendPacket(new PurgeLocomotion { EntityId = 0 });
        }

        public override void Dispose() { }

        /* ---- Client handler for server snapshot ---- */
        private static void OnCfgSyncClient(CfgSync cfg)
        {
            // The server's values replace every local Auth value at once.
            RequireEmptyHandsAuth = cfg.RequireEmptyHands;
            LeapSideSpeedAuth = cfg.LeapSideSpeed;
            LeapUpSpeedAuth = cfg.LeapUpSpeed;
            LateralSpeedAuth = cfg.LateralSpeed;
            GrabActionLockSecAuth = cfg.GrabActionLockSec;

            ConfigReady = true;
        }

        private static CfgSync BuildSnapshotServer()
        {
            // Reads the current static server config, so each joining player gets the values as
            // they stand at that moment.
            return new CfgSync
            {
                RequireEmptyHands = CatchingLedgeServerConfig.RequireEmptyHands,
                LeapSideSpeed = CatchingLedgeServerConfig.LeapSideSpeed,
                LeapUpSpeed = CatchingLedgeServerConfig.LeapUpSpeed,
                LateralSpeed = CatchingLedgeServerConfig.LateralSpeed,
                GrabActionLockSec = CatchingLedgeServerConfig.GrabActionLockSec
            };
        }
    }
}
