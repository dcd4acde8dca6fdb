/*
 * Loads the drip-sound settings from ModConfig/CaveSymphony/CaveDrip.json into read-only static
 * properties, first writing a file of schema defaults if none exists. The private ConfigData class
 * is both the on-disk layout and the source of defaults: its initializers supply any value the
 * file omits, and each setting has a sibling "Comment" string so the written file documents
 * itself. LoadOrCreate must run before anything reads the properties, because until then they hold
 * type defaults and EnableDripSystem reads false.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using System.Text.Json; // for deserialize/serialize

namespace CaveSymphony.Config
{
    public static class CaveDripConfig
    {
        // ---------------------------
        // Static properties exposed
        // ---------------------------
        public static bool EnableDripSystem    { get; private set; }
        public static bool EnableLogging       { get; private set; }
        public static double DripChance        { get; private set; }
        public static int MaxSunlight          { get; private set; }
        public static float MaxAudibleDistance { get; private set; }
        public static float DripCooldownSec    { get; private set; }

        // ---------------------------
        // Internal JSON root
        // ---------------------------
        #region JSON-schema
        private class ConfigData
        {
            public string EnableDripSystemComment { get; set; } = "true = enable dripping-water effect";
            public bool EnableDripSystem { get; set; } = true;

            public string EnableLoggingComment { get; set; } = "true = show debug logs, false = silent";
            public bool EnableLogging { get; set; } = false;

            public string DripChanceComment { get; set; } = "Chance of drip sound to play when one of the appropriate conditions are met";
            public double DripChance     { get; set; } = 0.01;   // 1%

            public string MaxSunlightComment { get; set; } = "Cave area must have light value equal or below this value to count as cave. 4 is recommended for large, dark caves. 5 is recommended for small, well lit caves.";
            public int MaxSunlight       { get; set; } = 4;

            public string MaxAudibleDistanceComment { get; set; } = "Distance from the player that a water drop in the cave ceiling should stop playing";
            public float MaxAudibleDistance { get; set; } = 60f;

            public string DripCooldownSecComment { get; set; } = "The cooldown before the next drip sound can play";
            public float DripCooldownSec    { get; set; } = 10f;
        }
        #endregion

        /// <summary>
        /// Loads CaveDrip.json from ModConfig or writes it if missing,
        /// then applies values to all public fields above.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api)
        {
            // Find the modconfig folder
            var modConfigRoot = api.GetOrCreateDataPath("ModConfig");
            var folder        = Path.Combine(modConfigRoot, "CaveSymphony");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "CaveDrip.json");

            // 1) First-run generation
            if (!File.Exists(file))
            {
                var defaults = new ConfigData();
                // The existence check and this write sit outside the try below, so a failure to
                // create the file propagates to the caller instead of being logged.
                File.WriteAllText(
                    file,
                    JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true })
                );
            }

            // 2) Read & assign
            try
            {
                string txt = File.ReadAllText(file);
                // Keys missing from the file keep the ConfigData initializer values, since the
                // serializer only sets properties it finds. A file holding just the JSON literal
                // null yields null and falls back to a fresh ConfigData. With default options,
                // names match case-sensitively, and comments or trailing commas in the file throw
                // into the catch.
                var cfg    = JsonSerializer.Deserialize<ConfigData>(txt) ?? new ConfigData();

                EnableDripSystem    = cfg.EnableDripSystem;
                EnableLogging       = cfg.EnableLogging;
                DripChance          = cfg.DripChance;
                MaxSunlight         = cfg.MaxSunlight;
                MaxAudibleDistance  = cfg.MaxAudibleDistance;
                DripCooldownSec     = cfg.DripCooldownSec;

                // Only this success message depends on EnableLogging; the failure below is logged
                // whatever its value.
                if (EnableLogging)
                    api.Logger.Event($"[CaveDripConfig] Loaded from {file}");
            }
            catch (Exception ex)
            {
                // Nothing is reassigned on failure, so the properties keep their previous values.
                // After a failed first call that means false and zero, so EnableDripSystem is
                // false.
                api.Logger.Error($"[CaveDripConfig] Load failed: {ex}");
            }
        }
    }
}
