/*
 * Makes bears and wolves react to fire on the server: a torch held by the nearest player, a torch
 * item lying close by, or a burning firepit. Each tick, OnGameTick does animation upkeep, runs
 * timed scans for thrown torches and firepits, then decides whether the animal is eligible to be
 * afraid. When it is, SwitchMode and ApplyOverride stop the AI task manager and start injected
 * tasks or a manual mover, while GateVanillaTasks holds back other tasks through
 * OnShouldExecuteTask; ClearOverride undoes all of this. A fear timer counts down, and a
 * torch-caused fear that ends with firebrave allowed leaves the animal ignoring torches. Persist
 * mirrors the brave flag, active flag, mode and seconds left into WatchedAttributes, and
 * Initialize reads them back.
 */
using System;
using System.Linq;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;  // AI tasks & EntityBehaviorTaskAI

namespace FearTheFireMod
{
    /// <summary>
    /// Attached once per entity. The constructor casts the entity to EntityAgent, so attaching it
    /// to any other entity type throws at construction.
    /// </summary>
    public class FearTheFireBehavior : EntityBehavior
    {
        // =========================================================
        // Flags & state
        // =========================================================
        private enum FearMode { None, IdleWatch, Flee, StayClose, FleeFirepit }
        /// <summary>
        /// Records what started the current fear. Only Torch lets the timer's end grant firebrave.
        /// Firepit changes the bear and wolf choices in DecideInitialMode and the attack reaction
        /// in OnAttackedBy.
        /// </summary>
        private enum FearSource { None, Torch, Firepit }

        /// <summary>
        /// Null when neither the entity's Api nor the world's Api is a server API; Log checks for
        /// this before writing.
        /// </summary>
        private readonly ICoreServerAPI sapi;
        private readonly EntityAgent self;

        /// <summary>
        /// Set from substrings of the entity code path. The torch logic needs one of these two
        /// flags to be true, but the firepit scan and flee in OnGameTick run for any entity
        /// carrying this behavior.
        /// </summary>
        private bool isBear;
        private bool isWolf;

        // Timer + state
        private float fearSecRem;
        /// <summary>
        /// True while an override is applied: ApplyOverride sets it and ClearOverride clears it.
        /// fearSecRem can keep counting down while this is false, for example after the torch is
        /// lowered.
        /// </summary>
        private bool  fearActive;
        /// <summary>
        /// When set, OnGameTick skips all fire logic unless FIREPITS_IGNORE_FIREBRAVE is on. Only a
        /// thrown torch in CheckThrownTorchTrigger clears it again.
        /// </summary>
        private bool  firebrave;
        private FearMode currentMode = FearMode.None;
        /// <summary>
        /// Remembers the last mode chosen by SwitchMode. ClearOverride does not reset it, so
        /// OnGameTick can restore the mode when the fire source returns mid-timer.
        /// </summary>
        private FearMode lastMode   = FearMode.None;
        /// <summary>
        /// Reset to None by ClearOverride. OnGameTick saves and restores it around the interruption
        /// so a torch fear still grants firebrave when its timer runs out.
        /// </summary>
        private FearSource fearSource = FearSource.None;
        // A thrown torch counts as the fire while the fear timer it started runs.
        private bool thrownTorchFire;

        // Cached target & torch state
        private EntityPlayer trackedPlayer;
        /// <summary>
        /// Compared only against the fresh torch state to log equip and unequip changes; it has no
        /// effect on behavior.
        /// </summary>
        private bool lastTorchUp;
        /// <summary>
        /// Stops the first tick from logging a spurious change, since lastTorchUp has no meaningful
        /// value before it.
        /// </summary>
        private bool torchStateInitialized;

        // Tasks for IdleWatch/Flee/StayClose
        private AiTaskIdle            idleTask;
        /// <summary>
        /// These five task instances are created once by EnsureTasks. GateVanillaTasks compares
        /// tasks to them by reference, so they must not be replaced while an override runs.
        /// </summary>
        private AiTaskLookAtEntityR   lookTask;
        private AiTaskFleeEntity      fleeTask;
        private AiTaskStayCloseToEntity stayCloseTask;
        private AiTaskStayInRangeR    stayRangeTask;

        // Background timers
        private float firepitScanIn;
        /// <summary>
        /// Counts down to the next item scan; OnGameTick resets it to 0.25 s, so nearby items are
        /// checked four times a second.
        /// </summary>
        private float thrownTorchScanIn;
        /// <summary>
        /// Set after any torch item is seen, whether the fear roll succeeded or not, and drained by
        /// dt each tick. Scans are skipped while it is above zero.
        /// </summary>
        private float thrownTorchCooldownRem;

        // Movement & enforcement
        private FirepitFleeMover fleeFire;
        /// <summary>
        /// Created lazily in the StayClose case of ApplyOverride and reused for later StayClose
        /// periods. Ticked from OnGameTick only for wolves.
        /// </summary>
        private OrbitMover        orbit;

        // Flight behavior
        private const double FIREPIT_RADIUS = 20.0;

        /// <summary>
        /// Updated only when a scan finds a pit and never cleared. It is the avoid point for
        /// FirepitFleeMover, and ApplyOverride falls back to the animal's own position while it is
        /// still null.
        /// </summary>
        private Vec3d lastFirepitPos = null;

        // HUD/status ticking
        private double statusAccum;

        // Bear idle stance
        private string bearStandCode;

        // Task slots
        private const int SLOT_LOOK = 6;
        /// <summary>
        /// The idle, flee, stay-close and stay-in-range tasks all use SLOT_FEAR, while the look
        /// task uses SLOT_LOOK. This lets the gaze run next to whichever movement task is active.
        /// </summary>
        private const int SLOT_FEAR = 7;
        /// <summary>
        /// Guards EnsureTasks so that tasks are added and the gate is subscribed once per behavior
        /// instance.
        /// </summary>
        private bool tasksAdded;

        // Debug
        private string lastUsedTask = "none";

        /// <summary>
        /// Only caches references and species flags here; persisted state is loaded later in
        /// Initialize.
        /// </summary>
        public FearTheFireBehavior(Entity entity) : base(entity)
        {
            self = (EntityAgent)entity;
            // Tries the entity's own Api first and then the world's; on a client both casts yield
            // null.
            sapi = (entity.Api as ICoreServerAPI) ?? (entity.World.Api as ICoreServerAPI);

            // A path such as "wolf-male" sets isWolf. A code path that is missing gives the empty
            // string, which leaves both flags false.
            string path = entity.Code?.Path ?? "";
            isBear = path.Contains("bear");
            isWolf = path.Contains("wolf");
        }

