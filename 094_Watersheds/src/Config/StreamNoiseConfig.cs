/*
 * Holds the settings for how a drawn stream map becomes terrain carving. These cover influence
 * strength from source to anchor, an interpolation power, and six nested groups: mound
 * suppression, landform carving, bank height variation, canyon rockiness, bed smoothing and the
 * sea-level fade. Each value has a default and a get-only help string keyed as its name plus
 * _Description, which System.Text.Json writes out but never reads back. The nested groups are
 * created per instance. The four per-octave float arrays are also built fresh by their
 * initializers for each instance, so changing one config's arrays leaves another's alone.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config
{
    public class StreamNoiseConfig
    {
        [JsonPropertyName("Description")]
        public string Description { get; } = "Noise and carving settings that define how a stream map is applied to the terrain.";

        /// <summary>
        /// Default influence is 1 at the anchor and 0.7 at the source. Blended linearly, a point
        /// halfway between gets 0.85, so a stream starts at 70 percent strength.
        /// </summary>
        public float StreamTerrainInfluenceAtAnchor { get; set; } = 1f;
        [JsonPropertyName("StreamTerrainInfluenceAtAnchor_Description")]
        public string StreamTerrainInfluenceAtAnchorDescription { get; } = "Stream's terrain influence strength at the scaling anchor length.<br>Most stream properties fade in with terrain influence, so you can almost treat it as the stream opacity for most features.";

        public float StreamTerrainInfluenceAtSource { get; set; } = 0.7f;
        [JsonPropertyName("StreamTerrainInfluenceAtSource_Description")]
        public string StreamTerrainInfluenceAtSourceDescription { get; } = "Stream's terrain influence strength at the source.<br>Most stream properties fade in with terrain influence, so you can almost treat it as the stream opacity for most features.";

        /// <summary>
        /// At the default of 1 the source-to-mouth blend is linear. For a position t in 0 to 1, a
        /// power of 2 gives 0.25 at t = 0.5, holding features near their source values for longer.
        /// </summary>
        public float StreamWidthInterpolationPower { get; set; } = 1f;
        [JsonPropertyName("StreamWidthInterpolationPower_Description")]
        public string StreamWidthInterpolationPowerDescription { get; } = "Power curve for interpolating noise related features from source to mouth.<br>Currently applies to height variation and canyon wall rockiness, may be used for more later.";

        public MoundSuppressionConfig MoundSuppression { get; set; } = new();
        [JsonPropertyName("MoundSuppression_Description")]
        public string MoundSuppressionDescription { get; } = "Configuration for suppressing terrain mounds/hills within stream areas.";

        public LandformCarvingConfig LandformCarving { get; set; } = new();
        [JsonPropertyName("LandformCarving_Description")]
        public string LandformCarvingDescription { get; } = "Configuration for carving down landform hills/mounds in stream areas.";

        public StreambankHeightVariationConfig StreambankHeightVariation { get; set; } = new();
        [JsonPropertyName("StreambankHeightVariation_Description")]
        public string StreambankHeightVariationDescription { get; } = "Configuration for natural height variation along streambanks via adding extra noise.";

        public CanyonRockinessConfig CanyonRockiness { get; set; } = new();
        [JsonPropertyName("CanyonRockiness_Description")]
        public string CanyonRockinessDescription { get; } = "Configuration for rocky/cliffy variation on canyon walls via adding extra noise.";

        public StreambedSmoothingConfig StreambedSmoothing { get; set; } = new();
        [JsonPropertyName("StreambedSmoothing_Description")]
        public string StreambedSmoothingDescription { get; } = "Configuration for smoothing streambed height transitions.<br>Creates a smooth streambed.";

        public SeaLevelFadeConfig SeaLevelFade { get; set; } = new();
        [JsonPropertyName("SeaLevelFade_Description")]
        public string SeaLevelFadeDescription { get; } = "Configuration for fading out stream displacement (terrain carving/erosion) near sea level.<br>This helps to prevent deep stream carving near shallow drains.<br>Its alright at the current settings, but if you make it more aggressive and shallow it starts looking pretty rough.";


        public class MoundSuppressionConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; } = "Enables suppression of terrain mounds/hills within stream areas.<br>This is an asymmetrical noise reduction specifically set up to target small mounds that get in the way of rivers.<br>The terrain sampling on the watershed model helps to avoid most rough terrain and bumps, but rarely some get through so this is used to carve through them.<br>It carves canyons into the terrain a little bit, but its worth it to prevent streams from being split apart by a mound.";

            /// <summary>
            /// This strength is separate from LandformCarving.Strength. The two defaults, 12 and
            /// 0.02, are set independently and share no scale in this code.
            /// </summary>
            public float Strength { get; set; } = 12f;
            [JsonPropertyName("Strength_Description")]
            public string StrengthDescription { get; } = "Strength of mound suppression in stream areas.";
        }

        public class LandformCarvingConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; } = "Enables carving of landform features (hills/mounds) in stream areas.<br>This is the older landform component of the mound suppression.<br>While the more general asymmetric noise suppression does a better job of carving down mounds, it seems landform noise still gets in the way a little bit.<br>Haven't touched this much since I got the asymmetric noise suppression working, it needs another look at some point.";

            public float Strength { get; set; } = 0.02f;
            [JsonPropertyName("Strength_Description")]
            public string StrengthDescription { get; } = "Strength of landform carving in stream areas.";

            /// <summary>
            /// Under the description's power-curve reading, the default of 2 squares a 0-to-1
            /// input, so 0.5 becomes 0.25. UseExponential also defaults to true.
            /// </summary>
            public float Power { get; set; } = 2f;
            [JsonPropertyName("Power_Description")]
            public string PowerDescription { get; } = "Power curve for landform carving scaling.";

            public bool UseExponential { get; set; } = true;
            [JsonPropertyName("UseExponential_Description")]
            public string UseExponentialDescription { get; } = "Use exponential scaling for landform carving instead of linear.";
        }

        public class StreambankHeightVariationConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; } = "Enables natural height variation along streambanks via adding extra noise.";

            /// <summary>
            /// The default holds ten entries, one per octave by index. Only indices 3, 4 and 5 are
            /// nonzero (2, 1.5, 1), so the first three and last four octaves add no bank variation.
            /// </summary>
            public float[] FactorsAtSource { get; set; } = { 0f, 0f, 0f, 2f, 1.5f, 1f, 0f, 0f, 0f, 0f };
            [JsonPropertyName("FactorsAtSource_Description")]
            public string FactorsAtSourceDescription { get; } = "Per-octave streambank height variation factors at stream sources.";

            /// <summary>
            /// These match FactorsAtSource by default, so any blend between source and mouth gives
            /// the same factors along the whole stream. Both arrays are settable, and JSON may
            /// supply a different length.
            /// </summary>
            public float[] FactorsAtMouth { get; set; } = { 0f, 0f, 0f, 2f, 1.5f, 1f, 0f, 0f, 0f, 0f };
            [JsonPropertyName("FactorsAtMouth_Description")]
            public string FactorsAtMouthDescription { get; } = "Per-octave streambank height variation factors at stream mouths.";

            /// <summary>
            /// A single value shared by every octave. The default of 3 is above every default bank
            /// factor, the largest of which is 2.
            /// </summary>
            public float MaxVariation { get; set; } = 3f;
            [JsonPropertyName("MaxVariation_Description")]
            public string MaxVariationDescription { get; } = "Maximum streambank height variation for each octave.";
        }

        public class CanyonRockinessConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; } = "Enables rocky/cliffy variation on canyon walls via adding extra noise.";

            /// <summary>
            /// Only indices 5 to 9 are nonzero (3.5, 3, 2.5, 2, 0.75), the upper half of the ten
            /// octaves. Bank variation uses indices 3 to 5, so the two overlap only at index 5.
            /// </summary>
            public float[] FactorsAtSource { get; set; } = { 0f, 0f, 0f, 0f, 0f, 3.5f, 3f, 2.5f, 2f, 0.75f };
            [JsonPropertyName("FactorsAtSource_Description")]
            public string FactorsAtSourceDescription { get; } = "Per-octave canyon wall rockiness factors at stream sources.";

            /// <summary>
            /// These match FactorsAtSource, so with the defaults rockiness does not change between
            /// source and mouth.
            /// </summary>
            public float[] FactorsAtMouth { get; set; } = { 0f, 0f, 0f, 0f, 0f, 3.5f, 3f, 2.5f, 2f, 0.75f };
            [JsonPropertyName("FactorsAtMouth_Description")]
            public string FactorsAtMouthDescription { get; } = "Per-octave canyon wall rockiness factors at stream mouths.";

            /// <summary>
            /// Unlike the factor arrays, this is one value for all octaves rather than one per
            /// index.
            /// </summary>
            public float MaxRockiness { get; set; } = 0.8f;
            [JsonPropertyName("MaxRockiness_Description")]
            public string MaxRockinessDescription { get; } = "Maximum canyon wall rockiness for each octave.";
        }

        public class StreambedSmoothingConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; } = "Enables smoothing of streambed height transitions.";

            /// <summary>
            /// This distance is in curve points. At the default CurvePointSpacing of 1 block, 20
            /// points looks about 20 blocks ahead, the same count as BendPool's SmoothingWindow.
            /// </summary>
            public int LookaheadDistance { get; set; } = 20;
            [JsonPropertyName("LookaheadDistance_Description")]
            public string LookaheadDistanceDescription { get; } = "Distance (in curve points) to look ahead when smoothing streambed heights.";

            /// <summary>
            /// A float multiplier on slope. The default of 9 happens to equal the default
            /// BedLowestDepth in StreamDimensionsConfig, but the two values are separate.
            /// </summary>
            public float SlopeDepthScaling { get; set; } = 9f;
            [JsonPropertyName("SlopeDepthScaling_Description")]
            public string SlopeDepthScalingDescription { get; } = "Multiplier that scales how much terrain slope affects streambed depth.<br>Higher values carve deeper streambeds where the terrain drops.";

        }

        public class SeaLevelFadeConfig
        {
            /// <summary>
            /// Both offsets count blocks below sea level. With the defaults the fade band runs from
            /// 4 to 9 blocks down, 5 blocks wide.
            /// </summary>
            public int SeaLevelFadeStartOffset { get; set; } = 4;
            [JsonPropertyName("SeaLevelFadeStartOffset_Description")]
            public string SeaLevelFadeStartOffsetDescription { get; } = "Blocks below sea level where stream displacement fade begins.<br>Fades out the displacement (stream terrain carving/erosion) as it gets closer to the stream mouth.";

            /// <summary>
            /// With the defaults this end offset (9) is larger than the start offset (4). Moving
            /// either one changes the band width by the same number of blocks.
            /// </summary>
            public int SeaLevelFadeEndOffset { get; set; } = 9;
            [JsonPropertyName("SeaLevelFadeEndOffset_Description")]
            public string SeaLevelFadeEndOffsetDescription { get; } = "Blocks below sea level where stream displacement fade ends.<br>Fades out the displacement (stream terrain carving/erosion) as it gets closer to the stream mouth.";
        }
    }
}
