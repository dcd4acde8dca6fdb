/*
 * Keeps the mod's settings in one static instance, Current, which is read from and written to
 * vanillapanestorageconfig.json through the game's mod config API. Load must run before anything
 * reads Current, because the storage block entity reads it for perish speed, rain sound and block
 * info without a null check. The string properties ending in Comment hold no logic. They are
 * serialized next to each setting so the JSON file shows a description.
 */
using System;
using Vintagestory.API.Common;

namespace VanillaPaneStorage.src.block
{
    public class VanillaPaneStorageConfig
    {
        public static VanillaPaneStorageConfig Current { get; private set; }

        public static void Load(ICoreAPI api)
        {
            try
            {
                // LoadModConfig gives null when there is no file, and the branch below handles
                // that by creating a default file.
                Current = api.LoadModConfig<VanillaPaneStorageConfig>("vanillapanestorageconfig.json");

                if (Current == null)
                {
                    api.Logger.Notification("[VanillaPaneStorage] No config file found, creating default config");
                    Current = new VanillaPaneStorageConfig();
                    api.StoreModConfig(Current, "vanillapanestorageconfig.json");
                }
                else
                {
                    api.Logger.Notification("[VanillaPaneStorage] Config loaded successfully");

                    // ✅ Sanitize config values to reasonable ranges
                    Current.RainSoundVolume = Math.Clamp(Current.RainSoundVolume, 0f, 2f);
                    // Clamping only changes the values in memory, and the file keeps what was
                    // written until Save runs. For example, a PerishRate of 25 in the file is used
                    // as 10.
                    Current.RainSoundRange = Math.Clamp(Current.RainSoundRange, 0f, 64f);
                    Current.PerishRate = Math.Clamp(Current.PerishRate, 0f, 10f);
                }
            }
            catch (Exception ex)
            {
                // When the file can't be read, defaults are used for this session but are not
                // stored, so the same file is read again at the next load.
                api.Logger.Error("[VanillaPaneStorage] Failed to load config, using defaults. Error: {0}", ex.Message);
                Current = new VanillaPaneStorageConfig();
            }
        }

        public static void Save(ICoreAPI api)
        {
            // Calling Save before Load leaves nothing to write, so the method logs and returns.
            if (Current == null)
            {
                api.Logger.Warning("[VanillaPaneStorage] Cannot save config - Current is null");
                return;
            }

            try
            {
                api.StoreModConfig(Current, "vanillapanestorageconfig.json");
                api.Logger.Notification("[VanillaPaneStorage] Config saved successfully");
            }
            catch (Exception ex)
            {
                api.Logger.Error("[VanillaPaneStorage] Failed to save config. Error: {0}", ex.Message);
            }
        }

        // ✅ Rain sound comment
        public string RainSoundComment { get; set; } = "Rain sound settings";

        // ✅ Rain Sound Enabled
        public bool EnableRainSound { get; set; } = true;
        public string EnableRainSoundComment { get; set; } = "Enable or disable rain sounds";

        // ✅ Rain Sound Volume
        public float RainSoundVolume { get; set; } = 0.6f;
        public string RainSoundVolumeComment { get; set; } = "Volume of rain sound (0.0 to 1.0, 0.0 = silent)";

        // ✅ Rain Sound Range (hearing distance in blocks)
        public float RainSoundRange { get; set; } = 10f;
        public string RainSoundRangeComment { get; set; } = "Hearing distance in blocks";

        // ✅ Gameplay settings
        public string GameplayComment { get; set; } = "Food preservation settings";

        // ✅ Perish Rate (0.8 = 20% slower, 1.2 = 20% faster)
        public float PerishRate { get; set; } = 0.8f;
        public string PerishRateComment { get; set; } = "Food spoilage rate (0.8 = 20% slower)";
    }
}
