/*
 * Runs the client side of catching a ledge. A hotkey, R by default, starts a grab attempt. If a
 * detected ledge top lies within 0.3 blocks of eye height and the eye is already level with or
 * above it, hanging starts at once. Otherwise a per-frame wait listener keeps scanning until the
 * eye reaches a ledge, the player lands, or crawling starts. A single static instance owns this
 * wait listener and a hold monitor. The hold monitor ends hanging or waiting when the key is
 * released in hold mode. In toggle mode, a second key press does that instead.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace CatchingLedge
{
    internal sealed class CatchingLedgeClient
    {
        /// <summary>
        /// The single live instance. The static members read it through null checks, so they do
        /// nothing before Init or after Shutdown.
        /// </summary>
        private static CatchingLedgeClient instance;
        private readonly ICoreClientAPI capi;

        /// <summary>
        /// Eye height added to the entity's Y. For example, Y 10.0 gives an eye height of 11.62.
        /// </summary>
        private const double HeadLevel = 1.62;

        /// <summary>
        /// True from BeginWait until CancelWait. IsWaiting exposes it to AnimationHelper, which
        /// picks the Grabbing state from it.
        /// </summary>
        private bool waitActive;
        private long waitListenerId;
        /// <summary>
        /// Last ledge top chosen as the latch target. It holds a value only after a target has been
        /// found.
        /// </summary>
        private double waitLedgeTopY;
        private IPlayer waitPlayer;

        public static bool IsWaiting => instance?.waitActive ?? false;

        /// <summary>
        /// Creates the instance only once, so the hotkey is registered once until Shutdown clears
        /// it.
        /// </summary>
        public static void Init(ICoreClientAPI api)
        {
            if (instance == null) instance = new CatchingLedgeClient(api);
        }

        public static void BeginWaitForHeadLevel(
            ICoreClientAPI api,
            IPlayer player,
            double? targetTopY = null)
        {
            // Does nothing until the mod reports its config as ready.
            if (!CatchingLedgeModSystem.ConfigReady) return;
            Init(api);
            instance.BeginWait(player, targetTopY);
        }

        public static void Cancel(ICoreClientAPI api)
        {
            instance?.CancelWait();
        }

        public CatchingLedgeClient(ICoreClientAPI api)
        {
            capi = api;

            // Registers the catch hotkey and routes presses to OnCatchLedgeKey, which returns true
            // on every path.
            capi.Input.RegisterHotKey(
                "catchledge",
                "Catch Ledge",
                GlKeys.R,
                HotkeyType.HelpAndOverlays,
                false,
                false,
                false);

            capi.Input.SetHotKeyHandler(
                "catchledge",
                OnCatchLedgeKey);
        }

        /// <summary>
        /// Falls back to the active hotbar slot when the entity has no right-hand slot. A skill
        /// slot in the right hand counts as free. When RequireEmptyHandsAuth is false, the method
        /// returns true whatever the hands hold.
        /// </summary>
        private static bool HandsFree(IPlayer p)
        {
            EntityPlayer ep = p.Entity;
            ItemSlot r = ep?.RightHandItemSlot;
            if (r == null) {
                r = p.InventoryManager?.ActiveHotbarSlot;
            }
            ItemSlot l = ep?.LeftHandItemSlot;
            bool rClear = r == null || r.Empty || r.Itemstack == null
                || r is ItemSlotSkill;
            bool lClear = l == null || l.Empty || l.Itemstack == null;
            return !CatchingLedgeModSystem.RequireEmptyHandsAuth || (rClear && lClear);
        }

        private bool OnCatchLedgeKey(KeyCombination comb)
        {
            IClientPlayer p = capi.World.Player;
            if (p == null || !CatchingLedgeModSystem.ConfigReady) return true;

            // A crawling flag in the watched attributes blocks catching and shows an in-game
            // error.
            if (p.Entity?.WatchedAttributes?.GetBool("crawlanddive:crawling") == true)
            {
                capi.TriggerIngameError(p, "catchledge-crawl-block",
                    "can't catch while crawling");
                return true;
            }

            // Toggle mode: a second press releases a hang or cancels a wait. In hold mode this is
            // skipped, because release is handled by the hold monitor.
            if (!CatchingLedgeConfig.HoldToCatch)
            {
                if (HangingState.IsActive)
                {
                    HangingState.Stop(capi);
                    AnimationHelper.ResetState();
                    return true;
                }

                if (waitActive)
                {
                    CancelWait();
                    AnimationHelper.ResetState();
                    return true;
                }
            }

            // A player on the ground cannot start a catch.
            if (p.Entity.OnGround) { return true; }

            if (!HandsFree(p))
            {
                capi.TriggerIngameError(p, "hands-occupied",
                    "free both hands to grab");
                return true;
            }

            double? latchTarget = null;
            List<LedgeHit> hits = LedgeDetector.Detect(capi, p);
            if (hits.Count > 0)
            {
                // Only ledge tops within 0.3 of the eye count, and the closest wins. Example: the
                // eye is at 11.62 with tops at 11.5 and 11.9. The top at 11.9 is 0.28 away and
                // 11.5 is 0.12 away, so 11.5 becomes the target.
                double eyeY = p.Entity.Pos.Y + HeadLevel;
                double bestDist = double.MaxValue;
                for (int i = 0; i < hits.Count; i++)
                {
                    double topY = hits[i].TopY;
                    if (topY > eyeY + 0.3) continue;
                    if (topY < eyeY - 0.3) continue;
                    double dist = Math.Abs(eyeY - topY);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        latchTarget = topY;
                    }
                }

                if (latchTarget.HasValue)
                {
                    double curEyeY = p.Entity.Pos.Y + HeadLevel;
                    // With the eye at 11.62 and a target of 11.5, the eye is already above the
                    // target, so hanging starts at once. A target above the eye falls through to
                    // waiting.
                    if (curEyeY >= latchTarget.Value)
                    {
                        HangingState.Start(capi, p);
                        if (CatchingLedgeConfig.HoldToCatch)
                        {
                            StartHoldMonitor();
                        }
                        return true;
                    }
                }

                // Reached when no hit lies inside the window (target null) or when the eye is
                // still below the target.
                BeginWait(p, latchTarget);
                if (CatchingLedgeConfig.HoldToCatch)
                {
                    StartHoldMonitor();
                }
                return true;
            }

            // With no hits at all, waiting still starts, so a ledge can be caught later while the
            // player is airborne.
            BeginWait(p, latchTarget);
            if (CatchingLedgeConfig.HoldToCatch)
            {
                StartHoldMonitor();
            }
            return true;
        }

        /// <summary>
        /// Ignored while crawling or already waiting. It marks the player as grabbing and registers
        /// a tick listener with interval 0, which runs every frame until CancelWait unregisters it.
        /// </summary>
        private void BeginWait(IPlayer player, double? targetTopY)
        {
            if (player?.Entity?.WatchedAttributes?.GetBool("crawlanddive:crawling") == true) return;
            if (waitActive) return;
            waitActive = true;
            waitPlayer = player;
            if (targetTopY.HasValue) waitLedgeTopY = targetTopY.Value;
            player?.Entity?.WatchedAttributes?.SetBool("catchledge:grabbing", true);
            if (targetTopY.HasValue) waitLedgeTopY = targetTopY.Value;
            waitListenerId = capi.Event.RegisterGameTickListener((float dt) =>
            {
                EntityPlayer ep = player.Entity;
                if (ep == null) { CancelWait(); return; }
                if (ep.WatchedAttributes.GetBool("crawlanddive:crawling")) { CancelWait(); return; }
                // Each frame, the animation state is re-evaluated first, then walking and idle
                // animations are stripped.
                AnimationHelper.UpdateFromStates(ep);
                AnimationHelper.SuppressLocomotion(ep);

                // Landing ends the wait without hanging.
                if (ep.OnGround)
                {
                    CancelWait();
                    return;
                }

                // Rescans every frame with the same 0.3 window, so the target follows the player's
                // movement.
                List<LedgeHit> hits = LedgeDetector.Detect(capi, player);
                if (hits.Count == 0) return;

                double eyeY = ep.Pos.Y + HeadLevel;
                double? best = null;
                double bestDist = double.MaxValue;
                for (int i = 0; i < hits.Count; i++)
                {
                    double topY = hits[i].TopY;
                    if (topY > eyeY + 0.3) continue;
                    if (topY < eyeY - 0.3) continue;
                    double dist = Math.Abs(eyeY - topY);
                    if (!best.HasValue || dist < bestDist)
                    {
                        bestDist = dist;
                        best = topY;
                    }
                }

                // No ledge in the window this frame, so waiting continues.
                if (!best.HasValue) return;
                waitLedgeTopY = best.Value;

                if (eyeY >= waitLedgeTopY)
                {
                    // Occupied hands keep the wait running and repeat the error on each frame
                    // until the hands are freed or the wait ends.
                    if (!HandsFree(player))
                    {
                        capi.TriggerIngameError(player, "hands-occupied",
                            "free both hands to grab");
                        return;
                    }
                    // Cancelled before hanging starts, because CancelWait also resets the
                    // animation state and stops the hold monitor. In hold mode the monitor is
                    // started again afterwards.
                    CancelWait();
                    HangingState.Start(capi, player);
                    if (CatchingLedgeConfig.HoldToCatch)
                    {
                        StartHoldMonitor();
                    }
                }
            }, 0);
        }

        private void CancelWait()
        {
            // When no wait is running, only the hold monitor is stopped.
            if (!waitActive) { StopHoldMonitor(); return; }
            IAnimationManager mgr = waitPlayer?.Entity?.AnimManager;
            if (mgr != null)
            {
                // Every ledge animation is stopped, locally and remotely, whatever the state was,
                // before the grabbing flag is cleared.
                mgr.StopAnimation("climbing");
                mgr.StopAnimation("grabbing");
                mgr.StopAnimation("hanging");
                mgr.StopAnimation("hangingleft");
                mgr.StopAnimation("hangingright");
                mgr.StopAnimation("hangingbackleft");
                mgr.StopAnimation("hangingbackright");
            }
            CatchingLedgeModSystem.SendAnimStop("climbing");
            CatchingLedgeModSystem.SendAnimStop("grabbing");
            CatchingLedgeModSystem.SendAnimStop("hanging");
            CatchingLedgeModSystem.SendAnimStop("hangingleft");
            CatchingLedgeModSystem.SendAnimStop("hangingright");
            CatchingLedgeModSystem.SendAnimStop("hangingbackleft");
            CatchingLedgeModSystem.SendAnimStop("hangingbackright");
            AnimationHelper.ResetState();
            IPlayer wp = waitPlayer;
            if (wp != null) {
                Entity e = wp.Entity;
                if (e != null) {
                    SyncedTreeAttribute watched = e.WatchedAttributes;
                    if (watched != null) {
                        watched.SetBool("catchledge:grabbing", false);
                    }
                }
            }
            waitActive = false;
            waitPlayer = null;
            // The flags are cleared before the listener is removed, so IsWaiting reads false from
            // this point on.
            capi.Event.UnregisterGameTickListener(waitListenerId);
            StopHoldMonitor();
        }

        /// <summary>
        /// Returns false when the hotkey is missing or unmapped, so hold mode treats that the same
        /// as a released key.
        /// </summary>
        private bool IsCatchHeld()
        {
            if (!capi.Input.HotKeys.TryGetValue("catchledge", out HotKey hk) || hk == null) return false;
            if (hk.CurrentMapping == null) return false;
            return capi.Input.IsHotKeyPressed(hk);
        }

        private bool holdMonitorActive;
        private long holdMonitorId;

        /// <summary>
        /// Per-frame check while in hold mode. On release it stops hanging and cancels any wait,
        /// which also stops this monitor. If there is no wait, it stops the monitor directly.
        /// </summary>
        private void StartHoldMonitor()
        {
            if (holdMonitorActive) return;
            holdMonitorActive = true;
            holdMonitorId = capi.Event.RegisterGameTickListener((float dt) =>
            {
                if (!IsCatchHeld())
                {
                    if (HangingState.IsActive)
                    {
                        HangingState.Stop(capi);
                        AnimationHelper.ResetState();
                    }
                    if (waitActive)
                    {
                        CancelWait();
                        return;
                    }
                    StopHoldMonitor();
                }
            }, 0);
        }

        private void StopHoldMonitor()
        {
            if (!holdMonitorActive) return;
            capi.Event.UnregisterGameTickListener(holdMonitorId);
            holdMonitorActive = false;
        }

        /// <summary>
        /// Cancels any wait and drops the instance. A later Init builds a fresh instance and
        /// registers the hotkey again.
        /// </summary>
        public static void Shutdown()
        {
            CatchingLedgeClient ins = instance;
            if (ins == null) return;
            ins.CancelWait();
            instance = null;
        }
    }
}
