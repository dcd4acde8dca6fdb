/*
 * Holds earthquake tuning loaded from ModConfig/CaveSymphony/EarthQuake.json into static read-only
 * properties: camera shake, slowdown, smoke bursts, ceiling particles and trigger chance.
 * LoadOrCreate writes the ConfigData defaults, with their "Comment" strings, when the file is
 * missing, then deserializes the file and copies every field. If the read fails, the catch
 * reassigns every property from a fresh ConfigData, so after a call that returns normally the
 * properties hold either file values or schema defaults. The success list and the fallback list
 * must name the same fields.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using System.Text.Json; // for deserialize/serialize

namespace CaveSymphony.Config
{
    public static class EarthQuakeConfig
    {
        public static bool Enabled               { get; private set; }
        public static float CameraShakeMax       { get; private set; }
        /// <summary>
        /// Per the schema text, 0.6 means 60%. The value is copied as it is, with no clamp to the
        /// range 0 to 1.
        /// </summary>
        public static float SpeedReduction       { get; private set; }
        public static float SmokeSpawnInterval   { get; private set; }
        /// <summary>
        /// MinSmokeRadius and SmokeRadius, 2 and 10 by default, bound the smoke spawn distance from
        /// the player. No ordering check between them is made here.
        /// </summary>
        public static float MinSmokeRadius       { get; private set; }
        public static float SmokeRadius          { get; private set; }
        /// <summary>
        /// This is an int, so a JSON value such as 10.5 fails to parse and triggers the full
        /// default fallback in the catch.
        /// </summary>
        public static int SmokeSpawnCount        { get; private set; }
        
        /// <summary>
        /// CeilingSpawnIntervalMin and CeilingSpawnIntervalMax, 0.1 and 1 seconds by default, are
        /// stored as given; the loader does not ensure Min is not above Max.
        /// </summary>
        public static float CeilingSpawnIntervalMin { get; private set; }
        public static float CeilingSpawnIntervalMax { get; private set; }
        public static int CeilingAreaRadius      { get; private set; }
        public static float CeilingMinSize       { get; private set; }
        public static float CeilingMaxSize       { get; private set; }
        public static float CeilingSpawnChance   { get; private set; }
        
        /// <summary>
        /// Defaults to 0.01, a 1% chance per roll. How often a roll happens is not one of these
        /// settings.
        /// </summary>
        public static float QuakeChance          { get; private set; }

        #region JSON-schema
        private class ConfigData
        {
            public string EnabledComment { get; set; } = "enable or disable the earthquake system.";
            public bool Enabled { get; set; } = true;

            public string CameraShakeMaxComment { get; set; } = "max camera shake strength during an earthquake.";
            public float CameraShakeMax { get; set; } = 0.6f;

            public string SpeedReductionComment { get; set; } = "percentage of speed reduction at earthquake (60% or 0.6 by default).";
            public float SpeedReduction { get; set; } = 0.6f;

            public string SmokeSpawnIntervalComment { get; set; } = "interval in seconds to spawn bursts of smoke particles.";
            public float SmokeSpawnInterval { get; set; } = 1f;

            public string MinSmokeRadiusComment { get; set; } = "minimum radius from the player to spawn smoke particles (default 2).";
            public float MinSmokeRadius { get; set; } = 2f;

            public string SmokeRadiusComment { get; set; } = "maximum radius from player to spawn smoke particles.";
            public float SmokeRadius { get; set; } = 10f;

            public string SmokeSpawnCountComment { get; set; } = "number of smoke spawn attempts each interval.";
            public int SmokeSpawnCount { get; set; } = 10;

            public string CeilingSpawnIntervalMinComment { get; set; } = "minimum interval in seconds between each ceiling particle spawn.";
            public float CeilingSpawnIntervalMin { get; set; } = 0.1f;

            public string CeilingSpawnIntervalMaxComment { get; set; } = "maximum interval in seconds between each ceiling particle spawn.";
            public float CeilingSpawnIntervalMax { get; set; } = 1f;

            public string CeilingAreaRadiusComment { get; set; } = "radius of ceiling blocks around the player for ceiling particles.";
            public int CeilingAreaRadius { get; set; } = 5;

            public string CeilingMinSizeComment { get; set; } = "minimum size of ceiling particles.";
            public float CeilingMinSize { get; set; } = 0.1f;

            public string CeilingMaxSizeComment { get; set; } = "maximum size of ceiling particles.";
            public float CeilingMaxSize { get; set; } = 1f;

            public string CeilingSpawnChanceComment { get; set; } = "chance that the ceiling block in the radius will spawn a particle.";
            public float CeilingSpawnChance { get; set; } = 0.8f;

            public string QuakeChanceComment { get; set; } = "chance each IntervalSeconds (30 seconds) to trigger a quake (0.01 = 1%).";
            public float QuakeChance { get; set; } = 0.01f;
        }
        #endregion

        /// <summary>
        /// Reads EarthQuake.json from ModConfig or writes it if missing, then assigns fields.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api)
        {
            var modConfigRoot = api.GetOrCreateDataPath("ModConfig");
            var folder = Path.Combine(modConfigRoot, "CaveSymphony");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "EarthQuake.json");

            // The existence check and the write are outside the try, so a failure to create the
            // file reaches the caller and the catch applies no defaults.
            if (!File.Exists(file))
            {
                var defaults = new ConfigData();
                File.WriteAllText(file,
                    JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true }));
            }

            try
            {
                // Keys absent from the file keep their initializer defaults; only a literal null
                // document yields null and falls back to a fresh ConfigData.
                var cfg = JsonSerializer.Deserialize<ConfigData>(File.ReadAllText(file)) ?? new ConfigData();

                // A successful load logs nothing, since this config has no logging switch.
                Enabled = cfg.Enabled;
                CameraShakeMax = cfg.CameraShakeMax;
                SpeedReduction = cfg.SpeedReduction;
                SmokeSpawnInterval = cfg.SmokeSpawnInterval;
                MinSmokeRadius = cfg.MinSmokeRadius;
                SmokeRadius = cfg.SmokeRadius;
                SmokeSpawnCount = cfg.SmokeSpawnCount;
                CeilingSpawnIntervalMin = cfg.CeilingSpawnIntervalMin;
                CeilingSpawnIntervalMax = cfg.CeilingSpawnIntervalMax;
                CeilingAreaRadius = cfg.CeilingAreaRadius;
                CeilingMinSize = cfg.CeilingMinSize;
                CeilingMaxSize = cfg.CeilingMaxSize;
                CeilingSpawnChance = cfg.CeilingSpawnChance;
                QuakeChance = cfg.QuakeChance;
            }
            catch (Exception e)
            {
                // Any exception, including malformed JSON, applies the schema defaults. The error
                // is written to the log so a broken file can be found. Keep this list in
                // step with the assignments above when a field is added.
                api.Logger.Error("Failed to read {0}, using default earthquake settings: {1}", file, e);
                // Reassigning from a new ConfigData, rather than leaving the properties untouched,
                // means that a bad file read after a good one replaces the earlier file values
                // with schema defaults.
                var fallback = new ConfigData();
                Enabled = fallback.Enabled;
                CameraShakeMax = fallback.CameraShakeMax;
                SpeedReduction = fallback.SpeedReduction;
                SmokeSpawnInterval = fallback.SmokeSpawnInterval;
                MinSmokeRadius = fallback.MinSmokeRadius;
                SmokeRadius = fallback.SmokeRadius;
                SmokeSpawnCount = fallback.SmokeSpawnCount;
                CeilingSpawnIntervalMin = fallback.CeilingSpawnIntervalMin;
                CeilingSpawnIntervalMax = fallback.CeilingSpawnIntervalMax;
                CeilingAreaRadius = fallback.CeilingAreaRadius;
                CeilingMinSize = fallback.CeilingMinSize;
                CeilingMaxSize = fallback.CeilingMaxSize;
                CeilingSpawnChance = fallback.CeilingSpawnChance;
                QuakeChance = fallback.QuakeChance;
            }
        }
    }
}
