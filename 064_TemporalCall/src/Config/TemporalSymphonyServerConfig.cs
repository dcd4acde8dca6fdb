/*
 * Loads the lightning and storm-timing settings from a second JSON file, validates each value
 * against a fixed range, and publishes the results as static properties. A missing file is created
 * with defaults, and an unreadable file is replaced with defaults. Out-of-range values are
 * replaced by a per-setting fallback rather than pinned to the nearest bound, and each min/max
 * pair is swapped if it ends up reversed. After validation the normalized values are always
 * written back, so the file on disk matches what the statics hold.
 */
using System;
using System.IO;
using System.Text.Json;
using Vintagestory.API.Common;

namespace TemporalCall.Config
{
    /// <summary>
    /// All settings are static properties with private setters, so LoadOrCreate is the only place
    /// that changes them.
    /// </summary>
    public static class TemporalSymphonyServerConfig
    {
        /// <summary>
        /// On-disk shape of the file; initializers are the defaults used for a new file and for
        /// keys absent from an existing one.
        /// </summary>
        private class ConfigData
        {
            /// <summary>
            /// Serialized as a regular JSON key holding help text; it is copied into the rewritten
            /// file but has no static counterpart.
            /// </summary>
            public string? Comment { get; set; } =
                "Lightning strike count, timing, and distance. EnableRustLightning disables all Temporal Symphony brown lightning when false. BaseDelay = how much to wait first for the first trigger, except TemporalBaseDelayMinMs/MaxMs, which control the random delay between ambient storm lightning waves. Spacing Min/Max: random gap between strikes. MinDist/MaxDist: strike distance range from the anchor player.";

            public int ApocalypticStrikes { get; set; } = 8;
            public int ApocalypticBaseDelayMs { get; set; } = 5000;
            public int ApocalypticSpacingMinMs { get; set; } = 1000;
            public int ApocalypticSpacingMaxMs { get; set; } = 2000;
            public int ApocalypticMinDist { get; set; } = 250;
            public int ApocalypticMaxDist { get; set; } = 500;
            public int ImminentStrikes { get; set; } = 30;
            public int ImminentBaseDelayMs { get; set; } = 3000;
            public int ImminentSpacingMinMs { get; set; } = 500;
            public int ImminentSpacingMaxMs { get; set; } = 4000;
            public int ImminentMinDist { get; set; } = 60;
            public int ImminentMaxDist { get; set; } = 400;
            public int TemporalStrikeAmount { get; set; } = 4;
            public int TemporalBaseDelayMinMs { get; set; } = 240000;
            public int TemporalBaseDelayMaxMs { get; set; } = 480000;
            public int TemporalMinDist { get; set; } = 40;
            public int TemporalMaxDist { get; set; } = 300;
            /// <summary>
            /// A probability per in-game hour, validated later to lie between 0 and 1 inclusive.
            /// </summary>
            public double PreImminentTempQuakeHourlyChance { get; set; } = 0.20;
            public int CommandStrikes { get; set; } = 10;
            public int CommandBaseDelayMs { get; set; } = 1000;
            public int CommandSpacingMinMs { get; set; } = 1000;
            public int CommandSpacingMaxMs { get; set; } = 5000;
            public int CommandMinDist { get; set; } = 50;
            public int CommandMaxDist { get; set; } = 300;
            public bool EnableRustLightning { get; set; } = true;
            public int ThunderlordRoarStrikes { get; set; } = 16;
            public int ThunderlordRoarBaseDelayMs { get; set; } = 5000;
            public int ThunderlordRoarSpacingMinMs { get; set; } = 500;
            public int ThunderlordRoarSpacingMaxMs { get; set; } = 1000;
            public int ThunderlordRoarMinDist { get; set; } = 75;
            public int ThunderlordRoarMaxDist { get; set; } = 500;
        }

