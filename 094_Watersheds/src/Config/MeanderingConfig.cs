/*
 * Holds the tunable settings for bending a stream's path into meanders. They are grouped as
 * top-level knobs plus four nested option sets: fading near the source and mouth, smoothing
 * between passes, straightening on steep ground, and oxbow cutoffs. System.Text.Json reads and
 * writes the class, and every setting with a public setter round-trips. Each get-only description
 * string is written out beside its setting but skipped when the file is read back, so edits to
 * description text in a saved file never reach the program. A JSON object for a nested set
 * replaces the whole instance, so fields it omits take that nested class's own defaults.
 */
using System.Text.Json.Serialization;

namespace Watersheds.Config;

public class MeanderingConfig
{
    /// <summary>
    /// The attribute pins the key to exactly "Description" whatever naming policy the serializer
    /// options use; each *_Description key below works the same way and sits next to the setting it
    /// explains.
    /// </summary>
    [JsonPropertyName("Description")]
    public string Description { get; } = "Settings for how meandering streams are warped into meanders on the streammap.";
    /// <summary>
    /// This has no initializer, so a newly built config holds 0 here until the JSON supplies a
    /// value. The description reads it as a percent, which puts meaningful values between 0 and
    /// 100.
    /// </summary>
    public int EnabledChance { get; set; }
    [JsonPropertyName("EnabledChance_Description")]
    public string EnabledChanceDescription { get; } = "Percent chance for a stream to be a meandering stream.";
    /// <summary>
    /// The default is 10 passes. Each pass builds on the last one's displacements, so raising this
    /// grows meanders further, while lowering it leaves paths closer to their base curves.
    /// </summary>
    public int MeanderIterations { get; set; } = 10;
    [JsonPropertyName("MeanderIterations_Description")]
    public string MeanderIterationsDescription { get; } = "Number of iterative passes for the progressive meandering.<br>Each iteration applies small displacements that accumulate over the iterations into larger meanders.<br>Not enough iterations and the streams will be basic, more closely resembling their base bezier curves.<br>After a certain point the iterations becomes meaningless. You can meander the streams forever.";
    /// <summary>
    /// Source and anchor share the default 1.225. With equal ends, a lerp gives 1.225 + (1.225 −
    /// 1.225)·t = 1.225 at every point, so the scaling power has no visible effect until the two
    /// values differ.
    /// </summary>
    public float SinuosityAtSource { get; set; } = 1.225f;
    [JsonPropertyName("SinuosityAtSource_Description")]
    public string SinuosityAtSourceDescription { get; } = "Sinuosity at the stream source.<br>Sinuosity scales the amplitude of the meandering sine-based curves per iteration.<br>The sinuosity lerps from the source to the anchor based on the distance along the stream.<br>Super volatile value, completely changes how meandering works with even a tiny change.";
    /// <summary>
    /// Past the anchor length the description has this keep extrapolating linearly rather than
    /// clamping. If it differs from SinuosityAtSource, very long streams drift further beyond it;
    /// 1.0 is described as a straight line.
    /// </summary>
    public float SinuosityAtAnchor { get; set; } = 1.225f;
    [JsonPropertyName("SinuosityAtAnchor_Description")]
    public string SinuosityAtAnchorDescription { get; } = "Sinuosity at the anchor point.<br>Streams longer than anchor length continue extrapolating linearly.<br>1.0 means a straight line. 1.5+ gives massive meandering.<br>The sinuosity lerps from the source to the anchor based on the distance along the stream.<br>Super volatile value, completely changes how meandering works with even a tiny change.";
    /// <summary>
    /// At 1.0 the source-to-anchor blend is a straight lerp; other values bend the curve between
    /// the two ends.
    /// </summary>
    public float SinuosityScalingPower { get; set; } = 1.0f;
    [JsonPropertyName("SinuosityScalingPower_Description")]
    public string SinuosityScalingPowerDescription { get; } = "Power curve applied to to the sinuosity as it goes from source to anchor.";
    /// <summary>
    /// Read as the descriptions put it, a linear blend halfway to the anchor gives (6.6 + 1.39) / 2
    /// = 3.995. A 4-block-wide bed at that point would then get a meander wavelength near 16
    /// blocks.
    /// </summary>
    public float WavelengthMultiplierAtSource { get; set; } = 6.6f;
    [JsonPropertyName("WavelengthMultiplierAtSource_Description")]
    public string WavelengthMultiplierAtSourceDescription { get; } = "Wavelength multiplier at the stream source (thin end).<br>The meander wavelength (meander length down the stream) at each point is the streambed width at that point multiplied by this value.<br>Higher wavelength multiplier means longer, more gradual meanders.<br>Lower wavelength multiplier means tighter, more frequent bends.<br>You can use UseConstantBeltWidthRatio (on by default) instead of this for simpler but less fine tuned meander wavelengths.";
    /// <summary>
    /// Streams longer than the anchor keep extending the multiplier linearly past this value
    /// instead of stopping at it.
    /// </summary>
    public float WavelengthMultiplierAtAnchor { get; set; } = 1.39f;
    [JsonPropertyName("WavelengthMultiplierAtAnchor_Description")]
    public string WavelengthMultiplierAtAnchorDescription { get; } = "Wavelength multiplier at the anchor point.<br>Streams longer than anchor length continue growing the meander wavelength linearly.<br>The meander wavelength (meander length down the stream) at each point is the streambed width at that point multiplied by this value.<br>Higher wavelength multiplier means longer, more gradual meanders.<br>Lower wavelength multiplier means tighter, more frequent bends.<br>You can use UseConstantBeltWidthRatio (on by default) instead of this for simpler but less fine tuned meander wavelengths.";
    public float WavelengthScalingPower { get; set; } = 1.0f;
    [JsonPropertyName("WavelengthScalingPower_Description")]
    public string WavelengthScalingPowerDescription { get; } = "Power curve applied to the wavelength scaling from source to anchor.";
    /// <summary>
    /// The default is true, and by the descriptions that leaves both WavelengthMultiplier values
    /// unused: multipliers are derived from BeltWidthToStreamWidthRatio and the sinuosity ends
    /// instead. Switch this off before tuning those multipliers by hand.
    /// </summary>
    public bool UseConstantBeltWidthRatio { get; set; } = true;
    [JsonPropertyName("UseConstantBeltWidthRatio_Description")]
    public string UseConstantBeltWidthRatioDescription { get; } = "When true, automatically calculates wavelength multipliers to maintain a constant meander belt width to stream width ratio along all positions in the river.<br>The ratio is set by BeltWidthToStreamWidthRatio.<br>When false, the meandering uses the manually set WavelengthMultiplierAtSource and WavelengthMultiplierAtAnchor values instead.";
    /// <summary>
    /// With the default of 3, a 4-block streambed aims for a meander belt about 12 blocks wide.
    /// This value only matters while UseConstantBeltWidthRatio is true.
    /// </summary>
    public float BeltWidthToStreamWidthRatio { get; set; } = 3f;
    [JsonPropertyName("BeltWidthToStreamWidthRatio_Description")]
    public string BeltWidthToStreamWidthRatioDescription { get; } = "Target ratio of meander belt width to stream bed width. Only used when UseConstantBeltWidthRatio is true.<br>The wavelength multipliers are automatically calculated from this ratio and the sinuosity values.";
    /// <summary>
    /// The default of 1 leaves bend growth at its base rate; higher values strengthen it. Renaming
    /// this property changes the JSON key it maps to, so existing files would stop setting it.
    /// </summary>
    public float CurvatureDisplacementMultipiler { get; set; } = 1f;
    [JsonPropertyName("CurvatureDisplacementMultipiler_Description")]
    public string CurvatureDisplacementMultipilerDescription { get; } = "Higher means stronger growth of the existing bends.";
    public MeanderFadingConfig MeanderFading { get; set; } = new();
    [JsonPropertyName("MeanderFading_Description")]
    public string MeanderFadingDescription { get; } = "Configuration for fading out meandering into a smooth path at the stream source and mouth, as braiding at the ends of the stream gives low quality results.";
    public CurvePointSmoothingConfig CurvePointSmoothing { get; set; } = new();
    [JsonPropertyName("CurvePointSmoothing_Description")]
    public string CurvePointSmoothingDescription { get; } = "Configuration for smoothing out the stream path (the curve points) inbetween the iterations of meandering.";
    public SteepTerrainStraighteningConfig SteepTerrainStraightening { get; set; } = new();
    [JsonPropertyName("SteepTerrainStraightening_Description")]
    public string SteepTerrainStraighteningDescription { get; } = "Configuration for straightening streams around steep terrain to prevent meandering into cliffs and hills, and to keep mountain streams clean.";
    public OxbowCutoffConfig OxbowCutoff { get; set; } = new();
    [JsonPropertyName("OxbowCutoff_Description")]
    public string OxbowCutoffDescription { get; } = "Configuration for cutting off a stream as it intersects with itself via meandering, creating an oxbow lake on braided rivers.";

