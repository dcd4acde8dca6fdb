/*
 * Stores the shepherd's stick settings as a JSON mod config. Only the comment string and the Stats
 * dictionary are serialized; the typed properties read from Stats through StickConfigHelper, with
 * fallbacks of 0 and false. LoadOrCreate returns percent values, which WalkingStickServer divides
 * by 100.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace WalkingStick
{
    /// <summary>
    /// Shepherd's stick config. Same handling as the other sticks, with its own values.
    /// </summary>
    public sealed class WalkingStickShepherdsConfig
    {
        [JsonIgnore] // derived from Stats; not serialized
        public float WalkSpeedPercent => StickConfigHelper.GetFloatStat(Stats, "WalkingSpeed", 0f);

        [JsonIgnore]
        public float HungerRatePercent => StickConfigHelper.GetFloatStat(Stats, "Hunger", 0f);

        [JsonIgnore]
        public bool AutoStep => StickConfigHelper.GetBoolStat(Stats, "AutoStep", false);

        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        /// <summary>
        /// The defaults are +5 walk speed, -15 hunger and auto step on, which WalkingStickServer
        /// turns into +0.05 and -0.15.
        /// </summary>
        public Dictionary<string, object> Stats { get; set; } = new()
        {
            ["WalkingSpeed"] = 5f,
            ["Hunger"] = -15f,
            ["AutoStep"] = true
        };

        public static WalkingStickShepherdsConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            var configFileName = StickConfigHelper.BuildPath("walkingstick-shepherds");
            var config = sapi.LoadModConfig<WalkingStickShepherdsConfig>(configFileName);

            // When no config could be loaded, the defaults are sanitized and stored so a file
            // exists for the next start. Stats are sanitized on both paths.
            if (config == null)
            {
                config = new WalkingStickShepherdsConfig();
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
