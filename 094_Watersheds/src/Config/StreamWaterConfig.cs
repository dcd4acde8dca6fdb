using System.Text.Json.Serialization;

namespace Watersheds.Config {
    /// <summary>
    /// Stream water placement and physics settings.
    /// </summary>
    public class StreamWaterConfig {
        /// <summary>
        /// Settings for water placement and for downstream entity push. The three nested objects
        /// below are each saved as their own JSON object.
        /// </summary>
        [JsonPropertyName("Description")] public string Description { get; } = "Settings for where water is placed and how entitys are pushed downstream by the stream water.";

        /// <summary>
        /// The distance in blocks below the center of the stream bed, that air blocks turns to water.
        /// </summary>
        public int WaterBelowStreamBed { get; set; } = 6;
        /// <summary>
        /// This value must cover the largest height gap between the bed center and a deeper side of
        /// the bed. Side dips deeper than 6 blocks below the center stay as air at the default.
        /// </summary>
        [JsonPropertyName("WaterBelowStreamBed_Description")] public string WaterBelowStreamBedDescription { get; } = "The distance in blocks below the center of the stream bed, that air blocks turns to water.<br>This fills in water when there are indents around the center of the stream. For example if one side of the river is deeper than the center.<br>If the center of the river is on a bump and to the side the bed is deeper, this needs to be large enough to make up the difference.";

        /// <summary>
        /// Maximum water height above the stream bed.
        /// </summary>
        public int WaterAboveStreamBedMaximum { get; set; } = 30;
        /// <summary>
        /// Bank height still caps this value, and the description marks it as superseded by
        /// BankToWaterSurfaceGap. It is kept so older config files still load.
        /// </summary>
        [JsonPropertyName("WaterAboveStreamBedMaximum_Description")] public string WaterAboveStreamBedMaximumDescription { get; } = "Maximum water height above the stream bed.<br>Its still capped by the heights of the stream banks, so you can't make it go super high.<br>You can lower this to make the river water shallower, or higher if you make the rivers larger and deeper to make the water still reach the banks.<br>Depreciated by BankToWaterSurfaceGap, use that instead.";

        /// <summary>
        /// Block gap between the stream bank height and the stream water surface.
        /// </summary>
        public int BankToWaterSurfaceGap { get; set; } = 1;
        /// <summary>
        /// At the default of 1, the water surface sits one block below the bank height.
        /// </summary>
        [JsonPropertyName("BankToWaterSurfaceGap_Description")] public string BankToWaterSurfaceGapDescription { get; } = "Block gap between the stream bank height and the stream water surface.<br>This is pretty much what WaterAboveStreamBedMaximum used to be before I added bank sampling, so use this instead now.";

        /// <summary>
        /// Threshold for determining the core streambed area used to place water blocks 1 high as a fallback.
        /// This filters out blurred areas from lower resolution stream maps.
        /// </summary>
        public float PercentOfStreamBedAsCoreArea { get; set; } = 0.9f;
        /// <summary>
        /// Only bed opacity above this value counts as core, and core always gets at least one
        /// block of water. Too low a value puts water on the banks, and too high a value breaks the
        /// stream where banks are broken.
        /// </summary>
        [JsonPropertyName("PercentOfStreamBedAsCoreArea_Description")] public string PercentOfStreamBedAsCoreAreaDescription { get; } = "Threshold for determining the core streambed area (a stream bed opacity above this is considered core).<br>Used to placing water blocks 1 high on the streambed center/core area even when there isn't enough bank height,<br>ensuring the water stream is continuous, even if the banks are busted up.<br>If you make this too low there will be water on the banks of streams.<br>If you make this too high streams with broken banks will also have a broken stream.";

        /// <summary>
        /// Minimum stream bed opacity for water block placement.
        /// Higher values filter out the blurred extent of the streambed caused by the lower stream resolution upscaling (bilerp) bug.
        /// </summary>
        public float StreamBedWaterPlacementThreshold { get; set; } = 0.3f;
        /// <summary>
        /// Opacity from the bilinear upscale spreads onto the banks, and this cutoff drops that
        /// spread. Keep it at or above StreamBedBlockPlacementThreshold so that any cell that gets
        /// water also gets a bed block.
        /// </summary>
        [JsonPropertyName("StreamBedWaterPlacementThreshold_Description")] public string StreamBedWaterPlacementThresholdDescription { get; } = "Minimum stream bed opacity value required for water block placement.<br>With lower resolution stream maps where blockColumnsPerPixel is over 1, the bilerp blur<br>causes bed opacity to blur onto bank areas. This threshold filters out those blurred values.<br>This threshold should be >= StreamBedBlockPlacementThreshold.";

