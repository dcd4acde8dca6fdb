/*
 * Runs the local player's crawl state. Entering swaps in the crawl collision dimension, adds a
 * clamped walkspeed reduction under its own stat source, sets a watched flag and plays the crawl
 * animation. Standing reverses these steps, but only when a full-height box fits. Toggle comes
 * from the keybind and EnterFromDive from Dive's landing; StateChanged fires with the new value
 * whenever isCrawling is set. Separately, it can swallow the next FloorSit or Sprint key-down by
 * wrapping the player's client and server OnAction delegates, chaining to the saved ones and
 * restoring them once nothing is pending.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using System;
using Vintagestory.API.Datastructures;

namespace CrawlAndDive
{
    // Owns walkspeed delta, animations, and public state.
    internal sealed class Crawl
    {
        private readonly ICoreClientAPI capi;
        private readonly Animations animations;

        /// <summary>
        /// Player entity type, looked up lazily; its collision box height is the target for the
        /// stand-up headroom check.
        /// </summary>
        private EntityProperties baseProps;
        private bool isCrawling;

        private const string SpeedStatKey = "walkspeed";
        /// <summary>
        /// Stat source name that identifies this mod's walkspeed delta, so the delta can be removed
        /// without touching other sources.
        /// </summary>
        private const string SpeedSource  = "cad_crawl";

        // one-shot keyblocks saved
        private bool swallowSitOnce;   // sit
        /// <summary>
        /// Each pending flag swallows one matching key-down and then clears itself.
        /// </summary>
        private bool swallowSprintOnce; // sprint

        // hook references
        private EntityAgent hookedAgent;
        /// <summary>
        /// Delegates that were on the player's Controls and ServerControls before hooking; they are
        /// put back on unhook or Dispose.
        /// </summary>
        private OnEntityAction prevClientOnAction;
        private OnEntityAction prevServerOnAction;
        private bool controlsHooked;

        public bool IsActive => isCrawling;
        public event Action<bool> StateChanged;

        public Crawl(ICoreClientAPI capi, Animations animations)
        {
            this.capi = capi;
            this.animations = animations;
        }

        // ---------------------------
        // Public API
        // ---------------------------
        public void Toggle()
        {
            if (isCrawling) Stand();
            else CrawlDown();
        }

        // Called by Dive on landing to re-enter crawl
        public void EnterFromDive()
        {
            // Does nothing when already crawling, so a landing while crawling keeps the existing
            // speed delta and animation.
            if (!isCrawling) CrawlDown();
        }

        // ---------------------------
        // Enter / Exit crawl
        // ---------------------------
        private void CrawlDown()
        {
            // Block while hanging or busy with another activity
            if (EnvironmentGuard.IsPlayerHanging(capi))
            {
                capi.TriggerIngameError(this, "cad_crawl_hanging", "you cannot crawl while hanging.");
                return;
            }

            var epl = capi.World?.Player?.Entity;
            if (epl is null) return;

            if (EnvironmentGuard.IsBlockedByActivity(capi, epl, out var errKey, out var errTxt))
            {
                capi.TriggerIngameError(this, errKey, errTxt);
                return;
            }

            // Cached only once a lookup returns non-null; while it is null, later calls try again.
            if (baseProps is null)
                baseProps = epl.World.GetEntityType(GlobalConstants.EntityPlayerTypeCode);

            PlayerDims.Activate(epl, (int)CrawlAndDiveMod.DimensionIDs.Crawl);

            var stats = epl.Stats;

            // Always remove previous delta from crawl so we don't stack
            stats.Remove(SpeedStatKey, SpeedSource);

            // Read after the removal, so cur is the blended walkspeed without any crawl delta.
            float cur = stats.GetBlended(SpeedStatKey);

            // Only apply delta if you actually have speed to slow
            if (cur > 0.05f)
            {
                float delta = Configs.CrawlSpeedDelta; // e.g. -0.6f
                // A non-finite config value is turned into no slowdown instead of reaching the
                // stat.
                if (float.IsNaN(delta) || float.IsInfinity(delta)) delta = 0f;

                // Clamp so final never drops below 0.05f
                const float MinSpeed = 0.05f;
                // Example: cur 1.0 with delta -0.6 gives 0.4, so the delta stays. Cur 0.5 would
                // give -0.1, so the delta becomes 0.05 - 0.5 = -0.45 and the final speed is 0.05.
                if (cur + delta < MinSpeed)
                    delta = MinSpeed - cur;

                // Additive "set", no multiplier dependency
                stats.Set(SpeedStatKey, SpeedSource, delta, true);
            }

            // Entity-level crawl flag; Stand removes it.
            epl.WatchedAttributes.SetBool("crawlanddive:crawling", true);
            animations.OnCrawlEnter(epl);
            isCrawling = true;
            StateChanged?.Invoke(true);
        }

        private void Stand()
        {
            var epl = capi.World?.Player?.Entity;
            // Without a player entity there is nothing to undo, so only the local state is
            // cleared.
            if (epl is null) { isCrawling = false; StateChanged?.Invoke(false); return; }

            if (baseProps is null)
                baseProps = epl.World.GetEntityType(GlobalConstants.EntityPlayerTypeCode);

            if (baseProps is null) { isCrawling = false; StateChanged?.Invoke(false); return; }

            // Block only if there isn’t enough headroom
            if (!EnvironmentGuard.CanStandUp(capi, epl, baseProps, baseProps.CollisionBoxSize.Y))
            {
                // Standing is refused here, and the player stays in crawl with speed, dimension
                // and animation unchanged.
                capi.TriggerIngameError(this, "cad_crawl_noheadroom", "You can't stand up here");
                return;
            }

            // Undoes, in the same pieces, what CrawlDown applied: dimension, speed source, flag
            // and animation.
            PlayerDims.Deactivate(epl, (int)CrawlAndDiveMod.DimensionIDs.Crawl);
            epl.Stats.Remove(SpeedStatKey, SpeedSource);
            epl.WatchedAttributes.RemoveAttribute("crawlanddive:crawling");
            animations.OnCrawlExit(epl);
            isCrawling = false;
            StateChanged?.Invoke(false);
        }

        // --- one-shot keyblock API ---
        public void SwallowNextSitOnce()
        {
            swallowSitOnce = true;
            EnsureControlsHooked();
        }

        public void SwallowNextSprintOnce()
        {
            swallowSprintOnce = true;
            EnsureControlsHooked();
        }
        
        /// <summary>
        /// Installs the wrappers at most once. If no player entity exists yet, the pending flag
        /// stays set and hooking is tried again only on the next Swallow call.
        /// </summary>
        private void EnsureControlsHooked()
        {
            if (controlsHooked) return;

            var epl = capi.World?.Player?.Entity;
            if (epl is null) return;

            // Save previous delegates (keep the game's behavior for everything else)
            prevClientOnAction = epl.Controls.OnAction;
            prevServerOnAction = epl.ServerControls.OnAction;

            // Both control sets get a wrapper that runs the same one-shot logic.
            epl.Controls.OnAction = new OnEntityAction(ClientOnAction);
            epl.ServerControls.OnAction = new OnEntityAction(ServerOnAction);

            hookedAgent = epl;
            controlsHooked = true;
        }

        private void ClientOnAction(EnumEntityAction action, bool on, ref EnumHandling handled)
        {
            // A swallowed key-down stops here: the saved handler never sees it, and unhooking
            // waits for the next action.
            if (ProcessOneShot(action, on, ref handled)) return;
            prevClientOnAction?.Invoke(action, on, ref handled);
            TryUnhookControls();
        }

        private void ServerOnAction(EnumEntityAction action, bool on, ref EnumHandling handled)
        {
            if (ProcessOneShot(action, on, ref handled)) return;
            prevServerOnAction?.Invoke(action, on, ref handled);
            TryUnhookControls();
        }

        /// <summary>
        /// Returns true only when it consumed the action. Example: with swallowSitOnce set, a
        /// FloorSit key-down sets handled to PreventSubsequent and clears the flag, while the later
        /// key-up (on false) passes through to the saved handler.
        /// </summary>
        private bool ProcessOneShot(EnumEntityAction action, bool on, ref EnumHandling handled)
        {
            // Don't swallow anything if we're already in crawl state
            if (isCrawling) return false;

            // Only swallow key-down (true)
            if (!on) return false;

            if (swallowSitOnce && action == EnumEntityAction.FloorSit)
            {
                swallowSitOnce = false;
                handled = EnumHandling.PreventSubsequent;
                return true;
            }

            if (swallowSprintOnce && action == EnumEntityAction.Sprint)
            {
                swallowSprintOnce = false;
                handled = EnumHandling.PreventSubsequent;
                return true;
            }

            return false;
        }

        private void TryUnhookControls()
        {
            // Restores the saved delegates only once crawl is off and no one-shot is still
            // pending.
            if (isCrawling) return;
            if (swallowSitOnce || swallowSprintOnce) return;

            if (controlsHooked && hookedAgent is not null)
            {
                if (prevClientOnAction is not null) hookedAgent.Controls.OnAction = prevClientOnAction;
                if (prevServerOnAction is not null) hookedAgent.ServerControls.OnAction = prevServerOnAction;

                prevClientOnAction = null;
                prevServerOnAction = null;
                hookedAgent = null;
                controlsHooked = false;
            }
        }

        /// <summary>
        /// Puts the saved control delegates back before leaving crawl, and clears the hook fields
        /// whether or not a hook was installed.
        /// </summary>
        public void Dispose()
        {
            // safety: restore hook if mod reloads/unloads mid-event
            if (controlsHooked && hookedAgent is not null)
            {
                if (prevClientOnAction is not null) hookedAgent.Controls.OnAction = prevClientOnAction;
                if (prevServerOnAction is not null) hookedAgent.ServerControls.OnAction = prevServerOnAction;
            }

            prevClientOnAction = null;
            prevServerOnAction = null;
            hookedAgent = null;
            controlsHooked = false;

            // Stand is the normal exit path, so its headroom check applies here as well.
            if (isCrawling) Stand();
        }
    }
}
