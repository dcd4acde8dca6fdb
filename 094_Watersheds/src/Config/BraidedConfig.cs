/*
 * Holds the tunable settings for braided streams, serialized with System.Text.Json; the class only
 * stores values and computes nothing. Each settable property is paired with a get-only Description
 * string under an explicit JSON name. Having no setter, that text is written out beside the value
 * but never read back, so it always holds the built-in wording. Meander fading, curve-point
 * smoothing, steep-terrain straightening and oxbow cutoff settings live in nested classes that
 * start as fresh instances, so a file missing one of those sections leaves their defaults in
 * place.
 */
using System.Text.Json.Serialization;
using Vintagestory.API.Common;

namespace Watersheds.Config
{
	/// <summary>
	/// Settable properties have no JsonPropertyName attribute, so under default serializer options
	/// their C# name is the JSON key. Renaming one, including CurvatureDisplacementMultipiler as
	/// spelled, changes the key that existing config files must use.
	/// </summary>
	public class BraidedConfig
	{
		[JsonPropertyName("Description")]
		public string Description { get; } = "Settings for how braided streams are warped into meanders then overlaid with multiple meandering iterations to create point bars and a braided channel effect." +
									"<br>Braided streams have its own versions of the meandering configs, so that braided streams can be adjusted separately from meandering streams.";

		/// <summary>
		/// Has no initializer, so a newly constructed instance holds 0 until a loaded file supplies
		/// a value; its description reads the number as a percent chance.
		/// </summary>
		public int EnabledChance { get; set; }
		[JsonPropertyName("EnabledChance_Description")]
		public string EnabledChanceDescription { get; } = $"Percent Chance for a meandering stream to have braided streams." +
                                 $"<br>Braided streams try to emulate what you see in this video: https://youtu.be/X5mgHu2bMvI";

		/// <summary>
		/// Measured in chunks, per its description. The small-scale and large-scale minimums both
		/// default to 10 but are separate keys, so either scale can be tuned alone.
		/// </summary>
		public int MinSmallScaleStreamLength { get; set; } = 10;

		[JsonPropertyName("MinSmallScaleStreamLength_Description")]
		public string MinSmallScaleStreamLengthDescription { get; } = $"Minimum stream length in chunks for small-scale streams to be braided instead of just meandering." +
                                 $"<br>Streams shorter than this will meander but not braid.";

		public int MinLargeScaleStreamLength { get; set; } = 10;

		[JsonPropertyName("MinLargeScaleStreamLength_Description")]
		public string MinLargeScaleStreamLengthDescription { get; } = $"Minimum stream length in chunks for large-scale streams to be braided instead of just meandering." +
                                 $"<br>Streams shorter than this will meander but not braid.";

		/// <summary>
		/// Per the descriptions, this count sets both how many captures CaptureGap spaces out and
		/// how many opacity steps lie between MaxOpacity and MinOpacity.
		/// </summary>
		public int HistoricalIterations { get; set; } = 4;

		[JsonPropertyName("HistoricalIterations_Description")]
		public string HistoricalIterationsDescription { get; } = $"Number of historical meandering iterations to render before the final." +
                                 $"<br>Each appears at reduced opacity, creating faded historical stream channels." +
                                 $"<br>For example, with 5 historical iterations, opacities are: 17%, 33%, 50%, 67%, 83%, then 100% for the final path.";

		/// <summary>
		/// With the defaults MaxOpacity 0.8 and MinOpacity 0.2, the described linear spread over 4
		/// historical paths steps by (0.8 - 0.2) / (4 - 1) = 0.2. That gives opacities of 0.8, 0.6,
		/// 0.4 and 0.2.
		/// </summary>
		public float MinOpacity { get; set; } = 0.2f;

		[JsonPropertyName("MinOpacity_Description")]
		public string MinOpacityDescription { get; } = $"Opacity for the oldest historical path." +
                                 $"<br>Opacity scales linearly from MaxOpacity for the first historical path to this on the final historical path." +
                                 $"<br>0.25 means the oldest historical opacity is at 25%, 0.5 means the oldest is at 50%.";

