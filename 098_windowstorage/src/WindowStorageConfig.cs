/*
 * Holds the mod's settings as a single shared instance, Current, read from and written to
 * "windowstorageconfig.json". Each setting has a companion string property that is serialized
 * beside it, so the JSON file carries its own explanations. Load has three outcomes: a missing
 * file is replaced by defaults written to disk; a found file has its numeric values clamped; any
 * exception leaves defaults in memory without writing. Save writes Current back out.
 */
using System;
using Vintagestory.API.Common;

namespace windowstorage
{
    public class WindowStorageConfig
    {
        /// <summary>
        /// The setter is private and only Load assigns it, so Current stays null until Load has
        /// run.
        /// </summary>
        public static WindowStorageConfig Current { get; private set; }
        
        // 声音设置
        public string RainSoundComment { get; set; } = "Rain sound settings";
        public bool EnableRainSound { get; set; } = true;
        public string EnableRainSoundComment { get; set; } = "Enable or disable rain sounds";
        public float RainSoundVolume { get; set; } = 1.0f;
        public string RainSoundVolumeComment { get; set; } = "Volume when open (0.0 to 1.0)";
        public float RainSoundRange { get; set; } = 12f;
        public string RainSoundRangeComment { get; set; } = "Hearing distance in blocks";
        public float RainSoundClosedMultiplier { get; set; } = 0.5f;
        public string RainSoundClosedMultiplierComment { get; set; } = "Volume multiplier when closed (0.0=silent, 0.5=50%, 1.0=same as open)";
        
        public string WindSoundComment { get; set; } = "Wind sound settings";
        public bool EnableWindSound { get; set; } = true;
        public string EnableWindSoundComment { get; set; } = "Enable or disable wind sounds";
        public float WindSoundVolume { get; set; } = 0.8f;
        public string WindSoundVolumeComment { get; set; } = "Volume when open (0.0 to 1.0)";
        public float WindSoundRange { get; set; } = 12f;
        public string WindSoundRangeComment { get; set; } = "Hearing distance in blocks";
        public float WindSoundClosedMultiplier { get; set; } = 0.1f;
        public string WindSoundClosedMultiplierComment { get; set; } = "Volume multiplier when closed (0.0=silent, 0.5=50%, 1.0=same as open)";
        
        // 食物保存设置
        public string GameplayComment { get; set; } = "Food preservation and animation settings";
        public float PerishRateOpen { get; set; } = 1.2f;
        public string PerishRateOpenComment { get; set; } = "Food spoilage rate when open (1.2 = 20% faster)";
        public float PerishRateClosed { get; set; } = 0.8f;
        public string PerishRateClosedComment { get; set; } = "Food spoilage rate when closed (0.8 = 20% slower)";
        public float AnimationSpeed { get; set; } = 1.0f;
        public string AnimationSpeedComment { get; set; } = "Speed of opening/closing animation (1.0 = normal, 2.0 = twice as fast)";
        
        public static void Load(ICoreAPI api)
        {
            try
            {
                Current = api.LoadModConfig<WindowStorageConfig>("windowstorageconfig.json");
                // A null result is treated as "no file", and the default instance is written so a
                // file exists on the next start.
                if (Current == null)
                {
                    api.Logger.Notification("[WindowStorage] No config file found, creating default config");
                    Current = new WindowStorageConfig();
                    api.StoreModConfig<WindowStorageConfig>(Current, "windowstorageconfig.json");
                }
                else
                {
                    api.Logger.Notification("[WindowStorage] Config loaded successfully");
                    // 验证和修正配置值
                    Current.RainSoundVolume = Math.Clamp(Current.RainSoundVolume, 0.0f, 2.0f);
                    Current.RainSoundRange = Math.Clamp(Current.RainSoundRange, 0f, 64f);
                    Current.RainSoundClosedMultiplier = Math.Clamp(Current.RainSoundClosedMultiplier, 0.0f, 1.0f);
                    Current.WindSoundVolume = Math.Clamp(Current.WindSoundVolume, 0.0f, 2.0f);
                    Current.WindSoundRange = Math.Clamp(Current.WindSoundRange, 0f, 64f);
                    Current.WindSoundClosedMultiplier = Math.Clamp(Current.WindSoundClosedMultiplier, 0.0f, 1.0f);
                    // Both perish rates are bounded to 0–10. A value of 0 passes through
                    // unchanged.
                    Current.PerishRateOpen = Math.Clamp(Current.PerishRateOpen, 0f, 10f);
                    Current.PerishRateClosed = Math.Clamp(Current.PerishRateClosed, 0f, 10f);
                    // The lower bound of 0.1 keeps the animation speed from reaching zero or going
                    // negative. For example, 0 becomes 0.1.
                    Current.AnimationSpeed = Math.Clamp(Current.AnimationSpeed, 0.1f, 10f);
                }
            }
            catch (Exception e)
            {
                // On failure, the defaults are not stored, so the unreadable file remains on disk
                // and fails the same way on the next load.
                api.Logger.Error("[WindowStorage] Failed to load config, using defaults. Error: {0}", e.Message);
                Current = new WindowStorageConfig();
            }
        }
        
        // 保存配置
        public static void Save(ICoreAPI api)
        {
            // Calling Save before Load only logs a warning.
            if (Current == null)
            {
                api.Logger.Warning("[WindowStorage] Cannot save config - Current is null");
                return;
            }
            
            try
            {
                api.StoreModConfig<WindowStorageConfig>(Current, "windowstorageconfig.json");
                api.Logger.Notification("[WindowStorage] Config saved successfully");
            }
            catch (Exception e)
            {
                // Write errors are logged and swallowed, so callers cannot tell that saving
                // failed.
                api.Logger.Error("[WindowStorage] Failed to save config. Error: {0}", e.Message);
            }
        }
    }
}
