/*
 * Starts and stops mountain climbing from the jump and sneak keys. Init creates a single instance
 * that registers one client tick listener, and Shutdown unregisters it and clears the instance so
 * Init can run again. While not climbing, jump must be held for at least HoldMs before each
 * further held tick asks MountainDetector.Check3x3Stone whether to call MountainClimbing.Start;
 * releasing jump clears the window. While climbing, a fresh sneak press calls
 * MountainClimbing.Stop. Key codes are resolved once at construction.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace climbmountain
{
    internal sealed class ClimbMountainInput
    {
        private readonly ICoreClientAPI capi;
        /// <summary>
        /// Listener id returned by RegisterGameTickListener; Shutdown needs it to unregister.
        /// </summary>
        private long tickId;

        /// <summary>
        /// Hold window in world milliseconds: jump first seen down at 1000 arms at 1400.
        /// </summary>
        private const int HoldMs = 400;
        /// <summary>
        /// -1 means no hold in progress; otherwise the ElapsedMilliseconds when jump was first seen
        /// down.
        /// </summary>
        private long holdStartMs = -1;
        private bool holdArmed = false;

        private bool jumpWasDown = false;
        /// <summary>
        /// Previous tick's sneak state, so holding sneak stops climbing only once per press.
        /// </summary>
        private bool sneakWasDown = false;

        public static void Init(ICoreClientAPI api)
        {
            // A repeat Init returns here and never registers a second listener.
            if (instance != null) return;
            instance = new ClimbMountainInput(api);
        }

        public static void Shutdown()
        {
            var c = instance;
            if (c == null) return;
            // Unregister errors are swallowed so the instance is still cleared.
            try { c.capi.Event.UnregisterGameTickListener(c.tickId); } catch { }
            instance = null;
        }

        private static ClimbMountainInput instance;

        private string codeJump = string.Empty;
        private string codeSneak = string.Empty;

        private ClimbMountainInput(ICoreClientAPI capi)
        {
            this.capi = capi;
            // Codes must be set before the listener below starts reading them.
            ResolveInputBindings(capi);

            tickId = capi.Event.RegisterGameTickListener(dt =>
            {
                var player = capi.World.Player;
                // With no player yet, the tick is skipped and the edge states stay as they were.
                if (player == null) return;

                bool jumpDown = IsPressed(capi, codeJump);
                bool sneakDown = IsPressed(capi, codeSneak);

                // STOP: sneak rising edge while climbing
                if (MountainClimbing.IsActive)
                {
                    // Only a sneak that was up last tick counts; the hold state is cleared as
                    // well, so the next start needs a full new hold.
                    if (sneakDown && !sneakWasDown) { MountainClimbing.Stop(capi); holdStartMs = -1; holdArmed = false; }
                }
                else
                {
                    // not active: require held jump and a matching stone wall
                    long now = capi.World.ElapsedMilliseconds;

                    if (jumpDown)
                    {
                        // The first held tick records the hold start.
                        if (holdStartMs < 0) holdStartMs = now;

                        // armed once held long enough
                        if (!holdArmed && (now - holdStartMs) >= HoldMs) holdArmed = true;

                        // while held and armed, poll detector; start ASAP so feet don’t get hit by released jumpflag
                        if (holdArmed && MountainDetector.Check3x3Stone(capi, player))
                        {
                            MountainClimbing.Start(capi, player);
                            // Cleared so that after a later Stop, a new climb again needs jump
                            // held for HoldMs.
                            holdStartMs = -1; holdArmed = false; // clear
                        }
                    }
                    else
                    {
                        // released: clear hold window
                        holdStartMs = -1; holdArmed = false;
                    }
                }

                // Stored last so the next tick compares against this tick's keys.
                jumpWasDown = jumpDown;
                sneakWasDown = sneakDown;

            }, 0, 0);
        }

        /// <summary>
        /// False for an empty or unknown code, a null hotkey or one with no current mapping;
        /// otherwise asks IsHotKeyPressed.
        /// </summary>
        private static bool IsPressed(ICoreClientAPI capi, string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            return capi.Input.HotKeys.TryGetValue(code, out var hk)
                && hk != null
                && hk.CurrentMapping != null
                && capi.Input.IsHotKeyPressed(hk);
        }

        /// <summary>
        /// Exact codes are tried first, with "crouch" as a second choice for sneak, then Fuzzy; if
        /// both fail the code stays empty and never reads as pressed.
        /// </summary>
        private void ResolveInputBindings(ICoreClientAPI capi)
        {
            codeJump = FirstExistingHotkey(capi, "jump");
            codeSneak = FirstExistingHotkey(capi, "sneak", "crouch");

            if (string.IsNullOrEmpty(codeJump)) codeJump = Fuzzy(capi, "jump");
            if (string.IsNullOrEmpty(codeSneak)) codeSneak = Fuzzy(capi, "sneak");
        }

        /// <summary>
        /// Returns the first candidate present in HotKeys, in argument order, or an empty string.
        /// </summary>
        private static string FirstExistingHotkey(ICoreClientAPI capi, params string[] candidates)
        {
            foreach (var c in candidates)
                if (capi.Input.HotKeys.TryGetValue(c, out var hk) && hk != null) return c;
            return string.Empty;
        }

        /// <summary>
        /// Case-insensitive substring match on the hotkey code, then on its display name, limited
        /// to character and movement control hotkeys; the first match in dictionary enumeration
        /// order wins.
        /// </summary>
        private static string Fuzzy(ICoreClientAPI capi, string contains)
        {
            contains = contains.ToLowerInvariant();
            foreach (var kv in capi.Input.HotKeys)
            {
                var hk = kv.Value;
                if (hk == null) continue;

                if (hk.KeyCombinationType != HotkeyType.CharacterControls &&
                    hk.KeyCombinationType != HotkeyType.MovementControls) continue;

                if (kv.Key.ToLowerInvariant().Contains(contains)) return kv.Key;
                if (hk.Name != null && hk.Name.ToLowerInvariant().Contains(contains)) return kv.Key;
            }
            return string.Empty;
        }
    }
}
