/*
 * Forces and animates the Thunderlord tripod on the client by taking over the game's GearRenderer
 * super-mech update, and times a quake and a roar ahead of each temporal storm. The public trigger
 * methods only set static flags. The patched per-frame Prefix reads those flags, moves the tripod
 * in an orbit around the player, and starts or stops animations through reflection. A postfix on
 * temporal-storm server packets drives the storm state machine. Init must run first, because
 * pre-storm scheduling needs the stored client API. ResetForWorldSwitch clears all shared state
 * and advances the schedule generation, so callbacks that are still pending do nothing.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace TemporalCall
{
    /// <summary>
    /// Static holder for all Thunderlord state. Its fields are shared by the public API, the nested
    /// Harmony patch classes and the timer callbacks registered on the client event bus.
    /// </summary>
    public static class ThunderlordPatch
    {
        /// <summary>
        /// Makes Init run once. ResetForWorldSwitch clears it so the next world can initialize
        /// again.
        /// </summary>
        private static bool isInitialized = false;
        private static Harmony? harmonyInstance;
        /// <summary>
        /// While true, the update Prefix skips the game's updateSuperMechState and runs
        /// RunForcedUpdate instead.
        /// </summary>
        private static bool forceActive = false;
        /// <summary>
        /// Target visibility level in 0..1, used as the raiseyRelTripod value that RunForcedUpdate
        /// smooths toward.
        /// </summary>
        private static float forceLevel = 1f;
        /// <summary>
        /// One-shot animation request. ApplyAnimationRequest consumes it on a render frame and then
        /// clears both this flag and requestedAnimCode.
        /// </summary>
        private static bool animRequestPending = false;
        private static string? requestedAnimCode = null;
        /// <summary>
        /// Asks ShouldFreezeMovement to hold the orbit still while a roar or idle plays.
        /// </summary>
        private static bool freezeRequested = false;
        /// <summary>
        /// Set once a requested roar or idle has been seen running, so ShouldFreezeMovement can
        /// release the freeze after that animation ends.
        /// </summary>
        private static bool specialAnimRunning = false;
        /// <summary>
        /// Code of the special animation ("roar" or "idle") whose end releases the freeze. Null
        /// means no pending roar-to-walk handoff.
        /// </summary>
        private static string? lastSpecialAnimCode = null;
        /// <summary>
        /// Captured from GearRenderer's private tripodAnim field by the Init postfix or by the
        /// update Prefix.
        /// </summary>
        private static AnimationUtil? thunderlordAnimUtilInstance = null;
        /// <summary>
        /// Updated in place, never replaced, so readers keep the same instance. hasTripodPos tells
        /// whether it holds a real value yet.
        /// </summary>
        private static readonly Vec3d currentTripodPos = new Vec3d();
        private static bool hasTripodPos = false;
        /// <summary>
        /// False until the first storm packet arrives. The first packet only records state and
        /// never counts as a transition.
        /// </summary>
        private static bool hasTempStormState = false;
        private static bool lastTempStormActive = false;
        private static ICoreClientAPI? capiRef = null;
        /// <summary>
        /// Each new pre-storm schedule and each world reset increments this. Callbacks capture the
        /// value and exit when it no longer matches.
        /// </summary>
        private static int preStormScheduleGeneration;
        private static bool hasPreStormTarget;
        /// <summary>
        /// Calendar TotalDays at which the next storm is expected. Two targets count as equal when
        /// they differ by at most TotalDaysWindowEpsilonDays.
        /// </summary>
        private static double preStormTargetStartTotalDays;
        private static bool preStormQuakeTriggeredForCurrentStorm;
        private static bool preStormRoarTriggeredForCurrentStorm;
        /// <summary>
        /// Reflection cache used only by the overlay roar. It is separate from the cache in the
        /// update patch class.
        /// </summary>
        private static MethodInfo? overlayStartAnimationMethodCached;
        private static MethodInfo? overlayStopAnimationMethodCached;
        private static bool overlayTriedResolveAnimMethods;

        /// <summary>
        /// World exit: drop captured <c>AnimationUtil</c> / tripod so titlescreen or new world
        /// never reuses a disposed client renderer.
        /// </summary>
        public static void ResetForWorldSwitch()
        {
            thunderlordAnimUtilInstance = null;
            currentTripodPos.X = 0;
            currentTripodPos.Y = 0;
            currentTripodPos.Z = 0;
            hasTripodPos = false;
            forceActive = false;
            forceLevel = 1f;
            animRequestPending = false;
            requestedAnimCode = null;
            freezeRequested = false;
            specialAnimRunning = false;
            lastSpecialAnimCode = null;
            hasTempStormState = false;
            lastTempStormActive = false;
            // Incrementing the generation makes every pre-storm callback still queued on the old
            // client return at its generation check.
            preStormScheduleGeneration++;
            hasPreStormTarget = false;
            preStormTargetStartTotalDays = 0;
            preStormQuakeTriggeredForCurrentStorm = false;
            preStormRoarTriggeredForCurrentStorm = false;
            // With capiRef null, ArmPreStormRoar and every scheduled callback return at once until
            // Init runs again.
            capiRef = null;
            isInitialized = false;
        }

        /// <summary>
        /// Aspect "roar" only. Does not stop render or block <see cref="GearRenderer"/> updateSuperMechState.
        /// </summary>
        public static bool TriggerThunderlordRoarOverlayIfVisible()
        {
            // Leaves forceActive, the request queue and the freeze flags untouched, so the orbit
            // and any pending request are not affected. Returns false when no animator has been
            // captured, when the model is not visible enough, or when StartAnimation cannot be
            // resolved.
            AnimationUtil? animUtil = thunderlordAnimUtilInstance;
            if (animUtil == null)
            {
                return false;
            }

            if (!IsThunderlordVisibleForEffects(animUtil))
            {
                return false;
            }

            // Resolution is tried once only. If the lookup fails, the flag still stays true and
            // every later call returns false at the null check below.
            if (!overlayTriedResolveAnimMethods)
            {
                overlayTriedResolveAnimMethods = true;
                Type? animType = animUtil.GetType();
                overlayStartAnimationMethodCached = animType.GetMethod(
                    "StartAnimation",
                    BindingFlags.Public | BindingFlags.Instance,
                    null,
                    new Type[] { typeof(AnimationMetaData) },
                    null
                );
                overlayStopAnimationMethodCached = animType.GetMethod(
                    "StopAnimation",
                    BindingFlags.Public | BindingFlags.Instance,
                    null,
                    new Type[] { typeof(string) },
                    null
                );
            }

            if (overlayStartAnimationMethodCached == null)
            {
                return false;
            }

            // Stopping "roar" first makes the overlay restart from its beginning when a roar is
            // already playing.
            if (overlayStopAnimationMethodCached != null)
            {
                overlayStopAnimationMethodCached.Invoke(animUtil, new object[] { "roar" });
            }

            AnimationMetaData meta = new AnimationMetaData
            {
                Animation = "roar",
                Code = "roar",
                BlendMode = EnumAnimationBlendMode.Add,
                AnimationSpeed = 0.5f,
                EaseInSpeed = 1f,
                EaseOutSpeed = 1f
            };
            // The weight is set through reflection, so meta is still started unchanged when no
            // Weight member exists.
            TrySetAnimationMetaWeight(meta, 5f);
            overlayStartAnimationMethodCached.Invoke(animUtil, new object[] { meta });
            return true;
        }

        /// <summary>
        /// Visible means the renderer exists, ShouldRender is true and the tint alpha is at least
        /// 0.65. RunForcedUpdate sets alpha to min(1, raisey * 2). With raisey 0.3, alpha is 0.6
        /// and the check fails. With raisey 0.33, alpha is 0.66 and it passes.
        /// </summary>
        private static bool IsThunderlordVisibleForEffects(AnimationUtil animUtil)
        {
            AnimatableRenderer? ar = animUtil.renderer;
            if (ar == null)
            {
                return false;
            }

            if (!ar.ShouldRender)
            {
                return false;
            }

            try
            {
                Vec4f tint = ar.renderColor;
                // A null tint skips the alpha test, so the model counts as visible.
                if (tint != null && tint.A < EffectsMinAlpha)
                {
                    return false;
                }
            }
            catch
            {
                // Ignore tint read issues; treat as visible
            }

            return true;
        }

        private const float EffectsMinAlpha = 0.65f;
        /// <summary>
        /// Lead times are in real milliseconds. The roar fires 4500 ms before the storm's start
        /// time.
        /// </summary>
        private const int PreStormRoarLeadMs = 4500;
        /// <summary>
        /// The quake is timed 22000 ms before the roar, which is 26500 ms before storm start.
        /// </summary>
        private const int PreStormQuakeLeadBeforeRoarMs = 22000;
        /// <summary>
        /// Length of the real-time window over which calendar TotalDays is sampled twice to measure
        /// game speed.
        /// </summary>
        private const int PreStormRoarMeasureMs = 1000;
        /// <summary>
        /// Longest single wait. Longer waits are split into chunks that each re-measure the
        /// calendar rate.
        /// </summary>
        private const int PreStormRoarMaxChunkMs = 60000;
        private const double TotalDaysWindowEpsilonDays = 1e-12;

        /// <summary>
        /// Tries a writable public Weight property, then a public Weight field, then a "weight"
        /// field of any visibility. The first match gets the value. When none exists, nothing
        /// changes.
        /// </summary>
        private static void TrySetAnimationMetaWeight(AnimationMetaData meta, float weight)
        {
            if (meta == null)
            {
                return;
            }

            Type type = meta.GetType();
            PropertyInfo? weightProp = type.GetProperty(
                "Weight",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (weightProp != null && weightProp.CanWrite)
            {
                weightProp.SetValue(meta, weight);
                return;
            }

            FieldInfo? weightField = type.GetField(
                "Weight",
                BindingFlags.Public | BindingFlags.Instance
            );
            if (weightField != null)
            {
                weightField.SetValue(meta, weight);
                return;
            }

            FieldInfo? weightFieldLower = type.GetField(
                "weight",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
            );
            if (weightFieldLower != null)
            {
                weightFieldLower.SetValue(meta, weight);
            }
        }

        /// <summary>
        /// Idempotent. A second call returns before the null check, so null is rejected only while
        /// not yet initialized.
        /// </summary>
        public static void Init(ICoreClientAPI capi)
        {
            if (isInitialized)
            {
                return;
            }

            if (capi == null)
            {
                throw new ArgumentNullException("capi");
            }

            capiRef = capi;
            isInitialized = true;
            harmonyInstance = new Harmony("temporalcall.thunderlord");
        }

        // === Forcing ===

        public static void ForceThunderlordAppear(float level = 1f)
        {
            // Level is clamped to 0..1, and forcing turns on only for a positive result. A level
            // of 1.5 becomes 1 and forces. A level of -0.2 becomes 0 and turns forcing off.
            forceLevel = GameMath.Clamp(level, 0f, 1f);
            forceActive = forceLevel > 0f;
        }

        /// <summary>
        /// Drops any pending request but leaves freezeRequested, specialAnimRunning and
        /// lastSpecialAnimCode as they are.
        /// </summary>
        public static void ClearThunderlordForce()
        {
            forceActive = false;
            animRequestPending = false;
            requestedAnimCode = null;
        }

        /// <summary>
        /// Turns forcing on at full level when it is off, then queues a roar with a freeze. Returns
        /// whether forcing ended up active, which the storm code stores as "roar triggered".
        /// </summary>
        public static bool TriggerThunderlordRoar()
        {
            if (!forceActive)
            {
                ForceThunderlordAppear(1f);
            }
            if (!forceActive)
            {
                return false;
            }
            requestedAnimCode = "roar";
            animRequestPending = true;
            freezeRequested = true;
            // Clearing specialAnimRunning means the freeze is released only after
            // ShouldFreezeMovement sees this new roar running and then finishing.
            specialAnimRunning = false;
            lastSpecialAnimCode = "roar";
            return true;
        }

        /// <summary>
        /// Like a roar, but with lastSpecialAnimCode "idle", which makes ShouldFreezeMovement hold
        /// the orbit until a walk or roar request replaces it.
        /// </summary>
        public static void TriggerThunderlordIdle()
        {
            if (!forceActive)
            {
                ForceThunderlordAppear(1f);
            }
            requestedAnimCode = "idle";
            animRequestPending = true;
            freezeRequested = true;
            specialAnimRunning = false;
            lastSpecialAnimCode = "idle";
        }

        /// <summary>
        /// Walk neither enables forcing nor freezes the orbit. It takes effect on a later frame,
        /// whether or not forcing is still active.
        /// </summary>
        public static void TriggerThunderlordWalk()
        {
            requestedAnimCode = "walk";
            animRequestPending = true;
            // Clearing freezeRequested and lastSpecialAnimCode also releases a hold left by an
            // idle request.
            freezeRequested = false;
            specialAnimRunning = false;
            lastSpecialAnimCode = null;
        }

        /// <summary>
        /// True while a roar request waits to be applied, or while the roar state is active or
        /// running and has not yet finished one iteration. Once Iterations reaches 1, this returns
        /// false even during the ease-out.
        /// </summary>
        public static bool IsThunderlordRoaring()
        {
            AnimationUtil? animUtil = thunderlordAnimUtilInstance;
            if (animUtil == null)
            {
                return false;
            }
            if (animRequestPending && requestedAnimCode == "roar")
            {
                return true;
            }
            IAnimator? animator = animUtil.animator;
            if (animator == null)
            {
                return false;
            }
            RunningAnimation? roarState = animator.GetAnimationState("roar");
            if (roarState == null)
            {
                return false;
            }
            if (!roarState.Active && !roarState.Running)
            {
                return false;
            }
            return roarState.Iterations < 1;
        }

        /// <summary>
        /// Takes the bone's translation from AnimModelMatrix indices 12..14, scales it by 30,
        /// rotates it by the renderer yaw and adds the tripod position. Example: local x 1 becomes
        /// 30; at yaw 90°, yawRad is -π/2, cos is 0 and sin is -1, so the offset is (0, 0, -30)
        /// from the tripod.
        /// </summary>
        public static bool TryGetBoneWorldPosition(string boneName, out Vec3d worldPos)
        {
            // worldPos is set to a zero vector before any early return, so callers always get a
            // non-null out value.
            worldPos = new Vec3d();
            if (string.IsNullOrEmpty(boneName))
            {
                return false;
            }
            AnimationUtil? animUtil = thunderlordAnimUtilInstance;
            if (animUtil == null)
            {
                return false;
            }
            IAnimator? animator = animUtil.animator;
            if (animator == null)
            {
                return false;
            }
            // hasTripodPos is set by either branch of the update Prefix, so at least one update
            // frame must have run.
            if (!hasTripodPos)
            {
                return false;
            }
            // Bone names are matched without regard to case.
            ElementPose? pose = animator.GetPosebyName(boneName, StringComparison.InvariantCultureIgnoreCase);
            if (pose == null || pose.AnimModelMatrix == null)
            {
                return false;
            }
            float[] matrix = pose.AnimModelMatrix;
            if (matrix.Length < 16)
            {
                return false;
            }
            double localX = matrix[12] * 30.0;
            double localY = matrix[13] * 30.0;
            double localZ = matrix[14] * 30.0;

            // Apply entity yaw (rotationDeg.Y). This aligns bone-world origin
            // with the same frame used by WorldDataToScreenPos-based anchors.
            float yawDeg = animUtil.renderer.rotationDeg.Y;
            double yawRad = -yawDeg * GameMath.DEG2RAD;
            double cos = Math.Cos(yawRad);
            double sin = Math.Sin(yawRad);

            double rotX = localX * cos - localZ * sin;
            double rotZ = localX * sin + localZ * cos;
            double rotY = localY;

            worldPos.X = currentTripodPos.X + rotX;
            worldPos.Y = currentTripodPos.Y + rotY;
            worldPos.Z = currentTripodPos.Z + rotZ;
            return true;
        }

        // === Harmony patches ===

        [HarmonyPatch(typeof(GearRenderer), "updateSuperMechState")]
        static class GearRenderer_updateSuperMechState_Patch
        {
            /// <summary>
            /// Reflected private GearRenderer fields. Each stays null when the member is missing,
            /// and every use checks for null first.
            /// </summary>
            private static readonly FieldInfo? RaiseyRelTripodField =
                typeof(GearRenderer).GetField(
                    "raiseyRelTripod",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            private static readonly FieldInfo? TripodAccumField =
                typeof(GearRenderer).GetField(
                    "tripodAccum",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            private static readonly FieldInfo? TripodPosField =
                typeof(GearRenderer).GetField(
                    "tripodPos",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            private static readonly FieldInfo? RaiseyRelGearsField =
                typeof(GearRenderer).GetField(
                    "raiseyRelGears",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            private static readonly FieldInfo? CapiField =
                typeof(GearRenderer).GetField(
                    "capi",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            private static readonly FieldInfo? TripodAnimField =
                typeof(GearRenderer).GetField(
                    "tripodAnim",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            /// <summary>
            /// Shared by StartWalkBase and ApplyAnimationRequest, with a single resolve attempt
            /// guarded by triedResolveAnimMethods.
            /// </summary>
            private static MethodInfo? startAnimationMethodCached;
            private static MethodInfo? startAnimationStringMethodCached;
            private static MethodInfo? stopAnimationMethodCached;
            private static bool triedResolveAnimMethods;
            /// <summary>
            /// Makes the walk resume once per roar. ApplyAnimationRequest clears it when it starts
            /// a roar. HandleRoarToWalkTransition and ShouldFreezeMovement set it.
            /// </summary>
            private static bool roarResumeWalkIssued;
            /// <summary>
            /// OnAnimationEnd members are looked up once, from the type of the first roar Animation
            /// seen.
            /// </summary>
            private static bool triedResolveRoarEndMember;
            private static PropertyInfo? roarOnAnimationEndProp;
            private static FieldInfo? roarOnAnimationEndField;

            /// <summary>
            /// Returning false skips the game's own updateSuperMechState, and RunForcedUpdate
            /// replaces it entirely. While not forcing, the patch observes the renderer, applies a
            /// queued walk, and returns true so the game runs normally.
            /// </summary>
            private static bool Prefix(GearRenderer __instance, float deltaTime, EnumRenderStage stage)
            {
                // When not forcing, the captured animator is kept once set, but the tripod
                // position is refreshed every frame.
                if (!forceActive)
                {
                    // Observe the Thunderlord tripod renderer so we can drive it
                    // while forcing.
                    if (thunderlordAnimUtilInstance == null && TripodAnimField != null)
                    {
                        object? animUtilObj = TripodAnimField.GetValue(__instance);
                        if (animUtilObj is AnimationUtil animUtil)
                        {
                            thunderlordAnimUtilInstance = animUtil;
                        }
                    }

                    // Always track the game's current tripodPos
                    if (TripodPosField != null)
                    {
                        object? tripodPosObj = TripodPosField.GetValue(__instance);
                        if (tripodPosObj is Vec3d tripodPos)
                        {
                            currentTripodPos.X = tripodPos.X;
                            currentTripodPos.Y = tripodPos.Y;
                            currentTripodPos.Z = tripodPos.Z;
                            hasTripodPos = true;
                        }
                    }

                    // A walk queued at storm end is applied here once forcing has stopped.
                    if (animRequestPending && requestedAnimCode == "walk" && thunderlordAnimUtilInstance != null)
                    {
                        ApplyAnimationRequest(thunderlordAnimUtilInstance);
                    }

                    return true;
                }

                // While forcing without a captured animator, tripodAnim is read for this frame
                // only and not stored.
                AnimationUtil? animUtilForce = thunderlordAnimUtilInstance;
                if (animUtilForce == null && TripodAnimField != null)
                {
                    object? animUtilObj = TripodAnimField.GetValue(__instance);
                    animUtilForce = animUtilObj as AnimationUtil;
                }
                // With no animator available, the game's own update runs even though forcing is
                // on.
                if (animUtilForce == null)
                {
                    return true;
                }

                // Execute custom force update
                RunForcedUpdate(__instance, animUtilForce, deltaTime, stage);

                return false;
            }

            /// <summary>
            /// Steps in order: smooth raiseyRelTripod toward forceLevel, advance the orbit angle,
            /// place the tripod, write everything back to the renderer, set yaw, tint and fog, then
            /// run animations. ApplyAnimationRequest runs before OnRenderFrame so a newly started
            /// animation advances on the same frame. The roar handlers run after it so they see
            /// this frame's iteration counts.
            /// </summary>
            private static void RunForcedUpdate(
                GearRenderer instance,
                AnimationUtil animUtil,
                float deltaTime,
                EnumRenderStage stage
            )
            {
                // --- Weather force logic ---
                float targetRaisey = GameMath.Clamp(forceLevel, 0f, 1f);

                // Read the game's current value for smoothing toward the forced target
                float raiseyRel = targetRaisey;
                if (RaiseyRelTripodField != null)
                {
                    object? raiseyObj = RaiseyRelTripodField.GetValue(instance);
                    if (raiseyObj is float currentRaisey)
                    {
                        raiseyRel = currentRaisey;
                    }
                }

                // The frame time is clamped to 0..0.5 s, and the smoothing fraction is dt * 3,
                // capped at 1. Example: dt 0.1 gives 0.3, so raisey goes 0 → 0.3 → 0.51 toward 1.
                // A dt of 0.34 s or more, or a dt of 0, snaps raisey to the target at once.
                float dtSafe = GameMath.Clamp(deltaTime, 0f, 0.5f);
                float lerpSpeed = dtSafe <= 0f ? 1f : GameMath.Clamp(dtSafe * 3f, 0f, 1f);
                float newRaisey = raiseyRel + (targetRaisey - raiseyRel) * lerpSpeed;

                // Write back to GearRenderer.raiseyRelTripod
                if (RaiseyRelTripodField != null)
                {
                    RaiseyRelTripodField.SetValue(instance, newRaisey);
                }

                // --- Compute position (replicate updateSuperMechState pos logic) ---
                double tripodAccum = 0.0;
                if (TripodAccumField != null)
                {
                    object? accumObj = TripodAccumField.GetValue(instance);
                    if (accumObj is double accum)
                    {
                        tripodAccum = accum;
                    }
                }

                // When tripodPos cannot be read as a Vec3d, a zero vector is used, and it is
                // written back unless the orbit code below moves it.
                Vec3d newPos = new Vec3d();
                if (TripodPosField != null)
                {
                    object? posObj = TripodPosField.GetValue(instance);
                    if (posObj is Vec3d pos)
                    {
                        newPos = pos;
                    }
                }

                // Checked before ApplyAnimationRequest runs. On the frame a roar or idle is
                // requested, its state is not active yet. While frozen, the angle and position
                // stay unchanged but are still written back.
                bool freezeMovement = ShouldFreezeMovement(animUtil);

                // Attempt to read capi player position
                ICoreClientAPI? capi = null;
                if (CapiField != null)
                {
                    object? capiObj = CapiField.GetValue(instance);
                    capi = capiObj as ICoreClientAPI;
                }

                if (!freezeMovement && capi != null)
                {
                    IClientPlayer? player = capi.World.Player;
                    EntityPos? playerPos = (player as IPlayer)?.Entity?.Pos;
                    if (playerPos != null)
                    {
                        // Angle step per frame is dt / 50 * (0.33 + raisey) * 1.2. With dt 0.02
                        // and raisey 1, that is 0.0004 * 1.33 * 1.2 ≈ 0.00064 radians. The modulo
                        // keeps the accumulator bounded.
                        tripodAccum += (deltaTime / 50.0) * (0.33f + newRaisey) * 1.2f;
                        tripodAccum %= 500000.0;

                        // Orbit radius is 300 plus (1 - raisey) * 900. At raisey 1 the radius is
                        // 300, and at raisey 0 it is 1200. The tripod always sits at sea level.
                        float pullInfluence = (1f - newRaisey) * 900f;
                        newPos.X = playerPos.X + Math.Sin(tripodAccum) * (300.0 + pullInfluence);
                        newPos.Y = capi.World.SeaLevel;
                        newPos.Z = playerPos.Z + Math.Cos(tripodAccum) * (300.0 + pullInfluence);
                    }
                }

                // Write back position and accum
                if (TripodAccumField != null)
                {
                    TripodAccumField.SetValue(instance, tripodAccum);
                }
                if (TripodPosField != null)
                {
                    TripodPosField.SetValue(instance, newPos);
                }

                // Track the current foreboding-driven tripod position for animator-pose sampling.
                currentTripodPos.X = newPos.X;
                currentTripodPos.Y = newPos.Y;
                currentTripodPos.Z = newPos.Z;
                hasTripodPos = true;

                // --- Drive visuals from existing AnimationUtil ---

                // Orient the Thunderlord's model along its orbit
                animUtil.renderer.rotationDeg.Y = (float)(tripodAccum % GameMath.TWOPI + GameMath.PI) * GameMath.RAD2DEG;

                // Alpha based on raisey (fully visible at >= 0.5)
                float renderAlpha = Math.Min(1f, newRaisey * 2f);
                // Uses a fixed grey tint. Alpha follows raisey, so raisey 0.25 gives alpha 0.5.
                animUtil.renderer.renderColor.Set(0.5f, 0.5f, 0.5f, renderAlpha);

                // Fog effect according to raiseyRelGears (compatible with GearRenderer)
                if (RaiseyRelGearsField != null)
                {
                    object? raiseyGearsObj = RaiseyRelGearsField.GetValue(instance);
                    if (raiseyGearsObj is float raiseyGears)
                    {
                        // FogAffectedness is 1 - clamp(raiseyGears * 2.2 - 0.5, 0, 0.9). A
                        // raiseyGears of 0 gives 1. A value of 0.5 gives 1 - 0.6 = 0.4. Values of
                        // about 0.636 or more reach the cap and give 0.1.
                        animUtil.renderer.FogAffectedness = 1f - GameMath.Clamp(raiseyGears * 2.2f - 0.5f, 0f, 0.9f);
                    }
                }

                // Animation update
                ApplyAnimationRequest(animUtil);
                animUtil.OnRenderFrame(deltaTime, stage);
                HandleRoarToWalkTransition(animUtil);
                CleanupFinishedRoar(animUtil);
            }

            /// <summary>
            /// Stops a roar that has completed one cycle and whose easing has fallen to 0.001 or
            /// below, so a finished roar does not stay registered on the animator.
            /// </summary>
            private static void CleanupFinishedRoar(AnimationUtil animUtil)
            {
                IAnimator? animator = animUtil.animator;
                if (animator == null)
                {
                    return;
                }
                RunningAnimation? roarState = animator.GetAnimationState("roar");
                if (roarState == null)
                {
                    return;
                }
                if (roarState.Iterations >= 1 && roarState.EasingFactor <= 0.001f)
                {
                    animUtil.StopAnimation("roar");
                }
            }

            private static void HandleRoarToWalkTransition(AnimationUtil animUtil)
            {
                // Roar was armed as ease-in/hold/ease-out (see EnsureRoarEndsEaseOut + ApplyAnimationRequest).
                // When roar finishes, start walk once (Add blend) so legs keep moving.
                if (lastSpecialAnimCode != "roar")
                {
                    return;
                }
                IAnimator? animator = animUtil.animator;
                if (animator == null)
                {
                    return;
                }
                RunningAnimation? roarState = animator.GetAnimationState("roar");
                if (roarState == null)
                {
                    return;
                }

                // The end mode is forced to EaseOut every frame, before the end check below.
                EnsureRoarEndsEaseOut(roarState);

                // The cycle counts as ended either through the iteration count or when progress
                // reaches 99.9%, whichever comes first.
                bool roarCycleEnded = roarState.Iterations >= 1 || roarState.AnimProgress >= 0.999f;
                if (!roarCycleEnded)
                {
                    return;
                }

                // Mid-storm roars must not be replaced by walk while swarm is active.
                // Let TriggerThunderlordWalk (storm end) own walk; otherwise process an in-flight request first.
                if (animRequestPending && !string.Equals(requestedAnimCode, "walk", StringComparison.Ordinal))
                {
                    return;
                }

                // ShouldFreezeMovement may already have started the walk through StartWalkBase and
                // set this guard during the same roar.
                if (roarResumeWalkIssued)
                {
                    return;
                }

                roarResumeWalkIssued = true;

                // Releases the freeze and queues a walk, then applies it at once instead of
                // waiting for the next frame.
                specialAnimRunning = false;
                freezeRequested = false;
                lastSpecialAnimCode = null;
                requestedAnimCode = "walk";
                animRequestPending = true;
                ApplyAnimationRequest(animUtil);
            }

            /// <summary>
            /// Force roar to ease out softly. Without this, <see cref="RunningAnimation"/> may inherit
            /// EaseOutTime zero from bad metadata while iterations complete — hard snap to idle / walk.
            /// </summary>
            private static void EnsureRoarEndsEaseOut(RunningAnimation roarState)
            {
                if (roarState == null)
                {
                    return;
                }
                Animation? anim = roarState.Animation;
                if (anim == null)
                {
                    return;
                }
                // Looks for OnAnimationEnd as a property and as a field, then falls back to
                // lowercase onAnimationEnd for whichever was not found.
                if (!triedResolveRoarEndMember)
                {
                    triedResolveRoarEndMember = true;
                    Type type = anim.GetType();
                    roarOnAnimationEndProp = type.GetProperty(
                        "OnAnimationEnd",
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                    );
                    roarOnAnimationEndField = type.GetField(
                        "OnAnimationEnd",
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                    );
                    if (roarOnAnimationEndProp == null)
                    {
                        roarOnAnimationEndProp = type.GetProperty(
                            "onAnimationEnd",
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                        );
                    }
                    if (roarOnAnimationEndField == null)
                    {
                        roarOnAnimationEndField = type.GetField(
                            "onAnimationEnd",
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                        );
                    }
                }
                try
                {
                    // When the property exists, the field is never consulted.
                    if (roarOnAnimationEndProp != null)
                    {
                        object? end = roarOnAnimationEndProp.GetValue(anim);
                        if (
                            end is EnumEntityAnimationEndHandling h
                            && h != EnumEntityAnimationEndHandling.EaseOut
                        )
                        {
                            roarOnAnimationEndProp.SetValue(anim, EnumEntityAnimationEndHandling.EaseOut);
                        }
                        return;
                    }
                    if (roarOnAnimationEndField != null)
                    {
                        object? end = roarOnAnimationEndField.GetValue(anim);
                        if (
                            end is EnumEntityAnimationEndHandling h
                            && h != EnumEntityAnimationEndHandling.EaseOut
                        )
                        {
                            roarOnAnimationEndField.SetValue(anim, EnumEntityAnimationEndHandling.EaseOut);
                        }
                    }
                }
                catch
                {
                    // If Animation end mode cannot be updated, roar still completes via Iterations + CleanupFinishedRoar.
                }
            }

            /// <summary>
            /// Starts walk directly, with no request flags and without stopping other animations.
            /// The walk blends in additively while a finished roar is still easing out.
            /// </summary>
            private static void StartWalkBase(AnimationUtil animUtil)
            {
                if (!triedResolveAnimMethods)
                {
                    triedResolveAnimMethods = true;
                    Type? animType = animUtil.GetType();
                    startAnimationMethodCached = animType.GetMethod(
                        "StartAnimation",
                        BindingFlags.Public | BindingFlags.Instance,
                        null,
                        new Type[] { typeof(AnimationMetaData) },
                        null
                    );
                    stopAnimationMethodCached = animType.GetMethod(
                        "StopAnimation",
                        BindingFlags.Public | BindingFlags.Instance,
                        null,
                        new Type[] { typeof(string) },
                        null
                    );
                }
                if (startAnimationMethodCached == null)
                {
                    return;
                }
                AnimationMetaData walkMeta = new AnimationMetaData
                {
                    Animation = "walk",
                    Code = "walk",
                    BlendMode = EnumAnimationBlendMode.Add,
                    AnimationSpeed = 0.1f
                };
                startAnimationMethodCached.Invoke(animUtil, new object[] { walkMeta });
            }

            /// <summary>
            /// Same lookup order as the outer class's weight helper: writable Weight property, then
            /// public Weight field, then a "weight" field of any visibility.
            /// </summary>
            private static void TrySetAnimationMetaWeight(AnimationMetaData meta, float weight)
            {
                if (meta == null)
                {
                    return;
                }
                Type type = meta.GetType();
                PropertyInfo? weightProp = type.GetProperty(
                    "Weight",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (weightProp != null && weightProp.CanWrite)
                {
                    weightProp.SetValue(meta, weight);
                    return;
                }
                FieldInfo? weightField = type.GetField(
                    "Weight",
                    BindingFlags.Public | BindingFlags.Instance
                );
                if (weightField != null)
                {
                    weightField.SetValue(meta, weight);
                    return;
                }
                FieldInfo? weightFieldLower = type.GetField(
                    "weight",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                );
                if (weightFieldLower != null)
                {
                    weightFieldLower.SetValue(meta, weight);
                }
            }

            /// <summary>
            /// Consumes the pending request once. Nothing happens when no request is pending or
            /// when the code is null or empty.
            /// </summary>
            private static void ApplyAnimationRequest(AnimationUtil animUtil)
            {
                if (!animRequestPending || string.IsNullOrEmpty(requestedAnimCode))
                {
                    return;
                }

                if (!triedResolveAnimMethods)
                {
                    triedResolveAnimMethods = true;
                    Type? animType = animUtil.GetType();
                    startAnimationMethodCached = animType.GetMethod(
                        "StartAnimation",
                        BindingFlags.Public | BindingFlags.Instance,
                        null,
                        new Type[] { typeof(AnimationMetaData) },
                        null
                    );
                    stopAnimationMethodCached = animType.GetMethod(
                        "StopAnimation",
                        BindingFlags.Public | BindingFlags.Instance,
                        null,
                        new Type[] { typeof(string) },
                        null
                    );
                }

                // If StartAnimation cannot be resolved, the request is discarded so it is not
                // retried every frame.
                if (startAnimationMethodCached == null)
                {
                    animRequestPending = false;
                    requestedAnimCode = null;
                    return;
                }

                string requested = requestedAnimCode;
                // Stops the two codes not requested. A roar or idle is also stopped itself so it
                // restarts from its beginning. A running walk is not stopped, and StartAnimation
                // is called over it. Example: a "roar" request stops walk, idle and then roar,
                // before starting roar.
                if (stopAnimationMethodCached != null)
                {
                    if (requested != "walk") stopAnimationMethodCached.Invoke(animUtil, new object[] { "walk" });
                    if (requested != "idle") stopAnimationMethodCached.Invoke(animUtil, new object[] { "idle" });
                    if (requested != "roar") stopAnimationMethodCached.Invoke(animUtil, new object[] { "roar" });
                    if (requested == "roar" || requested == "idle")
                    {
                        stopAnimationMethodCached.Invoke(animUtil, new object[] { requested });
                    }
                }

                if (requested == "roar")
                {
                    // Arm for next roar-end → walk detection (HandleRoarToWalkTransition).
                    roarResumeWalkIssued = false;
                    AnimationMetaData meta = new AnimationMetaData
                    {
                        Animation = "roar",
                        Code = "roar",
                        BlendMode = EnumAnimationBlendMode.Add,
                        AnimationSpeed = 0.5f,
                        EaseInSpeed = 1f,
                        EaseOutSpeed = 1f
                    };
                    TrySetAnimationMetaWeight(meta, 5f);
                    startAnimationMethodCached.Invoke(animUtil, new object[] { meta });
                }
                else if (requested == "idle")
                {
                    // Slower idle: smoother blend when idle → walk on storm end.
                    AnimationMetaData meta = new AnimationMetaData
                    {
                        Animation = "idle",
                        Code = "idle",
                        BlendMode = EnumAnimationBlendMode.Add,
                        AnimationSpeed = 0.1f,
                        EaseInSpeed = 1f,
                        EaseOutSpeed = 3.5f
                    };
                    TrySetAnimationMetaWeight(meta, 5f);
                    startAnimationMethodCached.Invoke(animUtil, new object[] { meta });
                }
                else if (requested == "walk")
                {
                    AnimationMetaData meta = new AnimationMetaData
                    {
                        Animation = "walk",
                        Code = "walk",
                        BlendMode = EnumAnimationBlendMode.Add,
                        AnimationSpeed = 0.1f
                    };
                    startAnimationMethodCached.Invoke(animUtil, new object[] { meta });
                }
                else
                {
                    animRequestPending = false;
                    requestedAnimCode = null;
                    return;
                }

                // Cleared only after StartAnimation has been invoked, so the request is used up
                // whether or not the animation shows.
                animRequestPending = false;
                requestedAnimCode = null;
            }

            /// <summary>
            /// Holds the orbit while a requested idle or roar plays. An idle request holds it as
            /// long as lastSpecialAnimCode stays "idle", even before idle starts. A roar that has
            /// completed one iteration hands over to walk once and releases the hold. When neither
            /// plays, the freeze ends only if one was seen running before. Otherwise
            /// freezeRequested stays set and this frame moves.
            /// </summary>
            private static bool ShouldFreezeMovement(AnimationUtil animUtil)
            {
                if (!freezeRequested)
                {
                    return false;
                }

                IAnimator? animator = animUtil.animator;
                if (animator == null)
                {
                    return false;
                }

                RunningAnimation? roarState = animator.GetAnimationState("roar");
                RunningAnimation? idleState = animator.GetAnimationState("idle");
                bool roarActive = roarState != null && (roarState.Active || roarState.Running);
                bool idleActive = idleState != null && (idleState.Active || idleState.Running);

                if (idleActive)
                {
                    specialAnimRunning = true;
                    return true;
                }
                // Before ApplyAnimationRequest has started idle, its state is not active yet, so
                // this holds the orbit anyway.
                if (lastSpecialAnimCode == "idle")
                {
                    return true;
                }
                if (roarActive)
                {
                    if (roarState != null)
                    {
                        EnsureRoarEndsEaseOut(roarState);
                        // Second pass: after roar has cycled (Iterations >= 1), invoke walk start
                        // while roar is still visible but about to ease out — overlap blend avoids stop+snap idle.
                        if (
                            lastSpecialAnimCode == "roar"
                            && roarState.Iterations >= 1
                        )
                        {
                            if (!roarResumeWalkIssued)
                            {
                                StartWalkBase(animUtil);
                                roarResumeWalkIssued = true;
                            }
                            specialAnimRunning = false;
                            freezeRequested = false;
                            lastSpecialAnimCode = null;
                            return false;
                        }
                    }
                    specialAnimRunning = true;
                    return true;
                }

                // Reached on the first frame of a roar request, before the roar starts. Returning
                // false without clearing freezeRequested lets the next frame freeze.
                if (!specialAnimRunning)
                {
                    return false;
                }
                // The special animation was seen and has now stopped, so the freeze is released
                // and the handoff state cleared.
                specialAnimRunning = false;
                freezeRequested = false;
                lastSpecialAnimCode = null;
                return false;
            }
        }

        [HarmonyPatch(typeof(GearRenderer), "Init")]
        static class GearRenderer_Init_Patch
        {
            private static readonly FieldInfo? TripodAnimField =
                typeof(GearRenderer).GetField(
                    "tripodAnim",
                    BindingFlags.Instance | BindingFlags.NonPublic
                );

            /// <summary>
            /// Captures the tripod animator as soon as the renderer initializes, so triggers and
            /// bone queries work before the first update frame.
            /// </summary>
            static void Postfix(GearRenderer __instance)
            {
                if (TripodAnimField == null)
                {
                    return;
                }
                object? animUtilObj = TripodAnimField.GetValue(__instance);
                if (animUtilObj is AnimationUtil animUtil)
                {
                    thunderlordAnimUtilInstance = animUtil;
                }
            }
        }

        /// <summary>
        /// Tracks storm state from each server temporal-storm packet. The pre-storm quake and roar
        /// are armed while idle, a roar fires on the idle-to-active edge, and on the active-to-idle
        /// edge the force is released and a forced creature then walks off.
        /// </summary>
        [HarmonyPatch(typeof(SystemTemporalStability), "onServerData")]
        static class SystemTemporalStability_onServerData_Patch
        {
            static void Postfix(TemporalStormRunTimeData data)
            {
                if (data == null)
                {
                    return;
                }

                // nextStormTotalDays is read from the same packet on idle packets and on the
                // active-to-idle edge.
                bool active = data.nowStormActive;

                // Only start pre-storm arming from a real idle->active transition.
                // A first server packet received while a storm is already active must
                // not trigger a spontaneous roar outside the passive window.
                if (!hasTempStormState)
                {
                    hasTempStormState = true;
                    lastTempStormActive = active;
                    if (!active)
                    {
                        ArmPreStormRoar(data.nextStormTotalDays);
                    }
                    return;
                }

                // Refresh pre-storm arming while idle (server sends periodic pre-storm packets).
                // A re-signup at the same nextStorm value must not reset the scheduled quake/roar.
                if (!active)
                {
                    // On the active-to-idle edge this arms first, and then the block below clears
                    // the target and arms again. The second arm advances the generation, so only
                    // its schedule stays live.
                    ArmPreStormRoar(data.nextStormTotalDays);
                }

                // Clearing the target makes queued pre-storm callbacks fail their checks. The
                // storm-start roar is skipped when the pre-storm roar already fired for this
                // storm.
                if (!lastTempStormActive && active)
                {
                    hasPreStormTarget = false;
                    preStormQuakeTriggeredForCurrentStorm = false;
                    if (!preStormRoarTriggeredForCurrentStorm)
                    {
                        preStormRoarTriggeredForCurrentStorm = TriggerThunderlordRoar();
                    }
                }
                // Reset for the next storm, then arm a schedule toward the new nextStormTotalDays.
                if (lastTempStormActive && !active)
                {
                    hasPreStormTarget = false;
                    preStormQuakeTriggeredForCurrentStorm = false;
                    preStormRoarTriggeredForCurrentStorm = false;
                    ArmPreStormRoar(data.nextStormTotalDays);
                    // The walk is requested after the force is cleared, because ClearThunderlordForce
                    // drops pending requests. The walk is then applied on the next unforced frame.
                    if (forceActive)
                    {
                        ClearThunderlordForce();
                        TriggerThunderlordWalk();
                    }
                }
                // Also read by every scheduler callback, which stops once a storm is active.
                lastTempStormActive = active;
            }
        }

        // === Pre-storm roar anticipation ===

        private static void ArmPreStormRoar(double startTotalDays)
        {
            if (capiRef == null)
            {
                return;
            }
            if (
                hasPreStormTarget
                && Math.Abs(preStormTargetStartTotalDays - startTotalDays) <= TotalDaysWindowEpsilonDays
            )
            {
                return;
            }

            preStormScheduleGeneration++;
            hasPreStormTarget = true;
            preStormTargetStartTotalDays = startTotalDays;
            preStormQuakeTriggeredForCurrentStorm = false;
            preStormRoarTriggeredForCurrentStorm = false;
            int gen = preStormScheduleGeneration;
            // Defer past OnSpawned → storm-end sync (calendar may not be final yet).
            capiRef.Event.RegisterCallback(
                (_) => SchedulePreStormRoarChunk(gen),
                1
            );
        }

        /// <summary>
        /// Samples calendar TotalDays, waits PreStormRoarMeasureMs, samples again, and from the
        /// difference works out days per real millisecond. With that rate it converts the days left
        /// into a wait for the quake, or, once the quake has fired, for the roar. Every step
        /// rechecks generation, target, fired flag and storm state, because any of them may have
        /// changed while waiting.
        /// </summary>
        private static void SchedulePreStormRoarChunk(int gen)
        {
            if (capiRef == null)
            {
                return;
            }
            if (gen != preStormScheduleGeneration)
            {
                return;
            }
            if (!hasPreStormTarget)
            {
                return;
            }
            if (preStormRoarTriggeredForCurrentStorm)
            {
                return;
            }
            if (lastTempStormActive)
            {
                return;
            }
            double targetStartTotalDays = preStormTargetStartTotalDays;
            double daysA = capiRef.World.Calendar.TotalDays;
            // A target at or before the current calendar time schedules nothing.
            if (targetStartTotalDays <= daysA)
            {
                return;
            }

            capiRef.Event.RegisterCallback((_) =>
            {
                if (capiRef == null)
                {
                    return;
                }
                if (gen != preStormScheduleGeneration)
                {
                    return;
                }
                if (
                    !hasPreStormTarget
                    || Math.Abs(preStormTargetStartTotalDays - targetStartTotalDays)
                        > TotalDaysWindowEpsilonDays
                )
                {
                    return;
                }
                if (preStormRoarTriggeredForCurrentStorm)
                {
                    return;
                }
                if (lastTempStormActive)
                {
                    return;
                }

                double daysB = capiRef.World.Calendar.TotalDays;
                double deltaDays = daysB - daysA;
                // A calendar that stood still or went backward over the window gives no usable
                // rate, so measuring is retried after a full chunk.
                if (deltaDays <= 0)
                {
                    capiRef.Event.RegisterCallback(
                        (__) => SchedulePreStormRoarChunk(gen),
                        PreStormRoarMaxChunkMs
                    );
                    return;
                }

                // Example: 0.0002 days pass in 1000 ms, so daysPerMs is 2e-7. With 0.01 days left,
                // that gives 50000 ms to start, 45500 ms to the roar and 23500 ms to the quake.
                double daysPerMs = deltaDays / PreStormRoarMeasureMs;
                double daysUntilStart = targetStartTotalDays - daysB;
                if (daysUntilStart <= 0)
                {
                    return;
                }
                double msUntilStart = daysUntilStart / daysPerMs;
                double msUntilRoar = msUntilStart - PreStormRoarLeadMs;
                double msUntilQuake = msUntilRoar - PreStormQuakeLeadBeforeRoarMs;

                // The quake comes first. The roar is scheduled only by a chunk that runs after the
                // quake has been recorded as fired.
                if (!preStormQuakeTriggeredForCurrentStorm)
                {
                    // Do not treat the pre-storm quake as satisfied until it actually fires;
                    // the roar is scheduled only after that.
                    if (msUntilQuake <= 0)
                    {
                        // A quake already due fires now. The next chunk then re-measures, and if
                        // the quake did not take, it tries again after about one second.
                        FirePreStormQuake(gen, targetStartTotalDays);
                        SchedulePreStormRoarChunk(gen);
                        return;
                    }
                    // Clamped before the cast so a very long wait cannot overflow int.
                    int quakeWaitMs = msUntilQuake > int.MaxValue
                        ? int.MaxValue
                        : (int)Math.Round(msUntilQuake);
                    if (quakeWaitMs > PreStormRoarMaxChunkMs)
                    {
                        // Cap chunking; re-measure the calendar rate on the next chunk.
                        capiRef.Event.RegisterCallback(
                            (__) => SchedulePreStormRoarChunk(gen),
                            PreStormRoarMaxChunkMs
                        );
                        return;
                    }
                    // Within one chunk, the quake fires at its computed time and is followed by a
                    // new measurement that times the roar.
                    capiRef.Event.RegisterCallback(
                        (__) =>
                        {
                            FirePreStormQuake(gen, targetStartTotalDays);
                            SchedulePreStormRoarChunk(gen);
                        },
                        quakeWaitMs
                    );
                    return;
                }

                // The roar is already due, for example after a long chunk or when the calendar
                // runs fast, so it fires now.
                if (msUntilRoar <= 0)
                {
                    FirePreStormRoar(gen, targetStartTotalDays);
                    return;
                }
                int roarWaitMs = msUntilRoar > int.MaxValue
                    ? int.MaxValue
                    : (int)Math.Round(msUntilRoar);
                // Roar waits longer than 60000 ms are split the same way as quake waits,
                // re-measuring the rate each time.
                if (roarWaitMs > PreStormRoarMaxChunkMs)
                {
                    capiRef.Event.RegisterCallback(
                        (__) => SchedulePreStormRoarChunk(gen),
                        PreStormRoarMaxChunkMs
                    );
                    return;
                }

                capiRef.Event.RegisterCallback(
                    (__) => FirePreStormRoar(gen, targetStartTotalDays),
                    roarWaitMs
                );
            }, PreStormRoarMeasureMs);
        }

        /// <summary>
        /// Fires the quake only while this schedule is current, the target matches, the quake has
        /// not fired and no storm is active. The flag records TriggerPreStormQuakeIfReady's result.
        /// While that result is false, each chunk retries the quake about once per second and no
        /// pre-storm roar is scheduled. The storm-start edge then plays the roar instead.
        /// </summary>
        private static void FirePreStormQuake(int gen, double expectedStartTotalDays)
        {
            if (capiRef == null)
            {
                return;
            }
            if (gen != preStormScheduleGeneration)
            {
                return;
            }
            if (!hasPreStormTarget)
            {
                return;
            }
            // Any replace/retarget sets hasPreStormTarget false; window mismatch blocks stale callbacks.
            if (Math.Abs(preStormTargetStartTotalDays - expectedStartTotalDays) > TotalDaysWindowEpsilonDays)
            {
                return;
            }
            if (preStormQuakeTriggeredForCurrentStorm)
            {
                return;
            }
            if (lastTempStormActive)
            {
                return;
            }
            preStormQuakeTriggeredForCurrentStorm = TemporalStormQuakeSystem.TriggerPreStormQuakeIfReady();
        }

        /// <summary>
        /// Same validity checks as the quake. The fired flag also makes the storm-start edge skip
        /// its own roar.
        /// </summary>
        private static void FirePreStormRoar(int gen, double expectedStartTotalDays)
        {
            if (capiRef == null)
            {
                return;
            }
            if (gen != preStormScheduleGeneration)
            {
                return;
            }
            if (!hasPreStormTarget)
            {
                return;
            }
            if (Math.Abs(preStormTargetStartTotalDays - expectedStartTotalDays) > TotalDaysWindowEpsilonDays)
            {
                return;
            }
            if (preStormRoarTriggeredForCurrentStorm)
            {
                return;
            }
            if (lastTempStormActive)
            {
                return;
            }
            // Only consume the pre-storm window when the foreboding roar actually starts.
            if (TriggerThunderlordRoar())
            {
                preStormRoarTriggeredForCurrentStorm = true;
            }
        }
    }
}
