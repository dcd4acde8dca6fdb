/*
 * Loads the distant rock-slide sound settings from ModConfig/CaveSymphony/RockSlide.json: an
 * on/off switch, a distance, a roll interval, a chance and a list of sound names. If the file is
 * absent, it is first created from the Data defaults. LoadOrCreate copies the parsed values into
 * static read-only properties, and on failure it logs and leaves them as they were.
 */
using System;
using System.IO;
using Vintagestory.API.Common;
using System.Text.Json; // used in deserialize/serialize

namespace CaveSymphony.Config
{
    public static class RockSlideSystemConfig
    {
        public static bool EnableRockSliding { get; private set; }
        public static int  Radius            { get; private set; }
        public static int  IntervalMs        { get; private set; }
        /// <summary>
        /// A probability per IntervalMs roll; the default 0.35 means a 35% chance each 15-second
        /// interval. Nothing here clamps it.
        /// </summary>
        public static double Chance          { get; private set; }

        // Sound asset names picked from the environment folder (e.g. "stoneecho").
        public static System.Collections.Generic.List<string> SoundVariants 
                                             { get; private set; } = new();

        #region JSON-schema
        private class Data
        {
            public string EnableRockSlidingComment { get; set; } = "Enable the distant rock sliding";
            public bool EnableRockSliding { get; set; } = true;

            public string RadiusComment { get; set; } = "Minimum distance in blocks away from player to play rockslide sound";
            public int Radius { get; set; } = 20;

            public string IntervalMsComment { get; set; } = "Interval (in ms, default is 15000 or 15 seconds) between chance to trigger a rockslide sound";
            public int IntervalMs { get; set; } = 15000;

            public string ChanceComment { get; set; } = "Percentage chance per interval to trigger a rockslide sound (1 is 100%, 0.10 is 10%)";
            public double Chance { get; set; } = 0.35;

            public string SoundVariantsComment { get; set; } = "List of sound asset names to pick from inside the environment folder";
            public System.Collections.Generic.List<string> SoundVariants { get; set; } =
                new() { "stoneecho", "stoneecho2", "stoneecho3", "stoneecho4", "stoneecho5", "stoneecho6" };
        }
        #endregion

        public static void LoadOrCreate(ICoreAPI api)
        {
            // 1) ModConfig folder
            string modConfigRoot = api.GetOrCreateDataPath("ModConfig");
            string folder        = Path.Combine(modConfigRoot, "CaveSymphony");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "RockSlide.json");

            // 2) If missing, create defaults
            if (!File.Exists(file))
            {
                var defaults = new Data();
                var opts     = new JsonSerializerOptions { WriteIndented = true };
                // This write is outside the try, so a write failure propagates to the caller.
                File.WriteAllText(file, JsonSerializer.Serialize(defaults, opts));
            }

            // 3) Read & deserialize
            try
            {
                string txt = File.ReadAllText(file);
                // Missing keys keep the Data initializer defaults, and a literal null document
                // falls back to a fresh Data. Default options reject comments and trailing commas,
                // which throws into the catch.
                Data cfg   = JsonSerializer.Deserialize<Data>(txt) ?? new Data();

                EnableRockSliding = cfg.EnableRockSliding;
                Radius            = cfg.Radius;
                IntervalMs        = cfg.IntervalMs;
                Chance            = cfg.Chance;
                // A null list becomes empty and an explicit [] stays empty, so no default variant
                // is restored here.
                SoundVariants     = cfg.SoundVariants ?? new();
            }
            catch (Exception ex)
            {
                // Properties are not reset here. After a failed first call, EnableRockSliding is
                // false, Radius and IntervalMs are 0, and SoundVariants is the empty initializer
                // list.
                api.Logger.Error($"[RockSlideConfig] Load failed: {ex}");
            }
        }
    }
}
