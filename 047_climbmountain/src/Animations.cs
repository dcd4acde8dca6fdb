/*
 * Plays climbing animations for the local player while MountainClimbing is active and mirrors them
 * to other clients. A listener runs every game tick. It compares the climb anchor with the
 * previous tick's anchor and picks one of five animation codes. Vertical motion wins over sideways
 * motion, and an anchor that has not moved gives idle. Starting or stopping a code on the local
 * entity also sends an AnimMsg; the server stamps it with the sender's entity id and broadcasts
 * it, and each client applies it to that entity. Shutdown clears all static state so both Init
 * methods can run again.
 */
using System;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;

namespace climbmountain
{
    /// <summary>
    /// Drives climb-local animations driven by the existing MountainClimbing controller.
    /// Assumes bidirectional network sync (client sends; server broadcasts).
    /// </summary>
    static class Animations
    {
        const string IdleCode = "mountainclimbingidle";
        const string DownCode = "mountainclimbingdown";
        const string UpCode = "mountainclimbingup";
        const string LeftCode = "mountainclimbingleft";
        const string RightCode = "mountainclimbingright";

        const string HangingAttrKey = "catchledge:hanging";

        /// <summary>
        /// Threshold below which an anchor delta counts as no movement, so tiny float jitter does
        /// not flip animations from tick to tick.
        /// </summary>
        const double Eps = 1e-5;

        static ICoreClientAPI capiRef;
        static IClientNetworkChannel cchan;
        static long tickId;
        static bool clientRegistered;

        /// <summary>
        /// SetLocalFlag sets these on every local start or stop, but the tick logic reads animation
        /// state from the AnimManager instead.
        /// </summary>
        static bool playingIdleLocal;
        static bool playingDownLocal;
        static bool playingUpLocal;
        static bool playingLeftLocal;
        static bool playingRightLocal;

        // --- anchor velocity state (client) ---
        static bool havePrevAnchor;
        /// <summary>
        /// Only meaningful while havePrevAnchor is true; every path that stops tracking clears that
        /// flag, so a stale anchor never produces a jump-sized delta on the next climb.
        /// </summary>
        static double px, py, pz; // previous tick's anchor

        static IServerNetworkChannel schan;

