/*
 * Holds the reinforced stick's stats as a loose dictionary alongside a help string. The typed
 * properties read them through StickConfigHelper and are left out of the JSON. LoadOrCreate reads
 * WalkingSticks/walkingstick-reinforced.json, or writes defaults when the load returns null.
 */
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public sealed class WalkingStickReinforcedConfig
    {
        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        /// <summary>
        /// Speed defaults to -5. There is no Hunger entry, so HungerRatePercent is 0 unless the
        /// file adds one.
        /// </summary>
        public Dictionary<string, object> Stats { get; set; } = new Dictionary<string, object>
        {
            ["WalkingSpeed"] = -5f,
            ["AutoStep"] = true
        };

        [Newtonsoft.Json.JsonIgnore]
        public float WalkSpeedPercent => StickConfigHelper.GetFloatStat(Stats, StickConfigHelper.StatWalkingSpeed);

        [Newtonsoft.Json.JsonIgnore]
        public float HungerRatePercent => StickConfigHelper.GetFloatStat(Stats, StickConfigHelper.StatHunger);

        [Newtonsoft.Json.JsonIgnore]
        public bool AutoStep => StickConfigHelper.GetBoolStat(Stats, StickConfigHelper.StatAutoStep);

        public static WalkingStickReinforcedConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            string path = StickConfigHelper.BuildPath("walkingstick-reinforced");

            var cfg = sapi.LoadModConfig<WalkingStickReinforcedConfig>(path);
            // Sanitize runs on both branches, but its changes to a loaded config stay in memory;
            // the file is written only in the null branch.
            if (cfg == null)
            {
                cfg = new WalkingStickReinforcedConfig();
                StickConfigHelper.Sanitize(cfg.Stats);
                sapi.StoreModConfig(cfg, path);
            }
            else
            {
                StickConfigHelper.Sanitize(cfg.Stats);
            }

            return cfg;
        }
    }
}