    /// <summary>
    /// Fade lengths are stated for a stream of anchor length and scale in proportion for other
    /// lengths. By that rule, a stream half the anchor length fades over about 125 blocks at each
    /// end with the defaults.
    /// </summary>
    public class MeanderFadingConfig
    {
        public float SourceDistanceAtAnchor { get; set; } = 250f;
        [JsonPropertyName("SourceDistanceAtAnchor_Description")]
        public string SourceDistanceAtAnchorDescription { get; } = "Distance from the stream source (in blocks) when the stream is at the anchor's stream length, over which to fade meandering back to the original path.<br>This distance scales with stream length: short streams have proportionally shorter fade distances, long streams have proportionally longer fade distances.<br>Basically, its how big the fadeout of meandering is near the stream source.";
        /// <summary>
        /// Source and mouth keep separate exponents, so the two ends can ramp differently. Both
        /// default to 0.8.
        /// </summary>
        public float SourceExponent { get; set; } = 0.8f;
        [JsonPropertyName("SourceExponent_Description")]
        public string SourceExponentDescription { get; } = "Power curve exponent for source fade transition.<br>This controls how quickly the meandering fades into the straight path near the stream source.";
        public float MouthDistanceAtAnchor { get; set; } = 250f;
        [JsonPropertyName("MouthDistanceAtAnchor_Description")]
        public string MouthDistanceAtAnchorDescription { get; } = "Distance from the stream drain/connection (in blocks) when the stream is at the anchor's stream length, over which to fade meandering back to a straight connection.<br>This distance scales with stream length: short streams have proportionally shorter fade distances, long streams have proportionally longer fade distances.<br>Basically, its how big the fadeout of meandering is near the stream mouth.";
        public float MouthExponent { get; set; } = 0.8f;
        [JsonPropertyName("MouthExponent_Description")]
        public string MouthExponentDescription { get; } = "Power curve exponent for mouth fade transition.<br>This controls how quickly the meandering fades into the straight connection to the drain/main stream.";
    }