        /// <summary>
        /// Minimum stream bed opacity for streambed block placement.
        /// Can be lower than water placement threshold to allow placement on weak streambeds (like braided streams).
        /// </summary>
        public float StreamBedBlockPlacementThreshold { get; set; } = 0.2f;
        /// <summary>
        /// With the defaults, opacity from 0.2 up to 0.3 gets bed blocks but no water, which gives
        /// dry gravel bars.
        /// </summary>
        [JsonPropertyName("StreamBedBlockPlacementThreshold_Description")] public string StreamBedBlockPlacementThresholdDescription { get; } = "Minimum bedAlpha value required for streambed block placement (gravel, sand, clay, etc).<br>Set this lower than StreamBedWaterPlacementThreshold to place streambed blocks on<br>old/weak streambeds (like braided stream channels) without flooding them with water.<br>This allows dry gravel bars and exposed streambed areas in braided stream systems.";

        /// <summary>
        /// Forward offset for water placement along the stream curve.
        /// Pushes water placement forward to help bridge the gap between streambed pixel centers.
        /// </summary>
        public int WaterForwardOffset { get; set; } = 3;
        /// <summary>
        /// This is counted in curve points, not blocks. Higher values push the water further
        /// downstream of its bed pixel.
        /// </summary>
        [JsonPropertyName("WaterForwardOffset_Description")] public string WaterForwardOffsetDescription { get; } = "Forward offset for water placement along the stream curve.<br>Pushes water placement forward by this many curve points to help create the impression that the water is flowing downstream.<br>Higher values make water bulge out foward more, lower values keep it closer to the streambed.";

        /// <summary>
        /// Upstream bank height sampling settings for smoother water placement across corners.
        /// </summary>
        [JsonPropertyName("UpstreamBankHeightSampling")] public UpstreamBankHeightSamplingConfig UpstreamBankHeightSampling { get; set; } = new();
        /// <summary>
        /// Taking a median means a single high or low bank point cannot move the water level.
        /// </summary>
        [JsonPropertyName("UpstreamBankHeightSampling_Description")] public string UpstreamBankHeightSamplingDescription { get; } = "Configuration for sampling the upstream bank heights.<br>These sampled heights constrain the water height from exceeding the banks.<br>The water placement samples upstream from each position to help prevent water from being higher than water upstream.<br>Uses the median of multiple upstream bank heights to prevent sudden water level changes from terrain bumps on individual bank points.";

        /// <summary>
        /// Configuration for creating rapids in steep stream areas (like waterfalls).
        /// </summary>
        [JsonPropertyName("RapidsAtStreamEdges")] public RapidsAtStreamEdgesConfig RapidsAtStreamEdges { get; set; } = new();
        [JsonPropertyName("RapidsAtStreamEdges_Description")] public string RapidsAtStreamEdgesDescription { get; } = "Configuration for rapids placement near steep stream terrain like waterfalls.";

        /// <summary>
        /// Configuration for stream water push mechanics that push entities downstream.
        /// </summary>
        [JsonPropertyName("StreamWaterPush")] public StreamWaterPushConfig StreamWaterPush { get; set; } = new();
        [JsonPropertyName("StreamWaterPush_Description")] public string StreamWaterPushDescription { get; } = "Configuration for stream water push mechanics that push entities (like players and animals) downstream.";

        /// <summary>
        /// The sample count is TotalDistanceBlocks / SampleIntervalBlocks. With the defaults, 500 /
        /// 3 gives about 166 samples per position.
        /// </summary>
        public class UpstreamBankHeightSamplingConfig {
            /// <summary>
            /// Whether upstream bank height sampling is enabled.
            /// When enabled, water height is constrained by the median upstream bank height instead of just left/right banks.
            /// </summary>
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")] public string EnabledDescription { get; } = "Enable upstream bank height sampling for smoother water levels.<br>When enabled, water height is constrained by the median of multiple upstream bank heights, instead of just the immediate left/right bank points.<br>This prevents sudden water level jumps when a single bank point has a terrain bump.";

