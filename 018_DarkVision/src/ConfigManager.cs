using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Vintagestory.API.Client;
using Vintagestory.API.Config;

namespace DarkVision
{
    public class ConfigManager
    {
        private readonly ICoreClientAPI capi;
        private const string CONFIG_FILENAME = "darkvision.yaml";
        private const long CONFIG_CHECK_INTERVAL = 2000;
        private long lastConfigCheckMs = 0;
        private const string ARRAYS_CONFIG_FILENAME = "darkvision-arrays.yaml";
        private ConfigMigration migration;
        private DateTime lastConfigWriteTime = DateTime.MinValue;
        private DateTime lastArraysConfigWriteTime = DateTime.MinValue;

        public ConfigManager(ICoreClientAPI api)
        {
            capi = api;
            migration = new ConfigMigration(api);
        }

        public bool ShouldReloadConfig(long nowMs)
        {
            if (nowMs - lastConfigCheckMs <= CONFIG_CHECK_INTERVAL)
                return false;

            lastConfigCheckMs = nowMs;

            try
            {
                string configPath = Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);
                if (File.Exists(configPath))
                {
                    DateTime currentModTime = File.GetLastWriteTime(configPath);
                    if (currentModTime > lastConfigWriteTime)
                        return true;
                }

                string arraysConfigPath = Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);
                if (File.Exists(arraysConfigPath))
                {
                    DateTime arraysModTime = File.GetLastWriteTime(arraysConfigPath);
                    if (arraysModTime > lastArraysConfigWriteTime)
                    {
                        lastArraysConfigWriteTime = arraysModTime;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                capi.Logger.Error($"[DarkVision] Error checking config reload: {e.Message}");
            }

            return false;
        }

        public DarkVisionConfig LoadConfig()
        {
            migration.MigrateConfigIfNeeded();

            string configPath = Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);

            if (File.Exists(configPath))
            {
                try
                {
                    string yamlContent = File.ReadAllText(configPath);
                    DarkVisionConfig config = ParseYaml(yamlContent);
                    lastConfigWriteTime = File.GetLastWriteTime(configPath);
                    LoadArraysConfig(config);
                    ValidateConfig(config);
                    return config;
                }
                catch (Exception e)
                {
                    capi.Logger.Error($"[DarkVision] Failed to load config: {e.Message}");
                }
            }

            CreateDefaultConfig();

            DarkVisionConfig defaultConfig = new DarkVisionConfig();
            CreateDefaultArraysConfig();
            return defaultConfig;
        }

