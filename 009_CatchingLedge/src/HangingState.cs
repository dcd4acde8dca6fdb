/*
 * Runs the client side of a ledge hang. Start registers a per-tick listener that pins the player
 * to an anchor point, lets them shuffle sideways, start a climb or leap off, and tears everything
 * down through Stop. All state lives in static fields shared by the tick closure, the mouse
 * handler and the helpers, so only one hang runs at a time and Start does nothing while one is
 * active. Each tick asks LedgeDetector for ledge tops, picks the one nearest head height, and
 * builds forward and lateral axes from the nearest supporting block. Motion goes to both Pos and
 * ServerPos, and animation stops are mirrored through CatchingLedgeModSystem.SendAnimStop.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace CatchingLedge
{
    /// <summary>
    /// Static holder for a single hang session. Stop or Reset must run before another Start can
    /// take effect, because Start returns at once while the active flag is set.
    /// </summary>
    internal static class HangingState
    {
        /// <summary>
        /// Lets other code check whether a session is running. It turns true in Start after the
        /// crawl and config checks pass, and false in Stop or Reset.
        /// </summary>
        public static bool IsActive => active;
        
        private static bool active;
        /// <summary>
        /// True while the player is pinned to the anchor. In that state the tick rewrites the
        /// position and zeroes the motion every frame, which is what holds the player against
        /// gravity.
        /// </summary>
        private static bool isFrozen;
        /// <summary>
        /// Set when forward is pressed while frozen. The tick then pushes the player upward until
        /// they have gained MaxClimbUp or the key is released.
        /// </summary>
        private static bool isClimbing;
        /// <summary>
        /// Makes the catch camera shake fire once per anchoring. It is cleared when a climb ends
        /// without re-anchoring, so the next catch shakes again.
        /// </summary>
        private static bool camShakeDone;
        /// <summary>
        /// Handle returned by RegisterGameTickListener. Stop and Reset need it to remove the
        /// per-tick closure.
        /// </summary>
        private static long listenerId;

        /// <summary>
        /// Guards against adding OnMouseDownWhileHanging to MouseDown a second time across
        /// sessions. It is cleared only when the handler is removed again.
        /// </summary>
        private static bool mouseHooked;
        /// <summary>
        /// Game time of the last "can't interact" error. With the 1500 ms cooldown, a burst of
        /// clicks shows the message at most once every 1.5 seconds.
        /// </summary>
        private static long lastBlockWarnMs;
        private const long BlockWarnCooldownMs = 1500;
        /// <summary>
        /// Absolute ElapsedMilliseconds value before which jump and forward are ignored. For
        /// example, Start at 10,000 ms with a 0.4 s lock gives 10,400.
        /// </summary>
        private static long grabLockUntilMs = 0L;
        /// <summary>
        /// Kept because the mouse handler receives no api parameter, and so Stop can remove the
        /// handler from the same event object it was added to.
        /// </summary>
        private static ICoreClientAPI capiRef;

        /// <summary>
        /// Offset from the feet to the height that ledge tops are compared with. With feet at Y
        /// 63.0, headY is 64.7, and a top at 65.0 lies 0.3 away, which still counts as level under
        /// HeadEps.
        /// </summary>
        private const double HeadLevel = 1.7;
        private const double HeadEps = 0.3;

        /// <summary>
        /// Feet Y when the climb began. The climb ends once the current Y is at least MaxClimbUp
        /// (1.5) above it.
        /// </summary>
        private static double climbStartY = 0.0;
        /// <summary>
        /// Per-tick motion written while climbing. ClimbSpeed lifts the player, and
        /// ForwardClimbSpeed pushes them along the forward axis toward the ledge.
        /// </summary>
        private const double ClimbSpeed = 0.05;
        private const double ForwardClimbSpeed = 0.05;
        private const double MaxClimbUp = 1.5;

        /// <summary>
        /// These are read from CatchingLedgeModSystem on every access, so any change there takes
        /// effect on the next tick.
        /// </summary>
        private static double LateralSpeed => CatchingLedgeModSystem.LateralSpeedAuth;
        private static double LeapSideSpeed => CatchingLedgeModSystem.LeapSideSpeedAuth;
        private static double LeapUpSpeed => CatchingLedgeModSystem.LeapUpSpeedAuth;

        /// <summary>
        /// Position the player is pinned to while frozen. Lateral shuffling moves it, and
        /// ResolveSurfaceFrame measures block distances from it instead of the live position.
        /// </summary>
        private static Vec3d anchor = new Vec3d();

        /// <summary>
        /// Player passed to Start. Stop uses it to stop animations and clear attributes, and the
        /// hand and climb errors use it as their source.
        /// </summary>
        private static IPlayer owner;

        /// <summary>
        /// True only while climbing with forward held. It drives the climbing animation through
        /// AnimationHelper.
        /// </summary>
        private static bool isClimbInput;
        public static bool IsClimbInput => isClimbInput;

        /// <summary>
        /// True when the player is at a ledge, not climbing, and holding exactly one of left or
        /// right. Holding both keys cancels out to false on each side.
        /// </summary>
        private static bool hangLeftInput;
        private static bool hangRightInput;

        public static bool IsHangLeftInput => hangLeftInput;
        public static bool IsHangRightInput => hangRightInput;

        /// <summary>
        /// Set while frozen when the camera yaw points along the lateral axis with a dot product
        /// above 0.6 on the left side, or below -0.6 on the right. These flags select the side
        /// leap.
        /// </summary>
        private static bool lookingLeft;
        private static bool lookingRight;
        public static bool IsLookingLeft => lookingLeft;
        public static bool IsLookingRight => lookingRight;

        private static int prevLook = 0; // -1=left, 0=center, 1=right
        /// <summary>
        /// Jump state from the previous tick. A leap fires only on the transition from up to down,
        /// not while jump is held.
        /// </summary>
        private static bool jumpWasDown = false;
        /// <summary>
        /// Last support block position and block code recorded. The int.MinValue sentinels make the
        /// first block found always count as a change.
        /// </summary>
        private static string lastHangCode;
        private static int lastHangX = int.MinValue;
        private static int lastHangY = int.MinValue;
        private static int lastHangZ = int.MinValue;

        /// <summary>
        /// Hotkey codes resolved by ResolveMovementHotkeys in Start. An empty code means no key was
        /// found, and IsPressed then reports false.
        /// </summary>
        private static string codeLeft = string.Empty;
        private static string codeRight = string.Empty;
        private static string codeForward = string.Empty;
        private static string codeBackward = string.Empty;
        private static string codeJump = string.Empty;
        /// <summary>
        /// Block currently held. It is kept across ticks by the hysteresis in ResolveSurfaceFrame
        /// and cleared when the anchor is lost, and the two cells above it must be passable before
        /// a climb may start.
        /// </summary>
        private static BlockPos supportBlock;
        
        /// <summary>
        /// Squared horizontal margin (0.2 blocks squared) that a new candidate must beat before the
        /// support switches. With the support at d² 0.30, a candidate at 0.28 loses (0.32 ≥ 0.30),
        /// while one at 0.25 wins (0.29 &lt; 0.30).
        /// </summary>
        private const double SupportStickHysteresis2 = 0.04;
        
        /// <summary>
        /// Begins a hang for the player. It does nothing if a session is already active or the
        /// config is not ready, and it refuses with an in-game error if the crawling attribute is
        /// set.
        /// </summary>
        public static void Start(ICoreClientAPI capi, IPlayer player)
        {
            if (active) return;

            if (!CatchingLedgeModSystem.ConfigReady) return;

            bool crawling = player?.Entity?.WatchedAttributes?.GetBool("crawlanddive:crawling", false) ?? false;
            if (crawling)
            {
                capi.TriggerIngameError(player, "catchledge-crawl-block", "can't catch while crawling");
                return;
            }

            // Every per-session field is reset here because the statics keep whatever the previous
            // session left behind.
            active = true;
            isFrozen = false;
            isClimbing = false;
            isClimbInput = false;
            hangLeftInput = false;
            hangRightInput = false;
            lookingLeft = false;
            lookingRight = false;
            camShakeDone = false;
            prevLook = 0;
            prevLook = 0;
            jumpWasDown = false;

            lastHangX = int.MinValue;
            lastHangY = int.MinValue;
            lastHangZ = int.MinValue;
            lastHangCode = null;
            supportBlock = null;
            grabLockUntilMs = capi.World.ElapsedMilliseconds + (long)(1000.0 * CatchingLedgeModSystem.GrabActionLockSecAuth);
            owner = player;

            // Clears grabbing and sets hanging on the synced attributes so other code and the
            // server can see the state change.
            player?.Entity?.WatchedAttributes?.SetBool("catchledge:grabbing", false);
            player?.Entity.WatchedAttributes.SetBool("catchledge:hanging", true);
            capiRef = capi;
            if (!mouseHooked)
            {
                capi.Event.MouseDown += OnMouseDownWhileHanging;
                mouseHooked = true;
            }

            // Hotkeys are resolved on every Start, so keys rebound between sessions are picked up.
            ResolveMovementHotkeys(capi);

            // An interval of 0 runs the closure on every client tick. It captures player and capi,
            // and it calls Stop on itself when the hang ends.
            listenerId = capi.Event.RegisterGameTickListener(dt =>
            {
                var ply = player.Entity;
                // A missing entity or landing on the ground ends the session through Stop.
                if (ply == null) { Stop(capi); return; }
                if (ply.OnGround) { Stop(capi); return; }

                double headY = ply.Pos.Y + HeadLevel;

                bool anchorsHere = false;
                if (TryGetHeadLevelTop(capi, player, headY, out double headTop))
                {
                    // This looser tolerance (0.18 when frozen, 0.1 otherwise) only decides whether
                    // the hang-sideways animation flags may show. The anchoring itself uses
                    // HeadEps further down.
                    double eps = isFrozen ? 0.18 : 0.1;
                    anchorsHere = Math.Abs(headY - headTop) <= eps;
                }

                bool fwd = IsPressed(capi, codeForward);
                bool left = IsPressed(capi, codeLeft);
                bool right = IsPressed(capi, codeRight);

                isClimbInput = isClimbing && fwd;

                bool showHang = isFrozen || anchorsHere;
                hangLeftInput = (showHang && !isClimbing) && left && !right;
                hangRightInput = (showHang && !isClimbing) && right && !left;

                // The animation state is updated from the flags just computed, and walking
                // animations are suppressed while the session lasts.
                AnimationHelper.UpdateFromStates(ply);
                AnimationHelper.SuppressLocomotion(ply);

                // Frozen players measure from the anchor; otherwise a fresh copy of the current
                // position is used. fwd and lat come back as unit block axes with components of
                // -1, 0 or 1.
                Vec3d sourceX = isFrozen ? anchor : new Vec3d(ply.Pos.X, ply.Pos.Y, ply.Pos.Z);
                ResolveSurfaceFrame(capi, player, sourceX, out int fwdX, out int fwdZ, out int latX, out int latZ);
                
                if (isClimbing)
                {
                    if (fwd)
                    {
                        // The climb is finished once the height gained reaches MaxClimbUp. For
                        // example, with climbStartY at 63.0, reaching Y 64.5 ends it.
                        if (ply.Pos.Y - climbStartY >= MaxClimbUp)
                        {
                            ply.AnimManager?.StopAnimation("climbing");
                            CatchingLedgeModSystem.SendAnimStop("climbing");

                            double headY2 = ply.Pos.Y + HeadLevel;

                            // If another ledge lies at head level within HeadEps, the player
                            // re-anchors there with all motion zeroed and stays in the hang.
                            if (TryGetHeadLevelTop(capi, player, headY2, out var topY2) &&
                                Math.Abs(headY2 - topY2) <= HeadEps)
                            {
                                anchor.Set(ply.Pos.X, ply.Pos.Y, ply.Pos.Z);
                                isClimbing = false;
                                isClimbInput = false;
                                isFrozen = true;

                                ply.Pos.Motion.X = 0;
                                ply.Pos.Motion.Y = 0;
                                ply.Pos.Motion.Z = 0;
                                ply.ServerPos.Motion.X = 0;
                                ply.ServerPos.Motion.Y = 0;
                                ply.ServerPos.Motion.Z = 0;
                                
                            }
                            else
                            {
                                // Otherwise the hang is released while the session stays active.
                                // Horizontal motion is zeroed and upward motion clamped to zero,
                                // and CatchingLedgeClient waits for head level, given the nearest
                                // top as a hint or null.
                                isClimbing = false;
                                isClimbInput = false;
                                isFrozen = false;

                                ply.Pos.Motion.X = 0;
                                ply.Pos.Motion.Z = 0;
                                if (ply.Pos.Motion.Y > 0) ply.Pos.Motion.Y = 0;

                                ply.ServerPos.Motion.X = 0;
                                ply.ServerPos.Motion.Z = 0;
                                if (ply.ServerPos.Motion.Y > 0) ply.ServerPos.Motion.Y = 0;

                                double? expectTopY = null;
                                if (TryGetHeadLevelTop(capi, player, headY2, out var topGuess))
                                    expectTopY = topGuess;

                                camShakeDone = false;
                                CatchingLedgeClient.BeginWaitForHeadLevel(capi, player, expectTopY);
                            }
                        }
                        else
                        {
                            // The climb continues at a constant rate. With forward axis (0,1), the
                            // motion is (0, 0.05, 0.05) on both the client and server positions.
                            ply.Pos.Motion.Y = ClimbSpeed;
                            ply.ServerPos.Motion.Y = ClimbSpeed;

                            double fxDotVx = fwdX * ForwardClimbSpeed;
                            double fzDotVz = fwdZ * ForwardClimbSpeed;
                            ply.Pos.Motion.X = fxDotVx;
                            ply.Pos.Motion.Z = fzDotVz;
                            ply.ServerPos.Motion.X = fxDotVx;
                            ply.ServerPos.Motion.Z = fzDotVz;
                        }
                    }
                    else
                    {
                        // Releasing forward mid-climb resolves the same way as reaching the top:
                        // the player re-anchors if a ledge is at head level, or is released
                        // otherwise.
                        isClimbInput = false;
                        hangLeftInput = false;
                        hangRightInput = false;
                        ply.AnimManager?.StopAnimation("climbing");
                        CatchingLedgeModSystem.SendAnimStop("climbing");

                        double headY2 = ply.Pos.Y + HeadLevel;

                        if (TryGetHeadLevelTop(capi, player, headY2, out var topY2) &&
                            Math.Abs(headY2 - topY2) <= HeadEps)
                        {
                            anchor.Set(ply.Pos.X, ply.Pos.Y, ply.Pos.Z);
                            isFrozen = true;
                            isClimbing = false;

                            ply.Pos.Motion.X = 0;
                            ply.Pos.Motion.Y = 0;
                            ply.Pos.Motion.Z = 0;
                            ply.ServerPos.Motion.X = 0;
                            ply.ServerPos.Motion.Y = 0;
                            ply.ServerPos.Motion.Z = 0;
                            
                        }
                        else
                        {
                            isClimbing = false;
                            isFrozen = false;

                            ply.Pos.Motion.X = 0;
                            ply.Pos.Motion.Z = 0;
                            if (ply.Pos.Motion.Y > 0) ply.Pos.Motion.Y = 0;

                            ply.ServerPos.Motion.X = 0;
                            ply.ServerPos.Motion.Z = 0;
                            if (ply.ServerPos.Motion.Y > 0) ply.ServerPos.Motion.Y = 0;

                            double? expectTopY = null;
                            if (TryGetHeadLevelTop(capi, player, headY2, out var topGuess))
                                expectTopY = topGuess;

                            camShakeDone = false;
                            CatchingLedgeClient.BeginWaitForHeadLevel(capi, player, expectTopY);
                        }
                    }
                }
                else
                {
                    const double eps = HeadEps;
                    double headY2 = ply.Pos.Y + HeadLevel;

                    // No usable ledge top was found. The player unfreezes and drops the support,
                    // then falls under normal physics until landing triggers Stop.
                    if (!TryGetHeadLevelTop(capi, player, headY2, out double topY2))
                    {
                        isFrozen = false;
                        lookingLeft = false;
                        lookingRight = false;
                        supportBlock = null;
                    }
                    else
                    {
                        bool isAnchor = Math.Abs(headY2 - topY2) <= eps;

                        // On first reaching the ledge, the current position becomes the anchor and
                        // the player freezes. The camera shake plays once, and a value of zero or
                        // less disables it.
                        if (isAnchor && !isFrozen)
                        {
                            anchor.Set(ply.Pos.X, ply.Pos.Y, ply.Pos.Z);
                            isFrozen = true;

                            if (!camShakeDone)
                            {
                                float shake = CatchingLedgeConfig.CameraShake;
                                if (shake > 0f) capi.World.AddCameraShake(shake);
                                camShakeDone = true;
                            }
                        }
                        else if (!isAnchor && isFrozen)
                        {
                            isFrozen = false;
                            supportBlock = null;
                        }

                        if (!isFrozen)
                        {
                            lookingLeft = false;
                            lookingRight = false;
                        }
                        else
                        {
                            // Hands are checked on every frozen tick. The error names the held
                            // collectible, falling back to owner and then the current world
                            // player, and the hang ends.
                            if (!HandsAreFree(player))
                            {
                                capi.TriggerIngameError(
                                    (object)(owner?.InventoryManager?.ActiveHotbarSlot?.Itemstack?.Collectible) ?? (object)owner ?? capi.World.Player,
                                    "hang-handsfull",
                                    "hands must be empty"
                                );
                                Stop(capi);
                                return;
                            }

                            bool leftKey  = IsPressed(capi, codeLeft);
                            bool rightKey = IsPressed(capi, codeRight);
                            bool fwdKey   = IsPressed(capi, codeForward);
                            bool backKey  = IsPressed(capi, codeBackward);

                            // The look direction is compared with the lateral axis. With lat (1,0)
                            // and yaw π/2, sin is 1, so the dot is 1 and lookingLeft is set; a 0.6
                            // threshold means within about 53° of the axis.
                            double yaw  = capi.Input.MouseYaw;
                            double sinY = Math.Sin(yaw);
                            double cosY = Math.Cos(yaw);

                            double dotForwardness = sinY * latX + cosY * latZ;
                            lookingLeft  = dotForwardness > 0.6;
                            lookingRight = dotForwardness < -0.6;

                            int look = lookingLeft ? -1 : (lookingRight ? 1 : 0);
                            if (look != prevLook && isFrozen)
                            {
                                prevLook = look;
                            }
                            
                            bool jumpPressed = IsPressed(capi, codeJump);

                            // A leap needs a fresh press and the grab lock to have expired. A
                            // press during the lock is ignored, and jumpWasDown still records it,
                            // so holding jump will not fire once the lock ends.
                            if (jumpPressed && !jumpWasDown)
                            {
                                long nowMs = capi.World.ElapsedMilliseconds;
                                if (nowMs < grabLockUntilMs)
                                {
                                    // still in cooldown, ignore this jump press
                                }
                                else
                                {
                                    // Back plus jump while looking toward the wall leaps along
                                    // (-sin yaw, -cos yaw), the reverse of the look vector used
                                    // above. LeapSideSpeed sets both the horizontal and the
                                    // vertical speed.
                                    if (!lookingLeft && !lookingRight && backKey)
                                    {
                                        double yaw2 = capi.Input.MouseYaw;
                                        double fxHL = -Math.Sin(yaw2);
                                        double fzHL = -Math.Cos(yaw2);

                                        double vx = fxHL * LeapSideSpeed;
                                        double vz = fzHL * LeapSideSpeed;

                                        ply.Pos.Motion.X = vx;
                                        ply.Pos.Motion.Z = vz;
                                        ply.Pos.Motion.Y = LeapSideSpeed;

                                        ply.ServerPos.Motion.X = vx;
                                        ply.ServerPos.Motion.Z = vz;
                                        ply.ServerPos.Motion.Y = LeapSideSpeed;

                                        Stop(capi);
                                        return;
                                    }
                                    else if (lookingLeft || lookingRight)
                                    {
                                        double yaw2  = capi.Input.MouseYaw;
                                        double fxHL  = Math.Sin(yaw2);
                                        double fzHL  = Math.Cos(yaw2);

                                        double vx = fxHL * LeapSideSpeed;
                                        double vz = fzHL * LeapSideSpeed;

                                        ply.Pos.Motion.X = vx;
                                        ply.Pos.Motion.Z = vz;
                                        ply.Pos.Motion.Y = LeapSideSpeed;

                                        ply.ServerPos.Motion.X = vx;
                                        ply.ServerPos.Motion.Z = vz;
                                        ply.ServerPos.Motion.Y = LeapSideSpeed;
                                    }
                                    else
                                    {
                                        // With no side look and no back key, the leap goes
                                        // straight up at LeapUpSpeed with no horizontal motion.
                                        ply.Pos.Motion.X = 0;
                                        ply.Pos.Motion.Z = 0;
                                        ply.Pos.Motion.Y = LeapUpSpeed;

                                        ply.ServerPos.Motion.X = 0;
                                        ply.ServerPos.Motion.Z = 0;
                                        ply.ServerPos.Motion.Y = LeapUpSpeed;
                                    }

                                    // Stop leaves motion untouched, so the velocity just written
                                    // carries the player off the ledge.
                                    Stop(capi);
                                    return;
                                }
                            }

                            jumpWasDown = jumpPressed;

                            // Forward starts a climb once the grab lock has passed. Both cells
                            // above the support block must be passable, and with no known support
                            // the climb is allowed.
                            if (fwdKey)
                            {
                                if (capi.World.ElapsedMilliseconds < grabLockUntilMs)
                                {
                                }
                                else
                                {
                                    bool climbSpaceOk = true;
                                    if (supportBlock != null)
                                    {
                                        var above1 = new BlockPos(supportBlock.X, supportBlock.Y + 1, supportBlock.Z);
                                        var above2 = new BlockPos(supportBlock.X, supportBlock.Y + 2, supportBlock.Z);
                                        climbSpaceOk = IsClimbSpace(capi, above1) && IsClimbSpace(capi, above2);
                                    }

                                    if (!climbSpaceOk)
                                    {
                                        capi.TriggerIngameError(
                                            (object)owner ?? player,
                                            "climb-nospace",
                                            "no space to climb"
                                        );
                                    }
                                    else
                                    {
                                        isFrozen   = false;
                                        isClimbing = true;
                                        isClimbInput = true;
                                        hangLeftInput = false;
                                        hangRightInput = false;
                                        lookingLeft = false;
                                        lookingRight = false;

                                        // Returning here skips the pinning for this tick, so the
                                        // climbing branch takes over from the next tick.
                                        climbStartY = ply.Pos.Y;
                                        supportBlock = null;
                                        return;
                                    }
                                }
                            }

                            double wishVX = 0;
                            double wishVZ = 0;

                            // XOR means pressing both keys or neither gives no lateral movement.
                            if (leftKey ^ rightKey)
                            {
                                // Left = +1 along the lateral axis, Right = -1.
                                int dirSign = leftKey ? +1 : -1;

                                int dirX = latX * dirSign;
                                int dirZ = latZ * dirSign;

                                // A probe 0.5 blocks along the move direction checks the cell at
                                // anchor level and the one above it. For example, with anchor.X
                                // 10.7 and dirX 1, the probe lands at 11.2, so column 11 is
                                // checked.
                                const double probeDist = 0.5; // fixed probe distance
                                double probeX = anchor.X + probeDist * dirX;
                                double probeZ = anchor.Z + probeDist * dirZ;

                                int checkY = (int)Math.Floor(anchor.Y); 
                                int blockingX = (int)Math.Floor(probeX);
                                int blockingZ = (int)Math.Floor(probeZ);

                                var ba = capi.World.BlockAccessor;
                                var b1 = ba.GetBlock(new BlockPos(blockingX, checkY, blockingZ));     // level
                                var b2 = ba.GetBlock(new BlockPos(blockingX, checkY + 1, blockingZ)); // 1 up

                                bool blockerAtLevel = b1 != null && b1.Id != 0 && b1.CollisionBoxes != null && b1.CollisionBoxes.Length > 0;
                                bool blockerAbove   = b2 != null && b2.Id != 0 && b2.CollisionBoxes != null && b2.CollisionBoxes.Length > 0;

                                if (blockerAtLevel || blockerAbove)
                                {
                                    wishVX = 0;
                                    wishVZ = 0;
                                }
                                else
                                {
                                    // Each tick moves the anchor by LateralSpeed along the lateral
                                    // axis, signed by the direction.
                                    wishVX = latX * LateralSpeed * dirSign;
                                    wishVZ = latZ * LateralSpeed * dirSign;
                                }
                            }
                            Vec3d newPos = new Vec3d(anchor.X, anchor.Y, anchor.Z);

                            if (wishVX != 0 || wishVZ != 0)
                            {
                                Vec3d testPos = new Vec3d(newPos.X + wishVX, newPos.Y, newPos.Z + wishVZ);
                                if (IsSpaceFree(capi, testPos))
                                {
                                    newPos.X += wishVX;
                                    newPos.Z += wishVZ;
                                }
                            }

                            // Pinning writes the anchor into Pos and ServerPos with zero motion.
                            // This step is what keeps a frozen player in place.
                            anchor.Set(newPos.X, newPos.Y, newPos.Z);

                            ply.Pos.X = anchor.X;
                            ply.Pos.Y = anchor.Y;
                            ply.Pos.Z = anchor.Z;
                            ply.Pos.Motion.X = 0;
                            ply.Pos.Motion.Y = 0;
                            ply.Pos.Motion.Z = 0;

                            ply.ServerPos.X = anchor.X;
                            ply.ServerPos.Y = anchor.Y;
                            ply.ServerPos.Z = anchor.Z;
                            ply.ServerPos.Motion.X = 0;
                            ply.ServerPos.Motion.Y = 0;
                            ply.ServerPos.Motion.Z = 0;
                        }
                    }
                }
            }, 0, 0);
        }


        /// <summary>
        /// Ends the session; it does nothing when not active. Animations are stopped both locally
        /// and through SendAnimStop, the synced flags are cleared, CatchingLedgeClient is
        /// cancelled, the mouse handler is removed and the tick listener is unregistered.
        /// </summary>
        public static void Stop(ICoreClientAPI capi)
        {
            if (!active)
            {
                return;
            }

            // owner is read before it is cleared further down, because the animation stops and
            // attribute writes need it.
            var anim = owner?.Entity?.AnimManager;

            if (anim != null)
            {
                anim.StopAnimation("climbing");
                anim.StopAnimation("hanging");
                anim.StopAnimation("hangingleft");
                anim.StopAnimation("hangingright");

                anim.StopAnimation("hangingbackleft");
                anim.StopAnimation("hangingbackright");

                anim.StopAnimation("grabbing");
            }
            CatchingLedgeModSystem.SendAnimStop("climbing");
            CatchingLedgeModSystem.SendAnimStop("hanging");
            CatchingLedgeModSystem.SendAnimStop("hangingleft");
            CatchingLedgeModSystem.SendAnimStop("hangingright");

            CatchingLedgeModSystem.SendAnimStop("hangingbackleft");
            CatchingLedgeModSystem.SendAnimStop("hangingbackright");

            CatchingLedgeModSystem.SendAnimStop("grabbing");
            owner?.Entity?.WatchedAttributes?.SetBool("catchledge:hanging", false);
            owner?.Entity?.WatchedAttributes?.SetBool("catchledge:grabbing", false);


            isClimbInput = false;
            hangLeftInput = false;
            hangRightInput = false;
            lookingLeft = false;
            lookingRight = false;
            camShakeDone = false;
            jumpWasDown = false;

            lastHangX = int.MinValue;
            lastHangY = int.MinValue;
            lastHangZ = int.MinValue;
            lastHangCode = null;
            supportBlock = null;

            // Clears AnimationHelper state so the next session starts without leftover animation
            // flags.
            AnimationHelper.ResetState();

            CatchingLedgeClient.Cancel(capi);

            active = false;
            isFrozen = false;
            isClimbing = false;

            owner = null;

            if (mouseHooked && capiRef != null)
            {
                capiRef.Event.MouseDown -= OnMouseDownWhileHanging;
                mouseHooked = false;
            }

            capiRef = null;

            // Uses the capi argument, since capiRef has already been set to null. Calling this
            // from inside the tick closure removes that same listener.
            capi.Event.UnregisterGameTickListener(listenerId);
        }

        /// <summary>
        /// Falls back to the active hotbar slot when the entity has no right-hand slot, and a skill
        /// slot counts as empty. When the empty-hands setting is off, this always returns true.
        /// </summary>
        private static bool HandsAreFree(IPlayer p)
        {
            var ply = p.Entity;

            var right = ply?.RightHandItemSlot ?? p.InventoryManager?.ActiveHotbarSlot;

            var left  = ply?.LeftHandItemSlot;


            bool rightFree  = right == null || right.Empty || right.Itemstack == null || (right is ItemSlotSkill);
            bool leftFree   = left  == null || left.Empty  || left.Itemstack  == null;

            if (!CatchingLedgeModSystem.RequireEmptyHandsAuth) return true;

            return rightFree && leftFree;
        }

        /// <summary>
        /// A cell counts as climb space when it is air, has no collision boxes, or is made of plant
        /// or snow material.
        /// </summary>
        private static bool IsClimbSpace(ICoreClientAPI capi, BlockPos pos)
        {
            Block block = capi.World.BlockAccessor.GetBlock(pos);
            if (block == null || block.Id == 0) return true;
            if (block.CollisionBoxes == null || block.CollisionBoxes.Length == 0) return true;

            EnumBlockMaterial mat = block.BlockMaterial;
            return mat == EnumBlockMaterial.Plant ||
                   mat == EnumBlockMaterial.Snow;
        }

        /// <summary>
        /// Picks the ledge top nearest headY, skipping tops more than HeadEps below the head; tops
        /// above the head are kept however far away they are. With headY 64.7 and tops 64.0, 65.0
        /// and 66.0, 64.0 is skipped and 65.0 is chosen. Returns false when nothing qualifies.
        /// </summary>
        private static bool TryGetHeadLevelTop(ICoreClientAPI capi, IPlayer player, double headY, out double topY)
        {
            var hits = LedgeDetector.Detect(capi, player);

            if (hits == null || hits.Count == 0)
            {
                topY = 0;
                return false;
            }

            double bestTop = 0;
            double bestDiff = double.MaxValue;
            bool found = false;

            for (int i = 0; i < hits.Count; i++)
            {
                double top = hits[i].TopY;
                double diff = Math.Abs(headY - top);

                // The 1e-6 slack keeps a top lying exactly HeadEps below the head from being
                // dropped by rounding.
                if (top + 1e-6 < headY - HeadEps)
                    continue;

                if (diff < bestDiff)
                {
                    bestDiff = diff;
                    bestTop = top;
                    found = true;
                }
            }

            if (!found)
            {
                topY = 0;
                return false;
            }

            topY = bestTop;
            return true;
        }

        /// <summary>
        /// Squared horizontal distance from the centre of the block column to pos; Y is ignored.
        /// </summary>
        private static double CenterDist2(BlockPos bp, Vec3d pos)
        {
            double cx = bp.X + 0.5;
            double cz = bp.Z + 0.5;
            double dx = cx - pos.X;
            double dz = cz - pos.Z;
            return dx * dx + dz * dz;
        }

        /// <summary>
        /// Chooses the block being held and derives the axes from it. Hits whose top matches the
        /// head-level top are preferred, nearest to refPos first, then any hit. Hysteresis keeps
        /// the current support while frozen. The facing from refPos toward the block centre becomes
        /// the forward axis.
        /// </summary>
        private static void ResolveSurfaceFrame(ICoreClientAPI capi, IPlayer player, Vec3d refPos,
            out int fx, out int fz, out int lx, out int lz)
        {
            fx = 0; fz = 1; lx = 1; lz = 0;

            var ply = player.Entity;
            double headY = ply.Pos.Y + HeadLevel;

            BlockPos bestPos = null;
            double bestDist2 = double.MaxValue;

            var hits = LedgeDetector.Detect(capi, player);
            if (hits != null && hits.Count > 0 && TryGetHeadLevelTop(capi, player, headY, out var topAtHead))
            {
                for (int i = 0; i < hits.Count; i++)
                {
                    var bp = hits[i].Pos;
                    double topY = hits[i].TopY;
                    // Only blocks whose top equals the chosen head-level top, within 1e-4, are
                    // considered in this pass.
                    if (Math.Abs(topY - topAtHead) > 0.0001) continue;

                    double d2 = CenterDist2(bp, refPos);
                    if (d2 < bestDist2) { bestDist2 = d2; bestPos = bp; }
                }

                // If no hit matches that top, the nearest hit of any height is used instead.
                if (bestPos == null)
                {
                    for (int i = 0; i < hits.Count; i++)
                    {
                        var bp = hits[i].Pos;
                        double d2 = CenterDist2(bp, refPos);
                        if (d2 < bestDist2) { bestDist2 = d2; bestPos = bp; }
                    }
                }
            }

            BlockPos chosen = bestPos;

            // Stickiness applies only while frozen. A support is kept when no candidate exists, or
            // when the best candidate is not closer by the hysteresis margin.
            if (isFrozen && supportBlock != null)
            {
                if (bestPos == null)
                {
                    chosen = supportBlock;
                }
                else
                {
                    double dBest = CenterDist2(bestPos, refPos);
                    double dSupp = CenterDist2(supportBlock, refPos);
                    if (dBest + SupportStickHysteresis2 >= dSupp)
                        chosen = supportBlock;
                }
            }
            
            if (chosen != null)
            {
                // A fresh BlockPos is stored so that supportBlock does not share an object with
                // the detector's hit list.
                if (supportBlock == null || chosen.X != supportBlock.X || chosen.Y != supportBlock.Y || chosen.Z != supportBlock.Z)
                {
                    supportBlock = new BlockPos(chosen.X, chosen.Y, chosen.Z);

                    var b = capi.World.BlockAccessor.GetBlock(supportBlock);
                    var code = b?.Code?.ToString() ?? "unknown";

                    if (supportBlock.X != lastHangX ||
                        supportBlock.Y != lastHangY ||
                        supportBlock.Z != lastHangZ ||
                        code != lastHangCode)
                    {
                        lastHangX = supportBlock.X;
                        lastHangY = supportBlock.Y;
                        lastHangZ = supportBlock.Z;
                        lastHangCode = code;
                    }
                }
            }
            else
            {
                supportBlock = null;
            }
            
            // Snaps the horizontal vector from refPos to the block centre onto a face. For
            // example, from (10.2, 5.5) to centre (11.5, 5.5) the vector is (1.3, 0), which gives
            // the +X face.
            BlockFacing face;
            if (supportBlock != null)
            {
                double cx = supportBlock.X + 0.5;
                double cz = supportBlock.Z + 0.5;
                float vx = (float)(cx - refPos.X);
                float vz = (float)(cz - refPos.Z);
                face = BlockFacing.FromNormal(new Vec3f(vx, 0, vz));
            }
            else if (bestPos != null)
            {
                double cx = bestPos.X + 0.5;
                double cz = bestPos.Z + 0.5;
                float vx = (float)(cx - refPos.X);
                float vz = (float)(cz - refPos.Z);
                face = BlockFacing.FromNormal(new Vec3f(vx, 0, vz));
            }
            else
            {
                // With no block at all, the player's own yaw decides the facing.
                face = BlockFacing.HorizontalFromYaw(ply.SidedPos.Yaw);
            }

            // Map facing to your axes: fwd = normal, lat = normal rotated +90° (Y axis), lx=fz, lz=-fx
            fx = face.Normali.X; fz = face.Normali.Z;
            // For example, forward (1,0) gives lateral (0,-1), and forward (0,1) gives lateral
            // (1,0).
            lx = fz;             lz = -fx;
        }

        /// <summary>
        /// Exact hotkey codes are tried first, and only keys still empty after that fall back to a
        /// substring search. Backward searches for "back".
        /// </summary>
        private static void ResolveMovementHotkeys(ICoreClientAPI capi)
        {
            codeLeft     = FirstExistingHotkey(capi, "left", "moveleft");
            codeRight    = FirstExistingHotkey(capi, "right", "moveright");
            codeForward  = FirstExistingHotkey(capi, "forward", "moveforward");
            codeBackward = FirstExistingHotkey(capi, "backward", "movebackward");
            codeJump = FirstExistingHotkey(capi, "jump");

            if (string.IsNullOrEmpty(codeLeft))     codeLeft     = Fuzzy(capi, "left");
            if (string.IsNullOrEmpty(codeRight))    codeRight    = Fuzzy(capi, "right");
            if (string.IsNullOrEmpty(codeForward))  codeForward  = Fuzzy(capi, "forward");
            if (string.IsNullOrEmpty(codeBackward)) codeBackward = Fuzzy(capi, "back");
            if (string.IsNullOrEmpty(codeJump))     codeJump     = Fuzzy(capi, "jump");
        }

        /// <summary>
        /// Returns the first candidate code present in HotKeys with a non-null value, or an empty
        /// string when none are.
        /// </summary>
        private static string FirstExistingHotkey(ICoreClientAPI capi, params string[] candidates)
        {
            foreach (var c in candidates)
            {
                if (capi.Input.HotKeys.TryGetValue(c, out var hk) && hk != null) return c;
            }
            return string.Empty;
        }

        /// <summary>
        /// Scans only movement and mouse-modifier hotkeys and returns the first whose code or name
        /// contains the text, ignoring case. When several match, the dictionary enumeration order
        /// decides which one wins.
        /// </summary>
        private static string Fuzzy(ICoreClientAPI capi, string contains)
        {
            contains = contains.ToLowerInvariant();
            foreach (var kv in capi.Input.HotKeys)
            {
                var hk = kv.Value;
                if (hk == null || (hk.KeyCombinationType != HotkeyType.MouseModifiers && hk.KeyCombinationType != HotkeyType.MovementControls))
                    continue;

                if (kv.Key.ToLowerInvariant().Contains(contains)) return kv.Key;
                if (hk.Name != null && hk.Name.ToLowerInvariant().Contains(contains)) return kv.Key;
            }
            return string.Empty;
        }

        /// <summary>
        /// A code that is empty, unknown, or has no current mapping counts as not pressed.
        /// </summary>
        private static bool IsPressed(ICoreClientAPI capi, string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            return capi.Input.HotKeys.TryGetValue(code, out var hk) && hk != null && hk.CurrentMapping != null && capi.Input.IsHotKeyPressed(hk);
        }

        /// <summary>
        /// The player occupies two cells, so both the floored cell at pos and the cell above it
        /// must be air or have no collision boxes.
        /// </summary>
        private static bool IsSpaceFree(ICoreClientAPI capi, Vec3d pos)
        {
            int bx = (int)Math.Floor(pos.X);
            int by = (int)Math.Floor(pos.Y);
            int bz = (int)Math.Floor(pos.Z);

            Block block1 = capi.World.BlockAccessor.GetBlock(new BlockPos(bx, by, bz));
            Block block2 = capi.World.BlockAccessor.GetBlock(new BlockPos(bx, by + 1, bz));

            bool free1 = block1 == null || block1.Id == 0 || block1.CollisionBoxes == null || block1.CollisionBoxes.Length == 0;
            bool free2 = block2 == null || block2.Id == 0 || block2.CollisionBoxes == null || block2.CollisionBoxes.Length == 0;

            return free1 && free2;
        }


        /// <summary>
        /// While frozen, left and right clicks that are not over a dialog or the hotbar are marked
        /// handled, so they do nothing in the world. The error shows at most once per cooldown.
        /// </summary>
        private static void OnMouseDownWhileHanging(MouseEvent e)
        {
            if (!active || !isFrozen) return;
            if (e.Handled) return;
            if (capiRef == null) return;

            if (e.Button != EnumMouseButton.Left && e.Button != EnumMouseButton.Right) return;
            if (MouseOverDialogOrHotbar(capiRef)) return;

            e.Handled = true;
            long now = capiRef.World.ElapsedMilliseconds;
            if (now - lastBlockWarnMs > BlockWarnCooldownMs)
            {
                lastBlockWarnMs = now;
                capiRef.TriggerIngameError(
                    (object)(owner?.InventoryManager?.ActiveHotbarSlot?.Itemstack?.Collectible) ?? (object)owner ?? capiRef.World.Player,
                    "hang-nointeract",
                    "can't interact while hanging"
                );
            }

        }

        /// <summary>
        /// Checks open dialogs, plus HUDs whose debug name contains "Hotbar" or "Toolbar". It
        /// returns true if one of them captures the raw mouse or any of its composer bounds
        /// contains the cursor.
        /// </summary>
        private static bool MouseOverDialogOrHotbar(ICoreClientAPI capi)
        {
            if (capi.Gui?.OpenedGuis == null) return false;
            int mx = capi.Input.MouseX;
            int my = capi.Input.MouseY;

            for (int i = 0; i < capi.Gui.OpenedGuis.Count; i++)
            {
                var dlg = capi.Gui.OpenedGuis[i];
                if (dlg == null || !dlg.IsOpened()) continue;

                // The second clause, the negation of an index below zero, is simply "Toolbar"
                // being found in the name.
                bool isHotbar =
                    dlg.DialogType == EnumDialogType.HUD &&
                    ((dlg.DebugName?.IndexOf("Hotbar", StringComparison.OrdinalIgnoreCase) ?? -1) >= 0 ||
                     !((dlg.DebugName?.IndexOf("Toolbar", StringComparison.OrdinalIgnoreCase) ?? -1) < 0));

                if (dlg.DialogType != EnumDialogType.Dialog && !isHotbar)
                    continue;

                if (dlg.CaptureRawMouse())
                    return true;

                foreach (var comp in dlg.Composers.Values)
                {
                    if (comp != null && comp.Bounds.PointInside(mx, my))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unconditional teardown that also works when capi is null, in which case it only clears
        /// the fields. It clears the attributes on the current world player rather than owner.
        /// Unlike Stop, it neither stops animations nor cancels CatchingLedgeClient.
        /// </summary>
        public static void Reset(ICoreClientAPI capi)
        {
            if (capi == null) { }
            else capi.World?.Player?.Entity?.WatchedAttributes?.SetBool("catchledge:hanging", false);
            if (capi == null) { }
            else capi.World?.Player?.Entity?.WatchedAttributes?.SetBool("catchledge:grabbing", false);
            if (mouseHooked && capi != null)
            {
                capi.Event.MouseDown -= OnMouseDownWhileHanging;
                mouseHooked = false;
            }
            capiRef = null;

            // The listener is removed only if a session was active, since listenerId is meaningful
            // only after Start registered one.
            if (active)
            {
                if (capi == null) { }
                else capi.Event.UnregisterGameTickListener(listenerId);  
            }
            active = false;
            isFrozen = false;
            isClimbing = false;
            camShakeDone = false;
            lookingLeft = false;
            lookingRight = false;

            hangLeftInput = false;
            hangRightInput = false;
            isClimbInput = false;

            owner = null;
            prevLook = 0;
            jumpWasDown = false;
            lastHangX = int.MinValue;
            lastHangY = int.MinValue;
            lastHangZ = int.MinValue;
            lastHangCode = null;
            supportBlock = null;
        }
    }
}