        /// <summary>
        /// Initial values match the fallbacks passed to the clamp helpers below, so the statics
        /// hold the same numbers before loading as after an out-of-range reset.
        /// </summary>
        public static bool EnableRustLightning { get; private set; } = true;
        public static int ApocalypticStrikes { get; private set; } = 8;
        public static int ApocalypticBaseDelayMs { get; private set; } = 5000;
        public static int ApocalypticSpacingMinMs { get; private set; } = 1000;
        public static int ApocalypticSpacingMaxMs { get; private set; } = 2000;
        public static int ApocalypticMinDist { get; private set; } = 250;
        public static int ApocalypticMaxDist { get; private set; } = 500;
        public static int ImminentStrikes { get; private set; } = 30;
        public static int ImminentBaseDelayMs { get; private set; } = 3000;
        public static int ImminentSpacingMinMs { get; private set; } = 500;
        public static int ImminentSpacingMaxMs { get; private set; } = 4000;
        public static int ImminentMinDist { get; private set; } = 60;
        public static int ImminentMaxDist { get; private set; } = 400;
        public static int TemporalStrikeAmount { get; private set; } = 4;
        public static int TemporalBaseDelayMinMs { get; private set; } = 240000;
        public static int TemporalBaseDelayMaxMs { get; private set; } = 480000;
        public static int TemporalMinDist { get; private set; } = 40;
        public static int TemporalMaxDist { get; private set; } = 300;
        public static double PreImminentTempQuakeHourlyChance { get; private set; } = 0.20;
        public static int CommandStrikes { get; private set; } = 10;
        public static int CommandBaseDelayMs { get; private set; } = 1000;
        public static int CommandSpacingMinMs { get; private set; } = 1000;
        public static int CommandSpacingMaxMs { get; private set; } = 5000;
        public static int CommandMinDist { get; private set; } = 50;
        public static int CommandMaxDist { get; private set; } = 300;
        public static int ThunderlordRoarStrikes { get; private set; } = 16;
        public static int ThunderlordRoarBaseDelayMs { get; private set; } = 5000;
        public static int ThunderlordRoarSpacingMinMs { get; private set; } = 500;
        public static int ThunderlordRoarSpacingMaxMs { get; private set; } = 1000;
        public static int ThunderlordRoarMinDist { get; private set; } = 75;
        public static int ThunderlordRoarMaxDist { get; private set; } = 500;