        // =========================================================
        // Run animation helpers
        // =========================================================
        private void StopFirepitFleeIfAny()
        {
            // Exceptions from the mover's Stop are swallowed, so cleanup in ApplyOverride and
            // ClearOverride always carries on.
            try
            {
                if (fleeFire != null && fleeFire.IsRunning)
                {
                    fleeFire.Stop();
                }
            }
            catch { }
        }

        /// <summary>
        /// First stops standing, idle and rearing stances, then returns if a movement animation is
        /// already playing. Otherwise it tries run, charge and walk in that order and keeps the
        /// first one the manager reports as active, so a model without "run" falls back to charge
        /// or walk.
        /// </summary>
        private void StartRunAnimIfNone()
        {
            var am = self.AnimManager;

            // ALWAYS kill idle-ish/lying stances first
            if (am.IsAnimationActive("stand"))      am.StopAnimation("stand");
            if (am.IsAnimationActive("idle"))       am.StopAnimation("idle");
            if (am.IsAnimationActive("idlealert"))  am.StopAnimation("idlealert");
            if (am.IsAnimationActive("rear"))       am.StopAnimation("rear");

            // Already running a motion anim? keep it
            if (am.IsAnimationActive("run") || am.IsAnimationActive("charge") || am.IsAnimationActive("walk"))
                return;

            // Order is preference: "run" is tried first and "walk" last.
            string[] candidates = { "run", "charge", "walk" };
            foreach (var code in candidates)
            {
                var md = new AnimationMetaData
                {
                    Code = code,
                    Animation = code,
                    AnimationSpeed = 1f,
                    EaseInSpeed = 1f,
                    EaseOutSpeed = 1f
                }.Init();

                am.StartAnimation(md);
                if (am.IsAnimationActive(code)) break;
            }
        }

        /// <summary>
        /// Applies only during an active Flee, and only once the horizontal speed is large enough.
        /// For example, motion X 0.006 and Z 0.008 gives 0.000036 + 0.000064 = 0.0001, which is not
        /// below the threshold, so the run animation is forced.
        /// </summary>
        private void EnsureFleeAnimRunning()
        {
            if (!fearActive || currentMode != FearMode.Flee) return;

            double vx = self.ServerPos?.Motion.X ?? 0;
            double vz = self.ServerPos?.Motion.Z ?? 0;
            if (vx * vx + vz * vz < 0.0001) return;

            StartRunAnimIfNone();
        }

        /// <summary>
        /// The non-fear counterpart of EnsureFleeAnimRunning: it gives a visibly moving animal a
        /// movement animation. It leaves lying, sleeping or sitting animals alone and does nothing
        /// while fear is active.
        /// </summary>
        private void EnsureMoveAnimIfMoving()
        {
            if (fearActive) return;

            double vx = self.ServerPos?.Motion.X ?? 0;
            double vz = self.ServerPos?.Motion.Z ?? 0;
            // The squared threshold 0.0004 means a horizontal speed of at least 0.02 per tick; X
            // 0.015 with Z 0.01 gives 0.000325 and is ignored.
            if (vx * vx + vz * vz < 0.0004) return;

            var am = self.AnimManager;
            if (am.IsAnimationActive("run") || am.IsAnimationActive("walk") || am.IsAnimationActive("charge"))
                return;

            // An animal in a resting pose keeps that pose even while it drifts.
            if (am.IsAnimationActive("lay") || am.IsAnimationActive("sleep") || am.IsAnimationActive("lie") || am.IsAnimationActive("sit"))
                return;

            string[] candidates = { "run", "charge", "walk" };
            foreach (var code in candidates)
            {
                var md = new AnimationMetaData
                {
                    Code = code,
                    Animation = code,
                    AnimationSpeed = 1f,
                    EaseInSpeed = 1f,
                    EaseOutSpeed = 1f
                }.Init();

                am.StartAnimation(md);
                if (am.IsAnimationActive(code)) break;
            }
        }

        // =========================================================
        // Thrown torch detection
        // =========================================================
        private void CheckThrownTorchTrigger()
        {
            // After any torch sighting the next check waits for the cooldown, so one item lying
            // nearby triggers at most one roll per cooldown.
            if (thrownTorchCooldownRem > 0f) return;

            // Looks within 3 blocks horizontally and vertically of the animal and keeps only
            // dropped item entities.
            var aroundItems = self.World.GetEntitiesAround(
                self.ServerPos.XYZ, 3f, 3f, e => e is EntityItem
            ) ?? Array.Empty<Entity>();

            if (!aroundItems.Any()) return;

            // Only the first torch stack found is rolled for; the method returns after it whatever
            // the roll gave.
            foreach (var ent in aroundItems)
            {
                var eItem = ent as EntityItem;
                var stack = eItem?.Itemstack;

                if (stack != null && FearTheFireSystem.IsTorch(stack))
                {
                    double chance = FearTheFireSystem.THROWN_TORCH_CHANCE;

                    // With THROWN_TORCH_CHANCE 0.4, a draw of 0.35 triggers fear and 0.41 does
                    // nothing.
                    if (self.World.Rand.NextDouble() <= chance)
                    {
                        // This is the only place that clears firebrave, and it runs before the
                        // firebrave early return in OnGameTick. A brave animal that gets scared
                        // here is handled as afraid in the same tick.
                        firebrave = false;
                        fearSource = FearSource.Torch;
                        // Math.Max only extends a running timer: with 5 s left and a 30 s duration
                        // it becomes 30, and with 40 s left it stays 40.
                        fearSecRem = Math.Max(fearSecRem, FearTheFireSystem.FEAR_DURATION_SECONDS);

                        // May return null when no living player is within 24 blocks; the Flee
                        // override is then applied with no tracked player.
                        var nearestThrowPlayer = FindNearestPlayerWithin(24f);
                        SwitchMode(FearMode.Flee, nearestThrowPlayer, $"[ThrownTorch] Torch near {Label()} → flee & remove firebrave [{Remaining()}]");
                        // Keeps the animal eligible in OnGameTick while the timer runs, even if no
                        // player holds a torch. ClearOverride resets it.
                        thrownTorchFire = true;
                        Persist();
                    }

                    // The cooldown applies to both a successful and a failed roll.
                    thrownTorchCooldownRem = FearTheFireSystem.THROWN_TORCH_COOLDOWN;
                    return;
                }
            }
        }

