/*
 * Collects every setting for the terrain erosion noise filter into one object that
 * System.Text.Json can serialize, with the filter off by default through Enabled. The settings
 * cover overall strength and slope sampling, cell frequency and octave shape, and per-octave
 * sensitivities, each split into a first-octave value and a value for successive octaves. They
 * also cover wave widening on flat terrain, gully and steep-slope fades, and ridge and gully
 * rounding. Each setting has a getter-only description mapped to a key with a _Description suffix,
 * which is written out but not read back when a file loads.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config {
    /// <summary>
    /// There is no constructor logic or validation. A deserialized instance holds whatever numbers
    /// the file gives, and any key missing from the file keeps the default set below.
    /// </summary>
    public class TerrainErosionConfig {
        /// <summary>
        /// Defaults to false, so the filter is off until a config sets it to true. The tuning
        /// values below keep their defaults either way.
        /// </summary>
        public bool Enabled { get; set; } = false;

        [JsonPropertyName("Description")] public string Description { get; } = "Settings for the terrain erosion noise filter.<br>Erosion creates branching gullies and ridges on the terrain.<br>Taken from Alex Sample's erosion filter: https://blog.example/2026/03/fast-and-gorgeous-erosion-filter.html";
        [JsonPropertyName("Enabled_Description")] public string EnabledDescription { get; } = "Whether this erosion noise filter is used or not.";

        /// <summary>
        /// Its description advises staying between 0.0 and 0.25. The default of 0.1 falls inside
        /// that range, and nothing here clamps larger values.
        /// </summary>
        public float Strength { get; set; } = 0.1f;
        [JsonPropertyName("Strength_Description")] public string StrengthDescription { get; } = "Strength of the erosion's effect on the terrain.<br>Higher strength values are super crazy, keep this between 0.0 and 0.25";

        /// <summary>
        /// Slope sample resolution in blocks per sample point.
        /// Valid values: 2, 4, 8, 16, 32, 64.
        /// E.g. value of 8 means the chunk slope is sampled every 8 blocks.
        /// </summary>
        public int SlopeResolution { get; set; } = 8;
        /// <summary>
        /// The listed sizes are the powers of two from 2 to 64, but the int setter accepts any
        /// value. With the default of 8, a 32-block span holds 32 / 8 = 4 slope samples per side.
        /// </summary>
        [JsonPropertyName("SlopeResolution_Description")] public string SlopeResolutionDescription { get; } = "The size of the chunks, defined in blocks squared (so 8 gives a 8x8 chunk) which are used to create sampled terrain slopes for the erosion filter.<br>It can do these resolutions: 2 4 8 16 32 64";

        public float CellFrequency { get; set; } = 0.02f;
        [JsonPropertyName("CellFrequency_Description")] public string CellFrequencyDescription { get; } = "Frequency of the of voronoi cells. These cells are used to anchor and pivot the direction of the stripe erosion pattern.<br>More frequent cells mean smaller cells and therefore smaller gully & ridge stripes.<br>And vice-versa less frequent means larger cells and larger gullies & ridges.";

        /// <summary>
        /// Each octave adds one more layer of stripes on top of the last. The default of 3 means
        /// one base layer plus two smaller ones.
        /// </summary>
        public int OctaveCount { get; set; } = 3;
        [JsonPropertyName("OctaveCount_Description")] public string OctaveCountDescription { get; } = "Number of octaves of the terrain erosion stripes. Works just like noise octaves where each successive octave is a smaller version of the previous.<br>More octaves give more complex erosion patterns.";

        public float Detail { get; set; } = 1.0f;
        [JsonPropertyName("Detail_Description")] public string DetailDescription { get; } = "Controls how much the smaller octave ridge and gulley stripes override the previous larger octaves.<br>Higher detail means that you get better defined small ridges/gulleys ontop of the larger ones.<br>Lower detail means that the larger ridges/gulleys define the stripe/wave shape more.";

        /// <summary>
        /// Acts as a per-octave size ratio. The default of 0.75 makes the three default octaves 1,
        /// 0.75 and 0.5625 the size of the first, while 0.5 would give 1, 0.5 and 0.25.
        /// </summary>
        public float Lacunarity { get; set; } = 0.75f;
        [JsonPropertyName("Lacunarity_Description")] public string LacunarityDescription { get; } = "Size ratio between successive octaves.<br>0.5 means each octave's gullies/ridges are half the size of the previous octave.";

        /// <summary>
        /// The default of 3.0 leans toward the V-shaped branching end of the range its description
        /// gives. Lowering it moves toward parallel stripes.
        /// </summary>
        public float BranchStrength { get; set; } = 3.0f;
        [JsonPropertyName("BranchStrength_Description")] public string BranchStrengthDescription { get; } = "How much smaller erosion octaves/branches are rotated away from the larger/previous octave/branch.<br>Higher creates a lot of v-like branching, lower gives a striated/parallel ll-like look.";

        /// <summary>
        /// This value and the next form a pair. This one reads the slope before erosion for the
        /// first octave, while the next reads the accumulated slope from earlier octaves. With
        /// three octaves, that second value applies to octaves two and three.
        /// </summary>
        public float ErosionSlopeSensitivityInitialOctave { get; set; } = 0.15f;
        [JsonPropertyName("ErosionSlopeSensitivityInitialOctave_Description")] public string ErosionSlopeSensitivityInitialOctaveDescription { get; } = "Based on the pre-erosion terrain slope, how much erosion should be allowed to go through on the first octave.";

        public float ErosionSlopeSensitivitySuccessiveOctaves { get; set; } = 0.9f;
        [JsonPropertyName("ErosionSlopeSensitivitySuccessiveOctaves_Description")] public string ErosionSlopeSensitivitySuccessiveOctavesDescription { get; } = "Based on the erosion slopes from all the previous octaves, how much erosion on the current octave should be allowed to go through.";

        /// <summary>
        /// Follows the same first-octave and successive-octave split as the slope sensitivities
        /// above, but it gates the ridge pattern instead of the erosion amount.
        /// </summary>
        public float RidgeMapSensitivityInitialOctave { get; set; } = 1.0f;
        [JsonPropertyName("RidgeMapSensitivityInitialOctave_Description")] public string RidgeMapSensitivityInitialOctaveDescription { get; } = "Based on the pre-erosion terrain slope, how much of the ridge shape/pattern should be allowed to go through on the first octave.";

        public float RidgeMapSensitivitySuccessiveOctaves { get; set; } = 0.9f;
        [JsonPropertyName("RidgeMapSensitivitySuccessiveOctaves_Description")] public string RidgeMapSensitivitySuccessiveOctavesDescription { get; } = "Based on the ridge patterns/shapes from all the previous octaves, how much of the ridge shape/pattern on the current octave should be allowed to go through.";

        /// <summary>
        /// The default of 40 is far larger than the successive factor of 1. Since its description
        /// calls the successive value a multiplier, 1 leaves the boundary fade of later octaves as
        /// the first octave set it.
        /// </summary>
        public float ErosionBoundaryRoundingInitialOctave { get; set; } = 40f;
        [JsonPropertyName("ErosionBoundaryRoundingInitialOctave_Description")] public string ErosionBoundaryRoundingInitialOctaveDescription { get; } = "How rounded the boundary fade between flat (uneroded) and sloped (eroded) terrain is on the first octave.";

        public float ErosionBoundaryRoundingSuccessiveOctaves { get; set; } = 1f;
        [JsonPropertyName("ErosionBoundaryRoundingSuccessiveOctaves_Description")] public string ErosionBoundaryRoundingSuccessiveOctavesDescription { get; } = "Based on the uneroded/eroded landform boundry fade from all the previous octaves, how much this multiplier should shrink/grow the boundry fade effect on the current octave.<br>Haven't really seen a need to adjust this since the erosion fade between erodable and unerodable landforms has been subtle so far.<br>But if you somehow set up the erosion to a state where the boundry fade is obvious, use this to roughen up the transition.";

        /// <summary>
        /// Acts as a floor, so on the flattest ground the stripe frequency stays at 0.0001 rather
        /// than reaching zero.
        /// </summary>
        public float ErosionWaveMinFrequency { get; set; } = 0.0001f;
        [JsonPropertyName("ErosionWaveMinFrequency_Description")] public string ErosionWaveMinFrequencyDescription { get; } = "Minimum frequency multiplier on the flattest terrain. Prevents stripes from widening infinitely.";

        /// <summary>
        /// Together with the value below and the floor above, this sets a ramp. Slopes at or above
        /// 0.75 keep full wave frequency, and flatter slopes have it lowered toward the floor.
        /// </summary>
        public float FullErosionWaveFrequencyAtThisSteepness { get; set; } = 0.75f;
        [JsonPropertyName("FullErosionWaveFrequencyAtThisSteepness_Description")] public string FullErosionWaveFrequencyAtThisSteepnessDescription { get; } = "The slope magnitude at which erosion frequency is fully unaffected by the erosion fade out on flat slopes.";

        public float SteepnessEffectOnErosionWaveFrequency { get; set; } = 1.0f;
        [JsonPropertyName("SteepnessEffectOnErosionWaveFrequency_Description")] public string SteepnessEffectOnErosionWaveFrequencyDescription { get; } = "How much flat terrain slopes widen out the erosion waves, which effectively fades out the erosion effect.";

        /// <summary>
        /// This sets how strongly gullies fade, while the threshold below sets where the fade
        /// begins. Ridges are not affected.
        /// </summary>
        public float GullyFadeOnFlatSlopes { get; set; } = 1.0f;
        [JsonPropertyName("GullyFadeOnFlatSlopes_Description")] public string GullyFadeOnFlatSlopesDescription { get; } = "How much gullies fade out on flat slopes. Doesn't affect ridges.";

        public float GullyFadeSlopeThreshold { get; set; } = 5f;
        [JsonPropertyName("GullyFadeSlopeThreshold_Description")] public string GullyFadeSlopeThresholdDescription { get; } = "The slope magnitude below which gullies start fading out.<br>Slopes steeper than this threshold get full gully detail.<br>Slopes flatter than this have their gullies progressively faded.";

        /// <summary>
        /// Works as a band with SteepSlopeFadeEnd. Using the defaults 1.5 and 3, a slope of 1.5 or
        /// less gets full erosion, a slope above 3 gets none, and a slope of 2.25 lies halfway
        /// through the reduction.
        /// </summary>
        public float SteepSlopeFadeStart { get; set; } = 1.5f;
        [JsonPropertyName("SteepSlopeFadeStart_Description")] public string SteepSlopeFadeStartDescription { get; } = "The slope magnitude at which erosion starts fading out on steep terrain.<br>Slopes gentler than this get full erosion. Slopes steeper than this have erosion progressively reduced.";

        public float SteepSlopeFadeEnd { get; set; } = 3f;
        [JsonPropertyName("SteepSlopeFadeEnd_Description")] public string SteepSlopeFadeEndDescription { get; } = "The slope magnitude at which erosion is fully faded out on steep terrain.<br>Slopes steeper than this get no erosion at all.";

        /// <summary>
        /// The default of 0.15 is three times the gully default of 0.05, so ridge tops come out
        /// softer than gully bottoms, which stay sharper.
        /// </summary>
        public float RidgeRounding { get; set; } = 0.15f;
        [JsonPropertyName("RidgeRounding_Description")] public string RidgeRoundingDescription { get; } = "How much to round/soften the tops of ridges.<br>More means smoother/wider, less means sharper.";

        public float GullyRounding { get; set; } = 0.05f;
        [JsonPropertyName("GullyRounding_Description")] public string GullyRoundingDescription { get; } = "How much to round/soften the bottoms of gullies.<br>More means smoother/wider, less means sharper.";
    }
}
