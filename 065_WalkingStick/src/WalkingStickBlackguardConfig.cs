/*
 * Holds one walking stick's settings, read from the walkingstick-blackguard mod config path. The
 * loose Stats dictionary is what gets saved; the typed getters read it back through
 * StickConfigHelper, and LoadOrCreate runs Sanitize on it in both of its branches before
 * returning.
 */
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace WalkingStick
{
    public sealed class WalkingStickBlackguardConfig
    {
        public string StatsComment { get; set; } = StickConfigHelper.CommentForSingleStick();

        public bool HideFromCreativeInventory { get; set; } = false;

        /// <summary>
        /// Defaults for a fresh file: WalkingSpeed 10, Hunger -20, AutoStep true. The values are
        /// object-typed, so reads go through the helper instead of casts.
        /// </summary>
        public Dictionary<string, object> Stats { get; set; } = new Dictionary<string, object>
        {
            ["WalkingSpeed"] = 10f,
            ["Hunger"] = -20f,
            ["AutoStep"] = true
        };

        [Newtonsoft.Json.JsonIgnore]
        public float WalkSpeedPercent { get => StickConfigHelper.GetFloatStat(Stats, "WalkingSpeed", 0f); }

        [Newtonsoft.Json.JsonIgnore]
        public float HungerRatePercent { get => StickConfigHelper.GetFloatStat(Stats, "Hunger", 0f); }

        [Newtonsoft.Json.JsonIgnore]
        public bool AutoStep { get => StickConfigHelper.GetBoolStat(Stats, "AutoStep", false); }

        public static WalkingStickBlackguardConfig LoadOrCreate(ICoreServerAPI sapi)
        {
            string path = StickConfigHelper.BuildPath("walkingstick-blackguard");
            var config = sapi.LoadModConfig<WalkingStickBlackguardConfig>(path);
            if (config == null)
            {
                config = new WalkingStickBlackguardConfig();
                StickConfigHelper.Sanitize(config.Stats);
                sapi.StoreModConfig(config, path);
            }
            else
            {
                // A loaded file is sanitized in memory only; nothing is written back here.
                StickConfigHelper.Sanitize(config.Stats);
            }
            return config;
        }
    }
}