        // =========================================================
        // Animation hygiene
        // =========================================================
        private void HygieneStopRunIfLayingOrStill()
        {
            // Runs only outside fear, where vanilla AI may leave a run, walk or charge animation
            // playing after the animal has stopped.
            if (fearActive) return;

            var am = self.AnimManager;

            bool laying = am.IsAnimationActive("lay") || am.IsAnimationActive("sleep") ||
                          am.IsAnimationActive("lie") || am.IsAnimationActive("sit");

            // Uses the sum of absolute values, so X 0.00004 with Z 0.00005 counts as still
            // (0.00009 < 0.0001).
            bool noPosMotion = (Math.Abs(self.ServerPos?.Motion.X ?? 0) +
                                Math.Abs(self.ServerPos?.Motion.Z ?? 0) < 0.0001);

            if (laying || noPosMotion)
            {
                if (am.IsAnimationActive("run") || am.IsAnimationActive("walk") || am.IsAnimationActive("charge"))
                {
                    if (am.IsAnimationActive("run"))    am.StopAnimation("run");
                    if (am.IsAnimationActive("walk"))   am.StopAnimation("walk");
                    if (am.IsAnimationActive("charge")) am.StopAnimation("charge");
                }
            }
        }

        // =========================================================
        // Firepit detection + “freeze”
        // =========================================================
        private bool TryFindLitFirepitWithin(float radius, out Vec3d pos)
        {
            // Scans a horizontal disc of the given radius over four block layers and returns the
            // center of the first lit firepit found. It tries block-entity reflection first and
            // then the block code path for each position.
            pos = null;

            var ba = self.World.BlockAccessor;
            if (ba == null) { Log("[FirepitScan] No BlockAccessor"); return false; }

            var origin = self.ServerPos.AsBlockPos;
            // For radius 7.5, R is 8 and r2 is 56.25. Offset (8,0) gives 64 and is skipped, while
            // (7,2) gives 53 and is scanned.
            int R = (int)Math.Ceiling(radius);
            double r2 = radius * radius;

            // The configured code list is used when present; the inline list applies only when the
            // configuration value is null.
            string[] typeCodes = FearTheFireSystem.FIREPIT_BLOCK_CODES ?? new[] { "firepit-lit", "firepit_lit", "firepit" };

            // Layers from one block below to two above the animal's block, so a pit on a ledge
            // three blocks up is not seen.
            for (int dy = -1; dy <= 2; dy++)
            {
                int y = origin.Y + dy;

                for (int dx = -R; dx <= R; dx++)
                {
                    for (int dz = -R; dz <= R; dz++)
                    {
                        if (dx * dx + dz * dz > r2) continue;

                        var p = new BlockPos(origin.X + dx, y, origin.Z + dz);

                        var be = ba.GetBlockEntity(p);
                        if (be != null)
                        {
                            try
                            {
                                var t = be.GetType();
                                string tn = t.Name ?? "";
                                string tf = t.FullName ?? "";
                                // The block entity counts as a firepit when its type's short or
                                // full name contains "firepit", ignoring case.
                                bool looksLikePit = tn.IndexOf("firepit", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                    tf.IndexOf("firepit", StringComparison.OrdinalIgnoreCase) >= 0;

                                if (looksLikePit)
                                {
                                    bool burning = false;

                                    // The first candidate found that is a bool property decides
                                    // the result, even when its value is false; later names are
                                    // not consulted.
                                    foreach (var pn in new[] { "IsBurning", "isBurning", "Burning", "burning", "IsLit", "isLit" })
                                    {
                                        var pi = t.GetProperty(pn, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                        if (pi != null && pi.PropertyType == typeof(bool))
                                        {
                                            burning = (bool)pi.GetValue(be);
                                            break;
                                        }
                                    }

                                    // Fields are checked only when the property pass left burning
                                    // false.
                                    if (!burning)
                                    {
                                        foreach (var fn in new[] { "IsBurning", "isBurning", "Burning", "burning", "IsLit", "isLit" })
                                        {
                                            var fi = t.GetField(fn, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                            if (fi != null && fi.FieldType == typeof(bool))
                                            {
                                                burning = (bool)fi.GetValue(be);
                                                break;
                                            }
                                        }
                                    }

                                    // Last fallback: the first listed member that holds a positive
                                    // int, float or double counts as burning. A member of any
                                    // other type is passed over.
                                    if (!burning)
                                    {
                                        foreach (var burnTimeName in new[] { "FuelBurnTime", "fuelBurnTime", "BurnTime", "burnTime", "FuelBurnTimeRemaining", "burnTimeRemaining" })
                                        {
                                            var pi = t.GetProperty(burnTimeName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                            if (pi != null)
                                            {
                                                var val = pi.GetValue(be);
                                                if (val is int ii && ii > 0) { burning = true; break; }
                                                if (val is float ff && ff > 0) { burning = true; break; }
                                                if (val is double dd && dd > 0) { burning = true; break; }
                                            }
                                        }
                                    }

                                    if (burning)
                                    {
                                        // Center of the block, so the flee mover steers away from
                                        // the middle of the pit.
                                        pos = new Vec3d(p.X + 0.5, p.Y + 0.5, p.Z + 0.5);
                                        Log($"[FirepitScan] Burning firepit BE at {p.X}/{p.Y}/{p.Z} (type={t.FullName})");
                                        return true;
                                    }
                                    else if (FearTheFireSystem.LOG)
                                    {
                                        Log($"[FirepitScan] Firepit BE found but not burning at {p.X}/{p.Y}/{p.Z} (type={t.FullName})");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A reflection failure only logs; the same position is still
                                // checked by block code path below.
                                Log($"[FirepitScan] BE reflection error at {p.X}/{p.Y}/{p.Z}: {ex.Message}");
                            }
                        }

                        // The path check runs even after a block entity was found but judged not
                        // burning, so a matching path can still report this position as lit.
                        var code = ba.GetBlock(p)?.Code?.Path;
                        if (code != null)
                        {
                            // A path matches when it contains any non-empty entry of typeCodes, or
                            // contains "firepit" together with "lit" or "burn", all ignoring case.
                            bool genericPit = code.IndexOf("firepit", StringComparison.OrdinalIgnoreCase) >= 0;
                            bool genericLit = code.IndexOf("lit", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                              code.IndexOf("burn", StringComparison.OrdinalIgnoreCase) >= 0;

                            bool matched = false;
                            for (int i = 0; i < typeCodes.Length && !matched; i++)
                            {
                                var cand = typeCodes[i];
                                if (!string.IsNullOrEmpty(cand) && code.IndexOf(cand, StringComparison.OrdinalIgnoreCase) >= 0) matched = true;
                            }
                            if (matched || (genericPit && genericLit))
                            {
                                pos = new Vec3d(p.X + 0.5, p.Y + 0.5, p.Z + 0.5);
                                Log($"[FirepitScan] Lit firepit by path match \"{code}\" at {p.X}/{p.Y}/{p.Z}");
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached only when no layer and no offset matched, which happens after the full scan.
            Log($"[FirepitScan] No lit firepit within {radius:0.#}m around {Label()}");
            return false;
        }

        /// <summary>
        /// Clears all movement controls and horizontal motion on both the server and local
        /// positions, and stops movement and stance animations. Callers that want the bear's
        /// stance, as IdleWatch does, must start it again afterwards. Any exception is swallowed.
        /// </summary>
        private void HardStopLocomotion()
        {
            try
            {
                var c = self.ServerControls;
                if (c != null)
                {
                    c.Left = c.Right = c.Forward = c.Backward = false;
                    c.Sprint = false;
                    c.Jump = false;
                    c.Sneak = false;
                }

                self.ServerPos.Motion.X = 0;
                self.ServerPos.Motion.Z = 0;
                self.Pos.Motion.X = 0;
                self.Pos.Motion.Z = 0;

                var am = self.AnimManager;
                if (am.IsAnimationActive("run"))       am.StopAnimation("run");
                if (am.IsAnimationActive("walk"))      am.StopAnimation("walk");
                if (am.IsAnimationActive("charge"))    am.StopAnimation("charge");
                if (am.IsAnimationActive("idle"))      am.StopAnimation("idle");
                if (am.IsAnimationActive("stand"))     am.StopAnimation("stand");
                if (am.IsAnimationActive("idlealert")) am.StopAnimation("idlealert");
                if (am.IsAnimationActive("rear"))      am.StopAnimation("rear");
            }
            catch { }
        }

        private bool IsNearLitFirepit(double radius, out Vec3d pitPos)
        {
            pitPos = null;

            var ba = self.World.BlockAccessor;
            if (ba == null) return false;

            int R = (int)Math.Ceiling(radius);
            const int stepCoarse = 2;

            var origin = new BlockPos((int)self.ServerPos.X, (int)self.ServerPos.Y, (int)self.ServerPos.Z);
            double r2 = radius * radius;

            for (int dy = -1; dy <= 2; dy++)
            {
                for (int dx = -R; dx <= R; dx += stepCoarse)
                {
                    for (int dz = -R; dz <= R; dz += stepCoarse)
                    {
                        if (dx * dx + dz * dz > r2) continue;

                        var p = new BlockPos(origin.X + dx, origin.Y + dy, origin.Z + dz);
                        var code = ba.GetBlock(p)?.Code?.Path;
                        if (code != null &&
                            code.IndexOf("firepit", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            code.IndexOf("lit", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            pitPos = new Vec3d(p.X + 0.5, p.Y + 0.5, p.Z + 0.5);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Bear only. If the remembered stance is still playing it does nothing; otherwise it stops
        /// movement animations and tries stand, idlealert, rear and idle, remembering the first one
        /// that becomes active.
        /// </summary>
        private void StartBearStandAnim()
        {
            if (!isBear) return;
            if (bearStandCode != null && self.AnimManager.IsAnimationActive(bearStandCode)) return;

            var am = self.AnimManager;
            if (am.IsAnimationActive("run"))    am.StopAnimation("run");
            if (am.IsAnimationActive("walk"))   am.StopAnimation("walk");
            if (am.IsAnimationActive("charge")) am.StopAnimation("charge");

            string[] candidates = { "stand", "idlealert", "rear", "idle" };
            foreach (var code in candidates)
            {
                var md = new AnimationMetaData
                {
                    Code = code,
                    Animation = code,
                    AnimationSpeed = 1f,
                    EaseInSpeed = 1f,
                    EaseOutSpeed = 1f
                }.Init();

                am.StartAnimation(md);
                if (am.IsAnimationActive(code))
                {
                    // Remembered so StopBearStandAnim stops exactly the stance that was started.
                    bearStandCode = code;
                    return;
                }
            }
        }

        /// <summary>
        /// Clears the remembered code even when the animation had already ended, so the next
        /// StartBearStandAnim tries the candidates again.
        /// </summary>
        private void StopBearStandAnim()
        {
            if (!isBear) return;
            if (bearStandCode != null && self.AnimManager.IsAnimationActive(bearStandCode))
            {
                self.AnimManager.StopAnimation(bearStandCode);
            }
            bearStandCode = null;
        }

        // =========================================================
        // EntityBehavior overrides
        // =========================================================
        public override string PropertyName() => "fearTheFire";

        /// <summary>
        /// Reads back the values written by Persist; missing keys give not brave, inactive, None
        /// and zero seconds.
        /// </summary>
        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            base.Initialize(properties, typeAttributes);

            var root = entity.WatchedAttributes;
            firebrave    = root.GetBool("fearTheFire_firebrave", false);
            fearActive   = root.GetBool("fearTheFire_active",    false);
            // Stored as the enum's integer, so 0 is None and reordering FearMode would change the
            // meaning of saved values.
            currentMode  = (FearMode)root.GetInt("fearTheFire_mode", 0);
            fearSecRem   = (float)root.GetDouble("fearTheFire_secs", 0.0);
        }

        /// <summary>
        /// Writes only firebrave, the active flag, the mode and the seconds left; lastMode,
        /// fearSource and the tracked player live only in memory.
        /// </summary>
        private void Persist()
        {
            var root = entity.WatchedAttributes;
            root.SetBool("fearTheFire_firebrave", firebrave);
            root.SetBool("fearTheFire_active",    fearActive);
            root.SetInt ("fearTheFire_mode",      (int)currentMode);
            root.SetDouble("fearTheFire_secs",    fearSecRem);
            entity.MarkTagsDirty();
        }

        /// <summary>
        /// 12.345 s formats as "12.3s left", and a negative value shows as "0.0s left".
        /// </summary>
        private string Remaining() => $"{Math.Max(0f, fearSecRem):0.0}s left";

        /// <summary>Gate vanilla AI while an override is active (only allow our tasks).</summary>
        private bool GateVanillaTasks(IAiTask task)
        {
            if (!fearActive) return true;

            switch (currentMode)
            {
                case FearMode.FleeFirepit:
                    return task == lookTask;

                case FearMode.Flee:
                    return task == fleeTask || task == lookTask;

                case FearMode.StayClose:
                    return task == stayCloseTask || task == stayRangeTask || task == lookTask;

                case FearMode.IdleWatch:
                    if (task == idleTask || task == lookTask) return true;
                    // Lets a watching bear use vanilla melee once the tracked player is closer
                    // than BEAR_TOO_CLOSE_ATTACK.
                    if (isBear && trackedPlayer != null &&
                        task is Vintagestory.GameContent.AiTaskMeleeAttack &&
                        DistanceTo(trackedPlayer) < FearTheFireSystem.BEAR_TOO_CLOSE_ATTACK)
                        return true;

                    return false;

                default:
                    return false;
            }
        }

        /// <summary>Call this from your server code when the animal gets attacked by a player.</summary>
        public void OnAttackedBy(IServerPlayer attacker)
        {
            // Has an effect only while a fear override is active and the animal is not brave.
            if (!fearActive || firebrave) return;
            if (attacker?.Entity == null) return;

            // A draw below 0.20 flees, 0.20 to 0.50 does nothing, and 0.50 or above takes the last
            // branch; for example, 0.35 only logs.
            double r = self.World.Rand.NextDouble();
            if (r < 0.20)
            {
                SwitchMode(FearMode.Flee, attacker.Entity, "Player attack: 20% flee [" + Remaining() + "]");
            }
            else if (r < 0.50)
            {
                Log($"Attack: 30% nothing for {Label()} [{Remaining()}]");
            }
            else
            {
                // A firepit-caused fear never turns into firebrave; the attacked animal flees
                // instead.
                if (fearSource == FearSource.Firepit)
                {
                    SwitchMode(FearMode.Flee, attacker.Entity, "Player attack: 50% (firepit source) → flee [" + Remaining() + "]");
                }
                else
                {
                    if (FearTheFireSystem.Config.AllowFirebrave)
                    {
                        firebrave = true;
                        // firebrave is set before ClearOverride, which leaves that flag untouched,
                        // so the animal returns to vanilla AI and later ticks take the firebrave
                        // early return.
                        ClearOverride("Player attack: 50% revert vanilla + firebrave [" + Remaining() + "]");
                    }
                    else
                    {
                        SwitchMode(FearMode.Flee, attacker.Entity, "Player attack: 50% (firebrave disabled) → flee [" + Remaining() + "]");
                    }
                }
            }
            // Runs for every roll outcome, including the "nothing" branch.
            Persist();
        }

        // =========================================================
        // Main tick
        // =========================================================
        public override void OnGameTick(float dt)
        {
            // Server-only logic; dead entities are skipped entirely.
            if (self.World.Side != EnumAppSide.Server) return;
            if (!self.Alive) return;

            // Order matters: hygiene stops stale run animations first, then the two ensure methods
            // start one only if the animal really moves.
            HygieneStopRunIfLayingOrStill();
            EnsureMoveAnimIfMoving();
            EnsureFleeAnimRunning();

            // Timers
            thrownTorchCooldownRem = Math.Max(0f, thrownTorchCooldownRem - dt);
            thrownTorchScanIn -= dt;
            if (thrownTorchScanIn <= 0f)
            {
                thrownTorchScanIn = 0.25f;
                CheckThrownTorchTrigger();
            }

            // A brave animal skips firepit and torch handling unless FIREPITS_IGNORE_FIREBRAVE is
            // set, and any override still active is cleared once. The thrown torch scan above
            // still ran, so it can make the animal afraid again.
            if (firebrave && !FearTheFireSystem.FIREPITS_IGNORE_FIREBRAVE)
            {
                if (fearActive)
                {
                    ClearOverride("Became firebrave while running [" + Remaining() + "]");
                    Persist();
                }
                StatusTick(dt, torchUp: false);
                return;
            }

            // Firepit scan
            firepitScanIn -= dt;
            // The scan interval is at least 0.2 s even if the configured value is smaller or zero.
            if (firepitScanIn <= 0f)
            {
                firepitScanIn = Math.Max(0.2f, FearTheFireSystem.FIREPIT_SCAN_INTERVAL);

                bool pitFound = TryFindLitFirepitWithin(FearTheFireSystem.FIREPIT_FEAR_RADIUS, out var foundPit);
                // Keeps the last found pit so the mover can keep avoiding it between scans.
                if (pitFound)
                    lastFirepitPos = foundPit;

                // A firebrave animal only gets here when FIREPITS_IGNORE_FIREBRAVE is set, and
                // then flees the pit like any other.
                if (pitFound &&
                    (!firebrave || FearTheFireSystem.FIREPITS_IGNORE_FIREBRAVE))
                {
                    Log($"[Firepit] Lit firepit detected within {FearTheFireSystem.FIREPIT_FEAR_RADIUS:0.#}m → flee (ignoreFirebrave={FearTheFireSystem.FIREPITS_IGNORE_FIREBRAVE})");
                    EnsureTasks();
                    // Only the first detection switches mode; while already fleeing, later scans
                    // just move the avoid point.
                    if (currentMode != FearMode.FleeFirepit)
                    {
                        fearSource = FearSource.Firepit;
                        // No timer is started here: firepit flight lasts as long as scans keep
                        // finding the pit, and the fear source is set before the switch.
                        SwitchMode(FearMode.FleeFirepit, null, "Lit firepit nearby → flee [" + Remaining() + "]");
                    }
                    else if (fleeFire != null && lastFirepitPos != null)
                    {
                        fleeFire.UpdateAvoidPos(lastFirepitPos);
                    }
                }
                else if (currentMode == FearMode.FleeFirepit)
                {
                    Log("[Firepit] Firepit no longer detected → clearing flee override");
                    ClearOverride("Lit firepit cleared → restoring vanilla");
                }
            }

            // While fleeing a firepit, torch handling is skipped entirely and only the timer
            // drains.
            if (currentMode == FearMode.FleeFirepit && fleeFire != null)
            {
                fleeFire.Tick(dt);
                if (fearSecRem > 0f) fearSecRem = Math.Max(0f, fearSecRem - dt);
                StatusTick(dt, torchUp: false);
                return;
            }

            // Torch detection
            var plr = FindNearestPlayerWithin(FearTheFireSystem.DETECTION_RADIUS);
            bool torchUp = plr != null && FearTheFireSystem.PlayerHasTorch(plr);

            // The first tick only seeds lastTorchUp, so no equip message is logged at spawn.
            if (!torchStateInitialized)
            {
                lastTorchUp = torchUp;
                torchStateInitialized = true;
            }
            else if (torchUp != lastTorchUp)
            {
                if (torchUp) Log($"Torch re-equipped by {plr?.Player?.PlayerName ?? "player"} near {Label()} [{Remaining()}]");
                else         Log($"Torch unequipped near {Label()} [{Remaining()}]");
                lastTorchUp = torchUp;
            }

            // A firebrave animal (here only with FIREPITS_IGNORE_FIREBRAVE) ignores torches.
            bool eligible = !firebrave && (isBear || isWolf) && (torchUp || (thrownTorchFire && fearSecRem > 0f));

            // Not eligible
            if (!eligible)
            {
                // lastMode keeps the mode that was interrupted so it can be re-applied if the
                // torch comes back while the timer still runs; ClearOverride resets currentMode
                // but not lastMode. The fear source is kept too, so a torch fear still grants
                // firebrave when its timer ends.
                if (fearActive) { lastMode = currentMode; var source = fearSource; ClearOverride("No fire source nearby: restoring vanilla (timer continues) [" + Remaining() + "]"); fearSource = source; Persist(); }

                // The timer drains while the animal is not eligible. With 10 s left when the torch
                // goes down, fear ends in 10 s unless the torch returns first.
                if (fearSecRem > 0f)
                {
                    fearSecRem = Math.Max(0f, fearSecRem - dt);
                    if (fearSecRem <= 0f)
                    {
                        // Firebrave is granted only for a torch source and when the configuration
                        // allows it.
                        if (fearSource == FearSource.Torch && FearTheFireSystem.Config.AllowFirebrave)
                        {
                            firebrave = true;
                            Log($"Timer ended: {(isWolf ? "wolf" : "bear")} {Label()} gains firebrave [0.0s left]");
                        }
                        else
                        {
                            Log($"Timer ended: {(isWolf ? "wolf" : "bear")} {Label()} no firebrave (source={fearSource}) [0.0s left]");
                        }
                        // Called even though the override may already be cleared; it resets the
                        // fear source, which is why the check above reads it first.
                        ClearOverride("Timer ended, vanilla AI restored [0.0s left]");
                        Persist();
                    }
                }

                StatusTick(dt, torchUp);
                return;
            }

            // Eligible but timer empty and not running: start timer and pick initial mode
            if (fearSecRem <= 0f && !fearActive)
            {
                // Held-torch fear starts only within 16 blocks, even when DETECTION_RADIUS is
                // larger. A farther torch bearer keeps the timer idle.
                if (torchUp && plr != null && DistanceTo(plr) < 16.0)
                {
                    fearSource = FearSource.Torch;
                    // Starts from the full duration, whatever was left before.
                    fearSecRem = FearTheFireSystem.FEAR_DURATION_SECONDS;
                    trackedPlayer = plr;

                    Log($"[Torch] Starting fear timer ({fearSecRem:0.#}s) source=Torch");
                    DecideInitialMode(plr);
                    Persist();
                }

                StatusTick(dt, torchUp);
                return;
            }

            // Timer active — (re)apply mode if needed
            trackedPlayer = plr ?? trackedPlayer;

            // Restores the interrupted mode when the fire source comes back while the timer still
            // runs; lastMode None means no mode was ever chosen.
            if (!fearActive && lastMode != FearMode.None)
            {
                SwitchMode(lastMode, trackedPlayer ?? plr, "Fire source re-appeared during timer [" + Remaining() + "]");
                Persist();
            }

            // When OrbitMover.Tick returns false, orbiting is restarted around the tracked player.
            if (fearActive && isWolf && currentMode == FearMode.StayClose && orbit != null)
            {
                if (!orbit.Tick(dt)) orbit.Start(trackedPlayer);
            }

            // Counts down while eligible; reaching zero follows the same ending as the ineligible
            // path above.
            fearSecRem = Math.Max(0f, fearSecRem - dt);
            if (fearSecRem <= 0f)
            {
                if (fearSource == FearSource.Torch && FearTheFireSystem.Config.AllowFirebrave)
                {
                    firebrave = true;
                    Log($"Timer ended: {(isWolf ? "wolf" : "bear")} {Label()} gains firebrave [0.0s left]");
                }
                else
                {
                    Log($"Timer ended: {(isWolf ? "wolf" : "bear")} {Label()} no firebrave (source={fearSource}) [0.0s left]");
                }
                ClearOverride("Timer ended, vanilla AI restored [0.0s left]");
                Persist();
            }

            StatusTick(dt, torchUp);
        }

        /// <summary>
        /// Logging only, once per second of accumulated dt. Because of the early returns, the bear
        /// stance refresh below runs only when LOG is on and the one-second gate passes.
        /// </summary>
        private void StatusTick(float dt, bool torchUp)
        {
            if (!fearActive && fearSecRem <= 0f) return;
            if (!FearTheFireSystem.LOG) return;

            statusAccum += dt;
            // The accumulator resets to zero rather than subtracting one second, so any excess
            // time is dropped.
            if (statusAccum < 1.0) return;
            statusAccum = 0;

            string plname = trackedPlayer?.Player?.PlayerName ?? "none";
            string dist = (trackedPlayer == null) ? "-" : DistanceTo(trackedPlayer).ToString("0.0");
            string orbitStatus = (orbit == null)
                ? "n/a"
                : (!orbit.IsRunning ? "stopped" : $"running(active={orbit.PathActive},ready={orbit.PathReady})");

            if (isBear && fearActive && currentMode == FearMode.IdleWatch)
                StartBearStandAnim();

            Log(
                $"Status: {Label()} type={(isWolf ? "wolf" : "bear")} active={fearActive} mode={currentMode} lastMode={lastMode} " +
                $"timer={Remaining()} brave={firebrave} torch={torchUp} player={plname} dist={dist} task={lastUsedTask} orbit={orbitStatus}"
            );
        }

        /// <summary>
        /// Chooses the starting mode from weights in the configuration, each clamped to 0..1 and
        /// then normalized. Does nothing for a brave animal.
        /// </summary>
        private void DecideInitialMode(EntityPlayer plr)
        {
            float Clamp01(float t) => (t < 0f) ? 0f : (t > 1f ? 1f : t);

            if (firebrave) return;
            EnsureTasks();

            var rand = self.World.Rand.NextDouble();

            if (isBear)
            {
                float pIdle   = Clamp01(FearTheFireSystem.Config.BearProbIdleWatch);
                float pAttack = Clamp01(FearTheFireSystem.Config.BearProbAttackAnyway);
                float pFlee   = Clamp01(FearTheFireSystem.Config.BearProbFlee);

                // Weights 0.5, 0.2 and 0.3 sum to 1.0, giving tIdle 0.5 and tAttack 0.7, so a draw
                // of 0.6 picks attack. If all weights are zero, both thresholds are 0 and the bear
                // always flees.
                float sum = Math.Max(0.0001f, pIdle + pAttack + pFlee);
                double tIdle   = pIdle / sum;
                double tAttack = tIdle + (pAttack / sum);

                if (rand < tIdle)
                {
                    SwitchMode(FearMode.IdleWatch, plr, $"Bear: {pIdle:P0} idle/watch [{Remaining()}]");
                }
                else if (rand < tAttack)
                {
                    // The attack branch hands control back to vanilla AI; near a firepit this
                    // happens without granting firebrave.
                    if (fearSource == FearSource.Firepit)
                    {
                        ClearOverride($"Bear: {pAttack:P0} attacks anyway near firepit (no firebrave) [{Remaining()}]");
                    }
                    else if (FearTheFireSystem.Config.AllowFirebrave)
                    {
                        firebrave = true;
                        ClearOverride($"Bear: {pAttack:P0} attacks anyway (firebrave) [{Remaining()}]");
                    }
                    else
                    {
                        SwitchMode(FearMode.IdleWatch, plr, $"Bear: {pAttack:P0} attacks anyway (no firebrave allowed) → idle/watch [{Remaining()}]");
                    }
                }
                else
                {
                    SwitchMode(FearMode.Flee, plr, $"Bear: {pFlee:P0} flee [{Remaining()}]");
                }
            }
            else if (isWolf)
            {
                // A firepit source skips the roll and always flees.
                if (fearSource == FearSource.Firepit)
                {
                    SwitchMode(FearMode.Flee, plr, "Wolf (firepit): flee [" + Remaining() + "]");
                    return;
                }

                float pClose = Clamp01(FearTheFireSystem.Config.WolfProbStayClose);
                float pFlee  = Clamp01(FearTheFireSystem.Config.WolfProbFlee);

                // pClose 0.6 and pFlee 0.2 give a sum of 0.8 and tClose 0.75, so draws below 0.75
                // stay close.
                float sum = Math.Max(0.0001f, pClose + pFlee);
                double tClose = pClose / sum;

                if (rand < tClose)
                {
                    SwitchMode(FearMode.StayClose, plr, $"Wolf: {pClose:P0} stay close without attacking [{Remaining()}]");
                }
                else
                {
                    SwitchMode(FearMode.Flee, plr, $"Wolf: {pFlee:P0} flee [{Remaining()}]");
                }
            }
        }

        /// <summary>
        /// Re-selecting the active mode does not restart tasks. It re-freezes and re-stances an
        /// idle bear or retargets the orbit, then logs. Any other change updates both mode fields
        /// and applies the override.
        /// </summary>
        private void SwitchMode(FearMode mode, EntityPlayer plr, string note)
        {
            if (fearActive && currentMode == mode)
            {
                if (mode == FearMode.IdleWatch)
                {
                    HardStopLocomotion();
                    if (isBear) StartBearStandAnim();
                }
                if (mode == FearMode.StayClose && orbit != null && plr != null)
                {
                    orbit.TargetEntity = plr;
                }
                if (mode == FearMode.IdleWatch && isBear) StartBearStandAnim();

                Log($"{note}: {Label()} -> {mode} (unchanged) [{Remaining()}]");
                return;
            }

            currentMode = mode;
            lastMode = mode;
            ApplyOverride(mode, plr, note);
        }

        // Helper: run a task and return its type name + chosen slot
        private string ExecuteAndName(EntityBehaviorTaskAI ai, IAiTask task, int slot)
        {
            ai.TaskManager.ExecuteTask(task, slot);
            string name = task.GetType().Name;
            return $"{name}(slot {slot})";
        }

        /// <summary>
        /// Marks fear as active and sets the target before looking up the task AI, so the flags are
        /// set even when that behavior is missing.
        /// </summary>
        private void ApplyOverride(FearMode mode, EntityPlayer plr, string note)
        {
            fearActive = true;
            trackedPlayer = plr;

            var ai = self.GetBehavior<EntityBehaviorTaskAI>();
            if (ai == null) { Log("No EntityBehaviorTaskAI found"); return; }

            // EnsureTasks must run before any ExecuteAndName call, since the task fields stay null
            // until it does.
            EnsureTasks();
            StopFirepitFleeIfAny();

            // We take over completely
            ai.TaskManager.StopTasks();
            lastUsedTask = "none";

            switch (mode)
            {
                // Idle in the fear slot plus gaze in the look slot; the bear stance comes after
                // HardStopLocomotion because that call stops stand animations.
                case FearMode.IdleWatch:
                    HardStopLocomotion();
                    lastUsedTask = ExecuteAndName(ai, idleTask, SLOT_FEAR); // idle in fear slot
                    ExecuteAndName(ai, lookTask, SLOT_LOOK);                // gaze in look slot
                    StopOrbitIfAny();
                    if (isBear) StartBearStandAnim();
                    break;

                case FearMode.Flee:
                    lastUsedTask = ExecuteAndName(ai, fleeTask, SLOT_FEAR);
                    StopOrbitIfAny();
                    StopBearStandAnim();
                    StartRunAnimIfNone();
                    break;

                // Orbiting is tried first; if OrbitMover.Start returns false, the stay-in-range
                // task takes the fear slot instead.
                case FearMode.StayClose:
                    if (orbit == null)
                    {
                        orbit = new OrbitMover(
                            self,
                            FearTheFireSystem.ORBIT_MOVE_SPEED,
                            FearTheFireSystem.WOLF_ORBIT_MIN,
                            FearTheFireSystem.WOLF_ORBIT_MAX,
                            FearTheFireSystem.ORBIT_RETARGET_MIN,
                            FearTheFireSystem.ORBIT_RETARGET_MAX
                        );
                    }
                    if (!orbit.Start(plr))
                    {
                        lastUsedTask = ExecuteAndName(ai, stayRangeTask, SLOT_FEAR);
                    }
                    else
                    {
                        lastUsedTask = "OrbitMover(manual)";
                    }
                    ExecuteAndName(ai, lookTask, SLOT_LOOK);
                    StopBearStandAnim();
                    break;

                case FearMode.FleeFirepit:
                    if (fleeFire == null)
                    {
                        // The mover is created once with fixed arguments and reused on later
                        // firepit flights.
                        fleeFire = new FirepitFleeMover(self, 0.06f, 0.7f, 1.3f);
                    }

                    // Falls back to the animal's own position when no pit has been recorded yet.
                    var anchor = lastFirepitPos ?? self.ServerPos.XYZ;
                    fleeFire.Start(anchor);

                    lastUsedTask = "FirepitFleeMover";

                    StopOrbitIfAny();
                    StopBearStandAnim();
                    break;
            }

            Log($"{note}: {Label()} -> {mode} using {lastUsedTask} [{Remaining()}]");
        }

        private void StopOrbitIfAny()
        {
            if (orbit != null) orbit.Stop();
        }

        /// <summary>
        /// Stops tasks, movers, the bear stance and motion, then resets the override state. It
        /// leaves firebrave, fearSecRem and lastMode alone, which OnGameTick relies on to keep the
        /// timer running after the fire is gone.
        /// </summary>
        private void ClearOverride(string note)
        {
            var ai = self.GetBehavior<EntityBehaviorTaskAI>();
            if (ai != null) ai.TaskManager.StopTasks();

            StopOrbitIfAny();
            StopFirepitFleeIfAny();
            StopBearStandAnim();
            HardStopLocomotion();

            fearActive = false;
            currentMode = FearMode.None;
            trackedPlayer = null;
            lastUsedTask = "none";
            fearSource = FearSource.None;
            thrownTorchFire = false;
            Log(note + ": " + Label());
        }

        /// <summary>
        /// Runs once per instance and only when task AI exists. Removing before adding the gate
        /// handler keeps it from being subscribed twice.
        /// </summary>
        private void EnsureTasks()
        {
            if (tasksAdded) return;
            var ai = self.GetBehavior<EntityBehaviorTaskAI>();
            if (ai == null) return;

            ai.TaskManager.OnShouldExecuteTask -= GateVanillaTasks;
            ai.TaskManager.OnShouldExecuteTask += GateVanillaTasks;

            // The idle task sits in the fear slot with priority 999; the look task below uses 998
            // in its own slot.
            var idleCfg = JsonObject.FromJson($@"{{ ""slot"": {SLOT_FEAR}, ""priority"": 999, ""priorityForCancel"": 999, ""minduration"": 1000, ""maxduration"": -1, ""chance"": 1.1, ""stopOnNearbyEntityCodes"": [] }}");
            idleTask = new AiTaskIdle(self, idleCfg, JsonObject.FromJson("{}"));

            var lookCfg = JsonObject.FromJson($@"{{ ""slot"": {SLOT_LOOK}, ""priority"": 998, ""priorityForCancel"": 998 }}");
            lookTask = new AiTaskLookAtEntityR(self, lookCfg, JsonObject.FromJson("{}"));

            var fleeCfg = JsonObject.FromJson($@"{{
				""slot"": {SLOT_FEAR},
				""priority"": 999,
				""priorityForCancel"": 999,
				""entityCodes"": [""player""],
				""moveSpeed"": 0.06,
				""movespeed"": 0.06
			}}");
            fleeTask = new AiTaskFleeEntity(self, fleeCfg, JsonObject.FromJson("{}"));

            // The maximum stay distance comes from WOLF_STAY_MAX; the stay-in-range task uses
            // WOLF_STAY_MIN and WOLF_STAY_MAX for its range.
            var stayCloseCfg = JsonObject.FromJson($@"{{ ""slot"": {SLOT_FEAR}, ""priority"": 999, ""priorityForCancel"": 999, ""movespeed"": 0.03, ""searchRange"": 24, ""maxDistance"": {FearTheFireSystem.WOLF_STAY_MAX}, ""entityCode"": ""player"" }}");
            stayCloseTask = new AiTaskStayCloseToEntity(self, stayCloseCfg, JsonObject.FromJson("{}"));

            var stayRangeCfg = JsonObject.FromJson($@"{{
                ""slot"": {SLOT_FEAR},
                ""priority"": 999,
                ""priorityForCancel"": 999,
                ""moveSpeed"": 0.03,
                ""targetRangeMin"": {FearTheFireSystem.WOLF_STAY_MIN},
                ""targetRangeMax"": {FearTheFireSystem.WOLF_STAY_MAX}
            }}");
            stayRangeTask = new AiTaskStayInRangeR(self, stayRangeCfg, JsonObject.FromJson("{}"));

            // The task manager keeps all five tasks; GateVanillaTasks decides which may start.
            ai.TaskManager.AddTask(idleTask);
            ai.TaskManager.AddTask(lookTask);
            ai.TaskManager.AddTask(fleeTask);
            ai.TaskManager.AddTask(stayCloseTask);
            ai.TaskManager.AddTask(stayRangeTask);

            tasksAdded = true;
        }

        /// <summary>
        /// Returns the closest living online player within the radius, by three-dimensional
        /// distance, or null when there is none.
        /// </summary>
        private EntityPlayer FindNearestPlayerWithin(float radius)
        {
            EntityPlayer best = null;
            double bestDist = double.MaxValue;

            foreach (var ip in self.World.AllOnlinePlayers)
            {
                var ep = ip.Entity;
                if (ep == null || !ep.Alive) continue;

                double d = DistanceTo(ep);
                if (d <= radius && d < bestDist)
                {
                    bestDist = d;
                    best = ep;
                }
            }
            return best;
        }

        private double DistanceTo(EntityPlayer ep)
        {
            // This local shadows the field, which is why the field is reached through this.self.
            var self = this.self.ServerPos.XYZ;
            var other = ep.ServerPos.XYZ;
            double dx = self.X - other.X;
            double dz = self.Z - other.Z;
            double dy = self.Y - other.Y;
            // Euclidean distance in three dimensions; an offset of (3, 0, 4) gives 5.
            return Math.Sqrt(dx * dx + dz * dz + dy * dy);
        }

        private string Label()
        {
            // Gives a label like "wolf-male#1234" for log lines; "entity" is used when the entity
            // has no code.
            string path = entity.Code?.Path ?? entity.Code?.ToString() ?? "entity";
            return $"{path}#{entity.EntityId}";
        }

        private void Log(string msg)
        {
            // Logging is silent unless LOG is on and a server API was found.
            if (!FearTheFireSystem.LOG || sapi == null) return;
            sapi.Logger.Notification("[FearTheFire] " + msg);
        }
    }
}