        public static void InitClient(ICoreClientAPI capi)
        {
            // Guards against registering the channel and listener twice; Shutdown resets the flag.
            if (clientRegistered) return;

            capiRef = capi;
            cchan = capi.Network.RegisterChannel("climbmountain:anim")
                .RegisterMessageType<AnimMsg>()
                .SetMessageHandler<AnimMsg>(OnServerAnimMsg);

            // With an interval of 0 the listener runs every game tick, so deltas are measured per
            // tick, not per fixed time span.
            tickId = capi.Event.RegisterGameTickListener((float dt) =>
            {
                IClientPlayer player = capi.World.Player;
                EntityPlayer entity = player?.Entity;

                // Hanging owns the local anim channel; don't fight catchledge.
                if (IsHanging(entity))
                {
                    // Stopping all five codes and forgetting the anchor means a climb that resumes
                    // after hanging starts again from a zero delta.
                    StopAllIfPlaying();
                    havePrevAnchor = false;
                    return;
                }

                if (!MountainClimbing.IsActive)
                {
                    // Controller inactive: ensure we are not stuck playing idle etc.
                    StopAllIfPlaying();
                    havePrevAnchor = false;
                    return;
                }

                double ax, ay, az;
                MountainClimbing.GetAnchor(out ax, out ay, out az);

                double dx = 0;
                double dy = 0;
                double dz = 0;

                // The first tick after entering a climb only records the anchor; the deltas stay
                // 0, so the choice below falls through to Idle.
                if (!havePrevAnchor)
                {
                    // First tick: initialize only, no movement this tick.
                    havePrevAnchor = true;
                    px = ax; py = ay; pz = az;
                }
                else
                {
                    dx = ax - px;
                    dy = ay - py;
                    dz = az - pz;
                    px = ax; py = ay; pz = az;
                }

                string overrideCode = null;

                // Vertical motion takes priority: dy = -0.02 picks Down even if the anchor also
                // moved sideways.
                if (dy < -Eps) overrideCode = DownCode;
                else if (dy > Eps) overrideCode = UpCode;
                else
                {
                    // Horizontal only: build right/forward from yaw.
                    if (entity != null)
                    {
                        // The horizontal facing nearest the yaw gives a unit axis (rx, rz) in
                        // which exactly one component is nonzero.
                        BlockFacing hf = BlockFacing.HorizontalFromYaw(entity.SidedPos.Yaw);
                        int rx = hf.Normali.X;
                        int rz = hf.Normali.Z;

                        // forward = rotate right 90°
                        int fx = rz;
                        // (fx, fz) is (rx, rz) turned 90 degrees. Example: a facing normal of (1,
                        // 0, 0) gives (fx, fz) = (0, -1); dz = 0.01 then gives dot = -0.01 and
                        // Right, and dz = -0.01 gives Left.
                        int fz = -rx;

                        double dot = dx * fx + dz * fz;
                        if (dot > Eps) overrideCode = LeftCode;
                        else if (dot < -Eps) overrideCode = RightCode;
                    }

                    // No facing/yaw info: still decide Idle vs no-anim by whether anchor moved horizontally.
                    // (Idle should NOT require facing.)
                    if (overrideCode == null)
                    {
                        // dy is already within Eps here, so in practice this tests horizontal
                        // motion. Motion mostly along the facing axis leaves dot near zero but
                        // still counts as moved, so it produces no code.
                        bool horizMoved = (Math.Abs(dx) > Eps || Math.Abs(dy) > Eps || Math.Abs(dz) > Eps);
                        if (!horizMoved) overrideCode = IdleCode;
                    }
                }

                // Reached when the anchor moves horizontally along the facing axis, or moves at
                // all with no entity. Only idle is stopped; a directional code that is already
                // playing keeps running.
                if (overrideCode == null)
                {
                    // Moving without a left/right direction → stop idle.
                    StopLocalIfActive(IdleCode);
                    return;
                }

                // Ensure exclusivity every tick: others are stopped on start.
                if (IsActiveOnLocal(overrideCode))
                {
                    StopAllExcept(overrideCode);
                    return;
                }

                // Stopping the others before starting keeps at most one of the five climb codes
                // active on the local entity.
                StopAllExcept(overrideCode);
                StartLocalAndSend(overrideCode);

            }, 0, 0);

            clientRegistered = true;
        }

        public static void InitServer(ICoreServerAPI sapi)
        {
            // Registers once; Shutdown sets schan to null, which allows registration again.
            if (schan != null) return;

            schan = sapi.Network.RegisterChannel("climbmountain:anim")
                .RegisterMessageType<AnimMsg>()
                .SetMessageHandler<AnimMsg>((IServerPlayer fromPlayer, AnimMsg msg) =>
                {
                    EntityPlayer ep = fromPlayer.Entity;
                    if (ep == null) return;

                    // The id the client supplied is overwritten with the sender's own entity id,
                    // so a broadcast can only animate the player who sent it.
                    msg.EntityId = (int)ep.EntityId;
                    if (string.IsNullOrEmpty(msg.Code)) return;

                    // No players are excluded, so the sender gets its own message back. The
                    // IsAnimationActive checks in StartOnEntity and StopOnEntity keep that echo
                    // from restarting the animation or stopping it again.
                    schan?.BroadcastPacket(msg);
                });
        }

        public static void Shutdown()
        {
            ICoreClientAPI capi = capiRef;
            if (capi != null && clientRegistered)
            {
                // Errors from unregistering are swallowed so the state reset below still runs.
                try { capi.Event.UnregisterGameTickListener(tickId); } catch { }
            }

            capiRef = null;
            cchan = null;
            schan = null;
            clientRegistered = false;

            playingIdleLocal = false;
            playingDownLocal = false;
            playingUpLocal = false;
            playingLeftLocal = false;
            playingRightLocal = false;

            havePrevAnchor = false;
            px = py = pz = 0;
        }

        [ProtoContract]
        sealed class AnimMsg
        {
            [ProtoMember(1)] public int EntityId;
            [ProtoMember(2)] public string Code = "";
            [ProtoMember(3)] public bool Start;
        }

        /// <summary>
        /// A missing entity, missing attributes or an absent key all count as not hanging.
        /// </summary>
        static bool IsHanging(Entity e)
        {
            if (e == null) return false;

            SyncedTreeAttribute w = e.WatchedAttributes;
            if (w == null) return false;

            return w.GetBool(HangingAttrKey, false);
        }