		public float MaxOpacity { get; set; } = 0.8f;

		[JsonPropertyName("MaxOpacity_Description")]
		public string MaxOpacityDescription { get; } = $"Opacity for the historical path." +
                                 $"<br>Opacity scales linearly from this for the first historical path to MinOpacity on the final historical path." +
                                 $"<br>0.5 means the newest historical path's opacity is at 50%, 0.75 means the newest is at 75%.";

		/// <summary>
		/// Following the pattern in its description, where the final path sits on the last
		/// iteration and each capture is one gap earlier, the defaults work out as follows. With 12
		/// iterations, 4 captures and a gap of 2, the captures land on iterations 3, 5, 7 and 9,
		/// and the final path on 11.
		/// </summary>
		public int CaptureGap { get; set; } = 2;

		[JsonPropertyName("CaptureGap_Description")]
		public string CaptureGapDescription { get; } = $"Number of meandering iterations between each historical path capture." +
                                 $"<br>A higher CaptureGap means more visual difference between historical paths." +
                                 $"<br>With 29 iterations, 5 historical captures, and gap of 4: captures at iterations 8, 12, 16, 20, 24, final at 28.";

		/// <summary>
		/// Curve-point smoothing is described as running once per iteration, so raising this count
		/// also raises how many times the smoothing window is applied.
		/// </summary>
		public int MeanderIterations { get; set; } = 12;

		[JsonPropertyName("MeanderIterations_Description")]
		public string MeanderIterationsDescription { get; } = $"Number of iterative passes for the progressive meandering on braided streams." +
                                 $"<br>Each iteration applies small displacements that accumulate over the iterations into larger meanders." +
                                 $"<br>Not enough iterations and the streams will be basic, more closely resembling their base bezier curves." +
                                 $"<br>After a certain point the iterations becomes meaningless. You can meander the streams forever.";

		/// <summary>
		/// Source and anchor sinuosity both default to 1.145. The described source-to-anchor lerp
		/// therefore yields the same value everywhere, and SinuosityScalingPower has no visible
		/// effect until the two ends differ.
		/// </summary>
		public float SinuosityAtSource { get; set; } = 1.145f;

		[JsonPropertyName("SinuosityAtSource_Description")]
		public string SinuosityAtSourceDescription { get; } = $"Sinuosity at the braided stream source." +
                                 $"<br>Sinuosity scales the amplitude of the meandering sine-based curves per iteration." +
                                 $"<br>The sinuosity lerps from the source to the anchor based on the distance along the stream." +
                                 $"<br>Super volatile value, completely changes how meandering works with even a tiny change.";

		/// <summary>
		/// Its description says streams past the anchor length keep extrapolating linearly. With
		/// equal source and anchor defaults, that extrapolated value also stays at 1.145.
		/// </summary>
		public float SinuosityAtAnchor { get; set; } = 1.145f;

		[JsonPropertyName("SinuosityAtAnchor_Description")]
		public string SinuosityAtAnchorDescription { get; } = $"Sinuosity at the anchor point for braided streams." +
                                 $"<br>Streams longer than anchor length continue extrapolating linearly." +
                                 $"<br>1.0 means a straight line. 1.5+ gives massive meandering." +
								 $"<br>The sinuosity lerps from the source to the anchor based on the distance along the stream." +
								 $"<br>Super volatile value, completely changes how meandering works with even a tiny change.";

		public float SinuosityScalingPower { get; set; } = 1.0f;

		[JsonPropertyName("SinuosityScalingPower_Description")]
		public string SinuosityScalingPowerDescription { get; } = $"Power curve applied to the sinuosity as it goes from source to anchor for braided streams.";

