/*
 * Carries a server's dark-vision settings to clients as a protobuf-net message. The second
 * constructor copies a subset of DarkVisionConfig plus the enforce flag into tagged properties,
 * and ToConfig rebuilds a DarkVisionConfig from them on the receiving side. Settings not listed
 * here are not transmitted, so a rebuilt config holds their class defaults. These include the
 * raycast, dynamic-light, sky-check, streak and exposure-lag options.
 */
using ProtoBuf;
using Vintagestory.API.Common;

namespace DarkVision
{
    /// <summary>
    /// Each ProtoMember number identifies a field on the wire, so sender and receiver must agree on
    /// them. Existing numbers must not be renumbered or reused, and new properties need new
    /// numbers.
    /// </summary>
    [ProtoContract]
    public class ConfigSync
    {
        /// <summary>
        /// Sent alongside the settings, but ToConfig does not copy it into the config it builds, so
        /// it must be read from this object itself.
        /// </summary>
        [ProtoMember(1)]
        public bool EnforceServerConfig { get; set; }

        [ProtoMember(2)]
        public float AdaptationTime { get; set; }

        [ProtoMember(3)]
        public float AdaptationLossTime { get; set; }

        [ProtoMember(4)]
        public string AdaptationMode { get; set; }

        [ProtoMember(5)]
        public float MinBrightnessLevel { get; set; }

        [ProtoMember(6)]
        public float HeldLightUnadaptationTime { get; set; }

        [ProtoMember(7)]
        public float MinUnadaptationBrightnessLevel { get; set; }

        [ProtoMember(8)]
        public float MaxUnadaptationLightLevel { get; set; }

        [ProtoMember(9)]
        public float MaxUnadaptationMultiplier { get; set; }

        [ProtoMember(10)]
        public float RampTargetPercent { get; set; }

        [ProtoMember(11)]
        public float RampTime { get; set; }

        [ProtoMember(12)]
        public float MaxDesaturationStrength { get; set; }

        [ProtoMember(13)]
        public float DesaturationThreshold { get; set; }

        [ProtoMember(14)]
        public float SunLightCompensation { get; set; }

        [ProtoMember(15)]
        public float CloseRangeStart { get; set; }

        [ProtoMember(16)]
        public float CloseRangeEnd { get; set; }

        [ProtoMember(17)]
        public float CloseRangeMultiplier { get; set; }

        [ProtoMember(18)]
        public float LightSourceAdaptationCap { get; set; }

        [ProtoMember(19)]
        public float MaxBrightness { get; set; }

        [ProtoMember(20)]
        public float MaxExposureAtAdaptation { get; set; }

        /// <summary>
        /// The constructor assigns these arrays by reference, so before serialization this object
        /// shares them with the source config.
        /// </summary>
        [ProtoMember(21)]
        public string[] LightSources { get; set; }

        [ProtoMember(22)]
        public string[] TransparentBlocks { get; set; }

        [ProtoMember(23)]
        public string[] WearableLightSources { get; set; }

        [ProtoMember(24)]
        public float DesatStartLight { get; set; }

        [ProtoMember(25)]
        public float DesatEndLight { get; set; }

        /// <summary>
        /// protobuf-net needs a parameterless constructor to create the object before filling its
        /// members during deserialization.
        /// </summary>
        public ConfigSync()
        {
        }

        /// <summary>
        /// The enforce flag comes from the caller, not from config.EnforceServerConfig.
        /// </summary>
        public ConfigSync(DarkVisionConfig config, bool enforceServerConfig)
        {
            EnforceServerConfig = enforceServerConfig;
            AdaptationTime = config.AdaptationTime;
            AdaptationLossTime = config.AdaptationLossTime;
            AdaptationMode = config.AdaptationMode;
            MinBrightnessLevel = config.MinBrightnessLevel;
            HeldLightUnadaptationTime = config.HeldLightUnadaptationTime;
            MinUnadaptationBrightnessLevel = config.MinUnadaptationBrightnessLevel;
            MaxUnadaptationLightLevel = config.MaxUnadaptationLightLevel;
            MaxUnadaptationMultiplier = config.MaxUnadaptationMultiplier;
            RampTargetPercent = config.RampTargetPercent;
            RampTime = config.RampTime;
            MaxDesaturationStrength = config.MaxDesaturationStrength;
            SunLightCompensation = config.SunLightCompensation;
            CloseRangeStart = config.CloseRangeStart;
            CloseRangeEnd = config.CloseRangeEnd;
            CloseRangeMultiplier = config.CloseRangeMultiplier;
            LightSourceAdaptationCap = config.LightSourceAdaptationCap;
            MaxBrightness = config.MaxBrightness;
            MaxExposureAtAdaptation = config.MaxExposureAtAdaptation;
            LightSources = config.LightSources;
            TransparentBlocks = config.TransparentBlocks;
            WearableLightSources = config.WearableLightSources;
            DesatStartLight = config.DesatStartLight;
            DesatEndLight = config.DesatEndLight;
        }

        /// <summary>
        /// Properties not set here keep DarkVisionConfig's initializers, including
        /// EnforceServerConfig, which stays true whatever this message carried.
        /// </summary>
        public DarkVisionConfig ToConfig()
        {
            return new DarkVisionConfig
            {
                AdaptationTime = AdaptationTime,
                AdaptationLossTime = AdaptationLossTime,
                AdaptationMode = AdaptationMode,
                MinBrightnessLevel = MinBrightnessLevel,
                HeldLightUnadaptationTime = HeldLightUnadaptationTime,
                MinUnadaptationBrightnessLevel = MinUnadaptationBrightnessLevel,
                MaxUnadaptationLightLevel = MaxUnadaptationLightLevel,
                MaxUnadaptationMultiplier = MaxUnadaptationMultiplier,
                RampTargetPercent = RampTargetPercent,
                RampTime = RampTime,
                MaxDesaturationStrength = MaxDesaturationStrength,
                SunLightCompensation = SunLightCompensation,
                CloseRangeStart = CloseRangeStart,
                CloseRangeEnd = CloseRangeEnd,
                CloseRangeMultiplier = CloseRangeMultiplier,
                LightSourceAdaptationCap = LightSourceAdaptationCap,
                MaxBrightness = MaxBrightness,
                MaxExposureAtAdaptation = MaxExposureAtAdaptation,
                LightSources = LightSources,
                TransparentBlocks = TransparentBlocks,
                WearableLightSources = WearableLightSources,
                DesatStartLight = DesatStartLight,
                DesatEndLight = DesatEndLight
            };
        }
    }
}