        private void CreateDefaultConfig()
        {
            try
            {
                Directory.CreateDirectory(GamePaths.ModConfig);

                Assembly asm = Assembly.GetExecutingAssembly();
                string resourceName = "darkvision.assets.darkvision.config.darkvision-default.yaml";

                using (Stream stream = asm.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        capi.Logger.Notification($"[DarkVision] Embedded resource not found: {resourceName}");
                        return;
                    }

                    string destPath = Path.Combine(GamePaths.ModConfig, CONFIG_FILENAME);
                    if (!File.Exists(destPath))
                    {
                        using (FileStream fileStream = File.Create(destPath))
                        {
                            stream.CopyTo(fileStream);
                        }
                        lastConfigWriteTime = File.GetLastWriteTime(destPath);
                        capi.Logger.Notification($"[DarkVision] Created default config: {destPath}");
                    }
                }
            }
            catch (Exception e)
            {
                capi.Logger.Error($"[DarkVision] Failed to create default config: {e}");
            }
        }

        private DarkVisionConfig ParseYaml(string yaml)
        {
            DarkVisionConfig config = new DarkVisionConfig();
            string[] lines = yaml.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string line in lines)
            {
                try
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("#") || trimmed.StartsWith("@") || string.IsNullOrWhiteSpace(trimmed))
                        continue;

                    int colonIndex = trimmed.IndexOf(':');
                    if (colonIndex <= 0)
                        continue;

                    string key = trimmed.Substring(0, colonIndex).Trim();
                    string value = trimmed.Substring(colonIndex + 1).Trim();

                    int commentIndex = value.IndexOf('#');
                    if (commentIndex >= 0)
                        value = value.Substring(0, commentIndex).Trim();

                    if (key == "adaptation-mode")
                    {
                        config.AdaptationMode = value.ToLower();
                        continue;
                    }

                    if (key == "raycast-preset")
                    {
                        config.RaycastPreset = value.ToLower();
                        continue;
                    }

                    if (key == "enable-raycast-detection")
                    {
                        config.EnableRaycastDetection = value.ToLower() == "true";
                        continue;
                    }

                    if (key == "enforce-server-config")
                    {
                        config.EnforceServerConfig = value.ToLower() == "true";
                        continue;
                    }

                    if (key == "enable-dynamic-light-detection")
                    {
                        config.DynamicLightsEnabled = value.ToLower() == "true";
                        continue;
                    }

                    if (key == "enable-sky-check")
                    {
                        config.EnableSkyCheck = value.ToLower() == "true";
                        continue;
                    }

                    if (!float.TryParse(value, System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float floatValue))
                    {
                        if (!float.TryParse(value.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture, out floatValue))
                        {
                            continue;
                        }
                    }

                    switch (key)
                    {
                        case "adaptation-time": config.AdaptationTime = floatValue; break;
                        case "adaptation-loss-time": config.AdaptationLossTime = floatValue; break;
                        case "held-light-unadaptation-time": config.HeldLightUnadaptationTime = floatValue; break;
                        case "max-brightness": config.MaxBrightness = floatValue; break;
                        case "min-brightness-level": config.MinBrightnessLevel = floatValue; break;
                        case "min-unadaptation-brightness-level": config.MinUnadaptationBrightnessLevel = floatValue; break;
                        case "max-unadaptation-light-level": config.MaxUnadaptationLightLevel = floatValue; break;
                        case "max-unadaptation-multiplier": config.MaxUnadaptationMultiplier = floatValue; break;
                        case "ramp-target-percent": config.RampTargetPercent = floatValue; break;
                        case "ramp-time": config.RampTime = floatValue; break;
                        case "max-desaturation-strength": config.MaxDesaturationStrength = floatValue; break;
                        case "sun-light-compensation": config.SunLightCompensation = floatValue; break;
                        case "raycast-max-distance": config.RaycastMaxDistance = floatValue; break;
                        case "raycast-update-interval": config.RaycastUpdateInterval = (int)floatValue; break;
                        case "close-range-start": config.CloseRangeStart = floatValue; break;
                        case "close-range-end": config.CloseRangeEnd = floatValue; break;
                        case "close-range-multiplier": config.CloseRangeMultiplier = floatValue; break;
                        case "light-source-adaptation-cap": config.LightSourceAdaptationCap = floatValue; break;
                        case "light-sampling-rate": config.LightSamplingRate = (int)floatValue; break;
                        case "exposure-lag": config.ExposureLag = floatValue; break;
                        case "max-exposure-at-adaptation": config.MaxExposureAtAdaptation = floatValue; break;
                        case "exposure-multiplier": config.ExposureMult = floatValue; break;
                        case "dynamic-lights-max-rings": config.DynamicLightsMaxRings = (int)floatValue; break;
                        case "dynamic-lights-update-interval": config.DynamicLightsUpdateInterval = (int)floatValue; break;
                        case "dynamic-lights-max-sources": config.DynamicLightsMaxSources = (int)floatValue; break;
                        case "dynamic-lights-distant-threshold": config.DynamicLightsDistantThreshold = floatValue; break;
                        case "dynamic-lights-distant-max-rings": config.DynamicLightsDistantMaxRings = (int)floatValue; break;
                        case "dynamic-lights-scan-horizontal-radius": config.DynamicLightsScanHorizontalRadius = floatValue; break;
                        case "dynamic-lights-scan-vertical-radius": config.DynamicLightsScanVerticalRadius = floatValue; break;
                        case "dynamic-lights-view-cone-fov": config.DynamicLightsViewConeFov = floatValue; break;
                        case "dynamic-lights-full-fov-distance": config.DynamicLightsFullFovDistance = floatValue; break;
                        case "sky-check-max-distance": config.SkyCheckMaxDistance = floatValue; break;
                        case "sky-check-min-sunlight": config.SkyCheckMinSunlight = floatValue; break;
                        case "desat-start-light": config.DesatStartLight = floatValue; break;
                        case "desat-end-light": config.DesatEndLight = floatValue; break;
                        case "streaks-intensity": config.StreaksIntensity = floatValue; break;
                        case "streaks-length": config.StreaksLength = floatValue; break;
                    }
                }
                catch (Exception)
                {
                }
            }

            return config;
        }

        private void ValidateConfig(DarkVisionConfig config)
        {
            config.AdaptationTime = Math.Clamp(config.AdaptationTime, 1.0f, 600.0f);
            config.AdaptationLossTime = Math.Clamp(config.AdaptationLossTime, 0.5f, 300.0f);
            config.MaxBrightness = Math.Clamp(config.MaxBrightness, 0.0f, 1.0f);
            config.MinBrightnessLevel = Math.Clamp(config.MinBrightnessLevel, 0.0f, 32.0f);
            config.LightSamplingRate = Math.Clamp(config.LightSamplingRate, 100, 1000);
            config.HeldLightUnadaptationTime = Math.Clamp(config.HeldLightUnadaptationTime, 0.1f, 10.0f);
            config.LightSourceAdaptationCap = Math.Clamp(config.LightSourceAdaptationCap, 0.0f, 1.0f);

            config.MinUnadaptationBrightnessLevel = Math.Max(config.MinBrightnessLevel + 0.1f, Math.Min(config.MinUnadaptationBrightnessLevel, 32.0f));

            config.MaxUnadaptationLightLevel = Math.Max(config.MinUnadaptationBrightnessLevel, Math.Min(config.MaxUnadaptationLightLevel, 32.0f));

            config.MaxUnadaptationMultiplier = Math.Clamp(config.MaxUnadaptationMultiplier, 1.0f, 50.0f);
            config.RampTargetPercent = Math.Clamp(config.RampTargetPercent, 0.0f, 100.0f);
            config.RampTime = Math.Clamp(config.RampTime, 0.1f, config.AdaptationTime);
            config.MaxDesaturationStrength = Math.Clamp(config.MaxDesaturationStrength, 0.0f, 1.0f);
            config.DesatStartLight = Math.Clamp(config.DesatStartLight, 0.0f, 32.0f);
            config.DesatEndLight = Math.Clamp(config.DesatEndLight, 0.0f, config.DesatStartLight);
            config.SunLightCompensation = Math.Clamp(config.SunLightCompensation, 0f, 10f);
            config.RaycastMaxDistance = Math.Clamp(config.RaycastMaxDistance, 1.0f, 128.0f);
            config.RaycastUpdateInterval = Math.Clamp(config.RaycastUpdateInterval, 100, 2000);
            config.CloseRangeStart = Math.Clamp(config.CloseRangeStart, 0.1f, 50.0f);
            config.CloseRangeEnd = Math.Clamp(config.CloseRangeEnd, 0.0f, config.CloseRangeStart - 0.1f);
            config.CloseRangeMultiplier = Math.Clamp(config.CloseRangeMultiplier, 1.0f, 50.0f);
            config.ExposureLag = Math.Clamp(config.ExposureLag, 0.0f, 30.0f);
            config.MaxExposureAtAdaptation = Math.Clamp(config.MaxExposureAtAdaptation, 0.0f, 1.0f);
            config.ExposureMult = Math.Clamp(config.ExposureMult, 0.0f, 2.0f);

            config.DynamicLightsMaxRings = Math.Clamp(config.DynamicLightsMaxRings, 1, 30);
            config.DynamicLightsUpdateInterval = Math.Clamp(config.DynamicLightsUpdateInterval, 200, 2000);
            config.DynamicLightsMaxSources = Math.Clamp(config.DynamicLightsMaxSources, 1, 20);
            config.DynamicLightsDistantThreshold = Math.Clamp(config.DynamicLightsDistantThreshold, 10.0f, 50.0f);
            config.DynamicLightsDistantMaxRings = Math.Clamp(config.DynamicLightsDistantMaxRings, 1, config.DynamicLightsMaxRings);
            config.DynamicLightsScanHorizontalRadius = Math.Clamp(config.DynamicLightsScanHorizontalRadius, 1.0f, 80.0f);
            config.DynamicLightsScanVerticalRadius = Math.Clamp(config.DynamicLightsScanVerticalRadius, 1.0f, 60.0f);
            config.DynamicLightsViewConeFov = Math.Clamp(config.DynamicLightsViewConeFov, 60f, 360f);
            config.DynamicLightsFullFovDistance = Math.Clamp(config.DynamicLightsFullFovDistance, 1.0f, 20.0f);

            config.SkyCheckMaxDistance = Math.Clamp(config.SkyCheckMaxDistance, 10f, 200f);
            config.SkyCheckMinSunlight = Math.Clamp(config.SkyCheckMinSunlight, 0f, 24f);

            config.StreaksIntensity = Math.Clamp(config.StreaksIntensity, 0f, 2f);
            config.StreaksLength = Math.Clamp(config.StreaksLength, 0f, 2f);

            if (config.AdaptationMode != "linear" && config.AdaptationMode != "ramp")
                config.AdaptationMode = "ramp";

            config.RaycastPreset = config.RaycastPreset.ToLower();
            if (config.RaycastPreset != "normal" && config.RaycastPreset != "high")
                config.RaycastPreset = "normal";
        }

        private void LoadArraysConfig(DarkVisionConfig config)
        {
            string configPath = Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);

            if (!File.Exists(configPath))
            {
                CreateDefaultArraysConfig();
                return;
            }

            try
            {
                string[] lines = File.ReadAllText(configPath).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    string trimmed = line.Trim();
                    if (trimmed.StartsWith("#") || string.IsNullOrWhiteSpace(trimmed))
                        continue;

                    int colon = trimmed.IndexOf(':');
                    if (colon <= 0)
                        continue;

                    string key = trimmed.Substring(0, colon).Trim();
                    string value = trimmed.Substring(colon + 1).Trim();

                    if (key == "light-sources")
                    {
                        config.LightSources = value.Split(',')
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToArray();
                    }
                    else if (key == "transparent-blocks")
                    {
                        config.TransparentBlocks = value.Split(',')
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToArray();
                    }
                    else if (key == "wearable-light-sources")
                    {
                        config.WearableLightSources = value.Split(',')
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrEmpty(s))
                            .ToArray();
                    }
                }

                lastArraysConfigWriteTime = File.GetLastWriteTime(configPath);
            }
            catch (Exception e)
            {
                capi.Logger.Error($"[DarkVision] Failed to load arrays config: {e.Message}");
            }
        }

        private void CreateDefaultArraysConfig()
        {
            try
            {
                string configPath = Path.Combine(GamePaths.ModConfig, ARRAYS_CONFIG_FILENAME);

                if (File.Exists(configPath))
                    return;

                string defaultArrays = @"version: 4

# blocks you want the raycaster and dynamic light system to ignore. will do partial matches. ideally put transparent or not *full* blocks under. use dev mode to determine the blocks' name.
transparent-blocks: leaves, glass, clutter, tallgrass, water, fern, flower, tallplant, mushroom, wildvine, bush, fence, beam, coral, snowlayer, groundstorage, loosestones, looseflints, looseboulders

# this is now deprecated and should only be used as fallback. the new universal detection system should detect held and worn items automatically.
# wearable light sources that should disable dark adaptation when worn. use dev mode to determine the item's name.
# uses rudimentary checks to determine if the light is toggleable. if it is unable to determine the light status, then it assumes the light is on when wearing the item at all times.
# if your light has a toggle / not on at all times and is not being detected properly and you are sure the name entered below is correct, please report it.
wearable-light-sources:

# this is now deprecated and should only be used as fallback. the new universal detection system should detect held and worn items automatically.
# list of item codes used to see if you are holding a light emitting item. will do partial matches. use dev mode to determine the item's name.
light-sources:
";
                File.WriteAllText(configPath, defaultArrays);
                lastArraysConfigWriteTime = File.GetLastWriteTime(configPath);
                capi.Logger.Notification($"[DarkVision] Created arrays config: {configPath}");
            }
            catch (Exception e)
            {
                capi.Logger.Error($"[DarkVision] Failed to create arrays config: {e}");
            }
        }
    }
}
