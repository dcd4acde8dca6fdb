/*
 * Loads rat-sound settings from ModConfig/CaveSymphony/Rats.json into static properties: a spawn
 * chance, a depth floor, two distance thresholds and two lists of sound asset prefixes.
 * LoadOrCreate writes the ConfigData defaults, with their "Comment" strings, if the file is
 * missing, then deserializes it and copies the values. If the read fails, the catch logs the error
 * and sets every property to the schema defaults.
 */
using System.IO;
using Vintagestory.API.Common;
using System.Text.Json;

namespace CaveSymphony.Config
{
    public static class RatConfig
    {
        public static double RatChance      { get; private set; }
        public static System.Collections.Generic.List<string> RatAssetPaths 
                                            { get; private set; } = new();
        public static System.Collections.Generic.List<string> SniffAssetPaths 
                                            { get; private set; } = new();
        public static int    MinDepthForRat { get; private set; }
        public static float  MaxDistance    { get; private set; }
        /// <summary>
        /// Per the schema text, CloseDistance (default 5) sits inside MaxDistance (default 25); the
        /// loader does not compare the two.
        /// </summary>
        public static float  CloseDistance  { get; private set; }

        #region JSON-schema
        private class ConfigData
        {
            public string RatChanceComment      { get; set; } = "chance (0-1) to roll for rat spawn each interval";
            public double RatChance             { get; set; } = 0.1;

            public string MinDepthForRatComment { get; set; } = "min vertical blocks below sea level to allow rats";
            public int    MinDepthForRat        { get; set; } = 20;

            public string MaxDistanceComment    { get; set; } = "distance beyond which rat/sniff sounds stop";
            public float  MaxDistance           { get; set; } = 25f;

            public string CloseDistanceComment  { get; set; } = "distance at which to switch to sniff loop";
            public float  CloseDistance         { get; set; } = 5f;

            public string RatAssetPathsComment  { get; set; } = "prefixes for rats loop asset(s)";
            public System.Collections.Generic.List<string> RatAssetPaths { get; set; }
                                                 = new() { "sounds/animals/rats" };

            public string SniffAssetPathsComment { get; set; } = "prefixes for rat-sniff loop asset(s)";
            public System.Collections.Generic.List<string> SniffAssetPaths { get; set; }
                                                 = new() { "sounds/animals/ratsniff" };
        }
        #endregion

        public static void LoadOrCreate(ICoreAPI api)
        {
            var modConfigRoot = api.GetOrCreateDataPath("ModConfig");
            var folder        = Path.Combine(modConfigRoot, "CaveSymphony");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "Rats.json");

            // The file is created outside the try, so a write failure propagates to the caller
            // before any property is set.
            if (!File.Exists(file))
            {
                var defaults = new ConfigData();
                File.WriteAllText(
                    file,
                    JsonSerializer.Serialize(defaults, new JsonSerializerOptions { WriteIndented = true })
                );
            }

            try
            {
                // Missing keys keep their initializer defaults, and a null document falls back to
                // a fresh ConfigData.
                var cfg = JsonSerializer.Deserialize<ConfigData>(File.ReadAllText(file)) 
                          ?? new ConfigData();
                RatChance       = cfg.RatChance;
                MinDepthForRat  = cfg.MinDepthForRat;
                MaxDistance     = cfg.MaxDistance;
                CloseDistance   = cfg.CloseDistance;
                // null?.Count is null and null > 0 is false, so a missing or empty list falls back
                // to the single default prefix. For example, "RatAssetPaths": [] gives
                // ["sounds/animals/rats"]. SniffAssetPaths below follows the same rule.
                RatAssetPaths   = (cfg.RatAssetPaths?.Count > 0 
                                  ? cfg.RatAssetPaths 
                                  : new() { "sounds/animals/rats" });
                SniffAssetPaths = (cfg.SniffAssetPaths?.Count > 0 
                                  ? cfg.SniffAssetPaths 
                                  : new() { "sounds/animals/ratsniff" });
            }
            catch (System.Exception ex)
            {
                // Every exception, including I/O errors while reading, is logged and the schema
                // defaults apply.
                api.Logger.Error($"[RatConfig] Load failed: {ex}");
                // A fresh ConfigData supplies new list instances, so this fallback does not share
                // lists with an earlier load.
                var def = new ConfigData();
                RatChance       = def.RatChance;
                MinDepthForRat  = def.MinDepthForRat;
                MaxDistance     = def.MaxDistance;
                CloseDistance   = def.CloseDistance;
                RatAssetPaths   = def.RatAssetPaths;
                SniffAssetPaths = def.SniffAssetPaths;
            }
        }
    }
}