		/// <summary>
		/// Ignored with the defaults: UseConstantBeltWidthRatio is true, and per its description
		/// the multipliers are then derived from BeltWidthToStreamWidthRatio and the sinuosity
		/// values. When it is in use, the described rule makes a 10-block-wide bed at the source
		/// meander with a wavelength of 10 × 6.6 = 66 blocks. At the anchor's 1.39, the same width
		/// gives 13.9 blocks.
		/// </summary>
		public float WavelengthMultiplierAtSource { get; set; } = 6.6f;

		[JsonPropertyName("WavelengthMultiplierAtSource_Description")]
		public string WavelengthMultiplierAtSourceDescription { get; } = $"Wavelength multiplier at the braided stream source (thin end)." +
                                 $"<br>The meander wavelength (meander length down the stream) at each point is the streambed width at that point multiplied by this value." +
                                 $"<br>Higher wavelength multiplier means longer, more gradual meanders." +
                                 $"<br>Lower wavelength multiplier means tighter, more frequent bends." +
								 $"<br>You can use UseConstantBeltWidthRatio (on by default) instead of this for simpler but less fine tuned meander wavelengths.";

		public float WavelengthMultiplierAtAnchor { get; set; } = 1.39f;

		[JsonPropertyName("WavelengthMultiplierAtAnchor_Description")]
		public string WavelengthMultiplierAtAnchorDescription { get; } = $"Wavelength multiplier at the anchor point for braided streams." +
																		  $"<br>Streams longer than anchor length continue growing the meander wavelength linearly." +
                                 $"<br>The meander wavelength (meander length down the stream) at each point is the streambed width at that point multiplied by this value." +
                                 $"<br>Higher wavelength multiplier means longer, more gradual meanders." +
                                 $"<br>Lower wavelength multiplier means tighter, more frequent bends." +
                                 $"<br>You can use UseConstantBeltWidthRatio (on by default) instead of this for simpler but less fine tuned meander wavelengths.";

		/// <summary>
		/// Shapes the blend between the two manual wavelength multipliers, so per the descriptions
		/// it only matters while UseConstantBeltWidthRatio is false.
		/// </summary>
		public float WavelengthScalingPower { get; set; } = 1.0f;

		[JsonPropertyName("WavelengthScalingPower_Description")]
		public string WavelengthScalingPowerDescription { get; } = $"Power curve applied to the wavelength scaling from source to anchor for braided streams.";

		public bool UseConstantBeltWidthRatio { get; set; } = true;

		[JsonPropertyName("UseConstantBeltWidthRatio_Description")]
		public string UseConstantBeltWidthRatioDescription { get; } = $"When true, automatically calculates wavelength multipliers to maintain a constant meander belt width to stream width ratio along all positions in the braided river." +
                                 $"<br>The ratio is set by BeltWidthToStreamWidthRatio." +
                                 $"<br>When false, the meandering uses the manually set WavelengthMultiplierAtSource and WavelengthMultiplierAtAnchor values instead.";

		/// <summary>
		/// At the default 1.5, a 20-block-wide stream bed aims for a 30-block meander belt.
		/// </summary>
		public float BeltWidthToStreamWidthRatio { get; set; } = 1.5f;

		[JsonPropertyName("BeltWidthToStreamWidthRatio_Description")]
		public string BeltWidthToStreamWidthRatioDescription { get; } = $"Target ratio of meander belt width to stream bed width for braided streams. Only used when UseConstantBeltWidthRatio is true." +
                                 $"<br>0.35 means the meander belt width is 35% of stream width. Higher that than means you get wider meander belts relative to the stream width." +
                                 $"<br>The wavelength multipliers are automatically calculated from this ratio and the sinuosity values.";

		public float CurvatureDisplacementMultipiler { get; set; } = 1.0f;

		[JsonPropertyName("CurvatureDisplacementMultipiler_Description")]
		public string CurvatureDisplacementMultipilerDescription { get; } = "Higher means stronger growth of the existing bends for braided streams.";

		public MeanderFadingConfig MeanderFading { get; set; } = new MeanderFadingConfig();

		[JsonPropertyName("MeanderFading_Description")]
		public string MeanderFadingDescription { get; } = $"Configuration for fading out meandering into a smooth path at the braided stream source and mouth.";

