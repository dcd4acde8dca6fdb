/*
 * Groups the settings for stream length, terrain reach, tributaries and bend pools. Each value is
 * paired with a get-only help string keyed as its name plus _Description; that string is
 * serialized but never read back from JSON. Lengths are whole chunk counts held as ints, while the
 * tributary merge offset and proximity threshold are floats. The nested Tributary and BendPool
 * objects are created per instance, so a new config has both.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config
{
    public class StreamGenerationConfig
    {
        [JsonPropertyName("Description")]
        public string Description { get; } = "General settings for various parts of stream generation.";


        /// <summary>
        /// Using the conversion the description gives, the default of 11 spans 704 blocks on
        /// 64-block chunks and 352 on 32-block chunks.
        /// </summary>
        public int MaxStreamLength { get; set; } = 11;
        [JsonPropertyName("MaxStreamLength_Description")]
        public string MaxStreamLengthDescription { get; } = "The primary setting for performance.<br>Maximum possible length for a stream in small (32x32) and large (64x64) chunks.<br>A 10 chunk long stream would be 640 blocks long if it is a large scale stream, and 320 blocks long if it is small scale.<br>The size of the watershed model that generates around you increases exponentially with the max stream length.<br>A max length below 10 will have world generation speed at almost the same speed as basegame.<br>A max length above 20 will leave you waiting for chunks to generate.<br>This also has diminishing returns on what you get, as terrain that can support long rivers is rare unless you scale up the terrain in the basegame's world settings.<br>Large scale streams with a max stream length of 15 chunks will cover almost all stream-suitable slope paths you'll find. At that length on a good CPU & render distance you could continually travel without catching up to generating chunks.<br>If you want a max length above 15 make sure you have a good CPU or you're playing on a dedicated server.<br>Gets pretty crazy above stream length 21, later i'll make a preset for very long streams.";

        /// <summary>
        /// The default of 7 leaves a band of 7 to 11 chunks between this discard floor and
        /// MaxStreamLength. On 64-block chunks the floor is 448 blocks.
        /// </summary>
        public int MinStreamLength { get; set; } = 7;
        [JsonPropertyName("MinStreamLength_Description")]
        public string MinStreamLengthDescription { get; } = "Minimum stream length in small (32x32) and large (64x64) chunks. Streams shorter than this are discarded.";

        /// <summary>
        /// The default of 26 is larger than the default MaxStreamLength of 11. Taking the
        /// description's linear example with this config set's bed widths (1 at the source, 15 at
        /// chunk 26), chunk 13 would land halfway, at 8 blocks.
        /// </summary>
        public int StreamScalingAnchorLength { get; set; } = 26;
        [JsonPropertyName("StreamScalingAnchorLength_Description")]
        public string StreamScalingAnchorLengthDescription { get; } = "Reference stream length (in chunks) at which width/depth values are applied.<br>Streams scale proportionally relative to this.<br>For instance, if you set the StreamBedWidthAtAnchor config to 60, the stream bed will be 60 blocks wide on the 26th chunk downstream from the stream's source.<br>And if the MinimumBedWidth is 30, the stream bed will be 45 blocks wide on the 13th chunk downstream (halfway to the anchor) from the source.";

        /// <summary>
        /// The default of 5 chunks is 320 blocks at 64 per chunk or 160 at 32. Either is well
        /// beyond the widest default valley, the tributary's 82.5 blocks.
        /// </summary>
        public int StreamTerrainInfluenceRadius { get; set; } = 5;
        [JsonPropertyName("StreamTerrainInfluenceRadius_Description")]
        public string StreamTerrainInfluenceRadiusDescription { get; } = "Distance (in chunks) that streams affect surrounding terrain.<br>Must be large enough to cover the stream's full valley width, so increase this if you increase the width of streams a large amount.";

        public TributaryConfig Tributary { get; set; } = new();
        [JsonPropertyName("Tributary_Description")]
        public string TributaryDescription { get; } = "Configuration for tributary generation including minimum length, merge behavior, and pathing options.";

        public BendPoolConfig BendPool { get; set; } = new();
        [JsonPropertyName("BendPool_Description")]
        public string BendPoolDescription { get; } = "Configuration for bend pool effect where curved sections of streams are carved deeper, creating pools.";


        public class TributaryConfig
        {
            /// <summary>
            /// The default of 4 is below the main stream's MinStreamLength of 7. On 64-block chunks
            /// this floor is 256 blocks, and on 32-block chunks it is 128.
            /// </summary>
            public int MinimumLength { get; set; } = 4;
            [JsonPropertyName("MinimumLength_Description")]
            public string MinimumLengthDescription { get; } = "Minimum tributary length in small (32x32) and large (64x64) chunks. Tributaries shorter than this are discarded.";

            /// <summary>
            /// This offset is counted in curve points. At StreamMapConfig's default
            /// CurvePointSpacing of 1 block, the default of 5 points comes to about 5 blocks;
            /// halving the spacing halves that distance.
            /// </summary>
            public float MergeDownstreamOffset { get; set; } = 5f;
            [JsonPropertyName("MergeDownstreamOffset_Description")]
            public string MergeDownstreamOffsetDescription { get; } = "How far tributaries curve downstream the main stream when joining the main stream.<br>The unit for this is curve points, the spacing between them on a stream path is defined by \"Curve Point Spacing\" in Stream Mapping.";

            /// <summary>
            /// Worked example: a tributary 2 blocks wide at a curve point gets a threshold of 2 × 7
            /// = 14 blocks with the default. A point 0.66 blocks wide gets about 4.6 blocks.
            /// </summary>
            public float MainStreamProximityThreshold { get; set; } = 7f;
            [JsonPropertyName("MainStreamProximityThreshold_Description")]
            public string MainStreamProximityThresholdDescription { get; } = "Distance threshold (multiplier on tributary width at each curve point) from the main stream for deciding when to truncate tributaries that get too close to the main stream, and reconnecting them at the conflict/intersection.";

            /// <summary>
            /// Defaults to true; setting it to false selects greedy pathing.
            /// </summary>
            public bool EnableLookahead { get; set; } = true;
            [JsonPropertyName("EnableLookahead_Description")]
            public string EnableLookaheadDescription { get; } = "Whether tributaries use lookahead pathing over greedy pathing.";
        }

        public class BendPoolConfig
        {
            public bool Enabled { get; set; } = true;
            [JsonPropertyName("Enabled_Description")]
            public string EnabledDescription { get; } = "Enable bend pool effect. Curved sections of streams are carved deeper, creating pools.";

            /// <summary>
            /// Per the description, this is depth added on top of the normal bed. With
            /// StreamDimensionsConfig's BedLowestDepth of 9, the default of 8 lets the most curved
            /// sections reach about 17 blocks.
            /// </summary>
            public float MaxDepthBoost { get; set; } = 8f;
            [JsonPropertyName("MaxDepthBoost_Description")]
            public string MaxDepthBoostDescription { get; } = "Maximum extra block depth that gets carved in curved stream sections.<br>Straight sections get no extra depth. The boost is scaled by the magnitude of the stream's curvature in each area.<br>3.0 means the most curved sections can be up to 3 blocks deeper than normal.";

            /// <summary>
            /// The default of 0.06 is a unitless curvature magnitude. Moving it changes only which
            /// points count as curved, not how deep MaxDepthBoost lets them go.
            /// </summary>
            public float CurvatureThreshold { get; set; } = 0.06f;
            [JsonPropertyName("CurvatureThreshold_Description")]
            public string CurvatureThresholdDescription { get; } = "Curvature magnitude threshold for determining if a section of a stream is curving.<br>This is used to create pools in curved areas.<br>Values above this threshold are considered curved, below are straight.<br>Lower values make more areas of the stream count as curved, which makes bigger and longer pools at the stream's curves.";

            /// <summary>
            /// This window is in curve points. At the default spacing of 1 block, 20 points average
            /// roughly 20 blocks of path.
            /// </summary>
            public int SmoothingWindow { get; set; } = 20;
            [JsonPropertyName("SmoothingWindow_Description")]
            public string SmoothingWindowDescription { get; } = "Number of curve points to average out when smoothing curvature for the bend pools.<br>Also softens out outlier/tiny bumps so you don't get pools in straight areas.";

            /// <summary>
            /// At 16 points each way and a spacing of 1 block, the curvature at a point is judged
            /// over about 32 blocks of path. That is wider than the 20-point smoothing window.
            /// </summary>
            public int LookAroundDistance { get; set; } = 16;
            [JsonPropertyName("LookAroundDistance_Description")]
            public string LookAroundDistanceDescription { get; } = "Number of curve points to look ahead/behind when calculating curvature.<br>A higher LookAroundDistance detects bigger curves, and lower detects tighter local bends.";
        }
    }
}
