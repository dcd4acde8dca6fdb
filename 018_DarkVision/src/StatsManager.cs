/*
 * Resolves the visual-adaptation settings for the local player by reading custom entity stats that
 * can override the values from a config object. TryRegisterStats must succeed before any stat is
 * read; until then every lookup falls back to the config. GetCurrentValues resolves each setting
 * through GetStatOrConfig into a StatValues snapshot. CreateRuntimeConfig then writes that
 * snapshot over a clone of the config. The adaptation mode is resolved separately, from a watched
 * string attribute on the player entity.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

public class StatsManager
{
    /// <summary>
    /// Client API, used to reach the local player's entity and the logger.
    /// </summary>
    private readonly ICoreClientAPI capi;
    /// <summary>
    /// Fallback source for every value, and the base that CreateRuntimeConfig clones; UpdateConfig
    /// can swap it at any time.
    /// </summary>
    private DarkVision.DarkVisionConfig config;
    /// <summary>
    /// Gate for all stat reads: while it is false, GetStatOrConfig returns config values and
    /// AreStatsModified returns false.
    /// </summary>
    private bool statsRegistered = false;

    // Stat keys
    public const string STAT_MAX_BRIGHTNESS = "dv-maxBrightness";
    public const string STAT_ADAPTATION_TIME = "dv-adaptationTime";
    public const string STAT_ADAPTATION_LOSS_TIME = "dv-adaptationLossTime";
    public const string STAT_MAX_DESATURATION = "dv-maxDesaturation";
    public const string STAT_EXPOSURE_MULTIPLIER = "dv-exposureMultiplier";
    public const string STAT_EXPOSURE_LAG = "dv-exposureLag";
    public const string STAT_RAMP_TIME = "dv-rampTime";
    public const string STAT_RAMP_TARGET_PERCENT = "dv-rampTargetPercent";
    public const string STAT_DESAT_START_LIGHT = "dv-desatStartLight";
    public const string STAT_DESAT_END_LIGHT = "dv-desatEndLight";
    public const string STAT_MAX_UNADAPTATION_MULTIPLIER = "dv-maxUnadaptationMultiplier";
    public const string STAT_CLOSE_RANGE_MULTIPLIER = "dv-closeRangeMultiplier";
    public const string STAT_STREAKS_INTENSITY = "dv-streaksIntensity";
    public const string STAT_STREAKS_LENGTH = "dv-streaksLength";

    public StatsManager(ICoreClientAPI api, DarkVision.DarkVisionConfig config)
    {
        capi = api;
        this.config = config;
    }

    public void UpdateConfig(DarkVision.DarkVisionConfig newConfig)
    {
        // Only the reference is swapped; registration state is untouched, so later lookups fall
        // back to the new config and later runtime configs start from it.
        config = newConfig;
    }

    public void TryRegisterStats()
    {
        // Makes repeated calls cheap once registration has succeeded, so callers can invoke this
        // every tick.
        if (statsRegistered) return;

        var player = capi.World?.Player?.Entity;
        // The player entity may not exist yet, for example while the world is still loading; the
        // flag stays false so a later call can try again.
        if (player?.Stats == null) return;

        try
        {
            // Register all custom stats with FlatSum blend type (neutral = 1.0)
            player.Stats.Register(STAT_MAX_BRIGHTNESS, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_ADAPTATION_TIME, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_ADAPTATION_LOSS_TIME, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_MAX_DESATURATION, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_EXPOSURE_MULTIPLIER, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_EXPOSURE_LAG, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_RAMP_TIME, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_RAMP_TARGET_PERCENT, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_DESAT_START_LIGHT, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_DESAT_END_LIGHT, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_MAX_UNADAPTATION_MULTIPLIER, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_CLOSE_RANGE_MULTIPLIER, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_STREAKS_INTENSITY, EnumStatBlendType.FlatSum);
            player.Stats.Register(STAT_STREAKS_LENGTH, EnumStatBlendType.FlatSum);

            // Set only after all fourteen registrations have returned without an exception.
            statsRegistered = true;
        }
        catch (System.Exception ex)
        {
            capi.Logger.Debug("[DarkVision] Stats registration failed: " + ex.Message);
            // On failure the next call tries the whole set again, starting from the first stat.
            statsRegistered = false;
        }
    }

    /// <summary>
    /// Returns the config value unless the blended stat moves more than 0.001 away from 1.0;
    /// otherwise it uses the stat's offset from 1.0, clamped, in place of the config value rather
    /// than added to it.
    /// </summary>
    private float GetStatOrConfig(string statCategory, float configValue, float minClamp, float maxClamp)
    {
        if (!statsRegistered) return configValue;

        var player = capi.World?.Player?.Entity;
        if (player?.Stats == null) return configValue;

        try
        {
            // Worked example with clamps 0 and 1: a blended value of 1.4 gives 0.4; a value of 2.5
            // gives 1.5, clamped to 1.0; a value of 1.0005 is within tolerance and yields the
            // config value.
            float modifier = player.Stats.GetBlended(statCategory);
            // If modifier is 1.0 (neutral), use config value
            if (Math.Abs(modifier - 1.0f) > 0.001f)
            {
                // Otherwise use the stat's offset from neutral
                return Math.Clamp(modifier - 1.0f, minClamp, maxClamp);
            }
            return configValue;
        }
        catch (System.Exception ex)
        {
            // A read error is logged at debug level and degrades to the config value, so the
            // renderer still gets a usable number.
            capi.Logger.Debug("[DarkVision] Error reading stat " + statCategory + ": " + ex.Message);
            return configValue;
        }
    }

    /// <summary>
    /// Returns the player's watched attribute when it is non-empty; otherwise it returns the config
    /// mode.
    /// </summary>
    public string GetAdaptationMode()
    {
        var player = capi.World?.Player?.Entity;
        // Does not depend on statsRegistered, because it reads a watched attribute rather than a
        // stat.
        if (player == null) return config.AdaptationMode;

        try
        {
            string mode = player.WatchedAttributes.GetString("darkvision_adaptationmode", null);
            if (!string.IsNullOrEmpty(mode))
            {
                return mode;
            }
        }
        catch { }

        // Reached when the attribute is missing or empty, or when reading it throws.
        return config.AdaptationMode;
    }

    /// <summary>
    /// Each field is resolved on its own with its own range. For example, a blended adaptation-time
    /// stat of 31 yields 30, while 1.5 yields 0.5 and is raised to the lower clamp of 1.
    /// </summary>
    public StatValues GetCurrentValues()
    {
        return new StatValues
        {
            MaxBrightness = GetStatOrConfig(STAT_MAX_BRIGHTNESS, config.MaxBrightness, 0.0f, 1.0f),
            AdaptationTime = GetStatOrConfig(STAT_ADAPTATION_TIME, config.AdaptationTime, 1f, 600f),
            AdaptationLossTime = GetStatOrConfig(STAT_ADAPTATION_LOSS_TIME, config.AdaptationLossTime, 0.5f, 300f),
            MaxDesaturation = GetStatOrConfig(STAT_MAX_DESATURATION, config.MaxDesaturationStrength, 0.0f, 1.0f),
            ExposureMultiplier = GetStatOrConfig(STAT_EXPOSURE_MULTIPLIER, config.ExposureMult, 0f, 2f),
            ExposureLag = GetStatOrConfig(STAT_EXPOSURE_LAG, config.ExposureLag, 0f, 30f),
            RampTime = GetStatOrConfig(STAT_RAMP_TIME, config.RampTime, 0.1f, 600f),
            RampTargetPercent = GetStatOrConfig(STAT_RAMP_TARGET_PERCENT, config.RampTargetPercent, 0f, 100f),
            DesatStartLight = GetStatOrConfig(STAT_DESAT_START_LIGHT, config.DesatStartLight, 0f, 32f),
            DesatEndLight = GetStatOrConfig(STAT_DESAT_END_LIGHT, config.DesatEndLight, 0f, 32f),
            MaxUnadaptationMultiplier = GetStatOrConfig(STAT_MAX_UNADAPTATION_MULTIPLIER, config.MaxUnadaptationMultiplier, 1f, 50f),
            CloseRangeMultiplier = GetStatOrConfig(STAT_CLOSE_RANGE_MULTIPLIER, config.CloseRangeMultiplier, 1f, 50f),
            StreaksIntensity = GetStatOrConfig(STAT_STREAKS_INTENSITY, config.StreaksIntensity, 0f, 2f),
            StreaksLength = GetStatOrConfig(STAT_STREAKS_LENGTH, config.StreaksLength, 0f, 2f)
        };
    }

    /// <summary>
    /// Reports whether at least one of the fourteen stats is more than 0.001 away from 1.0. It
    /// returns false when stats are not registered, when no player exists, or when any read throws.
    /// </summary>
    public bool AreStatsModified()
    {
        if (!statsRegistered) return false;

        var player = capi.World?.Player?.Entity;
        if (player?.Stats == null) return false;

        try
        {
            // Check if any stat deviates from neutral (1.0)
            return Math.Abs(player.Stats.GetBlended(STAT_MAX_BRIGHTNESS) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_ADAPTATION_TIME) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_ADAPTATION_LOSS_TIME) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_MAX_DESATURATION) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_EXPOSURE_MULTIPLIER) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_EXPOSURE_LAG) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_RAMP_TIME) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_RAMP_TARGET_PERCENT) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_DESAT_START_LIGHT) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_DESAT_END_LIGHT) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_MAX_UNADAPTATION_MULTIPLIER) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_CLOSE_RANGE_MULTIPLIER) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_STREAKS_INTENSITY) - 1.0f) > 0.001f ||
                   Math.Abs(player.Stats.GetBlended(STAT_STREAKS_LENGTH) - 1.0f) > 0.001f;
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Creates a new config with stats applied to player's current config.
    /// </summary>
    public DarkVision.DarkVisionConfig CreateRuntimeConfig(StatValues values)
    {
        // Start with current config
        var runtimeConfig = config.Clone();

        // Apply stat-modified values
        runtimeConfig.MaxBrightness = values.MaxBrightness;
        // Each assignment overwrites the matching field on the clone; config fields not listed
        // here keep the values that Clone produced.
        runtimeConfig.AdaptationTime = values.AdaptationTime;
        runtimeConfig.AdaptationLossTime = values.AdaptationLossTime;
        runtimeConfig.MaxDesaturationStrength = values.MaxDesaturation;
        runtimeConfig.ExposureMult = values.ExposureMultiplier;
        runtimeConfig.ExposureLag = values.ExposureLag;
        runtimeConfig.RampTime = values.RampTime;
        runtimeConfig.RampTargetPercent = values.RampTargetPercent;
        runtimeConfig.DesatStartLight = values.DesatStartLight;
        runtimeConfig.DesatEndLight = values.DesatEndLight;
        runtimeConfig.MaxUnadaptationMultiplier = values.MaxUnadaptationMultiplier;
        runtimeConfig.CloseRangeMultiplier = values.CloseRangeMultiplier;
        runtimeConfig.StreaksIntensity = values.StreaksIntensity;
        runtimeConfig.StreaksLength = values.StreaksLength;

        return runtimeConfig;
    }

    /// <summary>
    /// A value-type snapshot holding one resolved number per stat, carried from GetCurrentValues
    /// into CreateRuntimeConfig.
    /// </summary>
    public struct StatValues
    {
        public float MaxBrightness;
        public float AdaptationTime;
        public float AdaptationLossTime;
        public float MaxDesaturation;
        public float ExposureMultiplier;
        public float ExposureLag;
        public float RampTime;
        public float RampTargetPercent;
        public float DesatStartLight;
        public float DesatEndLight;
        public float MaxUnadaptationMultiplier;
        public float CloseRangeMultiplier;
        public float StreaksIntensity;
        public float StreaksLength;
    }
}