            /// <summary>
            /// Distance in blocks between each upstream sample.
            /// </summary>
            public float SampleIntervalBlocks { get; set; } = 3f;
            [JsonPropertyName("SampleIntervalBlocks_Description")] public string SampleIntervalBlocksDescription { get; } = "Distance in blocks between each upstream bank height sample.<br>Smaller values mean more samples but since sampling is expensive for performance, it could slow down generation if set too low.";

            /// <summary>
            /// Total distance in blocks to sample upstream from each position.
            /// </summary>
            public float TotalDistanceBlocks { get; set; } = 500f;
            [JsonPropertyName("TotalDistanceBlocks_Description")] public string TotalDistanceBlocksDescription { get; } = "When deciding water height for a position on the stream based on the banks, this is the total distance in blocks to sample upstream from that position.<br>The number of samples is the TotalDistanceBlocks divided by the SampleIntervalBlocks.";
        }

        /// <summary>
        /// Settings for turning spreading freshwater near steep terrain into rapids.
        /// </summary>
        public class RapidsAtStreamEdgesConfig {
            /// <summary>
            /// Whether rapids at steep terrain are enabled.
            /// </summary>
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")] public string EnabledDescription { get; } = "Turns the spreading normal freshwater blocks near steep terrain(waterfalls) into rapid water blocks.";

            /// <summary>
            /// The slope magnitude threshold above which terrain is considered "steep".
            /// </summary>
            public float SteepnessThreshold { get; set; } = 0.3f;
            [JsonPropertyName("SteepnessThreshold_Description")] public string SteepnessThresholdDescription { get; } = "The minimum steepness of the terrain around spreading stream water for it to be turned into rapids.<br>Lower means more rapids, higher means less rapids.";

            /// <summary>
            /// The radius in blocks to search for steep terrain around a stream area for rapids.
            /// </summary>
            public int SteepnessSearchRadius { get; set; } = 10;
            [JsonPropertyName("SteepnessSearchRadius_Description")] public string SteepnessSearchRadiusDescription { get; } = "The search radius around a stream area for checking the terrain steepness when deciding to turn spreading stream water into rapids.<br>Lower means rapids are placed closer to the steepest parts of a stream(the drop in a waterfall). Higher means rapids fill up a larger area within and around steep stream areas.";
        }

        /// <summary>
        /// Settings for the push that moves entities in stream water along the flow.
        /// </summary>
        public class StreamWaterPushConfig {
            /// <summary>
            /// Controls how fast the push is near the banks compared to the center.
            /// Lower values mean the push is slower near the banks.
            /// </summary>
            public float BankSpeedFactor { get; set; }

            /// <summary>
            /// Base magnitude of the push vector applied to entities in stream water.
            /// Scaled by stream width factor.
            /// </summary>
            public float PushMagnitude { get; set; } = 0.0008f;
            [JsonPropertyName("PushMagnitude_Description")] public string PushMagnitudeDescription { get; } = "The base magnitude of the push vector applied to entities in stream water.<br>This is scaled by the stream's width factor (wider streams push harder).";

            /// <summary>
            /// Number of points downstream to sample for calculating push direction.
            /// </summary>
            public int DownstreamSampleDistance { get; set; } = 5;
            [JsonPropertyName("DownstreamSampleDistance_Description")] public string DownstreamSampleDistanceDescription { get; } = "Number of curve points away downstream to use as the vector target sample when calculating flow direction.<br>The push vector aims from the upstream sample towards the downstream sample.<br>This direction causes entities to drift more towards the outer bank of bends instead of towards the center of the stream (when this is at 0).";

            /// <summary>
            /// Number of points upstream to sample for calculating push direction.
            /// </summary>
            public int UpstreamSampleDistance { get; set; } = 12;
            [JsonPropertyName("UpstreamSampleDistance_Description")] public string UpstreamSampleDistanceDescription { get; } = "Number of curve points away upstream to use as the vector origin sample for push direction calculation.<br>The push vector aims from the upstream sample towards the downstream sample.<br>This direction causes entities to drift more towards the outer bank of bends instead of towards the center of the stream (when this is at 0).";

            [JsonPropertyName("BankSpeedFactor_Description")] public string BankSpeedFactorDescription { get; } = "How fast the push is near the stream banks compared to the center (0.0 to 1.0). Should be lower than PushMagnitude, the shallow water on the banks shouldn't push you downstream as much as the center of a flowing stream.";

            /// <summary>
            /// Enables stream physics by pushing entities downstream.
            /// </summary>
            public bool Enabled { get; set; } = true;
        }
    }
}
