/*
 * Drives the player's ledge animations as a small state machine fed by flags from HangingState and
 * CatchingLedgeClient. Each UpdateFromStates call picks a target state from those flags. When the
 * state changes, it stops the old state's animation both locally and through
 * CatchingLedgeModSystem's send calls, then starts the new one. The current state and hanging
 * variant are static and shared by every entity passed in. Callers use ResetState after stopping
 * animations themselves, so that the next update starts from None.
 */
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace CatchingLedge
{
    internal static class AnimationHelper
    {
        /// <summary>
        /// None means no ledge animation is running. Each other value owns one animation code, or a
        /// family of codes for Hanging.
        /// </summary>
        private enum LedgeAnimState { None, Grabbing, Hanging, Climbing }

        /// <summary>
        /// Exact codes stopped by SuppressLocomotion before its broader substring pass.
        /// </summary>
        private static readonly string[] Locomotion =
        {
            "walk", "sprint", "sneakwalk", "sneakidle", "idle1"
        };

        /// <summary>
        /// The state applied by the last UpdateFromStates call, not the state the entity is in now.
        /// The transition switches below compare against it.
        /// </summary>
        private static LedgeAnimState current = LedgeAnimState.None;
        /// <summary>
        /// The hanging code last started. It is non-null only while current is Hanging, and is
        /// cleared on leaving Hanging or on ResetState.
        /// </summary>
        private static string currentHangingVariant = null;

        private const string AnimGrabbing = "grabbing";
        private const string AnimHanging = "hanging";
        private const string AnimClimbing = "climbing";
        private const string AnimHangingLeft = "hangingleft";
        private const string AnimHangingRight = "hangingright";
        private const string AnimHangingBackLeft = "hangingbackleft";
        private const string AnimHangingBackRight = "hangingbackright";

        public static void UpdateFromStates(Entity e)
        {
            if (e == null) return;
            IAnimationManager mgr = e.AnimManager;
            if (mgr == null) return;

            // Priority goes top to bottom. Being on the ground always wins, and climb input beats
            // hanging, which beats waiting. For example, hanging while pressing climb gives
            // Climbing, and a waiting player who lands gives None.
            LedgeAnimState next = e.OnGround ? LedgeAnimState.None
                : HangingState.IsClimbInput ? LedgeAnimState.Climbing
                : HangingState.IsActive ? LedgeAnimState.Hanging
                : CatchingLedgeClient.IsWaiting ? LedgeAnimState.Grabbing
                : LedgeAnimState.None;

            // The state is unchanged, so only the hanging variant may need swapping. Locomotion is
            // stripped again on every call while in any ledge state.
            if (next == current)
            {
                if (current == LedgeAnimState.Hanging)
                {
                    // Look direction outranks lateral input. Looking left while pressing
                    // hang-right still picks hangingbackleft. With no look or input, it falls back
                    // to the plain hanging code.
                    string desired = HangingState.IsLookingLeft ? AnimHangingBackLeft
                        : HangingState.IsLookingRight ? AnimHangingBackRight
                        : HangingState.IsHangLeftInput ? AnimHangingLeft
                        : HangingState.IsHangRightInput ? AnimHangingRight
                        : AnimHanging;
                    if (currentHangingVariant != desired)
                    {
                        // The remote stop covers only the recorded variant, and is skipped on the
                        // first pass when nothing is recorded.
                        if (currentHangingVariant != null) CatchingLedgeModSystem.SendAnimStop(currentHangingVariant);
                        CatchingLedgeModSystem.SendAnimStart(desired, 1f);
                        // Clears all five hanging codes locally, not just the recorded one, before
                        // the desired code starts.
                        StopHangingVariants(mgr);
                        // The back-facing variants stop every other active animation on the
                        // entity, not only the hanging ones.
                        if (desired == AnimHangingBackLeft || desired == AnimHangingBackRight)
                        {
                            foreach (string other in mgr.ActiveAnimationsByAnimCode.Keys.ToList())
                                if (other != desired) mgr.StopAnimation(other);
                        }
                        mgr.StartAnimation(desired);
                        currentHangingVariant = desired;
                        CatchingLedgeModSystem.SendPurgeLocomotion();
                    }
                }
                if (current != LedgeAnimState.None) SuppressLocomotion(e);
                return;
            }

            // Leaving a state: the remote stop is sent unconditionally, while the local stop is
            // guarded by IsAnimationActive. None needs no teardown.
            switch (current)
            {
                case LedgeAnimState.Grabbing:
                    CatchingLedgeModSystem.SendAnimStop(AnimGrabbing);
                    if (mgr.IsAnimationActive(AnimGrabbing)) mgr.StopAnimation(AnimGrabbing);
                    break;
                case LedgeAnimState.Hanging:
                    if (currentHangingVariant != null) CatchingLedgeModSystem.SendAnimStop(currentHangingVariant);
                    StopHangingVariants(mgr);
                    // Cleared so that a later return to Hanging always counts as a variant change.
                    currentHangingVariant = null;
                    break;
                case LedgeAnimState.Climbing:
                    CatchingLedgeModSystem.SendAnimStop(AnimClimbing);
                    if (mgr.IsAnimationActive(AnimClimbing)) mgr.StopAnimation(AnimClimbing);
                    break;
            }

            // Entering a state: locomotion is stripped locally and a purge is sent before the new
            // animation starts. Entering None starts nothing.
            switch (next)
            {
                case LedgeAnimState.Grabbing:
                    SuppressLocomotion(e);
                    CatchingLedgeModSystem.SendPurgeLocomotion();
                    CatchingLedgeModSystem.SendAnimStart(AnimGrabbing, 1f);
                    if (!mgr.IsAnimationActive(AnimGrabbing)) mgr.StartAnimation(AnimGrabbing);
                    break;

                case LedgeAnimState.Hanging:
                    SuppressLocomotion(e);
                    CatchingLedgeModSystem.SendPurgeLocomotion();
                    // Same priority as the variant choice above, so entering Hanging and swapping
                    // variants agree on the code.
                    string anim = HangingState.IsLookingLeft ? AnimHangingBackLeft
                        : HangingState.IsLookingRight ? AnimHangingBackRight
                        : HangingState.IsHangLeftInput ? AnimHangingLeft
                        : HangingState.IsHangRightInput ? AnimHangingRight
                        : AnimHanging;
                    CatchingLedgeModSystem.SendAnimStart(anim, 1f);
                    if (anim == AnimHangingBackLeft || anim == AnimHangingBackRight)
                    {
                        foreach (string other in mgr.ActiveAnimationsByAnimCode.Keys.ToList())
                            if (other != anim) mgr.StopAnimation(other);
                    }
                    // The guard avoids restarting an animation that is already playing, for
                    // example one left over from an earlier state.
                    if (!mgr.IsAnimationActive(anim)) mgr.StartAnimation(anim);
                    // Recorded so that later same-state calls can detect a variant switch.
                    currentHangingVariant = anim;
                    break;

                case LedgeAnimState.Climbing:
                    SuppressLocomotion(e);
                    CatchingLedgeModSystem.SendPurgeLocomotion();
                    CatchingLedgeModSystem.SendAnimStart(AnimClimbing, 1f);
                    if (!mgr.IsAnimationActive(AnimClimbing)) mgr.StartAnimation(AnimClimbing);
                    break;
            }

            // Committed only after both switches have run, so the exit switch above always sees
            // the previous state.
            current = next;
        }

        /// <summary>
        /// Stops every hanging code that is active locally, whichever one is recorded. It sends
        /// nothing to others.
        /// </summary>
        private static void StopHangingVariants(IAnimationManager mgr)
        {
            if (mgr.IsAnimationActive(AnimHanging)) mgr.StopAnimation(AnimHanging);
            if (mgr.IsAnimationActive(AnimHangingLeft)) mgr.StopAnimation(AnimHangingLeft);
            if (mgr.IsAnimationActive(AnimHangingRight)) mgr.StopAnimation(AnimHangingRight);
            if (mgr.IsAnimationActive(AnimHangingBackLeft)) mgr.StopAnimation(AnimHangingBackLeft);
            if (mgr.IsAnimationActive(AnimHangingBackRight)) mgr.StopAnimation(AnimHangingBackRight);
        }

        /// <summary>
        /// Forgets the state without stopping any animation. The next update therefore treats the
        /// entity as coming from None and skips the exit switch.
        /// </summary>
        public static void ResetState()
        {
            current = LedgeAnimState.None;
            currentHangingVariant = null;
        }

        /// <summary>
        /// Two passes: first the exact Locomotion codes, then any active code whose lowercase form
        /// contains one of the listed fragments.
        /// </summary>
        public static void SuppressLocomotion(Entity e)
        {
            IAnimationManager mgr = e?.AnimManager;
            if (mgr == null) return;

            foreach (string anim in Locomotion)
            {
                if (mgr.IsAnimationActive(anim)) mgr.StopAnimation(anim);
            }

            // StopAnimation can change ActiveAnimationsByAnimCode, so a copy is enumerated; the
            // hanging branches above copy the keys first for the same kind of loop.
            foreach (var kvp in mgr.ActiveAnimationsByAnimCode.ToList())
            {
                // Lowercased so that matching ignores case. For example, "Idle2" becomes "idle2",
                // which contains "idle" and is stopped even though it is not in Locomotion.
                string code = kvp.Key.ToLowerInvariant();
                if (code.Contains("walk") || code.Contains("idle") || code.Contains("look") || code.Contains("sprint") || code.Contains("sneak") || code.Contains("fly") || code.Contains("creative"))
                    mgr.StopAnimation(kvp.Key);
            }
        }
    }
}
