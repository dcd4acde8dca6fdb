/*
 * Holds the lantern stick's stats as a loose dictionary alongside a help string. The typed
 * properties read them through StickConfigHelper and are left out of the JSON. LoadOrCreate reads
 * WalkingSticks/walkingstick-lantern.json, or writes defaults when the load returns null.
 */
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public sealed class WalkingStickLanternConfig
    {
        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        /// <summary>
        /// Defaults are speed 5, hunger -10 and auto-step on; a key removed from the file reads as
        /// 0 or false.
        /// </summary>
        public Dictionary<string, object> Stats { get; set; } = new Dictionary<string, object>
        {
            ["WalkingSpeed"] = 5f,
            ["Hunger"] = -10f,
            ["AutoStep"] = true
        };

        [Newtonsoft.Json.JsonIgnore]
        public float WalkSpeedPercent => StickConfigHelper.GetFloatStat(Stats, StickConfigHelper.StatWalkingSpeed);

        [Newtonsoft.Json.JsonIgnore]
        public float HungerRatePercent => StickConfigHelper.GetFloatStat(Stats, StickConfigHelper.StatHunger);

        [Newtonsoft.Json.JsonIgnore]
        public bool AutoStep => StickConfigHelper.GetBoolStat(Stats, StickConfigHelper.StatAutoStep);

        public static WalkingStickLanternConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            string path = StickConfigHelper.BuildPath("walkingstick-lantern");

            var cfg = sapi.LoadModConfig<WalkingStickLanternConfig>(path);
            // Sanitize runs on both branches, but its changes to a loaded config stay in memory;
            // the file is written only in the null branch.
            if (cfg == null)
            {
                cfg = new WalkingStickLanternConfig();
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
