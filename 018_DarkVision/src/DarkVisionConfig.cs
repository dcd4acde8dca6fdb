/*
 * Holds the dark-vision settings as settable properties with default values. These cover
 * adaptation timing, brightness and desaturation limits, raycast and dynamic-light detection, the
 * sky check, light streaks, and lists of item and block names. Clone gives a shallow copy for code
 * that must change settings without touching the source instance.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace DarkVision
{
    public class DarkVisionConfig
    {
        public float AdaptationTime { get; set; } = 60.0f;
        public float AdaptationLossTime { get; set; } = 30.0f;
        public string AdaptationMode { get; set; } = "ramp";
        public float MinBrightnessLevel { get; set; } = 5.0f;
        public float HeldLightUnadaptationTime { get; set; } = 1.0f;
        public float MinUnadaptationBrightnessLevel { get; set; } = 6.0f;
        public float MaxUnadaptationLightLevel { get; set; } = 18f;
        public float MaxUnadaptationMultiplier { get; set; } = 10.0f;
        public float RampTargetPercent { get; set; } = 60.0f;
        public float RampTime { get; set; } = 15f;
        public float MaxDesaturationStrength { get; set; } = 0.8f;
        public float DesatStartLight { get; set; } = 8f;
        public float DesatEndLight { get; set; } = 2f;
        public float SunLightCompensation { get; set; } = 5.0f;
        public bool EnableRaycastDetection { get; set; } = true;
        public float RaycastMaxDistance { get; set; } = 40f;
        public int RaycastUpdateInterval { get; set; } = 500;
        public string RaycastPreset { get; set; } = "normal";
        public float CloseRangeStart { get; set; } = 12.0f;
        public float CloseRangeEnd { get; set; } = 2.0f;
        public float CloseRangeMultiplier { get; set; } = 4.0f;
        public float LightSourceAdaptationCap { get; set; } = 0.3f;
        /// <summary>
        /// Each instance gets its own default array, but a Clone shares the arrays of the instance
        /// it was made from.
        /// </summary>
        public string[] LightSources { get; set; } = new string[] { "torch-basic-lit", "game:lantern", "game:candle", "game:oillamp" };
        public int LightSamplingRate { get; set; } = 200;
        public float MaxBrightness { get; set; } = 0.25f;
        public float ExposureLag { get; set; } = 7.0f;
        public float MaxExposureAtAdaptation { get; set; } = 0.5f;
        public float ExposureMult { get; set; } = 1f;
        public string[] TransparentBlocks { get; set; } = new string[] 
        { 
            "leaves", 
            "glass", 
            "clutter", 
            "tallgrass", 
            "water",
            "fern",
            "flower",
            "tallplant",
            "mushroom",
            "wildvine",
            "bush",
            "fence",
            "beam",
            "coral"
        };
        public string[] WearableLightSources { get; set; } = new string[] 
        { 
            "nightvisiondevice", 
            "wearablelight"
        };
        /// <summary>
        /// True by default, so an instance built by an object initializer that omits it reports the
        /// server config as enforced. ConfigSync.ToConfig builds instances this way.
        /// </summary>
        public bool EnforceServerConfig { get; set; } = true;
        public bool DynamicLightsEnabled { get; set; } = true;
        public int DynamicLightsMaxRings { get; set; } = 11;
        public int DynamicLightsUpdateInterval { get; set; } = 500;
        public int DynamicLightsMaxSources { get; set; } = 5;
        public float DynamicLightsDistantThreshold { get; set; } = 20.0f;
        public int DynamicLightsDistantMaxRings { get; set; } = 6;
        public float DynamicLightsScanHorizontalRadius { get; set; } = 40f;
        public float DynamicLightsScanVerticalRadius { get; set; } = 20f;
        public float DynamicLightsViewConeFov { get; set; } = 150f;
        public float DynamicLightsFullFovDistance { get; set; } = 5f;
        public bool EnableSkyCheck { get; set; } = false;
        public float SkyCheckMaxDistance { get; set; } = 50f;
        public float SkyCheckMinSunlight { get; set; } = 0f;
        public float StreaksIntensity { get; set; } = 1f;
        public float StreaksLength { get; set; } = 0.5f;

        /// <summary>
        /// MemberwiseClone copies each property's backing value. Strings are immutable, but the
        /// three arrays are shared with the original. When the copies must differ, assign a new
        /// array rather than editing elements.
        /// </summary>
        public DarkVisionConfig Clone()
        {
            return (DarkVisionConfig)this.MemberwiseClone();
        }
    }
}
