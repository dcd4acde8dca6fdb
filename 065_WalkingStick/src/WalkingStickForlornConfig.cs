/*
 * Holds one walking stick's settings at the walkingstick-forlorn mod config path, with the same
 * layout and load flow as the other stick configs here. LoadOrCreate returns a config whose Stats
 * dictionary has passed through StickConfigHelper.Sanitize, and the typed getters then read that
 * dictionary.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public sealed class WalkingStickForlornConfig
    {
        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        public bool HideFromCreativeInventory { get; set; } = false;

        public Dictionary<string, object> Stats { get; set; } = new Dictionary<string, object>
        {
            ["WalkingSpeed"] = 10f,
            ["Hunger"] = -20f,
            ["AutoStep"] = true
        };

        /// <summary>
        /// Not saved, since JsonIgnore skips it; it is recomputed from Stats on every read via
        /// GetFloatStat, with 0f passed.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public float WalkSpeedPercent { get => StickConfigHelper.GetFloatStat(Stats, "WalkingSpeed", 0f); }

        [Newtonsoft.Json.JsonIgnore]
        public float HungerRatePercent { get => StickConfigHelper.GetFloatStat(Stats, "Hunger", 0f); }

        [Newtonsoft.Json.JsonIgnore]
        public bool AutoStep { get => StickConfigHelper.GetBoolStat(Stats, "AutoStep", false); }

        public static WalkingStickForlornConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            string path = StickConfigHelper.BuildPath("walkingstick-forlorn");
            var config = sapi.LoadModConfig<WalkingStickForlornConfig>(path);
            if (config == null)
            {
                config = new WalkingStickForlornConfig();
                StickConfigHelper.Sanitize(config.Stats);
                // Stores only on the creation path; changes Sanitize makes to a loaded file stay
                // in memory.
                sapi.StoreModConfig(config, path);
            }
            else
            {
                StickConfigHelper.Sanitize(config.Stats);
            }
            return config;
        }
    }
}
