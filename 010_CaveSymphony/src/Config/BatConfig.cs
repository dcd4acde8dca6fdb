/*
 * Loads the bat ambience settings from a JSON file into static read-only properties that other
 * code reads. LoadOrCreate must run before those values mean anything. It writes a file of
 * defaults if none exists, then reads the file back. Empty asset lists are replaced by a default
 * path, and any read or parse error falls back to the built-in defaults.
 */
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace CaveSymphony.Config {
    public static class BatConfig {
        /// <summary>
        /// Until LoadOrCreate runs, these hold type defaults: false and 0. The asset lists below
        /// start empty.
        /// </summary>
        public static bool Enabled { get; private set; }
        public static int MinDepthForBat { get; private set; }
        public static double BatChance { get; private set; }
        public static float FlockDistance { get; private set; }
        public static float ScaredDistance { get; private set; }
        public static float FadeOutDistance { get; private set; }
        public static float FadeSeconds { get; private set; }
        public static List<string> BatAssetPaths { get; private set; } = new();
        public static List<string> FlockAssetPaths { get; private set; } = new();
        public static List<string> ScaredAssetPaths { get; private set; } = new();

        /// <summary>
        /// Each value sits next to a *Comment string that is serialized with it as a human-readable
        /// note in the file. The notes are read back but never copied out.
        /// </summary>
        private class ConfigData {
            public string EnabledComment { get; set; } = "true = enable bat ambient system";
            public bool Enabled { get; set; } = true;

            public string MinDepthForBatComment { get; set; } = "min vertical blocks below sea level to allow bats";
            public int MinDepthForBat { get; set; } = 20;

            public string BatChanceComment { get; set; } = "chance (0-1) to roll for bat spawn each interval";
            public double BatChance { get; set; } = 0.1;

            public string FlockDistanceComment { get; set; } = "distance at which to switch to flock sound";
            public float FlockDistance { get; set; } = 14f;

            public string ScaredDistanceComment { get; set; } = "distance at which to switch to scared sound";
            public float ScaredDistance { get; set; } = 7f;

            public string FadeOutDistanceComment { get; set; } = "max distance at which bat sounds still play";
            public float FadeOutDistance { get; set; } = 60f;

            public string FadeSecondsComment { get; set; } = "duration of fade transitions between layers";
            public float FadeSeconds { get; set; } = 1.0f;

            public string BatAssetPathsComment { get; set; } = "prefixes for bats loop asset(s)";
            public List<string> BatAssetPaths { get; set; } = new() { "sounds/animals/bats" };

            public string FlockAssetPathsComment { get; set; } = "prefixes for flock-of-bats loop asset(s)";
            public List<string> FlockAssetPaths { get; set; } = new() { "sounds/animals/flockofbats" };

            public string ScaredAssetPathsComment { get; set; } = "prefixes for scared-bats one-off asset(s)";
            public List<string> ScaredAssetPaths { get; set; } = new() { "sounds/animals/scaredbats" };
        }

        /// <summary>
        /// Writes the file and then reads it, so a fresh install reads the defaults it just wrote.
        /// Calling it again reloads the file and replaces every property.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api) {
            string dir = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "CaveSymphony");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "Bats.json");

            // This write is outside the try, so an I/O error here goes to the caller instead of
            // falling back to defaults.
            if (!File.Exists(file)) {
                var def = new ConfigData();
                File.WriteAllText(file, JsonSerializer.Serialize(def, new JsonSerializerOptions { WriteIndented = true }));
            }

            try {
                // A file holding only "null" deserializes to null and becomes a fresh ConfigData.
                // Properties missing from the file keep the initializer defaults, because the
                // deserializer only sets the properties it finds.
                var json = JsonSerializer.Deserialize<ConfigData>(File.ReadAllText(file)) ?? new ConfigData();
                Enabled         = json.Enabled;
                MinDepthForBat  = json.MinDepthForBat;
                // Values are copied as stored, with no clamping here, so a BatChance of 2 or a
                // negative distance reaches callers unchanged.
                BatChance       = json.BatChance;
                FlockDistance   = json.FlockDistance;
                ScaredDistance  = json.ScaredDistance;
                FadeOutDistance = json.FadeOutDistance;
                FadeSeconds     = json.FadeSeconds;
                // A null list makes `?.Count > 0` false, and so does an empty one. Both
                // `"BatAssetPaths": []` and an absent-then-null value give the one-entry default
                // list.
                BatAssetPaths   = (json.BatAssetPaths?.Count > 0) ? json.BatAssetPaths : new() { "sounds/animals/bats" };
                FlockAssetPaths = (json.FlockAssetPaths?.Count > 0) ? json.FlockAssetPaths : new() { "sounds/animals/flockofbats" };
                ScaredAssetPaths = (json.ScaredAssetPaths?.Count > 0) ? json.ScaredAssetPaths : new() { "sounds/animals/scaredbats" };
            } catch (System.Exception ex) {
                api.Logger.Error($"[BatConfig] Load failed: {ex}");
                var def = new ConfigData();
                Enabled = def.Enabled;
                MinDepthForBat = def.MinDepthForBat;
                BatChance = def.BatChance;
                FlockDistance = def.FlockDistance;
                ScaredDistance = def.ScaredDistance;
                FadeOutDistance = def.FadeOutDistance;
                FadeSeconds = def.FadeSeconds;
                BatAssetPaths = def.BatAssetPaths;
                FlockAssetPaths = def.FlockAssetPaths;
                ScaredAssetPaths = def.ScaredAssetPaths;
            }
        }
    }
}