        /// <summary>
        /// Compares by entity id; returns false while there is no local player entity.
        /// </summary>
        static bool IsLocal(Entity e)
        {
            EntityPlayer local = capiRef?.World.Player?.Entity;
            return local != null && local.EntityId == e.EntityId;
        }

        static Entity LocalEntity()
        {
            return capiRef?.World.Player?.Entity;
        }

        /// <summary>
        /// Reads the live state from the AnimManager rather than the playing flags; returns false
        /// when there is no local entity or no manager.
        /// </summary>
        static bool IsActiveOnLocal(string code)
        {
            Entity local = LocalEntity();
            IAnimationManager am = local?.AnimManager;
            return am != null && am.IsAnimationActive(code);
        }

        /// <summary>
        /// Applies the animation locally before telling the server; with no local entity nothing is
        /// started or sent.
        /// </summary>
        static void StartLocalAndSend(string code)
        {
            Entity local = LocalEntity();
            if (local == null) return;

            StartOnEntity(local, code);
            SetLocalFlag(code, true);

            AnimMsg msg = new AnimMsg
            {
                EntityId = (int)local.EntityId,
                Code = code,
                Start = true
            };
            cchan?.SendPacket(msg);
        }

        static void StopLocalAndSend(string code)
        {
            Entity local = LocalEntity();
            if (local == null)
            {
                // Without a local entity only the flag is cleared, and no stop message goes out.
                SetLocalFlag(code, false);
                return;
            }

            StopOnEntity(local, code);
            SetLocalFlag(code, false);

            AnimMsg msg = new AnimMsg
            {
                EntityId = (int)local.EntityId,
                Code = code,
                Start = false
            };
            cchan?.SendPacket(msg);
        }

        /// <summary>
        /// Sends a stop only when the animation is actually active, so repeated calls every tick
        /// produce no traffic.
        /// </summary>
        static void StopLocalIfActive(string code)
        {
            if (IsActiveOnLocal(code))
            {
                StopLocalAndSend(code);
            }
        }

        static void StopAllIfPlaying()
        {
            StopLocalIfActive(IdleCode);
            StopLocalIfActive(DownCode);
            StopLocalIfActive(UpCode);
            StopLocalIfActive(LeftCode);
            StopLocalIfActive(RightCode);
        }

        static void StopAllExcept(string code)
        {
            if (code != IdleCode) StopLocalIfActive(IdleCode);
            if (code != DownCode) StopLocalIfActive(DownCode);
            if (code != UpCode) StopLocalIfActive(UpCode);
            if (code != LeftCode) StopLocalIfActive(LeftCode);
            if (code != RightCode) StopLocalIfActive(RightCode);
        }

        /// <summary>
        /// Runs for every broadcast, including ones about the local player; ids the client world
        /// cannot resolve are ignored.
        /// </summary>
        static void OnServerAnimMsg(AnimMsg msg)
        {
            ICoreClientAPI c = capiRef;
            Entity entity = c?.World.GetEntityById(msg.EntityId);
            if (entity == null) return;

            if (msg.Start) StartOnEntity(entity, msg.Code);
            else StopOnEntity(entity, msg.Code);
        }

        /// <summary>
        /// Calling this again has no extra effect because an active code is not restarted. The
        /// local flag is updated only when the entity is the local player's.
        /// </summary>
        static void StartOnEntity(Entity e, string code)
        {
            IAnimationManager am = e.AnimManager;
            if (am == null) return;

            if (!am.IsAnimationActive(code))
            {
                am.StartAnimation(code);
            }

            if (IsLocal(e)) SetLocalFlag(code, true);
        }

        static void StopOnEntity(Entity e, string code)
        {
            IAnimationManager am = e.AnimManager;
            if (am == null) return;

            if (am.IsAnimationActive(code))
            {
                am.StopAnimation(code);
            }

            if (IsLocal(e)) SetLocalFlag(code, false);
        }

        /// <summary>
        /// Codes other than the five climb codes change no flag.
        /// </summary>
        static void SetLocalFlag(string code, bool value)
        {
            if (code == IdleCode) playingIdleLocal = value;
            else if (code == DownCode) playingDownLocal = value;
            else if (code == UpCode) playingUpLocal = value;
            else if (code == LeftCode) playingLeftLocal = value;
            else if (code == RightCode) playingRightLocal = value;
        }
    }
}