    /// <summary>
    /// Per its descriptions this smoothing runs once per meandering pass. With the default
    /// MeanderIterations it is therefore applied 10 times to each meandering stream.
    /// </summary>
    public class CurvePointSmoothingConfig
    {
        /// <summary>
        /// Following the description's pattern of 2r + 1 points, the default radius 8 averages over
        /// a 17-point window.
        /// </summary>
        public int WindowRadius { get; set; } = 8;
        [JsonPropertyName("WindowRadius_Description")]
        public string WindowRadiusDescription { get; } = "Number of neighboring points on each side to include in smoothing window.<br>Controls spatial extent of smoothing effect. Applied per iteration.<br>1 gives a 3-point window (current + 2 neighbors), 2 gives a 5-point window, 3 gives a 7-point window.";
        /// <summary>
        /// The default 0.8 sits just below the described full smoothing of 1.0. Wider windows and
        /// higher strengths compound, so tune the two together.
        /// </summary>
        public float Strength { get; set; } = 0.8f;
        [JsonPropertyName("Strength_Description")]
        public string StrengthDescription { get; } = "Controls the intensity of the smoothing within the smoothing window.<br>0.0 to 1.0 is no smoothing to full smoothing, and 1.0+ is even more smoothing.<br>Adjust together with WindowRadius.";
    }