        /// <summary>
        /// Each call follows the same order: obtain a ConfigData (new, parsed, or default after an
        /// error), validate every field into the statics, then write a normalized copy back.
        /// Validation runs on every path, so the statics always end up within their ranges.
        /// </summary>
        public static void LoadOrCreate(ICoreAPI api)
        {
            string cfgDir   = api.GetOrCreateDataPath("ModConfig");
            string filePath = Path.Combine(cfgDir, "TemporalSymphonyServerConfig.json");
            var jsonOptions = new JsonSerializerOptions { WriteIndented = true };

            ConfigData cfg;
            // On first run the default file is written here, and the normalized write below then
            // writes the same content a second time.
            if (!File.Exists(filePath))
            {
                cfg = new ConfigData();
                File.WriteAllText(filePath, JsonSerializer.Serialize(cfg, jsonOptions));
            }
            else
            {
                try
                {
                    string raw = File.ReadAllText(filePath);
                    // A JSON null literal gives null, which falls back to a fresh default object.
                    cfg = JsonSerializer.Deserialize<ConfigData>(raw) ?? new ConfigData();
                }
                catch (Exception ex)
                {
                    // A parse or read failure discards the whole file content; every setting
                    // reverts to its default, not only the bad ones.
                    api.Logger.Error("[TemporalSymphonyServerConfig] Failed to load config, using defaults: {0}", ex);
                    cfg = new ConfigData();
                    // Errors while writing the default file are ignored, so a read-only folder
                    // still leaves the method able to finish with defaults.
                    try { File.WriteAllText(filePath, JsonSerializer.Serialize(cfg, jsonOptions)); } catch { }
                }
            }

            // The only field copied without validation, since a bool has no invalid values.
            EnableRustLightning               = cfg.EnableRustLightning;
            // Strike counts must be 1 to 200; anything outside gets the fallback. For example, 500
            // imminent strikes becomes 30, not 200, and 0 apocalyptic strikes becomes 8.
            ApocalypticStrikes                = ClampInt(cfg.ApocalypticStrikes, 1, 200, 8);
            ImminentStrikes                   = ClampInt(cfg.ImminentStrikes, 1, 200, 30);
            TemporalStrikeAmount              = ClampInt(cfg.TemporalStrikeAmount, 1, 200, 4);
            CommandStrikes                    = ClampInt(cfg.CommandStrikes, 1, 200, 10);
            ThunderlordRoarStrikes            = ClampInt(cfg.ThunderlordRoarStrikes, 1, 200, 16);
            // For example, 1.5 or -0.1 becomes 0.20, while 1.0 is kept.
            PreImminentTempQuakeHourlyChance  = ClampDouble(cfg.PreImminentTempQuakeHourlyChance, 0.0, 1.0, 0.20);

            // Base delays accept 0 to 600000 ms, so a zero delay is allowed.
            ApocalypticBaseDelayMs            = ClampInt(cfg.ApocalypticBaseDelayMs, 0, 600000, 5000);
            ImminentBaseDelayMs               = ClampInt(cfg.ImminentBaseDelayMs, 0, 600000, 3000);
            CommandBaseDelayMs                = ClampInt(cfg.CommandBaseDelayMs, 0, 600000, 1000);
            ThunderlordRoarBaseDelayMs        = ClampInt(cfg.ThunderlordRoarBaseDelayMs, 0, 600000, 5000);
            {
                // Each min/max pair goes through local copies because properties cannot be passed
                // by ref; the validated pair is then assigned back to the statics.
                int minVal = cfg.TemporalBaseDelayMinMs;
                int maxVal = cfg.TemporalBaseDelayMaxMs;
                // Unlike the other delay pairs, the ambient wave delay has a floor of 1000 ms, so
                // neither end can be zero.
                ClampMinMax(ref minVal, ref maxVal, 1000, 600000, 240000, 480000);
                TemporalBaseDelayMinMs = minVal;
                TemporalBaseDelayMaxMs = maxVal;
            }

            {
                int minVal = cfg.ApocalypticSpacingMinMs;
                int maxVal = cfg.ApocalypticSpacingMaxMs;
                // For example, spacing min 3000 and max 700 are both within range, so they are
                // only swapped, giving 700 and 3000.
                ClampMinMax(ref minVal, ref maxVal, 0, 600000, 1000, 2000);
                ApocalypticSpacingMinMs = minVal;
                ApocalypticSpacingMaxMs = maxVal;
            }
            {
                int minVal = cfg.ImminentSpacingMinMs;
                int maxVal = cfg.ImminentSpacingMaxMs;
                ClampMinMax(ref minVal, ref maxVal, 0, 600000, 500, 4000);
                ImminentSpacingMinMs = minVal;
                ImminentSpacingMaxMs = maxVal;
            }
            {
                int minVal = cfg.CommandSpacingMinMs;
                int maxVal = cfg.CommandSpacingMaxMs;
                ClampMinMax(ref minVal, ref maxVal, 0, 600000, 1000, 5000);
                CommandSpacingMinMs = minVal;
                CommandSpacingMaxMs = maxVal;
            }
            {
                int minVal = cfg.ThunderlordRoarSpacingMinMs;
                int maxVal = cfg.ThunderlordRoarSpacingMaxMs;
                ClampMinMax(ref minVal, ref maxVal, 0, 600000, 500, 1000);
                ThunderlordRoarSpacingMinMs = minVal;
                ThunderlordRoarSpacingMaxMs = maxVal;
            }

            {
                // Distances accept 0 to 10000 blocks. For example, min 800 with max 20000 becomes
                // max 500 (fallback), then swaps to min 500 and max 800.
                int minVal = cfg.ApocalypticMinDist;
                int maxVal = cfg.ApocalypticMaxDist;
                ClampMinMax(ref minVal, ref maxVal, 0, 10000, 250, 500);
                ApocalypticMinDist = minVal;
                ApocalypticMaxDist = maxVal;
            }
            {
                int minVal = cfg.ImminentMinDist;
                int maxVal = cfg.ImminentMaxDist;
                ClampMinMax(ref minVal, ref maxVal, 0, 10000, 60, 400);
                ImminentMinDist = minVal;
                ImminentMaxDist = maxVal;
            }
            {
                int minVal = cfg.TemporalMinDist;
                int maxVal = cfg.TemporalMaxDist;
                ClampMinMax(ref minVal, ref maxVal, 0, 10000, 40, 300);
                TemporalMinDist = minVal;
                TemporalMaxDist = maxVal;
            }
            {
                int minVal = cfg.CommandMinDist;
                int maxVal = cfg.CommandMaxDist;
                ClampMinMax(ref minVal, ref maxVal, 0, 10000, 50, 300);
                CommandMinDist = minVal;
                CommandMaxDist = maxVal;
            }
            {
                int minVal = cfg.ThunderlordRoarMinDist;
                int maxVal = cfg.ThunderlordRoarMaxDist;
                ClampMinMax(ref minVal, ref maxVal, 0, 10000, 75, 500);
                ThunderlordRoarMinDist = minVal;
                ThunderlordRoarMaxDist = maxVal;
            }

            try
            {
                // Built from the validated statics, so any reset or swap applied above replaces
                // the user's values in the file. The comment text is taken from the loaded object.
                var normalizedConfig = new ConfigData
                {
                    Comment                      = cfg.Comment,
                    EnableRustLightning          = EnableRustLightning,
                    ApocalypticStrikes           = ApocalypticStrikes,
                    ApocalypticBaseDelayMs       = ApocalypticBaseDelayMs,
                    ApocalypticSpacingMinMs      = ApocalypticSpacingMinMs,
                    ApocalypticSpacingMaxMs      = ApocalypticSpacingMaxMs,
                    ApocalypticMinDist           = ApocalypticMinDist,
                    ApocalypticMaxDist           = ApocalypticMaxDist,
                    ImminentStrikes              = ImminentStrikes,
                    ImminentBaseDelayMs          = ImminentBaseDelayMs,
                    ImminentSpacingMinMs         = ImminentSpacingMinMs,
                    ImminentSpacingMaxMs         = ImminentSpacingMaxMs,
                    ImminentMinDist              = ImminentMinDist,
                    ImminentMaxDist              = ImminentMaxDist,
                    TemporalStrikeAmount         = TemporalStrikeAmount,
                    TemporalBaseDelayMinMs       = TemporalBaseDelayMinMs,
                    TemporalBaseDelayMaxMs       = TemporalBaseDelayMaxMs,
                    TemporalMinDist              = TemporalMinDist,
                    TemporalMaxDist              = TemporalMaxDist,
                    PreImminentTempQuakeHourlyChance = PreImminentTempQuakeHourlyChance,
                    CommandStrikes               = CommandStrikes,
                    CommandBaseDelayMs           = CommandBaseDelayMs,
                    CommandSpacingMinMs          = CommandSpacingMinMs,
                    CommandSpacingMaxMs          = CommandSpacingMaxMs,
                    CommandMinDist               = CommandMinDist,
                    CommandMaxDist               = CommandMaxDist,
                    ThunderlordRoarStrikes       = ThunderlordRoarStrikes,
                    ThunderlordRoarBaseDelayMs   = ThunderlordRoarBaseDelayMs,
                    ThunderlordRoarSpacingMinMs  = ThunderlordRoarSpacingMinMs,
                    ThunderlordRoarSpacingMaxMs  = ThunderlordRoarSpacingMaxMs,
                    ThunderlordRoarMinDist       = ThunderlordRoarMinDist,
                    ThunderlordRoarMaxDist       = ThunderlordRoarMaxDist
                };
                // Rewrites the file on every call, even when nothing changed; write errors are
                // swallowed and the statics keep their validated values.
                File.WriteAllText(filePath, JsonSerializer.Serialize(normalizedConfig, jsonOptions));
            }
            catch { }
        }

