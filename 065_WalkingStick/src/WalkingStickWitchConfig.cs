/*
 * Stores the witch's broom settings as a JSON mod config. Its Stats dictionary is the serialized
 * source that the typed properties read through StickConfigHelper, falling back to 0 or false.
 * LoadOrCreate loads the file or creates it with defaults, and sanitizes Stats either way.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace WalkingStick
{
    /// <summary>
    /// Witch's broom config. Handled like a walking stick, with a smaller hunger reduction.
    /// </summary>
    public sealed class WalkingStickWitchConfig
    {
        [JsonIgnore] // derived from Stats; not serialized
        public float WalkSpeedPercent => StickConfigHelper.GetFloatStat(Stats, "WalkingSpeed", 0f);

        [JsonIgnore]
        public float HungerRatePercent => StickConfigHelper.GetFloatStat(Stats, "Hunger", 0f);

        [JsonIgnore]
        public bool AutoStep => StickConfigHelper.GetBoolStat(Stats, "AutoStep", false);

        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        /// <summary>
        /// The defaults are +5 walk speed, -10 hunger and auto step on. With them,
        /// WalkingStickServer applies +0.05 walk speed and -0.10 hunger while the broom is held.
        /// </summary>
        public Dictionary<string, object> Stats { get; set; } = new()
        {
            ["WalkingSpeed"] = 5f,
            ["Hunger"] = -10f,
            ["AutoStep"] = true
        };

        public static WalkingStickWitchConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            var configFileName = StickConfigHelper.BuildPath("walkingstick-witch");
            var config = sapi.LoadModConfig<WalkingStickWitchConfig>(configFileName);

            // When loading yields null, the defaults are sanitized and stored. A loaded file is
            // sanitized but not rewritten, so edits to it stay as written on disk.
            if (config == null)
            {
                config = new WalkingStickWitchConfig();
                StickConfigHelper.Sanitize(config.Stats);
                sapi.StoreModConfig(config, configFileName);
            }
            else
            {
                StickConfigHelper.Sanitize(config.Stats);
            }

            return config;
        }
    }
}