    /// <summary>
    /// Reading the descriptions together, blending is BlendStrength scaled by the height difference
    /// as a fraction of HeightThreshold, raised to BlendPower. With the defaults, a 15-block
    /// difference gives 0.5² · 0.5 = 0.125 blend.
    /// </summary>
    public class SteepTerrainStraighteningConfig
    {
        public float BlendStrength { get; set; } = 0.5f;
        [JsonPropertyName("BlendStrength_Description")]
        public string BlendStrengthDescription { get; } = "Maximum strength of blending the meandered path back to original bezier curve path in and around steep terrain.<br>0 means no blending (full meandering everywhere). 1 means a hard switch to the bezier curve when the path gets to an area with the max steepness.<br>This prevents streams from meandering the path into nearby cliffs and hills, and keeps the stream path clean on mountains.<br>Use with HeightThreshold to define the relationship between terrain height and blend strength";
        public float HeightThreshold { get; set; } = 30f;
        [JsonPropertyName("HeightThreshold_Description")]
        public string HeightThresholdDescription { get; } = "Height difference (in blocks) at which steep terrain blending reaches full strength.<br>The blending lerps from 0 blending at 0 height difference to the full blending strength (BlendStrength) at this configured threshold.<br>This prevents streams from meandering the path into nearby cliffs and hills, and keeps the stream path clean on mountains.<br>Use with BlendStrength to define the relationship between terrain height and blend strength";
        public float BlendPower { get; set; } = 2f;
        [JsonPropertyName("BlendPower_Description")]
        public string BlendPowerDescription { get; } = "Power curve exponent for steep terrain blending. Controls how quickly blending ramps up as the nearby terrain approaches the HeightThreshold.";
        /// <summary>
        /// A Manhattan radius of 1 covers the current chunk plus its four edge neighbours, 5 chunks
        /// in all. A radius of 2 covers 13 chunks.
        /// </summary>
        public int SearchRadius { get; set; } = 1;
        [JsonPropertyName("SearchRadius_Description")]
        public string SearchRadiusDescription { get; } = "Manhattan distance radius (in chunks) for searching neighboring terrain when calculating max height difference.<br>0 means only use the current chunk. 1 means include immediate neighbors. 2+ means a larger search area.<br>A larger radius catches steep/rough terrain that is further from the stream path.";
    }

    /// <summary>
    /// Both thresholds are relative to local stream size, so cutoffs scale from small near the
    /// source to large near the mouth without retuning.
    /// </summary>
    public class OxbowCutoffConfig
    {
        /// <summary>
        /// For a local meander amplitude of 10 blocks, the default 1.75 gives a cutoff distance of
        /// 17.5 blocks.
        /// </summary>
        public float ProximityThreshold { get; set; } = 1.75f;
        [JsonPropertyName("ProximityThreshold_Description")]
        public string ProximityThresholdDescription { get; } = "Minimum distance between meander curves as fraction of the local meander's amplitude.<br>The cutoff distance scales with the stream width, so theres small meanders at the source, large at the mouth.";
        /// <summary>
        /// With a local wavelength of 20 blocks, the default 0.6 only checks segment pairs at least
        /// 12 blocks apart along the path. Raising it skips more pairs, and the description warns
        /// that high values can straighten curves early.
        /// </summary>
        public float MinWavelengthArcLengthFraction { get; set; } = 0.6f;
        [JsonPropertyName("MinWavelengthArcLengthFraction_Description")]
        public string MinWavelengthArcLengthFractionDescription { get; } = "Minimum arc length gap between segments of the stream path, as a fraction of the local wavelength.<br>Only segment pairs separated by at least this fraction of the wavelength are checked for oxbow cutoffs.<br>This prevents cutting normal stream curving, so only true oxbows (where the stream loops back on itself) are cut.<br>0.5 is half a wavelength, 0.75 is three-quarters. Higher values can cut the curve too early, straightening it out.";
        /// <summary>
        /// The limit applies per meandering pass. With the default 10 iterations, one stream can
        /// see up to 1000 attempts.
        /// </summary>
        public int MaxCutAttempts { get; set; } = 100;
        [JsonPropertyName("MaxCutAttempts_Description")]
        public string MaxCutAttemptsDescription { get; } = "Maximum attempts to cut oxbows per iteration.";
    }
}