        /// <summary>
        /// Despite the name, this replaces rather than clamps: any value outside min to max (both
        /// inclusive) returns the fallback unchanged.
        /// </summary>
        private static int ClampInt(int value, int min, int max, int fallback)
        {
            if (value < min || value > max) return fallback;
            return value;
        }

        /// <summary>
        /// Validates each end separately against the same allowed range, each with its own
        /// fallback, and then guarantees min is no greater than max. Equal values are left as they
        /// are.
        /// </summary>
        private static void ClampMinMax(ref int minValue, ref int maxValue,
            int minAllowed, int maxAllowed, int fallbackMin, int fallbackMax)
        {
            minValue = ClampInt(minValue, minAllowed, maxAllowed, fallbackMin);
            maxValue = ClampInt(maxValue, minAllowed, maxAllowed, fallbackMax);
            // The swap runs after the fallbacks are applied, so a fallback on one end can itself
            // trigger a swap against the other end's valid value.
            if (maxValue < minValue)
            {
                int swap = minValue;
                minValue = maxValue;
                maxValue = swap;
            }
        }

        /// <summary>
        /// Same replace-on-out-of-range rule as ClampInt, for doubles.
        /// </summary>
        private static double ClampDouble(double value, double min, double max, double fallback)
        {
            // NaN needs its own test because every comparison with NaN is false, so it would
            // otherwise pass both range checks and be returned.
            if (double.IsNaN(value) || value < min || value > max) return fallback;
            return value;
        }
    }
}
