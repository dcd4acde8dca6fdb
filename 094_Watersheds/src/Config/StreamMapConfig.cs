/*
 * Collects the settings for drawing streams onto the stream maps: resolution per map scale,
 * curve-point spacing, shape noise, and the fade toward drains. Each value is paired with a
 * get-only help string keyed as its name plus _Description, which System.Text.Json writes out but
 * never fills on load. Units differ from setting to setting: blocks for the height range, point
 * spacing and fade circle, curve points for the connection fade, and block columns for pixel size.
 * StreamShapeNoise and DrainFade are created per instance, so both exist on a new config.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config
{
    public class StreamMapConfig
    {
        [JsonPropertyName("Description")]
        public string Description { get; } = "Settings for how the streams are drawn on the stream maps.";


        /// <summary>
        /// This range is in blocks of terrain height. Under the description's reading, with the
        /// default of 16, a path across a 16-block height range gets no shape noise. An 8-block
        /// range sits partway, and how far depends on HeightRangeScalarPower.
        /// </summary>
        public float MaxHeightRangeForNoiseFadeOut { get; set; } = 16f;
        [JsonPropertyName("MaxHeightRangeForNoiseFadeOut_Description")]
        public string MaxHeightRangeForNoiseFadeOutDescription { get; } = "The terrain height range (in blocks) at which stream shape noise completely fades out.<br>Lower means smoother more bezier-like streams in rough terrain.<br>Only applies to straight streams, meandering and braided streams don't use shape noise.";

        /// <summary>
        /// At the default CurvePointSpacing of 1 block, 100 points covers about 100 blocks of path
        /// from each connection point.
        /// </summary>
        public int ConnectionPointNoiseFadeDistanceInBezierPoints { get; set; } = 100;
        [JsonPropertyName("ConnectionPointNoiseFadeDistanceInBezierPoints_Description")]
        public string ConnectionPointNoiseFadeDistanceInBezierPointsDescription { get; } = "Distance (in curve points) from connection points where noise fades from 0 to normal.<br>Connection points are the drain for main streams, and the main stream connection for tributaries.<br>Connection points have 0 noise to prevent the stream from being misaligned with the connection.";

        /// <summary>
        /// With the default of 2, a 32-block chunk maps to 16x16 pixels, each pixel standing for a
        /// 2x2 block area.
        /// </summary>
        public int SmallStreamMapBlockColumnsPerPixel { get; set; } = 2;
        [JsonPropertyName("SmallStreamMapBlockColumnsPerPixel_Description")]
        public string SmallStreamMapBlockColumnsPerPixelDescription { get; } = "Number of block columns represented by a single pixel in small-scale stream maps.<br>A higher value means a lower resolution with better performance but less detail.<br>4 = one pixel represents a 4x4 block area,<br>1 = one pixel per block column.<br>Put it at 1 or 2. 1 means the stream maps take a long time to generate. 2 means the stream maps generate fast, but they're a little more rough.";

        /// <summary>
        /// Large maps use the same default of 2, so a 64-block chunk maps to 32x32 pixels. Setting
        /// this to 1 would make that 64x64, four times the pixels.
        /// </summary>
        public int LargeStreamMapBlockColumnsPerPixel { get; set; } = 2;
        [JsonPropertyName("LargeStreamMapBlockColumnsPerPixel_Description")]
        public string LargeStreamMapBlockColumnsPerPixelDescription { get; } = "Number of block columns represented by a single pixel in large-scale stream maps.<br>A higher value means a lower resolution with better performance but less detail.<br>4 = one pixel represents a 4x4 block area,<br>1 = one pixel per block column.<br>Put it at 1 or 2. 1 means the stream maps take a long time to generate. 2 means the stream maps generate fast, but they're a little more rough.";

        /// <summary>
        /// This is a float, so fractional spacing is allowed. Every setting counted in curve points
        /// scales with it: at 0.5, the 100-point connection fade covers 50 blocks instead of 100,
        /// and twice as many points lie along the same path.
        /// </summary>
        public float CurvePointSpacing { get; set; } = 1f;
        [JsonPropertyName("CurvePointSpacing_Description")]
        public string CurvePointSpacingDescription { get; } = "Spacing between curve points along the stream path in blocks.<br>Basically defines the resolution of the line the streams follow (the stream path).<br>It used to be fully accurate to blocks when stream maps were 1 pixel to 1 block, but 1:1 ratio is now affected by large scale rivers and the stream map resolution (BlockColumnsPerPixel).<br>Lower means more points and a higher resolution. Higher means fewer points and a lower resolution.<br>Test any changes you make to this against the stream maps, don't change it blind.";


        public StreamMapShapeNoiseConfig StreamShapeNoise { get; set; } = new();
        [JsonPropertyName("StreamShapeNoise_Description")]
        public string StreamShapeNoiseDescription { get; } = "Defines noise parameters for natural wobbling of the stream shape on the stream maps.<br>This only gets applied to straight rivers. Meandering and braided rivers use an iterative meandering technique to change their shape.<br>If you edit this enough you can get cheap meandering, but the best results come from more expensive iterative methods.<br>You can get good small/minor meander-like curves using this as well.";

        public DrainFadeConfig DrainFade { get; set; } = new();
        [JsonPropertyName("DrainFade_Description")]
        public string DrainFadeDescription { get; } = "Configuration for fading out the stream as it approaches a drain.";



        public class StreamMapShapeNoiseConfig
        {
            /// <summary>
            /// Held as an int, unlike the float noise settings that follow. The default of 80 works
            /// together with the 8 octaves below.
            /// </summary>
            public int NoiseScale { get; set; } = 80;
            [JsonPropertyName("NoiseScale_Description")]
            public string NoiseScaleDescription { get; } = "Controls the overall size of map noise based stream wobbling.<br>Basically increases the distance between each consecutive stream bend (peak/trough).";

            public int NoiseOctaves { get; set; } = 8;
            [JsonPropertyName("NoiseOctaves_Description")]
            public string NoiseOctavesDescription { get; } = "Determines the complexity of the stream curve noise.<br>Look up perlin noise octaves to learn about this.";

            public float NoisePersistence { get; set; } = 0.35f;
            [JsonPropertyName("NoisePersistence_Description")]
            public string NoisePersistenceDescription { get; } = "Controls how quickly map noise detail diminishes across octaves.<br>For instance: with a noise persistence of 0.2 and a noise value of 1 on the first octave, means the second octave has a noise value of 0.8.<br>Makes stream direction changes more chaotic.";

            /// <summary>
            /// If each octave's frequency is 1.25 times the last, the eighth of the default 8
            /// octaves runs at 1.25^7, about 4.77 times the first.
            /// </summary>
            public float NoiseLacunarity { get; set; } = 1.25f;
            [JsonPropertyName("NoiseLacunarity_Description")]
            public string NoiseLacunarityDescription { get; } = "Controls the increase of frequency between the noise octaves. Makes streams more bumpy";

            /// <summary>
            /// The default of 300 is large next to the default valley widths of 65 and 82.5 blocks.
            /// It only affects straight streams, as the map-level description notes.
            /// </summary>
            public float NoiseDisplacement { get; set; } = 300f;
            [JsonPropertyName("NoiseDisplacement_Description")]
            public string NoiseDisplacementDescription { get; } = "Controls the amplitude of the noise. Makes stream bends longer, stretching further away from a straight stream path.";

            /// <summary>
            /// For a scalar in 0 to 1 raised to this power, 1 leaves 0.5 unchanged, 2 turns it into
            /// 0.25, and 0.5 turns it into about 0.71. That is why values above 1 fade noise
            /// harder.
            /// </summary>
            public float HeightRangeScalarPower { get; set; } = 1f;
            [JsonPropertyName("HeightRangeScalarPower_Description")]
            public string HeightRangeScalarPowerDescription { get; } = "Power curve applied to the height range scalar when calculating stream map noise intensity.<br>1.0 is linear, over 1.0 gives an aggressive fade in rough terrain, and under 1.0 gives a gentle fade.";

            /// <summary>
            /// This has the same power shape as HeightRangeScalarPower but applies to the stream
            /// length scalar. At the default of 1, noise tracks that scalar directly.
            /// </summary>
            public float StreamLengthScalarPower { get; set; } = 1f;
            [JsonPropertyName("StreamLengthScalarPower_Description")]
            public string StreamLengthScalarPowerDescription { get; } = "Power curve applied to the stream length scalar when calculating stream map noise intensity.<br>1.0 gives linear scaling with the stream length, over 1.0 gives longer streams exponentially more noise.";
        }

        public class DrainFadeConfig
        {
            public float DrainFadeOffset { get; set; } = 50f;
            [JsonPropertyName("DrainFadeOffset_Description")]
            public string DrainFadeOffsetDescription { get; } = "How far away the fade circle is from the stream mouth.<br>Uses a gradient circle to fade out the stream mouth into the drain.<br>Basically a simple fadeout of the stream as it gets to the water.";

            /// <summary>
            /// The default radius of 130 is larger than the offset of 50. A circle centred 50
            /// blocks from the mouth therefore still contains the mouth, with 80 blocks of radius
            /// to spare.
            /// </summary>
            public float DrainFadeRadius { get; set; } = 130f;
            [JsonPropertyName("DrainFadeRadius_Description")]
            public string DrainFadeRadiusDescription { get; } = "How big the fade circle is.<br>Uses a gradient circle to fade out the stream mouth into the drain.<br>Basically a simple fadeout of the stream as it gets to the water.";
        }
    }
}
