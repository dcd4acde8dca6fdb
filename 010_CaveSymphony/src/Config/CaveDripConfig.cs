/*
 * Loads the cave drip settings from CaveDrip.json into static read-only properties. These cover
 * the sunlight limit, water-cluster size, drips per body, interval range and sound asset paths.
 * LoadOrCreate must run first. It creates the file from defaults when missing, copies the parsed
 * values, and on any error logs and resets every property to the defaults.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Collections.Generic;
using Vintagestory.API.Common;

namespace CaveSymphony.Config {
    public static class CaveDripConfig {
        public static bool Enable { get; private set; }
        public static int MaxSunlightLevel { get; private set; }
        public static int MinClusterSize { get; private set; }
        public static int MinDripsPerBody { get; private set; }
        public static int MaxDripsPerBody { get; private set; }
        public static int LoopMinMs { get; private set; }
        public static int LoopMaxMs { get; private set; }
        /// <summary>
        /// Both lists start empty and hold no paths until LoadOrCreate assigns them.
        /// </summary>
        public static List<string> DripAssetPaths { get; private set; } = new();
        public static List<string> BigDripAssetPaths { get; private set; } = new();

        /// <summary>
        /// The *Comment strings are written into the JSON as notes for whoever edits the file.
        /// Loading ignores them.
        /// </summary>
        private class ConfigData {
            public string EnableComment { get; set; } = "true = enable cave drip system.";
            public bool Enable { get; set; } = true;
            public string MaxSunlightLevelComment { get; set; } = "highest sunlight level allowed for drips.";
            public int MaxSunlightLevel { get; set; } = 10;
            public string MinClusterSizeComment { get; set; } = "minimun water blocks required for a cave body of water for a chance to trigger water drips.";
            public int MinClusterSize { get; set; } = 7;
            public string MinDripsPerBodyComment { get; set; } = "minimum drips to spawn per water body.";
            public int MinDripsPerBody { get; set; } = 0;
            public string MaxDripsPerBodyComment { get; set; } = "maximum drips to spawn per water body.";
            public int MaxDripsPerBody { get; set; } = 3;
            public string LoopMinMsComment { get; set; } = "minimum interval in ms that a cave body of water will spawn a new drip.";
            public int LoopMinMs { get; set; } = 5000;
            public string LoopMaxMsComment { get; set; } = "maximum interval in ms that a cave body of water will spawn a new drip.";
            public int LoopMaxMs { get; set; } = 12000;
            /// <summary>
            /// This one note covers both lists, so BigDripAssetPaths has no note of its own in the
            /// file.
            /// </summary>
            public string DripAssetPathsComment { get; set; } = "Two lists the mod will use, one for small drips and one for big drips, those are triggered based on the particle size which is random.";
            public List<string> DripAssetPaths { get; set; } = new() {
                "sounds/environment/drip", "sounds/environment/drip2"
            };
            public List<string> BigDripAssetPaths { get; set; } = new() {
                "sounds/environment/bigdrip", "sounds/environment/bigdrip2"
            };
        }

        public static void LoadOrCreate(ICoreAPI api) {
            string dir = Path.Combine(api.GetOrCreateDataPath("ModConfig"), "CaveSymphony");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "CaveDrip.json");

            // Only a missing file is rewritten. An existing file, even a broken one, is left on
            // disk and handled by the catch below.
            if (!File.Exists(file)) {
                var defaults = new ConfigData();
                var json = JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(file, json);
            }

            try {
                // Properties absent from the file keep the initializer values. A literal null
                // document becomes a fresh ConfigData.
                var json = JsonSerializer.Deserialize<ConfigData>(File.ReadAllText(file)) ?? new ConfigData();
                Enable = json.Enable;
                MaxSunlightLevel = json.MaxSunlightLevel;
                MinClusterSize   = json.MinClusterSize;
                // The min and max values are copied without checking their order. A file with
                // MinDripsPerBody 5 and MaxDripsPerBody 3 comes through as is.
                MinDripsPerBody = json.MinDripsPerBody;
                MaxDripsPerBody = json.MaxDripsPerBody;
                LoopMinMs          = json.LoopMinMs;
                LoopMaxMs          = json.LoopMaxMs;
                // A null or empty list falls back to a one-entry list. Only the catch path below
                // yields the two-entry default.
                DripAssetPaths = (json.DripAssetPaths?.Count > 0) ? json.DripAssetPaths : new() { "sounds/environment/drip" };
                BigDripAssetPaths = (json.BigDripAssetPaths?.Count > 0) ? json.BigDripAssetPaths : new() { "sounds/environment/bigdrip" };
            } catch (Exception ex) {
                api.Logger.Error($"[CaveDripConfig] Load failed: {ex}");
                var defaults = new ConfigData();
                Enable = defaults.Enable;
                MaxSunlightLevel = defaults.MaxSunlightLevel;
                MinClusterSize   = defaults.MinClusterSize;
                MinDripsPerBody = defaults.MinDripsPerBody;
                MaxDripsPerBody = defaults.MaxDripsPerBody;
                LoopMinMs       = defaults.LoopMinMs;
                LoopMaxMs       = defaults.LoopMaxMs;
                DripAssetPaths = defaults.DripAssetPaths;
                BigDripAssetPaths = defaults.BigDripAssetPaths;
            }
        }
    }
}
