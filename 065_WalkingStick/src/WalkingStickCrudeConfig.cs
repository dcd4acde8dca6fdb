/*
 * Holds the crude stick's stats as a loose dictionary alongside a help string. The typed
 * properties read them through StickConfigHelper and are left out of the JSON. LoadOrCreate reads
 * WalkingSticks/walkingstick-crude.json, or writes defaults when the load returns null.
 */
using System.Collections.Generic;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public sealed class WalkingStickCrudeConfig
    {
        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        /// <summary>
        /// There is no WalkingSpeed entry, so WalkSpeedPercent is 0 unless the file adds one.
        /// </summary>
        public Dictionary<string, object> Stats { get; set; } = new Dictionary<string, object>
        {
            ["Hunger"] = -5f,
            ["AutoStep"] = true
        };

        [Newtonsoft.Json.JsonIgnore]
        public float WalkSpeedPercent => StickConfigHelper.GetFloatStat(Stats, StickConfigHelper.StatWalkingSpeed);

        [Newtonsoft.Json.JsonIgnore]
        public float HungerRatePercent => StickConfigHelper.GetFloatStat(Stats, StickConfigHelper.StatHunger);

        [Newtonsoft.Json.JsonIgnore]
        public bool AutoStep => StickConfigHelper.GetBoolStat(Stats, StickConfigHelper.StatAutoStep);

        public static WalkingStickCrudeConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            string path = StickConfigHelper.BuildPath("walkingstick-crude");

            var cfg = sapi.LoadModConfig<WalkingStickCrudeConfig>(path);
            // Sanitize runs on both branches, but its changes to a loaded config stay in memory;
            // the file is written only in the null branch.
            if (cfg == null)
            {
                cfg = new WalkingStickCrudeConfig();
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
