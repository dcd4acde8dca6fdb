/*
 * Loads the server-side fear-of-fire settings, copies them into static fields that other code
 * reads, and polls every online player four times a second. For each living player it checks both
 * hands for a torch-like item. When the torch first appears it scans at once, keeps scanning every
 * two seconds while held, and scans every five seconds otherwise. Each scan adds a
 * FearTheFireBehavior to nearby living wolf or bear agents that lack one. A right-click on an
 * animal that has that behavior is passed to the behavior's OnAttackedBy. Until StartServerSide
 * runs, Config is null, the numeric statics are zero and LOG is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace FearTheFireMod
{
    // lightweight config object
    public class FearTheFireConfig
    {
        /// <summary>
        /// Copied into the static LOG at startup; every status line in this file is written only
        /// when it is true.
        /// </summary>
        public bool Log { get; set; }

        /// <summary>
        /// Each __desc string is saved next to its setting, so the stored JSON explains each value
        /// to whoever edits it.
        /// </summary>
        public string Log__desc { get; set; } =
            "If true, prints [FearTheFire] debug/status lines to the server console.";

        // ----------- active -----------
        public string ThrownTorchFleeChance__desc { get; set; } =
            "Chance [0..1] that a thrown/dropped torch near an animal forces flee & removes firebrave.";
        /// <summary>
        /// Clamped to the range 0 to 1 at startup, so a stored 1.5 acts as 1 and -0.2 acts as 0.
        /// </summary>
        public float ThrownTorchFleeChance { get; set; } = 0.25f;

        public string ThrownTorchCooldownSeconds__desc { get; set; } =
            "Cooldown seconds per animal before another thrown-torch can trigger.";
        /// <summary>
        /// Clamped to at least 0 at startup.
        /// </summary>
        public float ThrownTorchCooldownSeconds { get; set; } = 5f;

        public string FirepitFearRadius__desc { get; set; } =
            "Horizontal meters to check around the animal for lit firepits.";
        public float FirepitFearRadius { get; set; } = 20f;

        public string FirepitScanIntervalSeconds__desc { get; set; } =
            "How often (seconds) each animal scans for lit firepits.";
        public float FirepitScanIntervalSeconds { get; set; } = 1.5f;

        public string FirepitsIgnoreFirebrave__desc { get; set; } =
            "If true, even firebrave animals flee from lit firepits.";
        public bool FirepitsIgnoreFirebrave { get; set; } = false;

        public string FirepitBlockCodes__desc { get; set; } =
            "Block code substrings considered a *lit* firepit (match against Block.Code.Path).";
        /// <summary>
        /// Matched as substrings of the block code path. If the JSON sets this to null, startup
        /// falls back to these same two entries.
        /// </summary>
        public string[] FirepitBlockCodes { get; set; } = { "firepit-lit", "firepit_lit" };

        // Fear
        public string FearDurationSeconds__desc { get; set; } =
            "Seconds the fear from fire effect lasts once triggered.";
        public float FearDurationSeconds { get; set; } = 20f;

        // Torch detection
        public string DetectionRadius__desc { get; set; } =
            "Meters around a torch-like player to scan and attach FearTheFire behavior to nearby wolves/bears. Can affect performance depending on numbers of entities and players";
        /// <summary>
        /// Used as both the horizontal and the vertical range of the entity search, so the cost
        /// grows with how many entities are near each player.
        /// </summary>
        public float DetectionRadius { get; set; } = 26f;

        // behaviors
        public string BearTooCloseAttack__desc { get; set; } =
            "min distance attack for a bear to attack you when he has vigilant behavior ";
        public float BearTooCloseAttack { get; set; } = 2.5f;

        // Wolf orbit engine
        public string WolfStayMin__desc { get; set; } =
            "min distance for vanilla StayInRange when manual orbit cannot start.";
        public float WolfStayMin { get; set; } = 3f;
        public string WolfStayMax__desc { get; set; } =
            "max distance for vanilla StayInRange when manual orbit cannot start.";
        public float WolfStayMax { get; set; } = 6f;
        public string WolfOrbitMin__desc { get; set; } =
            "Preferred orbit inner radius (m) while the wolf is ‘staying close’.";
        public float WolfOrbitMin { get; set; } = 8f;
        public string WolfOrbitMax__desc { get; set; } =
            "Preferred orbit outer radius (m) while the wolf is ‘staying close’.";
        public float WolfOrbitMax { get; set; } = 12f;
        public string OrbitMoveSpeed__desc { get; set; } =
            "Movement speed used wolf is orbiting a player (roughly a run speed).";
        public float OrbitMoveSpeed { get; set; } = 0.06f;
        public string OrbitRetargetMin__desc { get; set; } =
            "Minimum seconds between wolf orbit retarget picks.";
        public float OrbitRetargetMin { get; set; } = 1f;
        public string OrbitRetargetMax__desc { get; set; } =
            "Maximum seconds between wolf orbit retarget picks.";
        public float OrbitRetargetMax { get; set; } = 2f;
        public string MaxChaseDistance__desc { get; set; } =
            "If the player is farther than this, wolves stop orbiting until re-engaged.";
        public double MaxChaseDistance { get; set; } = 50;

        public string AllowFirebrave__desc { get; set; } =
            "If true, animals can become ‘firebrave’ (ignore torches) after the timer or certain triggers.";
        public bool AllowFirebrave { get; set; } = true;

        // Probabilities
        public string BearProbIdleWatch__desc { get; set; } =
            "Probability [0..1] that a bear chooses IdleWatch when torch effect begins.";
        public float BearProbIdleWatch { get; set; } = 0.80f;
        public string BearProbAttackAnyway__desc { get; set; } =
            "Probability [0..1] that a bear takes the ‘attacks anyway’ branch (becomes firebrave if allowed).";
        public float BearProbAttackAnyway { get; set; } = 0.10f;
        public string BearProbFlee__desc { get; set; } =
            "Probability [0..1] that a bear flees when torch effect begins.";
        public float BearProbFlee { get; set; } = 0.10f;

        public string WolfProbStayClose__desc { get; set; } =
            "Probability [0..1] that a wolf chooses StayClose (manual orbit).";
        public float WolfProbStayClose { get; set; } = 0.80f;
        public string WolfProbFlee__desc { get; set; } =
            "Probability [0..1] that a wolf flees when torch effect begins.";
        public float WolfProbFlee { get; set; } = 0.20f;

        public string TorchLikeCodes__desc { get; set; } =
            "Items treated like a torch (e.g. \"torch\", \"lantern\", \"candle\").";
        /// <summary>
        /// Matched case-insensitively as substrings of the held item's code path, so "torch"
        /// matches any path that contains "torch". Empty entries are skipped, and a null or empty
        /// array falls back to "torch" alone.
        /// </summary>
        public string[] TorchLikeCodes { get; set; } = new[]
        {
            "torch"
        };
    }

    /// <summary>
    /// Server-only mod system that wires the config, the player poll and the interact hook
    /// together.
    /// </summary>
    public class FearTheFireSystem : ModSystem
    {
        /// <summary>
        /// Read by IsTorch on every check, so torch matching follows TorchLikeCodes only after
        /// startup has assigned it.
        /// </summary>
        public static FearTheFireConfig Config;
        public static bool LOG = true;
        public static float FEAR_DURATION_SECONDS;
        public static float DETECTION_RADIUS;
        public static float BEAR_TOO_CLOSE_ATTACK;
        public static float WOLF_STAY_MIN;
        public static float WOLF_STAY_MAX;
        public static float WOLF_ORBIT_MIN;
        public static float WOLF_ORBIT_MAX;
        public static float ORBIT_MOVE_SPEED;
        public static float ORBIT_RETARGET_MIN;
        public static float ORBIT_RETARGET_MAX;

        public static float FIREPIT_FEAR_RADIUS;
        public static float FIREPIT_SCAN_INTERVAL;
        public static bool FIREPITS_IGNORE_FIREBRAVE;
        public static string[] FIREPIT_BLOCK_CODES;

        public static float THROWN_TORCH_CHANCE;
        public static float THROWN_TORCH_COOLDOWN;

        public static double MAX_CHASE_DISTANCE;

        /// <summary>
        /// Both maps are keyed by player UID, or the name if the UID is null. lastTorchUp holds
        /// last tick's torch state for edge detection, and lastScanMs holds the ElapsedMilliseconds
        /// of the last scan.
        /// </summary>
        private readonly Dictionary<string, bool> lastTorchUp = new();
        private readonly Dictionary<string, long> lastScanMs = new();
        private ICoreServerAPI sapi;

        public override void StartServerSide(ICoreServerAPI api)
        {
            sapi = api;

            // Both branches store the config again, so the file is rewritten with every current
            // setting, its default and its description, including settings the old file lacked.
            var cfg = api.LoadModConfig<FearTheFireConfig>("BrasalixFearTheFireConfig.json");
            if (cfg == null)
            {
                cfg = new FearTheFireConfig();
                api.StoreModConfig(cfg,
                    "BrasalixFearTheFireConfig.json"); // write template with full items, defaults, and descriptions
            }
            else
            {
                api.StoreModConfig(cfg,
                    "BrasalixFearTheFireConfig.json"); // write template with full items, defaults, and descriptions
            }

            Config = cfg;
            LOG = cfg.Log;
            FEAR_DURATION_SECONDS = cfg.FearDurationSeconds;
            DETECTION_RADIUS = cfg.DetectionRadius;
            BEAR_TOO_CLOSE_ATTACK = cfg.BearTooCloseAttack;
            WOLF_STAY_MIN = cfg.WolfStayMin;
            WOLF_STAY_MAX = cfg.WolfStayMax;
            WOLF_ORBIT_MIN = cfg.WolfOrbitMin;
            WOLF_ORBIT_MAX = cfg.WolfOrbitMax;
            ORBIT_MOVE_SPEED = cfg.OrbitMoveSpeed;
            ORBIT_RETARGET_MIN = cfg.OrbitRetargetMin;
            ORBIT_RETARGET_MAX = cfg.OrbitRetargetMax;
            MAX_CHASE_DISTANCE = cfg.MaxChaseDistance;

            FIREPIT_FEAR_RADIUS = cfg.FirepitFearRadius;
            FIREPIT_SCAN_INTERVAL = cfg.FirepitScanIntervalSeconds;
            FIREPITS_IGNORE_FIREBRAVE = cfg.FirepitsIgnoreFirebrave;
            FIREPIT_BLOCK_CODES = cfg.FirepitBlockCodes ?? new[] { "firepit-lit", "firepit_lit" };

            THROWN_TORCH_CHANCE = Math.Max(0, Math.Min(1, cfg.ThrownTorchFleeChance));
            THROWN_TORCH_COOLDOWN = Math.Max(0, cfg.ThrownTorchCooldownSeconds);

            api.Event.OnPlayerInteractEntity += OnPlayerInteractEntity;

            // 250 ms interval; the 2000 ms and 5000 ms scan gaps below are checked against world
            // elapsed time, not counted in ticks.
            api.World.RegisterGameTickListener(WatchedTorchHolders, 250);
        }

        private void WatchedTorchHolders(float dt)
        {
            var now = sapi.World.ElapsedMilliseconds;

            foreach (var p in sapi.World.AllOnlinePlayers)
            {
                var ep = p.Entity;
                if (ep == null || !ep.Alive) continue;
                // Players with neither a UID nor a name share the key "p" and its timers.
                string id = p.PlayerUID ?? p.PlayerName ?? "p";

                // Treat torch-like as "lit" (placeholder for true burn logic)
                bool torchNow = PlayerHasTorch(ep);

                // Edge detect: just turned lit -> immediate radius scan
                bool before = lastTorchUp.TryGetValue(id, out var b) ? b : false;
                // Fires only on a false-to-true change, so a player who holds a torch continuously
                // gets one immediate scan, then periodic ones.
                if (!before && torchNow)
                {
                    if (LOG) sapi.Logger.Notification("[FearTheFire] Torch up: scanning near " + p.PlayerName);
                    AttachFearToNearby(ep, p.PlayerName);
                    lastScanMs[id] = now;
                }

                // While lit: scan every ~2.0s
                if (torchNow)
                {
                    // A player never scanned reads 0, so the first check scans as soon as world
                    // time passes 2000 ms.
                    long lastq = lastScanMs.TryGetValue(id, out var Lq) ? Lq : 0;
                    if (now - lastq > 2000)
                    {
                        if (LOG) sapi.Logger.Notification("[FearTheFire] Periodic (torch) scan near " + p.PlayerName);
                        AttachFearToNearby(ep, p.PlayerName);
                        lastScanMs[id] = now;
                    }
                }
                else
                {
                    // When not lit: scan slowly (~5s) so paths established while lit persist
                    long lastq = lastScanMs.TryGetValue(id, out var Lq) ? Lq : 0;
                    // Even without a torch, nearby wolves and bears still get the behavior
                    // attached, only less often.
                    if (now - lastq > 5000)
                    {
                        if (LOG)
                            sapi.Logger.Notification("[FearTheFire] Slow (no-torch) scan near " + p.PlayerName);
                        AttachFearToNearby(ep, p.PlayerName);
                        lastScanMs[id] = now;
                    }
                }

                // Stored after the checks, so next tick's edge test compares against this tick's
                // state.
                lastTorchUp[id] = torchNow;
            }
        }

        private void AttachFearToNearby(EntityPlayer ep, string playerName)
        {
            // Selects living agents whose code path contains "wolf" or "bear" anywhere in it;
            // entities without a code never match.
            var ents = sapi.World.GetEntitiesAround(ep.ServerPos.XYZ, DETECTION_RADIUS, DETECTION_RADIUS,
                e => e is EntityAgent && e.Alive &&
                     ((e.Code?.Path ?? "").Contains("wolf") || (e.Code?.Path ?? "").Contains("bear")));
            if (ents == null) return;

            foreach (var e in ents)
            {
                var ag = e as EntityAgent;
                if (ag == null) continue;
                // Skipping agents that already have the behavior keeps repeated scans from
                // stacking copies, so each animal gets one instance.
                if (ag.HasBehavior<FearTheFireBehavior>()) continue; // don't reattach

                ag.AddBehavior(new FearTheFireBehavior(ag));
                if (LOG) sapi.Logger.Notification("[FearTheFire] Attached to " + Label(ag) + " near " + playerName);
            }
        }

        private void OnPlayerInteractEntity(Entity entity, IPlayer byPlayer, ItemSlot slot, Vec3d hitPosition, int mode,
            ref EnumHandling handling)
        {
            // Mode 0 is the use interaction; any other mode leaves the event untouched.
            if (mode != 0) return; // right-click use only
            var ag = entity as EntityAgent;
            if (ag == null) return;

            var beh = ag.GetBehavior<FearTheFireBehavior>();
            if (beh == null) return;

            var sp = byPlayer as IServerPlayer;
            if (sp == null) return;

            // Handling is never changed, so the game's own interaction still proceeds after the
            // behavior is told.
            beh.OnAttackedBy(sp);
        }

        // --- Torch detection ---
        public static bool PlayerHasTorch(EntityPlayer ep)
        {
            // True if either hand holds a torch-like item; the left hand is checked first and the
            // right is skipped on a match.
            return IsTorchSafe(() => ep.LeftHandItemSlot) || IsTorchSafe(() => ep.RightHandItemSlot);
        }

        /// <summary>
        /// Any exception from reading the slot or matching its item becomes a false result instead
        /// of escaping into the tick.
        /// </summary>
        private static bool IsTorchSafe(Func<ItemSlot> slotGetter)
        {
            try
            {
                var slot = slotGetter != null ? slotGetter() : null;
                return IsTorch(slot); // IsTorch is already null-safe
            }
            catch
            {
                return false;
            }
        }

        private static bool IsTorch(ItemSlot slot)
        {
            return IsTorch(slot?.Itemstack);
        }

        public static bool IsTorch(ItemStack st)
        {
            // Null at any step (empty slot, no collectible, no code) yields false before any keys
            // are read.
            var path = st?.Collectible?.Code?.Path;
            if (path == null) return false;

            var keys = Config?.TorchLikeCodes;
            if (keys == null || keys.Length == 0) keys = new[] { "torch" };

            for (int i = 0; i < keys.Length; i++)
            {
                var key = keys[i];
                if (string.IsNullOrEmpty(key)) continue;
                if (path.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }

            return false;
        }

        public static string Label(Entity e)
        {
            // Produces labels like "wolf#1234" for log lines, falling back to "entity" when the
            // code is null.
            var p = (e.Code?.Path ?? e.Code?.ToString() ?? "entity");
            return p + "#" + e.EntityId;
        }
    }
}