		public class MeanderFadingConfig
		{
			/// <summary>
			/// Both fade distances are quoted for a stream of anchor length and, per the
			/// descriptions, scale with stream length. At the defaults, a stream of anchor length
			/// fades over 250 blocks at each end, 500 in total. A stream half that length fades
			/// over 125 blocks at each end.
			/// </summary>
			public float SourceDistanceAtAnchor { get; set; } = 250f;

			[JsonPropertyName("SourceDistanceAtAnchor_Description")]
			public string SourceDistanceAtAnchorDescription { get; } = $"Distance from the braided stream source (in blocks) when the stream is at the anchor's stream length, over which to fade meandering back to the original path." +
                                 $"<br>This distance scales with stream length: short streams have proportionally shorter fade distances, long streams have proportionally longer fade distances." +
                                 $"<br>Basically, its how big the fadeout of meandering is near the stream source.";

			/// <summary>
			/// Described as a power-curve exponent. For a 0-to-1 fade fraction, 0.8 gives 0.5^0.8 ≈
			/// 0.57 at the midpoint, a little ahead of linear.
			/// </summary>
			public float SourceExponent { get; set; } = 0.8f;

			[JsonPropertyName("SourceExponent_Description")]
			public string SourceExponentDescription { get; } = $"Power curve exponent for source fade transition on braided streams." +
                                 $"<br>This controls how quickly the meandering fades into the straight path near the stream source.";

			public float MouthDistanceAtAnchor { get; set; } = 250f;

			[JsonPropertyName("MouthDistanceAtAnchor_Description")]
			public string MouthDistanceAtAnchorDescription { get; } = $"Distance from the braided stream drain/connection (in blocks) when the stream is at the anchor's stream length, over which to fade meandering back to a straight connection." +
                                 $"<br>This distance scales with stream length: short streams have proportionally shorter fade distances, long streams have proportionally longer fade distances." +
                                 $"<br>Basically, its how big the fadeout of meandering is near the stream mouth.";

			public float MouthExponent { get; set; } = 0.8f;

			[JsonPropertyName("MouthExponent_Description")]
			public string MouthExponentDescription { get; } = $"Power curve exponent for mouth fade transition on braided streams." +
                                 $"<br>This controls how quickly the meandering fades into the straight connection to the drain/main stream.";
		}

		public CurvePointSmoothingConfig CurvePointSmoothing { get; set; } = new CurvePointSmoothingConfig();

		[JsonPropertyName("CurvePointSmoothing_Description")]
		public string CurvePointSmoothingDescription { get; } = $"Configuration for smoothing out the braided stream path (the curve points) inbetween the iterations of meandering.";

		public class CurvePointSmoothingConfig
		{
			/// <summary>
			/// By the description's 2r + 1 rule, the default radius of 16 gives a 33-point window.
			/// Together with a Strength of 3.0, which is above the 1.0 that the description calls
			/// full smoothing, the defaults smooth heavily between iterations.
			/// </summary>
			public int WindowRadius { get; set; } = 16;

			[JsonPropertyName("WindowRadius_Description")]
			public string WindowRadiusDescription { get; } = $"Number of neighboring points on each side to include in smoothing window for braided streams." +
                                 $"<br>Controls spatial extent of smoothing effect. Applied per iteration." +
                                 $"<br>1 gives a 3-point window (current + 2 neighbors), 2 gives a 5-point window, 3 gives a 7-point window.";

			public float Strength { get; set; } = 3.0f;

			[JsonPropertyName("Strength_Description")]
			public string StrengthDescription { get; } = $"Controls the intensity of the smoothing within the smoothing window for braided streams." +
                                 $"<br>0.0 to 1.0 is no smoothing to full smoothing, and 1.0+ is even more smoothing." +
                                 $"<br>Adjust together with WindowRadius.";
		}

		public SteepTerrainStraighteningConfig SteepTerrainStraightening { get; set; } = new SteepTerrainStraighteningConfig();

