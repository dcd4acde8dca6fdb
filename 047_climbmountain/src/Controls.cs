/*
 * Turns movement keys into motion of the climbing anchor while MountainClimbing is active, and
 * measures falling speed while it is not. Init creates one instance that registers one tick
 * listener. When not climbing, the listener samples the player's Y and passes any positive fall
 * speed to MountainClimbing.ReportLastDownSpeed. When climbing, a fresh jump press with no
 * direction key pushes the player up, notifies the server and stops climbing. Otherwise left/right
 * and forward/back build a candidate anchor, which is passed to SetAnchor only if the feet and
 * head cells there have no collision. While MountainClimbing.IsSliding, only the jump edge state
 * is updated.
 */
using System;
using System.Diagnostics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace climbmountain
{
    internal sealed class Controls
    {
        private readonly ICoreClientAPI capi;
        private static Controls instance;
        /// <summary>
        /// Times how long backward has been held for the descent ramp; it measures real time rather
        /// than game time, and being static it is also reset in Shutdown.
        /// </summary>
        private static readonly Stopwatch DownWatch = new Stopwatch();

        private long tickId;
        private string codeLeft = string.Empty;
        private string codeRight = string.Empty;
        private string codeForward = string.Empty;
        private string codeBackward = string.Empty;
        private string codeJump = string.Empty;

        /// <summary>
        /// Vertical motion written to both Pos and ServerPos when a climbing jump fires.
        /// </summary>
        private const double JumpUpImpulse = 0.18;

        /// <summary>
        /// lastJumpMs starts at 0, so the first jump is allowed once ElapsedMilliseconds reaches
        /// 2500.
        /// </summary>
        private const int JumpCooldownMs = 2500;
        private long lastJumpMs = 0;

        /// <summary>
        /// After each switch into climbing, jumps are refused for this long; wasActive detects the
        /// switch.
        /// </summary>
        private const int JumpAfterStartBlockMs = 1000;
        private long blockJumpUntilMs = 0;
        private bool wasActive = false;

        // “DOWN” ramps toward 8x with a 1 second time constant.
        private const double DownMinFactor = 1.0;  // min multiplier (no extra at start)
        private const double DownMaxFactor = 8.0;  // max multiplier
        private const double DownTauSeconds = 1.0;  // time constant
        private bool downTiming = false;

        private bool jumpWasDown = false;
        /// <summary>
        /// Last sampled player Y and time for passive fall speed; havePrevY false means the next
        /// sample only seeds them.
        /// </summary>
        private double prevY;
        private long prevMs;
        private bool havePrevY;

        /// <summary>
        /// Per-tick anchor step in blocks, read from the synced config on every access.
        /// </summary>
        private static double SlideStep => ClimbMountainConfigSync.ClimbSpeedPerTick;

        public static void Init(ICoreClientAPI api)
        {
            if (instance != null) return;
            instance = new Controls(api);
        }

        public static void Shutdown()
        {
            var c = instance;
            if (c == null) return;
            try { c.capi.Event.UnregisterGameTickListener(c.tickId); } catch { }
            instance = null;
            DownWatch.Reset();
        }

        private Controls(ICoreClientAPI capi)
        {
            this.capi = capi;
            // Codes must be resolved before the listener below reads them.
            ResolveMovementHotkeys(capi);

            tickId = capi.Event.RegisterGameTickListener(dt =>
            {
                // --- passive downward speed tracking when NOT climbing ---
                if (!MountainClimbing.IsActive)
                {
                    var pl2 = capi.World.Player;
                    var ent2 = pl2?.Entity;
                    long now2 = capi.World.ElapsedMilliseconds;

                    if (ent2 != null)
                    {
                        double y2 = ent2.Pos.Y;

                        if (havePrevY)
                        {
                            // A zero interval is skipped to avoid dividing by zero; Y going from
                            // 100.0 to 99.7 over 50 ms gives 6 blocks per second.
                            double dts2 = (now2 - prevMs) / 1000.0;
                            if (dts2 > 0)
                            {
                                double speed2 = (prevY - y2) / dts2; // positive = falling
                                // Rising or level movement is not reported.
                                if (speed2 > 0)
                                {
                                    MountainClimbing.ReportLastDownSpeed(speed2, now2);
                                }
                            }
                        }
                        prevY = y2;
                        prevMs = now2;
                        havePrevY = true;
                    }

                    // Leaving climbing cancels the descent ramp and the jump edge, and re-arms the
                    // start-of-climb jump block.
                    if (downTiming) { DownWatch.Reset(); downTiming = false; } // reset “down ramp”
                    jumpWasDown = false;  // avoids “phantom first jump” after pause
                    wasActive = false;

                    // do not return; passive tracking above does not depend on anchor
                }
                else
                {
                    // --- Active climbing block ---
                    long nowC = capi.World.ElapsedMilliseconds;
                    // Cleared so that after climbing ends, the first passive sample only seeds
                    // prevY instead of measuring across the whole climb.
                    havePrevY = false;
                    if (!wasActive) { blockJumpUntilMs = nowC + JumpAfterStartBlockMs; wasActive = true; }

                    var playerC = capi.World.Player;
                    var entP = playerC?.Entity;
                    if (entP == null) return;

                    bool left = IsPressed(capi, codeLeft);
                    bool right = IsPressed(capi, codeRight);
                    bool fwd = IsPressed(capi, codeForward);
                    bool back = IsPressed(capi, codeBackward);
                    bool jump = IsPressed(capi, codeJump);

                    // While sliding, only the jump state is tracked so a press held through the
                    // slide is not seen as fresh afterwards; no anchor movement happens.
                    if (MountainClimbing.IsSliding)
                    {
                        jumpWasDown = jump;
                        return;
                    }
                    else
                    {
                        // --- edge-detected jump ---
                        if (jump && !jumpWasDown)
                        {
                            // A jump with any direction key held does nothing here and the tick
                            // goes on to movement.
                            bool noDir = !(left || right || fwd || back);
                            if (noDir)
                            {
                                // Without stamina the press is consumed, so a held key does not
                                // retry on every tick.
                                if (!VigorReflection.HasClientStaminaForJump(capi))
                                {
                                    jumpWasDown = true;
                                    return;
                                }
                                long now = capi.World.ElapsedMilliseconds;
                                // Inside the start block or the cooldown, the press falls through
                                // to movement; jumpWasDown is then set below, so a held key never
                                // fires later.
                                if (now < blockJumpUntilMs) { /* still block */ }
                                else if ((now - lastJumpMs) >= JumpCooldownMs)
                                {
                                    // Horizontal motion is zeroed on both the local and server
                                    // positions so the jump goes straight up.
                                    entP.Pos.Motion.X = 0.0;
                                    entP.Pos.Motion.Z = 0.0;
                                    entP.Pos.Motion.Y = JumpUpImpulse;
                                    entP.ServerPos.Motion.X = 0.0;
                                    entP.ServerPos.Motion.Z = 0.0;
                                    entP.ServerPos.Motion.Y = JumpUpImpulse;
                            ClimbMountainNetworking.SendJump(capi);
                            // pause immediately after the jump impulse
                            lastJumpMs = now;
                            // Stopping makes the next tick take the passive branch, which also
                            // resets wasActive.
                            MountainClimbing.Stop(capi);

                    jumpWasDown = true; // swallow this same press; one jump per press
                    return;        // skip movement on this tick
                                }
                            }
                        }
                    }
                    // update edge-detector state after handling jump
                    jumpWasDown = jump;

                    // Facing is snapped to a horizontal face; (rx, rz) = (fz, -fx) is
                    // perpendicular to it, so a normal of (1, 0, 0) gives (0, -1).
                    var dir = BlockFacing.HorizontalFromYaw(entP.SidedPos.Yaw);
                    int fx = dir.Normali.X;
                    int fz = dir.Normali.Z;
                    int rx = fz;
                    int rz = -fx;

                    MountainClimbing.GetAnchor(out double ax, out double ay, out double az);
                    // Candidate position starts at the anchor and is compared with it before any
                    // write.
                    double ox = ax, oy = ay, oz = az;

                    // LEFT/RIGHT
                    if (left ^ right)
                    {
                        // Left moves along +(rx, rz) and right along the opposite; the move
                        // happens only if the feet and head cells 0.5 blocks to that side at
                        // anchor height lack collision boxes.
                        double sign = left ? +1.0 : -1.0;
                        double sx = ax + 0.5 * rx * sign;
                        double sz = az + 0.5 * rz * sign;
                        int colY = (int)Math.Floor(ay);
                        int cx = (int)Math.Floor(sx);
                        int cz = (int)Math.Floor(sz);

                        var ba = capi.World.BlockAccessor;
                        Block feetNow = ba.GetBlock(new BlockPos(cx, colY, cz));
                        Block headNow = ba.GetBlock(new BlockPos(cx, colY + 1, cz));
                        bool airSide =
                            (feetNow == null || feetNow.Id == 0 || feetNow.CollisionBoxes == null || feetNow.CollisionBoxes.Length == 0) &&
                            (headNow == null || headNow.Id == 0 || headNow.CollisionBoxes == null || headNow.CollisionBoxes.Length == 0);

                        if (airSide)
                        {
                            double step = SlideStep * sign;
                            ox += rx * step;
                            oz += rz * step;
                        }
                    }

                    // UP/DOWN
                    if (fwd ^ back)
                    {
                        // Forward climbs by one SlideStep unless a solid cell sits above; backward
                        // descends on the ramp.
                        if (fwd)
                        {
                            // Pressing forward cancels the ramp, so the next descent starts again
                            // at 1x.
                            if (downTiming) { DownWatch.Reset(); downTiming = false; }
                            if (!IsBlockedAbove(capi, ox, oy, oz, rx, rz))
                                oy += SlideStep;
                        }
                        else
                        {
                            if (!downTiming) { DownWatch.Restart(); downTiming = true; }
                            double elapsedS = DownWatch.Elapsed.TotalSeconds;
                            // factor = 1 + 7 * (1 - e^(-t / 1 s)): 1.0 at t = 0, about 5.42 at 1 s
                            // and about 7.65 at 3 s.
                            double factor = DownMinFactor +
                                            (DownMaxFactor - DownMinFactor) *
                                            (1.0 - Math.Exp(-elapsedS / DownTauSeconds));
                            // Clamps keep the factor within 1..8.
                            if (factor < DownMinFactor) factor = DownMinFactor;
                            if (factor > DownMaxFactor) factor = DownMaxFactor;
                            oy -= SlideStep * factor;
                        }
                    }
                    else
                    {
                        // With neither key or both keys held, the ramp resets.
                        if (downTiming) { DownWatch.Reset(); downTiming = false; }
                    }

                    // An unchanged position skips the block lookups and SetAnchor.
                    if (ox == ax && oy == ay && oz == az) return;
                    // The combined candidate is rejected as a whole, so a side and vertical move
                    // in the same tick fails together if the target cell is blocked.
                    if (!IsSpaceFree(capi, ox, oy, oz)) return;
                    MountainClimbing.SetAnchor(ox, oy, oz);
                }
            }, 0, 0);
        }


        private static string FirstExistingHotkey(ICoreClientAPI capi, params string[] candidates)
        {
            foreach (var c in candidates)
                if (capi.Input.HotKeys.TryGetValue(c, out var hk) && hk != null) return c;
            return string.Empty;
        }

        /// <summary>
        /// Backward falls back to the substring "back" rather than "backward".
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

        /// <summary>
        /// False for an empty or unknown code, a null hotkey or one with no current mapping.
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
        /// Any code still empty after both lookups never reads as pressed, so that direction does
        /// nothing.
        /// </summary>
        private void ResolveMovementHotkeys(ICoreClientAPI capi)
        {
            codeLeft = FirstExistingHotkey(capi, "left", "moveleft");
            codeRight = FirstExistingHotkey(capi, "right", "moveright");
            codeForward = FirstExistingHotkey(capi, "forward", "moveforward");
            codeBackward = FirstExistingHotkey(capi, "backward", "movebackward");
            codeJump = FirstExistingHotkey(capi, "jump");

            if (string.IsNullOrEmpty(codeLeft)) codeLeft = Fuzzy(capi, "left");
            if (string.IsNullOrEmpty(codeRight)) codeRight = Fuzzy(capi, "right");
            if (string.IsNullOrEmpty(codeForward)) codeForward = Fuzzy(capi, "forward");
            if (string.IsNullOrEmpty(codeBackward)) codeBackward = Fuzzy(capi, "back");
            if (string.IsNullOrEmpty(codeJump)) codeJump = Fuzzy(capi, "jump");
        }

        /// <summary>
        /// Checks the cells at floor(y) and floor(y) + 1 in the anchor column; a null block, id 0
        /// or no collision boxes counts as free.
        /// </summary>
        private static bool IsSpaceFree(ICoreClientAPI capi, double x, double y, double z)
        {
            int cx = (int)Math.Floor(x);
            int cy = (int)Math.Floor(y);
            int cz = (int)Math.Floor(z);

            var acc = capi.World.BlockAccessor;

            var feet = acc.GetBlock(new BlockPos(cx, cy, cz));      // AIR / WATER
            var head = acc.GetBlock(new BlockPos(cx, cy + 1, cz));  // AIR

            bool feetNoCollision = feet == null || feet.Id == 0 || feet.CollisionBoxes == null || feet.CollisionBoxes.Length == 0;
            bool headNoCollision = head == null || head.Id == 0 || head.CollisionBoxes == null || head.CollisionBoxes.Length == 0;

            return feetNoCollision && headNoCollision;
        }

        /// <summary>
        /// Looks at the cell two above floor(y), e.g. 66 for y = 64.3, in the anchor column and
        /// 0.45 blocks to either side along (lx, lz); any solid cell there stops upward climbing.
        /// </summary>
        private static bool IsBlockedAbove(ICoreClientAPI capi, double x, double y, double z, int lx, int lz)
        {
            var acc = capi.World.BlockAccessor;

            int cx = (int)Math.Floor(x);
            int cyUpper = (int)Math.Floor(y) + 2;
            int cz = (int)Math.Floor(z);

            var above = acc.GetBlock(new BlockPos(cx, cyUpper, cz));
            bool solidAbove = above != null && above.Id != 0 && above.CollisionBoxes != null && above.CollisionBoxes.Length > 0;
            if (solidAbove) return true;

            double leftX = x + 0.45 * lx;
            double leftZ = z + 0.45 * lz;
            int lcx = (int)Math.Floor(leftX);
            int lcz = (int)Math.Floor(leftZ);
            var aboveLeft = acc.GetBlock(new BlockPos(lcx, cyUpper, lcz));
            bool solidLeft = aboveLeft != null && aboveLeft.Id != 0 && aboveLeft.CollisionBoxes != null && aboveLeft.Id != 0 && aboveLeft.CollisionBoxes.Length > 0;
            if (solidLeft) return true;

            double rightX = x - 0.45 * lx;
            double rightZ = z - 0.45 * lz;
            int rcx = (int)Math.Floor(rightX);
            int rcz = (int)Math.Floor(rightZ);
            var aboveRight = acc.GetBlock(new BlockPos(rcx, cyUpper, rcz));
            bool solidRight = aboveRight != null && aboveRight.Id != 0 && aboveRight.CollisionBoxes != null && aboveRight.CollisionBoxes.Length > 0;
            if (solidRight) return true;

            return false;
        }
    }
}