		[JsonPropertyName("SteepTerrainStraightening_Description")]
		public string SteepTerrainStraighteningDescription { get; } = $"Configuration for straightening braided streams around steep terrain.";

		public class SteepTerrainStraighteningConfig
		{
			/// <summary>
			/// Ranges from 0 to 1 per its description. The 0.5 default pulls the path at most
			/// halfway back to the bezier curve, even on the steepest terrain.
			/// </summary>
			public float BlendStrength { get; set; } = 0.5f;

			[JsonPropertyName("BlendStrength_Description")]
			public string BlendStrengthDescription { get; } = $"Maximum strength of blending the meandered path back to original bezier curve path in and around steep terrain for braided streams." +
                                 $"<br>0 means no blending (full meandering everywhere). 1 means a hard switch to the bezier curve when the path gets to an area with the max steepness.";

			/// <summary>
			/// Measured in blocks. Height differences at or past this value count as full blend
			/// strength, and BlendPower shapes the rise below it.
			/// </summary>
			public float HeightThreshold { get; set; } = 30.0f;

			[JsonPropertyName("HeightThreshold_Description")]
			public string HeightThresholdDescription { get; } = $"Height difference (in blocks) at which steep terrain blending reaches full strength for braided streams.";

			public float BlendPower { get; set; } = 2.0f;

			[JsonPropertyName("BlendPower_Description")]
			public string BlendPowerDescription { get; } = $"Power curve exponent for steep terrain blending on braided streams.";

			/// <summary>
			/// Because the radius is Manhattan, 1 covers the centre chunk plus its four edge
			/// neighbours, 5 chunks in all, and 2 covers 13 chunks. Diagonal neighbours first
			/// appear at radius 2.
			/// </summary>
			public int SearchRadius { get; set; } = 1;

			[JsonPropertyName("SearchRadius_Description")]
			public string SearchRadiusDescription { get; } = $"Manhattan distance radius (in chunks) for searching neighboring terrain when calculating max height difference for braided streams." +
                                 $"<br>0 means only use the current chunk. 1 means include immediate neighbors. 2+ means a larger search area.";
		}

		public OxbowCutoffConfig OxbowCutoff { get; set; } = new OxbowCutoffConfig();

		[JsonPropertyName("OxbowCutoff_Description")]
		public string OxbowCutoffDescription { get; } = "Configuration for cutting off a braided stream as it intersects with itself via meandering, creating an oxbow lake.";

		public class OxbowCutoffConfig
		{
			/// <summary>
			/// A fraction of the local amplitude, not a block count: with an amplitude of 8 blocks,
			/// the default 1.75 puts the threshold at 14 blocks.
			/// </summary>
			public float ProximityThreshold { get; set; } = 1.75f;

			[JsonPropertyName("ProximityThreshold_Description")]
			public string ProximityThresholdDescription { get; } = $"Minimum distance between meander curves as fraction of the local meander's amplitude for braided streams.";

			/// <summary>
			/// With a local wavelength of 50 blocks, the default 0.2 only compares segment pairs at
			/// least 10 blocks apart along the path. Neighbouring segments, which sit close in
			/// space, are therefore not treated as a cutoff.
			/// </summary>
			public float MinWavelengthArcLengthFraction { get; set; } = 0.2f;

			[JsonPropertyName("MinWavelengthArcLengthFraction_Description")]
			public string MinWavelengthArcLengthFractionDescription { get; } = $"Minimum arc length gap between segments of the braided stream path, as a fraction of the local wavelength." +
                                 $"<br>Only segment pairs separated by at least this fraction of the wavelength are checked for oxbow cutoffs.";

			/// <summary>
			/// Counted per iteration, so across the default 12 meander iterations up to 1200
			/// attempts can run.
			/// </summary>
			public int MaxCutAttempts { get; set; } = 100;

			[JsonPropertyName("MaxCutAttempts_Description")]
			public string MaxCutAttemptsDescription { get; } = $"Maximum attempts to cut oxbows per iteration for braided streams.";
		}
	}
}
