using System;
using Vintagestory.API.Common;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.Terrain;

namespace Watersheds.Config
{
    /// <summary>
    /// Unified configuration access that provides a simple interface to all Watersheds settings.
    /// Settings are organized into logical groups for better maintainability.
    /// </summary>
    public class WatershedsConfigAccess
    {
        /// <summary>
        /// Volatile so that a thread reading the static accessors sees the instance only after the
        /// constructor has filled every section and the cache sizes. The constructor assigns this
        /// field as its last step.
        /// </summary>
        private static volatile WatershedsConfigAccess _instance;

        public static WatershedsConfigAccess Instance
        {
            get
            {
                // The field is read once into a local, so the null check and the return use the
                // same reference even if another thread swaps or clears the field in between.
                var local = _instance;
                // This throws rather than returning null, so a read before construction or after
                // the field is cleared fails here with a clear message instead of a
                // NullReferenceException deep in the generator. Every static accessor below goes
                // through this getter.
                if (local == null) throw new InvalidOperationException(
                    "Config was accessed before WatershedsConfigAccess was initialized or after it was disposed.");
                return local;
            }
            // The public setter lets outside code replace the instance or clear it with null.
            // After it is set to null, every static setting accessor throws until a new instance
            // is assigned.
            set => _instance = value;
        }
        /// <summary>
        /// Use this for checks that must not throw, such as during shutdown or before load. It
        /// returns null when no instance is published.
        /// </summary>
        public static WatershedsConfigAccess InstanceOrNull => _instance;

        /// <summary>
        /// This is the loaded configuration object. The section properties below point at its
        /// sub-objects rather than copying them, so a change to this object's sections shows
        /// through them.
        /// </summary>
        public WatershedsModConfig watershedsModConfig;

        /// <summary>
        /// Number of flow stages created before the per-chunk flow iterations.
        /// </summary>
        public const int PRE_FLOW_STAGES = 2;
        
        /// <summary>
        /// Loads the configuration and caches the section references. It derives the cache sizes
        /// and then publishes itself as the shared instance. The order matters: the cache
        /// calculation reads StreamGeneration and StreamMapping, so those two must be assigned
        /// before it runs.
        /// </summary>
        public WatershedsConfigAccess(ICoreAPI api)
        {
            // Every section read below comes from this call, so it must run first.
            watershedsModConfig = WatershedsModConfig.Load(api);
            
            // Cache config sections for fast access
            TerrainAnalysis = watershedsModConfig.TerrainAnalysis;
            // Each section is read once here. The static accessors then need one property hop
            // instead of walking through watershedsModConfig on every call.
            FlowSimulation = watershedsModConfig.FlowSimulation;
            StreamGeneration = watershedsModConfig.StreamGeneration;
            StreamPathing = watershedsModConfig.StreamPathing;
            // The property is named StreamMapping but holds the StreamShape section. All
            // STREAM_MAP and curve settings below read through this name.
            StreamMapping = watershedsModConfig.StreamShape;
            StreamNoise = watershedsModConfig.StreamNoise;
            Meandering = watershedsModConfig.Meandering;
            Braided = watershedsModConfig.Braided;
            StreamDimensions = watershedsModConfig.StreamDimensions;
            // StreambedFeatures holds the StreamBedBlockFeatures section. The coastal,
            // groundwater, fish and water-wheel settings all come from here.
            StreambedFeatures = watershedsModConfig.StreamBedBlockFeatures;
            StreamWater = watershedsModConfig.StreamWater;
            // StreambankVegetation holds the StreamBankDecoration section.
            StreambankVegetation = watershedsModConfig.StreamBankDecoration;
            StreambedDecoration = watershedsModConfig.StreambedDecoration;
            StreamSound = watershedsModConfig.StreamSound;
            RiversCompatibility = watershedsModConfig.RiversCompatibility;
            TerrainErosion = watershedsModConfig.TerrainErosion;
            ErodableLandforms = watershedsModConfig.ErodableLandforms;

            // ✨ Calculate cache sizes from stream length
            int maxStreamLength = StreamGeneration.MaxStreamLength;
            
            // The cache sizes are fixed once, from the stream length and map resolutions at load
            // time. Changing MaxStreamLength or the columns-per-pixel values later does not resize
            // the caches without building a new instance. STREAM_MAP_SIZE_MULTIPLIER is a static
            // that does not touch Instance, so it is safe to read here before _instance is set.
            CalculatedCacheSizes = CacheSizeCalculator.Calculate(
            maxStreamLength,
            STREAM_MAP_SIZE_MULTIPLIER,
            StreamMapping.SmallStreamMapBlockColumnsPerPixel,
            StreamMapping.LargeStreamMapBlockColumnsPerPixel,
            api.Logger);
            
            // Publishing last means no reader can see a half-filled instance through Instance.
            // Constructing a second instance replaces the first for every static accessor.
            _instance = this;
        }
        /// <summary>
        /// The setters are private, so these values are written only in the constructor. Each one
        /// stays fixed for the life of the instance.
        /// </summary>
        public CalculatedCacheSizes CalculatedCacheSizes { get; private set; }
        /// <summary>
        /// Each section property holds the reference taken in the constructor. The static accessors
        /// read through Instance on every call, so they always reflect the currently published
        /// instance.
        /// </summary>
        public TerrainAnalysisConfig TerrainAnalysis { get; private set; }
        public FlowSimulationConfig FlowSimulation { get; private set; }
        public StreamGenerationConfig StreamGeneration { get; private set; }
        public StreamPathingConfig StreamPathing { get; private set; }
        public StreamMapConfig StreamMapping { get; private set; }
        public StreamNoiseConfig StreamNoise { get; private set; }
        public MeanderingConfig Meandering { get; private set; }
        public BraidedConfig Braided { get; private set; }
        public StreamDimensionsConfig StreamDimensions { get; private set; }
        public ExtraFeaturesConfig StreambedFeatures { get; private set; }
        public StreamWaterConfig StreamWater { get; private set; }
        public StreamBankDecorationConfig StreambankVegetation { get; private set; }
        public StreamBedDecorationConfig StreambedDecoration { get; private set; }
        public StreamSoundConfig StreamSound { get; private set; }
        public RiversCompatibilityConfig RiversCompatibility { get; private set; }
        public TerrainErosionConfig TerrainErosion { get; private set; }
        public ErodableLandformsConfig ErodableLandforms { get; private set; }

        // TERRAIN ANALYSIS

        /// <summary>
        /// Number of terrain samples taken per 32x32 chunk for hierarchical data.
        /// Affects memory usage and data granularity for drain detection, rivers, and erosion systems to sample at.
        /// </summary>
        public static int TERRAIN_SAMPLES_PER_CHUNK => Instance.TerrainAnalysis.TerrainSamplesPerChunk;

        /// <summary>
        /// Roughness threshold for small chunks (less than 32 blocks). Default: 4.
        /// </summary>
        public static float SMALL_CHUNK_ROUGHNESS_THRESHOLD => Instance.TerrainAnalysis.SmallChunkRoughnessThreshold;

        /// <summary>
        /// Roughness threshold for large chunks (32+ blocks). Default: 9.
        /// </summary>
        public static float LARGE_CHUNK_ROUGHNESS_THRESHOLD => Instance.TerrainAnalysis.LargeChunkRoughnessThreshold;

        // FLOW SIMULATIONS

        //                 PRESSURE_TOWARDS_DRAIN                  //
        //                      Added (2025-09-07)                 //

        /// <summary>
        /// Radius in chunks for finding nearby drain chunks for pressure tracking.
        /// Chunks within this radius will contribute their drainward direction to the running average.
        /// </summary>
        public static int PRESSURE_TOWARDS_DRAIN_RADIUS_IN_CHUNKS => Instance.FlowSimulation.PressureTowardsDrainRadiusInChunks;

        /// <summary>
        /// Peak angle in radians for the around-drain amplification curve.
        /// This angle represents the peak of the sin² curve, creating a predictable bell-shaped amplification pattern.
        /// </summary>
        public static double PEAK_ANGLE_PRESSURE_TOWARDS_DRAIN => Instance.FlowSimulation.PeakAnglePressureTowardsDrain;

        /// <summary>
        /// Sensitivity threshold for detecting terrain features that should be preserved at drain points of streams.
        /// Controls the height difference detection for adding extra preserve points.
        /// </summary>
        public static int DRAIN_CHUNK_DETECTION_SENSITIVITY => Instance.FlowSimulation.DrainChunkDetectionSensitivity;

        /// <summary>
        /// Radius in chunks to scan for drain chunks within the region to determine chunk type.
        /// Smaller values are faster but less accurate.
        /// A minimum of 1 chunk is required for the detection to work properly.
        /// </summary>
        public static int DRAIN_AREA_RADIUS => Instance.FlowSimulation.DrainAreaRadius;

        /// <summary>
        /// Minimum number of drain chunks within the drain container that must exist for the container to be considered a stream-capable area.
        /// Lower values allow more streams but may include noise/misdetection.
        /// Higher values only allow areas with strong drainage patterns.
        /// </summary>
        public static int NUMBER_OF_DRAIN_CHUNKS_WITHIN_AREA_FOR_STREAM => Instance.FlowSimulation.NumberOfDrainChunksWithinDrainAreaForStream;

        /// <summary>
        /// Number of iterations per chunk when following water flow for stage-by-stage generation.
        /// Higher values allow for more precise flow following but increase memory usage and generation time.
        /// Recommended values: 3-10 iterations per chunk.
        /// </summary>
        public static int FLOW_STAGE_ITERATIONS_PER_CHUNK => Instance.FlowSimulation.FlowStageIterationsPerChunk;

        /// <summary>
        /// The minimum slope magnitude needed for stage -1's directional inflow calculation to be used for a given direction.
        /// Small changes are used to decide inflow based on local slopes, but negligible differences can cause issues
        /// </summary>
        public static float MINIMUM_SLOPE_MAGNITUDE_FOR_DIRECTIONAL_INFLOW => Instance.FlowSimulation.MinimumSlopeMagnitudeForDirectionalInflow;


        // STREAM GENERATION
        /// <summary>
        /// Maximum allowed stream length in iterations during stream generation.
        /// This prevents excessively long streams that could cause performance issues.
        /// </summary>
        public static int MAX_STREAM_LENGTH => Instance.StreamGeneration.MaxStreamLength;

        /// <summary>
        /// Minimum defined stream length at which small scale streams will be generated.
        /// </summary>
        public static int SMALL_SCALE_MIN_STREAM_LENGTH => Instance.StreamGeneration.MinStreamLength;

        /// <summary>
        /// Minimum defined stream length at which large scale streams will be generated.
        /// </summary>
        public static int LARGE_SCALE_MIN_STREAM_LENGTH => MAX_STREAM_LENGTH / 2;

        /// <summary>
        /// Anchor point for stream scaling calculations where the MAX_STREAM_LENGTH reaches 100% of MAX_STREAM_LENGTH_MULTIPLIER.
        /// Used for linear interpolation of width multipliers in stream generation.
        /// This defines the reference length where width scaling is at maximum.
        /// </summary>
        public static int STREAM_SCALING_ANCHOR_LENGTH => Instance.StreamGeneration.StreamScalingAnchorLength;

        /// <summary>
        /// Minimum stream length for tributaries to be generated. 
        /// Tributaries shorter than this will be filtered out during path generation.
        /// </summary>
        public static int MINIMUM_TRIBUTARY_LENGTH => Instance.StreamGeneration.Tributary.MinimumLength;


        /// <summary>
        /// Distance in blocks to move tributary merge points downstream (into mainstream flow direction) when using the method pathing model during stream curve generation.
        /// This creates more geologically realistic tributary connections where tributaries
        /// merge slightly downstream rather than exactly at the calculated intersection point.
        /// Only affects tributary streams that are not braided streams.
        ///  </summary>
        public static float TRIBUTARY_MERGE_DOWNSTREAM_OFFSET => Instance.StreamGeneration.Tributary.MergeDownstreamOffset;

        //               MAINSTREAM PROXIMITY CHECK                //
        //                      Added (2025-11-21)                 //

        /// <summary>
        /// Distance threshold (in chunks) from mainstream bezier curve points for tributary generation.
        /// When a tributary is about to pick a downstream chunk position that is too close to any mainstream bezier curve point, it will skip that point.
        /// Set to 0 to disable proximity checking entirely. Only affects tributary streams that are not braided streams.
        /// </summary>
        public static float TRIBUTARY_MAINSTREAM_PROXIMITY_THRESHOLD => Instance.StreamGeneration.Tributary.MainStreamProximityThreshold;

        /// <summary>
        /// Whether tributaries should lookahead when choosing the next point
        /// Disabling it may improve performance for very large scale streams
        /// Set to true to enable lookahead (currently recommended). Only affects tributary streams that are not braided streams.
        /// This can improve performance for very large scale streams
        /// </summary>
        public static bool ENABLE_LOOKAHEAD_FOR_TRIBUTARIES => Instance.StreamGeneration.Tributary.EnableLookahead;

        // STREAM PATHING
        /// <summary>
        /// How much our pathing penalizes previously used terrain.
        /// </summary>
        public static float PATHING_AWAY_FROM_DRAIN_SCALAR => Instance.StreamPathing.PathingAwayFromDrainScalar;

        /// <summary>
        /// The forward looking depth during pathing lookahead
        /// </summary>
        public static int PATHING_LOOKAHEAD_DEPTH => Instance.StreamPathing.PathingLookaheadDepth;

        /// <summary>
        /// The forward looking width during pathing lookahead
        /// </summary>
        public static int PATHING_LOOKAHEAD_BEAM_WIDTH => Instance.StreamPathing.PathingLookaheadBeamWidth;

        /// <summary>
        /// Number of chunks to examine when finding pairs of streams in the conflict chain algorithm.
        /// Higher values may find better conflict resolutions but take more time to calculate.
        /// As a ratio of the MAX_STREAM_LENGTH
        /// </summary>
        public static int STREAM_CONFLICT_CHAIN_DEPTH => Instance.StreamPathing.StreamConflictChainDepth;

        // STREAM NOISE

        /// <summary>
        /// How much terrain influence to use at the drain of the stream 
        /// as a percentage of MAX_STREAM_TERRAIN_INFLUENCE 
        /// </summary>
        public static int STREAM_TERRAIN_INFLUENCE_RADIUS => Instance.StreamGeneration.StreamTerrainInfluenceRadius;

        /// <summary>
        /// How much terrain influence to use at the midpoint along the stream 
        /// as a percentage of MAX_STREAM_TERRAIN_INFLUENCE 
        /// </summary>
        public static float STREAM_TERRAIN_INFLUENCE_AT_ANCHOR => Instance.StreamNoise.StreamTerrainInfluenceAtAnchor;

        /// <summary>
        /// How much terrain influence to use at the source of the stream 
        /// as a percentage of MAX_STREAM_TERRAIN_INFLUENCE 
        /// </summary>
        public static float STREAM_TERRAIN_INFLUENCE_AT_SOURCE => Instance.StreamNoise.StreamTerrainInfluenceAtSource;

        /// <summary>
        /// How much terrain influence to use at the valley of the stream 
        /// as a percentage of MAX_STREAM_TERRAIN_INFLUENCE 
        /// </summary>
        public static float STREAM_VALLEY_TERRAIN_INFLUENCE => Instance.StreamNoise.StreamTerrainInfluenceAtSource;

        /// <summary>
        /// The offset from the terrain at which terrain influence on the width fully fades away
        /// </summary>
        public static float STREAM_DRAIN_FADE_OFFSET => Instance.StreamMapping.DrainFade.DrainFadeOffset;
        
        /// <summary>
        /// Inverse fade rate for terrain influence fadeout (distance = delta / radius)
        /// </summary>
        public static float STREAM_DRAIN_FADE_RADIUS => Instance.StreamMapping.DrainFade.DrainFadeRadius;

        /// <summary>
        /// The downstream offset for rivers that connect to streams, to prevent our bodies of water from clashing too hard.
        /// </summary>
        public static float RIVER_CONNECTION_DOWNSTREAM_OFFSET => Instance.RiversCompatibility.RiverConnectionDownstreamOffset;

        /// <summary>
        /// The offset from the river's edge at which terrain influence on the width from rivers fully fades away
        /// </summary>
        public static float RIVER_DRAIN_FADE_OFFSET => Instance.RiversCompatibility.RiverDrainFadeOffset;
        
        /// <summary>
        /// Inverse fade rate for terrain influence fadeout towards a river
        /// </summary>
        public static float RIVER_DRAIN_FADE_RADIUS => Instance.RiversCompatibility.RiverDrainFadeRadius;

        /// <summary>
        /// Minimum river width required for a stream to drain into it vs create a new water body
        /// </summary>
        public static float MIN_RIVER_WIDTH_FOR_STREAM_DRAIN => Instance.RiversCompatibility.MinRiverWidthForStreamDrain;

        /// <summary>
        /// Whether to enable stream-based mound suppression. 
        /// This uses stream curve data to determine water levels and prevent mounds from forming in streams.
        /// Default: enabled.
        /// </summary>
        public static bool ENABLE_STREAM_MOUND_SUPPRESSION => Instance.StreamNoise.MoundSuppression.Enabled;

        /// <summary>
        /// Mound suppression strength toward minimum water level. 
        /// Higher values mean stronger suppression of mounds toward the water level.
        /// Only applies when ENABLE_STREAM_MOUND_SUPPRESSION is true.
        /// </summary>
        public static float STREAM_MOUND_SUPPRESSION_STRENGTH => Instance.StreamNoise.MoundSuppression.Strength;

        /// <summary>
        /// Whether to enable stream landform carving toward minimum water level.
        /// This carves terrain between the closest and farthest bank points toward the minimum water level.
        /// Creates natural valleys using sine curve interpolation. Default: disabled.
        /// </summary>
        public static bool ENABLE_STREAM_LANDFORM_CARVING => Instance.StreamNoise.LandformCarving.Enabled;

        /// <summary>
        /// Carving strength as percentage of stream depth at cutoff. 
        /// Higher values mean deeper carving toward the minimum water level.
        /// Only applies when ENABLE_STREAM_LANDFORM_CARVING is true. Default: 5%.
        /// </summary>
        public static float STREAM_LANDFORM_CARVING_STRENGTH => Instance.StreamNoise.LandformCarving.Strength;

        /// <summary>
        /// Power exponent for exponential carving, which sharpens the canyons once powered.
        /// </summary>
        public static float STREAM_LANDFORM_CARVING_POWER => Instance.StreamNoise.LandformCarving.Power;

        /// <summary>
        /// When true, uses sine-based exponential carving for smooth, natural sloping valleys.
        /// When false, uses linear carving for sharp cliffs with blocky transitions.
        /// </summary>
        public static bool USE_EXPONENTIAL_LANDFORM_CARVING => Instance.StreamNoise.LandformCarving.UseExponential;

        /// <summary>
        /// Whether to enable streambank height Perlin noise variation.
        /// This interpolates noise factor between Source and Mouth values based on stream position.
        /// Default: enabled. When disabled, falls back to width-based interpolation (0.8 to 0.12).
        /// </summary>
        public static bool ENABLE_STREAMBANK_HEIGHT_VARIATION => Instance.StreamNoise.StreambankHeightVariation.Enabled;

        /// <summary>
        /// Array of noise factors at Source (low values = valley/lush streambanks/smooth curves, high values = ridge/bald streambanks/rough curves).
        /// Each value represents the multiplier for terrain noise influence on the stream curve width.
        /// </summary>
        public static float[] STREAMBANK_HEIGHT_FACTORS_AT_SOURCE => Instance.StreamNoise.StreambankHeightVariation.FactorsAtSource;

        /// <summary>
        /// Array of noise factors at Mouth (low values = valley/lush streambanks/smooth curves, high values = ridge/bald streambanks/rough curves).
        /// Each value represents the multiplier for terrain noise influence on the stream curve width.
        /// </summary>
        public static float[] STREAMBANK_HEIGHT_FACTORS_AT_MOUTH => Instance.StreamNoise.StreambankHeightVariation.FactorsAtMouth;

        /// <summary>
        /// Maximum streambank height variation in blocks.
        /// </summary>
        public static float MAX_STREAMBANK_HEIGHT_VARIATION => Instance.StreamNoise.StreambankHeightVariation.MaxVariation;

        /// <summary>
        /// The power curve used for interpreting final stream widths relative to our anchor point.
        /// </summary>
        public static float STREAM_WIDTH_INTERPOLATION_POWER => Instance.StreamNoise.StreamWidthInterpolationPower;

        // ==========================================
        // CANYON WALL ROCKINESS SETTINGS
        // ==========================================
        // Adds extra rockiness to canyon walls (areas with low streambank height and high local terrain height difference)

        /// <summary>
        /// Whether canyon wall rockiness is enabled.
        /// When enabled, adds extra rockiness to tall canyon/cliff walls.
        /// Detection is based on streambank height (low at canyon bottom) + local height difference (high at wall).
        /// </summary>
        public static bool ENABLE_CANYON_WALL_ROCKINESS => Instance.StreamNoise.CanyonRockiness.Enabled;

        /// <summary>
        /// Canyon rockiness factors at source (low streambank height = canyon bottom).
        /// These values are added to streambank height factors at the same noise to create rockier canyons.
        /// Only applies when ENABLE_CANYON_WALL_ROCKINESS is true.
        /// </summary>
        public static float[] CANYON_ROCKINESS_FACTORS_AT_SOURCE => Instance.StreamNoise.CanyonRockiness.FactorsAtSource;

        /// <summary>
        /// Canyon rockiness factors at mouth (low streambank height = canyon bottom).
        /// These values are added to streambank height factors at the same noise to create rockier canyons.
        /// Only applies when ENABLE_CANYON_WALL_ROCKINESS is true.
        /// </summary>
        public static float[] CANYON_ROCKINESS_FACTORS_AT_MOUTH => Instance.StreamNoise.CanyonRockiness.FactorsAtMouth;

        /// <summary>
        /// Maximum canyon wall rockiness multiplier.
        /// Limits the maximum rockiness added to canyon walls to prevent extreme jaggedness.
        /// </summary>
        public static float MAX_CANYON_WALL_ROCKINESS => Instance.StreamNoise.CanyonRockiness.MaxRockiness;

        // ==========================================
        // STREAMBED HEIGHT SMOOTHING SETTINGS
        // ==========================================
        /// <summary>
        /// Whether to enable forward-looking height smoothing for streambeds.
        /// When enabled, rapids gradually increase the streambed height over a configurable distance.
        /// </summary>
        public static bool ENABLE_STREAMBED_HEIGHT_SMOOTHING => Instance.StreamNoise.StreambedSmoothing.Enabled;

        /// <summary>
        /// Distance in updates to look ahead for small upcoming rapids during a waterfall
        /// </summary>
        public static int STREAMBED_SMOOTHING_LOOKAHEAD_DISTANCE => Instance.StreamNoise.StreambedSmoothing.LookaheadDistance;

        /// <summary>
        /// Depth multiplier applied to slope to influence riverbed depth.
        /// This amount is also added to the history bonus that our stream gets.
        /// </summary>
        public static float STREAMBED_DEPTH_MULTIPLIER => Instance.StreamNoise.StreambedSmoothing.SlopeDepthScaling;

        /// <summary>
        /// Distance between bezier curve points for stream generation.
        /// Lower values create more detailed curves but use more memory.
        /// Default value is 5. Minimum is recommended to be 3.
        /// </summary>
        public static float CURVE_POINT_SPACING => Instance.StreamMapping.CurvePointSpacing;

        /// <summary>
        /// Gets the current stream shape noise parameters.
        /// These parameters control noise-based meandering in streams.
        /// </summary>
        public static StreamShapeNoise STREAM_SHAPE_NOISE => new StreamShapeNoise
        {
            scale = Instance.StreamMapping.StreamShapeNoise.NoiseScale,
            octaves = Instance.StreamMapping.StreamShapeNoise.NoiseOctaves,
            persistence = Instance.StreamMapping.StreamShapeNoise.NoisePersistence,
            lacunarity = Instance.StreamMapping.StreamShapeNoise.NoiseLacunarity,
            displacement = Instance.StreamMapping.StreamShapeNoise.NoiseDisplacement
        };

        /// <summary>
        /// Maximum height range that results in full noise displacement with our height range scalar power of 1.
        /// Below this threshold, noise is disabled entirely.
        /// </summary>
        public static float MAX_HEIGHT_RANGE_FOR_NOISE_FADEOUT => Instance.StreamMapping.MaxHeightRangeForNoiseFadeOut;

        /// <summary>
        /// Height range displacement scalar controls the degree noise displacement applied.
        /// Higher values reduce noise displacement in low height range areas.
        /// </summary>
        public static float HEIGHT_RANGE_SCALAR_POWER => Instance.StreamMapping.StreamShapeNoise.HeightRangeScalarPower;

        /// <summary>
        /// Stream length scalar controls how much stream length affects noise displacement.
        /// Higher values increase the degree of displacement applied to longer streams.
        /// </summary>
        public static float STREAM_LENGTH_SCALAR_POWER => Instance.StreamMapping.StreamShapeNoise.StreamLengthScalarPower;

        /// <summary>
        /// Length of the original bezier curve that will be preserved at tributary/main stream connection points.
        /// This prevents noise displacement near connection points for smoother transitions.
        /// </summary>
        public static int CONNECTION_POINT_NOISE_FADE_DISTANCE => Instance.StreamMapping.ConnectionPointNoiseFadeDistanceInBezierPoints;


        // ✨ CACHE SIZE MULTIPLIERS FOR WORLD GENERATION SPEED

        /// <summary>
        /// Number of block columns represented by each pixel in the small stream map (smaller streams).
        /// Lower values = more granular resolution but more memory usage.
        /// Higher values = faster generation but less precise stream mapping.
        /// </summary>
        public static int SMALL_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL => Instance.StreamMapping.SmallStreamMapBlockColumnsPerPixel;
        
        /// <summary>
        /// Number of block columns represented by each pixel in the large stream map (larger streams).
        /// Lower values = more granular resolution but more memory usage.
        /// Higher values = faster generation but less precise stream mapping.
        /// </summary>
        public static int LARGE_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL => Instance.StreamMapping.LargeStreamMapBlockColumnsPerPixel;

        // ==========================================
        // STREAM MEANDERING BEND POOL SETTINGS
        // ==========================================

        /// <summary>
        /// Whether to enable bend pool effects for stream meandering.
        /// Hard-leaning bends of streams will create pools, ignoring the usual stream gradient, 
        /// causing variable streamflow velocity.
        /// </summary>
        public static bool BEND_POOL_ENABLED => Instance.StreamGeneration.BendPool.Enabled;

        /// <summary>
        /// Maximum height boost for water in bend pools (in blocks).
        /// This controls how much water pools in the outer bend of meandering streams.
        /// </summary>
        public static float BEND_POOL_MAX_DEPTH_BOOST => Instance.StreamGeneration.BendPool.MaxDepthBoost;

        /// <summary>
        /// Minimum meander curvature required to create bend pools.
        /// Lower values make pools form in even mildly curved sections.
        /// </summary>
        public static float BEND_POOL_CURVATURE_THRESHOLD => Instance.StreamGeneration.BendPool.CurvatureThreshold;

        /// <summary>
        /// Window radius for averaging meander curvature (~380 block span total).
        /// Larger values create smoother, more gradual bend pool transitions.
        /// </summary>
        public static int BEND_POOL_SMOOTHING_WINDOW => Instance.StreamGeneration.BendPool.SmoothingWindow;

        /// <summary>
        /// Distance to look around for finding base heights for tributaries to create a "prefixed soft slope" 
        /// </summary>
        public static int BEND_POOL_LOOK_AROUND_DISTANCE => Instance.StreamGeneration.BendPool.LookAroundDistance;

        /// <summary>
        /// Returns the deterministic result for whether meandering is enabled for a drain point
        /// </summary>
        public static int MEANDERING_ENABLED_CHANCE => Instance.Meandering.EnabledChance;

        /// <summary>
        /// Returns the deterministic result for whether a braided stream is enabled for a drain point
        /// </summary>
        public static int BRAIDED_STREAM_ENABLED_CHANCE => Instance.Braided.EnabledChance;

        /// <summary>
        /// Determines whether meandering is enabled for a drain point using deterministic pseudo-random generation.
        /// </summary>
        public static bool IsMeanderingEnabled(int drainX, int drainZ)
        {
            // The chance is read as a percentage. Values of 100 or more always enable meandering,
            // and values of 0 or less always disable it, so no hash is computed in those cases.
            int chance = MEANDERING_ENABLED_CHANCE;
            
            // Handle special cases: 100% = always enabled, 0% = always disabled
            if (chance >= 100) return true;
            // After this check the chance is known to lie between 1 and 99, so the comparison
            // below gives a real spread.
            if (chance <= 0) return false;
            
            // Generate deterministic pseudo-random value from drain coordinates
            // Using a prime multiplier to distribute values more evenly
            int seed = Math.Abs((drainX * 31 + drainZ) % 100);
            
            // The seed ranges from 0 to 99. In C#, % keeps the sign of the dividend, so negative
            // coordinates give values from -99 to 0, and Math.Abs folds them back. For example,
            // drainX = 10 and drainZ = 3 give 313 % 100 = 13. With a chance of 20 this returns
            // true. For drainX = -10 and drainZ = 3 the sum is -307, which gives -7 and then 7.
            // Because the result is computed from the coordinates alone, the same drain always
            // gets the same answer across runs. The product can wrap on very large coordinates,
            // but the % 100 result still stays in range.
            return seed < chance;
        }

        /// <summary>
        /// Determines whether braided stream is enabled for a drain point using deterministic pseudo-random generation.
        /// </summary>
        public static bool IsBraidedStreamEnabled(int drainX, int drainZ)
        {
            // The same percentage rules apply as for meandering. A value of 100 or more always
            // enables braiding, and a value of 0 or less always disables it.
            int chance = BRAIDED_STREAM_ENABLED_CHANCE;
            
            // Handle special cases: 100% = always enabled, 0% = always disabled
            if (chance >= 100) return true;
            // After this check the chance lies between 1 and 99.
            if (chance <= 0) return false;
            
            // Generate deterministic pseudo-random value from drain coordinates
            // Using different prime multiplier than meandering to avoid correlation
            int seed = Math.Abs((drainX * 37 + drainZ) % 100);
            
            // This uses a multiplier of 37 instead of 31, so the braided decision for a drain
            // differs from its meander decision. For example, drainX = 10 and drainZ = 3 give 373
            // % 100 = 73. That is false for a chance of 20, while the meander test above gave
            // true.
            return seed < chance;
        }

        /// <summary>
        /// Determines whether meander direction should be initially flipped using deterministic pseudo-random generation.
        /// </summary>
        public static bool IsMeanderDirectionFlipped(int drainX, int drainZ)
        {
            // Generate deterministic pseudo-random value from drain coordinates
            // 50% chance of flipping direction
            int seed = Math.Abs((drainX * 41 + drainZ) % 2);
            
            // The value x % 2 is -1, 0 or 1, and Math.Abs maps -1 to 1, so odd sums flip and even
            // sums do not. For example, drainX = 1 and drainZ = 0 give 41, which is odd and flips.
            // drainX = 1 and drainZ = 1 give 42, which is even and does not flip.
            return seed == 1;
        }

        /// <summary>
        /// Helper method to calculate wavelength multiplier from constant belt width to stream width ratio.
        /// Uses the formula: bugLength = (sinuosity - 1.07) / 0.48 for sinuosity values up to 1.55.
        /// Formula: WLmult = TargetRatio * π / bugLength.
        /// </summary>
        private static float CalculateWavelengthMultiplierFromRatio(float sinuosity, float targetRatio)
        {
            // Calculate meander arc length for given sinuosity using polynomial fit
            float bugLength = (sinuosity - 1.07f) / 0.48f;
            
            // Prevent division by zero for sinuosity=1.07 (straight line, bugLength≈0)
            if (bugLength <= 0.001f) return 20.0f; // Return high wavelength multiplier for straight lines
            
            // Calculate wavelength multiplier needed to maintain target ratio
            // Formula: WLmult = targetRatio * π / bugLength
            return targetRatio * (float)Math.PI / bugLength;
        }

        // ==========================================
        // MEANDERING SETTINGS
        // ==========================================
        /// <summary>
        /// Sinuosity multiplier at Stream Source.
        /// </summary>
        public static float MEANDERING_SINUOSITY_AT_SOURCE => Instance.Meandering.SinuosityAtSource;

        /// <summary>
        /// Sinuosity multiplier at Stream Midpoint.
        /// </summary>
        public static float MEANDERING_SINUOSITY_AT_ANCHOR => Instance.Meandering.SinuosityAtAnchor;

        /// <summary>
        /// Power function for smooth sinuosity interpolation between source and anchor points.
        /// </summary>
        public static float MEANDERING_SINUOSITY_SCALING_POWER => Instance.Meandering.SinuosityScalingPower;

        /// <summary>
        /// Enable constant belt width to stream width ratio for wavelength calculation.
        /// When enabled, maintains a consistent ratio between meander belt width and stream width
        /// regardless of channel width changes or sinuosity values. This provides more natural
        /// meander patterns that adapt to local stream conditions.
        /// </summary>
        public static bool MEANDERING_USE_CONSTANT_BELT_WIDTH_RATIO => Instance.Meandering.UseConstantBeltWidthRatio;

        /// <summary>
        /// Target ratio of meander belt width to stream width for constant ratio mode.
        /// Example: 3.0 means belt width will be 3 times the local stream width.
        /// Only applies when MEANDERING_USE_CONSTANT_BELT_WIDTH_RATIO is true.
        /// </summary>
        public static float MEANDERING_BELT_WIDTH_TO_STREAM_WIDTH_RATIO => Instance.Meandering.BeltWidthToStreamWidthRatio;

        /// <summary>
        /// Wavelength multiplier at Stream Source.
        /// When constant ratio mode is enabled, this value is automatically calculated based on sinuosity values.
        /// Only used when MEANDERING_USE_CONSTANT_BELT_WIDTH_RATIO is false.
        /// </summary>
        public static float MEANDERING_WAVELENGTH_MULTIPLIER_AT_SOURCE => 
            MEANDERING_USE_CONSTANT_BELT_WIDTH_RATIO 
                ? CalculateWavelengthMultiplierFromRatio(MEANDERING_SINUOSITY_AT_SOURCE, MEANDERING_BELT_WIDTH_TO_STREAM_WIDTH_RATIO)
                : Instance.Meandering.WavelengthMultiplierAtSource;

        /// <summary>
        /// Wavelength multiplier at Stream Midpoint.
        /// When constant ratio mode is enabled, this value is automatically calculated based on sinuosity values.
        /// Only used when MEANDERING_USE_CONSTANT_BELT_WIDTH_RATIO is false.
        /// </summary>
        public static float MEANDERING_WAVELENGTH_MULTIPLIER_AT_ANCHOR => 
            MEANDERING_USE_CONSTANT_BELT_WIDTH_RATIO 
                ? CalculateWavelengthMultiplierFromRatio(MEANDERING_SINUOSITY_AT_ANCHOR, MEANDERING_BELT_WIDTH_TO_STREAM_WIDTH_RATIO)
                : Instance.Meandering.WavelengthMultiplierAtAnchor;

        /// <summary>
        /// Power function for smooth wavelength transition between source and anchor points.
        /// </summary>
        public static float MEANDERING_WAVELENGTH_SCALING_POWER => Instance.Meandering.WavelengthScalingPower;

        /// <summary>
        /// Number of meandering iterations applied to stream curves.
        /// </summary>
        public static int MEANDERING_ITERATIONS => Instance.Meandering.MeanderIterations;

        /// <summary>
        /// Distance from mouth at anchor where meandering begins to fade in over the source, as a percentage of stream length.
        /// </summary>
        public static float MEANDERING_MOUTH_FADE_DISTANCE_AT_ANCHOR => Instance.Meandering.MeanderFading.MouthDistanceAtAnchor;

        /// <summary>
        /// Exponent for mouth fade interpolation curve. Linear: 1.0, Quadrupled: 4.0.
        /// </summary>
        public static float MEANDERING_MOUTH_FADE_EXPONENT => Instance.Meandering.MeanderFading.MouthExponent;

        /// <summary>
        /// Distance from source at anchor where meandering starts to fade out toward the mouth, as a percentage of stream length.
        /// </summary>
        public static float MEANDERING_SOURCE_FADE_DISTANCE_AT_ANCHOR => Instance.Meandering.MeanderFading.SourceDistanceAtAnchor;

        /// <summary>
        /// Exponent for source fade interpolation curve. Linear: 1.0, Quadrupled: 4.0.
        /// </summary>
        public static float MEANDERING_SOURCE_FADE_EXPONENT => Instance.Meandering.MeanderFading.SourceExponent;

        /// <summary>
        /// Distance between meander x-values at which oxbow cutoffs can occur.
        /// </summary>
        public static float MEANDERING_OXBOW_PROXIMITY_THRESHOLD => Instance.Meandering.OxbowCutoff.ProximityThreshold;

        /// <summary>
        /// Half the compass averaging smoothing window (in arc length).
        /// </summary>
        public static int MEANDERING_SMOOTHING_WINDOW_RADIUS => Instance.Meandering.CurvePointSmoothing.WindowRadius;

        /// <summary>
        /// How much of the smoothed compass to blend (0.0-1.0).
        /// </summary>
        public static float MEANDERING_SMOOTHING_STRENGTH => Instance.Meandering.CurvePointSmoothing.Strength;

        /// <summary>
        /// Maximum loop intensity to get max steep straightening.
        /// Formula: ExcessLoopIntensity = LoopIntensity - this. ExcessLoopIntensity is clamped to this, then divided by it.
        /// -1 loop intensity, this value of 2: ExcessLoopIntensity = -1 - 2, then clamped at lower end to 0 (original loop intensity is below max, straighten at max).
        /// 3 loop intensity, this value of 2: ExcessLoopIntensity = 3 - 2, clamped at 2, divided by 2 = 100%.
        /// 2 loop intensity, this value of 2: ExcessLoopIntensity = 2 - 2, clamped at 2, divided by 2 = 100%.
        /// 1 loop intensity, this value of 2: ExcessLoopIntensity = 1 - 2, then clamped at lower end to 0 (original loop intensity is below max, straighten at max).
        /// Makes the lower end of loops less effected.
        /// </summary>
        public static float MEANDERING_STEEP_TERRAIN_BLEND_STRENGTH => Instance.Meandering.SteepTerrainStraightening.BlendStrength;

        /// <summary>
        /// Terrain height before stream straightening blend begins, Looped removing entirely, applied according to the power.
        /// This controls how meandering affects terrain-following behavior, with 1=low spacing strong effect, 0=high spacing no effect.
        /// </summary>
        public static float MEANDERING_STEEP_TERRAIN_HEIGHT_THRESHOLD => Instance.Meandering.SteepTerrainStraightening.HeightThreshold;

        /// <summary>
        /// Power divisor for exponential smoothing: 5.0 for very steep streams, 1.0 for moderate meandering, 0.1 for nearly straight.
        /// </summary>
        public static float MEANDERING_STEEP_TERRAIN_BLEND_POWER => Instance.Meandering.SteepTerrainStraightening.BlendPower;

        /// <summary>
        /// Number of chunks to search around stream points for height detection. 
        /// Larger values detect peaks further away but are slower to process.
        /// </summary>
        public static int MEANDERING_STEEP_TERRAIN_SEARCH_RADIUS => Instance.Meandering.SteepTerrainStraightening.SearchRadius;

        /// <summary>
        /// Multiplier for how much curvature can displace a stream's new points 
        /// </summary>
        public static float MEANDERING_CURVATURE_DISPLACEMENT_MULTIPLIER => Instance.Meandering.CurvatureDisplacementMultipiler;

        /// <summary>
        /// Minimum length of meander our algorithm must detect a wavelength of to begin oscillating to find X intersections
        /// Expressed as a fraction of our stream's length
        /// .5 means the meander wavelength will be half our stream length or more (e.g. stream length of 100, wavelength must be 50 blocks or more, the entire stream)
        /// </summary>
        public static float MEANDERING_MIN_WAVELENGTH_ARC_LENGTH_FRACTION_FOR_OXBOW_CUTOFF => Instance.Meandering.OxbowCutoff.MinWavelengthArcLengthFraction;

        /// <summary>
        /// Maximum amount of times our algorithm will attempt to make centripetal cuts whilst meandering
        /// Each “cutoff” is a geometric simplification: when two parts of your meander come close in XZ space,
        /// CutoffOxbows(…) splices the arc between those indices so that the new polyline “cuts the corner.”
        /// </summary>
        public static int MEANDERING_MAX_OXBOW_CUT_ATTEMPTS => Instance.Meandering.OxbowCutoff.MaxCutAttempts;

        // ==========================================
        // BRAIDED STREAM SETTINGS
        // ==========================================

        /// <summary>
        /// Minimum small scale stream length in blocks required to generate braided streams.
        /// </summary>
        public static int BRAIDED_STREAM_MIN_SMALL_SCALE_STREAM_LENGTH => Instance.Braided.MinSmallScaleStreamLength;

        /// <summary>
        /// Minimum large scale stream length in blocks required to generate braided streams.
        /// </summary>
        public static int BRAIDED_STREAM_MIN_LARGE_SCALE_STREAM_LENGTH => Instance.Braided.MinLargeScaleStreamLength;

        /// <summary>
        /// Number of historical stream iterations for historical capture.
        /// </summary>
        public static int BRAIDED_STREAM_HISTORICAL_ITERATIONS => Instance.Braided.HistoricalIterations;

        /// <summary>
        /// Minimum opacity of historical streams in width multipler applied to bottom or top historical stream.
        /// </summary>
        public static float BRAIDED_STREAM_MIN_OPACITY => Instance.Braided.MinOpacity;

        /// <summary>
        /// Maximum opacity of historical streams in width multipler applied to bottom or top historical stream.
        /// </summary>
        public static float BRAIDED_STREAM_MAX_OPACITY => Instance.Braided.MaxOpacity;

        /// <summary>
        /// Gap in curve points between historical stream iterations.
        /// </summary>
        public static int BRAIDED_STREAM_CAPTURE_GAP => Instance.Braided.CaptureGap;

        /// <summary>
        /// Number of meandering iterations applied to braided stream curves.
        /// </summary>
        public static int BRAIDED_MEANDERING_ITERATIONS => Instance.Braided.MeanderIterations;

        /// <summary>
        /// Sinuosity multiplier at Stream Source.
        /// </summary>
        public static float BRAIDED_SINUOSITY_AT_SOURCE => Instance.Braided.SinuosityAtSource;

        /// <summary>
        /// Sinuosity multiplier at Stream Midpoint.
        /// </summary>
        public static float BRAIDED_SINUOSITY_AT_ANCHOR => Instance.Braided.SinuosityAtAnchor;

        /// <summary>
        /// Power function for smooth sinuosity interpolation between source and anchor points.
        /// </summary>
        public static float BRAIDED_SINUOSITY_SCALING_POWER => Instance.Braided.SinuosityScalingPower;

        /// <summary>
        /// Enable constant belt width to stream width ratio for wavelength calculation.
        /// When enabled, maintains consistent meander patterns across different stream widths.
        /// </summary>
        public static bool BRAIDED_USE_CONSTANT_BELT_WIDTH_RATIO => Instance.Braided.UseConstantBeltWidthRatio;

        /// <summary>
        /// Target ratio of meander belt width to stream width for constant ratio mode.
        /// Example: 3.0 means belt width will be 3 times the local stream width.
        /// Only applies when BRAIDED_USE_CONSTANT_BELT_WIDTH_RATIO is true.
        /// </summary>
        public static float BRAIDED_BELT_WIDTH_TO_STREAM_WIDTH_RATIO => Instance.Braided.BeltWidthToStreamWidthRatio;

        /// <summary>
        /// Wavelength multiplier at Stream Source.
        /// When constant ratio mode is enabled, this value is automatically calculated based on sinuosity values.
        /// Only used when BRAIDED_USE_CONSTANT_BELT_WIDTH_RATIO is false.
        /// </summary>
        public static float BRAIDED_WAVELENGTH_MULTIPLIER_AT_SOURCE => 
            BRAIDED_USE_CONSTANT_BELT_WIDTH_RATIO 
                ? CalculateWavelengthMultiplierFromRatio(BRAIDED_SINUOSITY_AT_SOURCE, BRAIDED_BELT_WIDTH_TO_STREAM_WIDTH_RATIO)
                : Instance.Braided.WavelengthMultiplierAtSource;

        /// <summary>
        /// Wavelength multiplier at Stream Midpoint.
        /// When constant ratio mode is enabled, this value is automatically calculated based on sinuosity values.
        /// Only used when BRAIDED_USE_CONSTANT_BELT_WIDTH_RATIO is false.
        /// </summary>
        public static float BRAIDED_WAVELENGTH_MULTIPLIER_AT_ANCHOR => 
            BRAIDED_USE_CONSTANT_BELT_WIDTH_RATIO 
                ? CalculateWavelengthMultiplierFromRatio(BRAIDED_SINUOSITY_AT_ANCHOR, BRAIDED_BELT_WIDTH_TO_STREAM_WIDTH_RATIO)
                : Instance.Braided.WavelengthMultiplierAtAnchor;

        /// <summary>
        /// Power function for smooth wavelength transition between source and anchor points.
        /// </summary>
        public static float BRAIDED_WAVELENGTH_SCALING_POWER => Instance.Braided.WavelengthScalingPower;

        /// <summary>
        /// Multiplier for how much curvature can displace a stream's new points 
        /// </summary>
        public static float BRAIDED_CURVATURE_DISPLACEMENT_MULTIPLIER => Instance.Braided.CurvatureDisplacementMultipiler;

        /// <summary>
        /// Distance from mouth at anchor where meandering begins to fade in over the source, as a percentage of stream length.
        /// </summary>
        public static float BRAIDED_MOUTH_FADE_DISTANCE_AT_ANCHOR => Instance.Braided.MeanderFading.MouthDistanceAtAnchor;

        /// <summary>
        /// Exponent for mouth fade interpolation curve. Linear: 1.0, Quadrupled: 4.0.
        /// </summary>
        public static float BRAIDED_MOUTH_FADE_EXPONENT => Instance.Braided.MeanderFading.MouthExponent;

        /// <summary>
        /// Distance from source at anchor where meandering starts to fade out toward the mouth, as a percentage of stream length.
        /// </summary>
        public static float BRAIDED_SOURCE_FADE_DISTANCE_AT_ANCHOR => Instance.Braided.MeanderFading.SourceDistanceAtAnchor;

        /// <summary>
        /// Exponent for source fade interpolation curve. Linear: 1.0, Quadrupled: 4.0.
        /// </summary>
        public static float BRAIDED_SOURCE_FADE_EXPONENT => Instance.Braided.MeanderFading.SourceExponent;

        /// <summary>
        /// Half the compass averaging smoothing window (in Bezier points).
        /// </summary>
        public static int BRAIDED_SMOOTHING_WINDOW_RADIUS => Instance.Braided.CurvePointSmoothing.WindowRadius;

        /// <summary>
        /// How much of the smoothed compass to blend (0.0-1.0).
        /// </summary>
        public static float BRAIDED_SMOOTHING_STRENGTH => Instance.Braided.CurvePointSmoothing.Strength;

        /// <summary>
        /// Minimum curvature threshold for steep terrain straightening.
        /// </summary>
        public static float BRAIDED_STEEP_TERRAIN_BLEND_STRENGTH => Instance.Braided.SteepTerrainStraightening.BlendStrength;

        /// <summary>
        /// Terrain height before straightening blend begins.
        /// </summary>
        public static float BRAIDED_STEEP_TERRAIN_HEIGHT_THRESHOLD => Instance.Braided.SteepTerrainStraightening.HeightThreshold;

        /// <summary>
        /// Power divisor for exponential smoothing: 5.0 for very steep streams, 1.0 for moderate meandering, 0.1 for nearly straight.
        /// </summary>
        public static float BRAIDED_STEEP_TERRAIN_BLEND_POWER => Instance.Braided.SteepTerrainStraightening.BlendPower;

        /// <summary>
        /// Search radius for steep terrain detection.
        /// </summary>
        public static int BRAIDED_STEEP_TERRAIN_SEARCH_RADIUS => Instance.Braided.SteepTerrainStraightening.SearchRadius;

        /// <summary>
        /// Distance between x values for effects of oxbow lakes on the main stream.
        /// </summary>
        public static float BRAIDED_OXBOW_PROXIMITY_THRESHOLD => Instance.Braided.OxbowCutoff.ProximityThreshold;

        /// <summary>
        /// Minimum length of meander our algorithm must detect a wavelength of to begin oscillating to find X intersections.
        /// </summary>
        public static float BRAIDED_MIN_WAVELENGTH_ARC_LENGTH_FRACTION_FOR_OXBOW_CUTOFF => Instance.Braided.OxbowCutoff.MinWavelengthArcLengthFraction;

        /// <summary>
        /// Maximum amount of times our algorithm will attempt to make centripetal cuts whilst meandering.
        /// </summary>
        public static int BRAIDED_MAX_OXBOW_CUT_ATTEMPTS => Instance.Braided.OxbowCutoff.MaxCutAttempts;


        // ==========================================
        // CACHE SIZE MULTIPLIERS FOR WORLD GENERATION SPEED
        // ==========================================
        //
        // These settings control memory cache sizes during world generation.
        // ⚠️  ONLY EDIT THESE TO FIX WORLD GENERATION SPEED ISSUES!
        //
        // SYMPTOMS INDICATING CACHE TOO SMALL:
        // - World generation takes longer than usual on standard CPU and memory setup
        // - Watersheds mod seems to be using more RAM than usual
        // - Seed at coordinate spawns in memory, but then disappears after a few seconds
        //
        // SYMPTOMS INDICATING MULTIPLIER TOO LARGE:
        // - Memory usage: Should stay under 5GB peak with defaults (0.03-0.04 MAX_STREAM_LENGTH_MULTIPLIER)
        // - Crashes pertaining to out of memory
        //
        // ==========================================

        /// <summary>
        /// Maximum number of chunks to cache in memory during world generation.
        /// Larger values speed up generation but use more RAM.
        /// Typical range: 1024-4096 chunks.
        /// </summary>
        public static int CHUNK_MEMORY_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.ChunkMemoryCacheLimit;

        /// <summary>
        /// Maximum number of chunk type determinations to cache.
        /// Should be larger than chunk memory cache since it stores lightweight data.
        /// Typical range: 2048-8192 chunks.
        /// </summary>
        public static int CHUNK_TYPE_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.ChunkTypeCacheLimit;

        /// <summary>
        /// Maximum number of chunk neighbor relationships to cache.
        /// Stores sorted neighbor lists for each chunk to optimize ResolveStreamConflicts.
        /// Typical range: 1024-4096 chunks.
        /// </summary>
        public static int CHUNK_NEIGHBOUR_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.ChunkNeighbourCacheLimit;

        /// <summary>
        /// Maximum number of drain areas to cache.
        /// Drain areas are relatively small objects.
        /// Typical range: 512-2048 drain areas.
        /// </summary>
        public static int DRAIN_AREA_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.DrainAreaCacheLimit;

        /// <summary>
        /// Maximum number of small stream map entries to cache.
        /// These are modest size objects containing stream mapping data for specific regions.
        /// Access pattern: Used by stream system server for stream mapping and zipping back to client.
        /// Typical range: ~1 entry per ~150,000,000 blocks².
        /// </summary>
        public static int SMALL_STREAM_MAP_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.SmallStreamMapCacheLimit;

        /// <summary>
        /// Maximum number of large stream map entries to cache.
        /// These are modest size objects containing stream mapping data for specific regions.
        /// Access pattern: Used by stream system server for stream mapping and zipping back to client.
        /// Typical range: 128-400 entries.
        /// </summary>
        public static int LARGE_STREAM_MAP_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.LargeStreamMapCacheLimit;

        /// <summary>
        /// Maximum number of stream map sample entries to cache.
        /// These are small objects containing individual coordinate stream data.
        /// Access pattern: Heavily used by pathing and erosion systems for millions of coordinate lookups.
        /// Typical range: ~12,800 entries per region.
        /// </summary>
        public static int STREAM_MAP_SAMPLE_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.StreamMapSampleCacheLimit;

        /// <summary>
        /// Maximum number of stream map bank points cache entries to cache.
        /// These are small objects containing individual coordinate stream bank data.
        /// Access pattern: Heavily used by pathing and erosion systems for millions of coordinate lookups.
        /// Typical range: ~12,800 entries per region.
        /// </summary>
        public static int STREAM_MAP_BANK_POINTS_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.StreamMapBankPointsCacheLimit;

        /// <summary>
        /// Maximum number of master cache entries to cache.
        /// This is a single large allocation containing all pre-computed analysis data for a region.
        /// Access pattern: Primary cache for stream system server - bulk of RAM usage during world generation.
        /// Should be small size since it's one massive allocation per region vs thousands of tiny samples.
        /// </summary>
        public static int REGION_MAP_MASTER_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.RegionMapMasterCacheLimit;


        /// <summary>
        /// Maximum number of processed tributaries cache entries to cache.
        /// These are small objects containing information for stream tributaries
        /// Access pattern: Used by stream system server to prepare tributary streams.
        /// Typical range: ~312 entries per region.
        /// </summary>
        public static int PROCESSED_TRIBUTARIES_CACHE_SIZE_LIMIT => Instance.CalculatedCacheSizes.ProcessedTributariesCacheLimit;

        // ==========================================
        // STREAM DIMENSION SETTINGS
        // ==========================================

        /// <summary>
        /// Width of the streambed at the anchor point (middle of main stream) as the main stream reaches MAX_STREAM_LENGTH length.
        /// This is the stream bed where water flows.
        /// </summary>
        public static float MAIN_STREAM_BED_WIDTH_AT_ANCHOR => Instance.StreamDimensions.StreamBedWidthAtAnchor;

        /// <summary>
        /// Width of the streambank at the anchor point (middle of main stream) as the main stream reaches MAX_STREAM_LENGTH length.
        /// Should be wider than or equal to the streambed width. This determines the actual stream width seen in game.
        /// </summary>
        public static float MAIN_STREAM_BANK_WIDTH_AT_ANCHOR => Instance.StreamDimensions.StreamBankWidthAtAnchor;

        /// <summary>
        /// Width of the stream valley at the anchor point (middle of main stream) as the main stream reaches MAX_STREAM_LENGTH length.
        /// This determines how wide the surrounding terrain is affected. Should be wider than streambank width or equal to it.
        /// </summary>
        public static float MAIN_STREAM_VALLEY_WIDTH_AT_ANCHOR => Instance.StreamDimensions.StreamValleyWidthAtAnchor;

        /// <summary>
        /// Minimum allowed streambed width - lower limit to prevent generation of too narrow streams.
        /// </summary>
        public static float MAIN_STREAM_MINIMUM_BED_WIDTH => Instance.StreamDimensions.MinimumBedWidth;

        /// <summary>
        /// Minimum allowed streambank width - lower limit for actual visible stream width.
        /// </summary>
        public static float MAIN_STREAM_MINIMUM_BANK_WIDTH => Instance.StreamDimensions.MinimumBankWidth;

        /// <summary>
        /// Width of the streambed at the anchor point (middle of main stream) as the tributary stream reaches MAX_STREAM_LENGTH length.
        /// This is the stream bed where water flows.
        /// </summary>
        public static float TRIBUTARY_STREAM_BED_WIDTH_AT_ANCHOR => Instance.StreamDimensions.Tributary.BedWidthAtAnchor;

        /// <summary>
        /// Width of the streambank at the anchor point (middle of tributary stream) as the main stream reaches MAX_STREAM_LENGTH length.
        /// Should be wider than or equal to the streambed width. This determines the actual stream width seen in game.
        /// </summary>
        public static float TRIBUTARY_STREAM_BANK_WIDTH_AT_ANCHOR => Instance.StreamDimensions.Tributary.BankWidthAtAnchor;

        /// <summary>
        /// Width of the stream valley at the anchor point (middle of main stream) as the tributary stream reaches MAX_STREAM_LENGTH length.
        /// This determines how wide the surrounding terrain is affected. Should be wider than streambank width or equal to it.
        /// </summary>
        public static float TRIBUTARY_STREAM_VALLEY_WIDTH_AT_ANCHOR => Instance.StreamDimensions.Tributary.ValleyWidthAtAnchor;

        /// <summary>
        /// Minimum allowed streambed width - lower limit to prevent generation of too narrow streams.
        /// </summary>
        public static float TRIBUTARY_STREAM_MINIMUM_BED_WIDTH => Instance.StreamDimensions.Tributary.MinimumBedWidth;

        /// <summary>
        /// Minimum allowed streambank width - lower limit for actual visible stream width.
        /// </summary>
        public static float TRIBUTARY_STREAM_MINIMUM_BANK_WIDTH => Instance.StreamDimensions.Tributary.MinimumBankWidth;

        /// <summary>
        /// Bed alpha multiplier primarily for braided streams to make them more translucent
        /// </summary>
        public static float TRIBUTARY_BED_ALPHA_MULTIPLIER => Instance.StreamDimensions.Tributary.BedAlphaMultiplier;

        /// <summary>
        /// How deep stream's bed can get if there is enough "pull". At the "mouth" or outflow of a stream, the limit is 1.
        /// </summary>
        public static float STREAMBED_MAXIMUM_DEPTH => Instance.StreamDimensions.BedLowestDepth;

        /// <summary>
        /// How deep stream's bed can get if there is enough "pull". At the "mouth" or outflow of a stream, the limit is 1.
        /// </summary>
        public static float STREAMBANK_MAXIMUM_DEPTH => Instance.StreamDimensions.BankLowestDepth;

        /// <summary>
        /// How deep stream's bed can get if there is enough "pull". At the "mouth" or outflow of a stream, the limit is 1.
        /// </summary>
        public static float STREAMVALLEY_MAXIMUM_DEPTH => Instance.StreamDimensions.ValleyLowestDepth;

        /// <summary>
        /// How much water to place above the bed height for a stream based on its total length with highest 
        /// </summary>
        public static int WATER_BELOW_STREAM_BED => Instance.StreamWater.WaterBelowStreamBed;

        /// <summary>
        /// How much water to place above the bed height for a stream based on its total length with highest 
        /// </summary>
        public static int WATER_ABOVE_STREAM_BED_MAXIMUM => Instance.StreamWater.WaterAboveStreamBedMaximum;

        /// <summary>
        /// Percent of stream bed to use as the core of the stream, full water level. The percent at the edge of the core will have no water added.
        /// </summary>
        public static float PERCENT_OF_STREAM_BED_AS_CORE_AREA => Instance.StreamWater.PercentOfStreamBedAsCoreArea;

        /// <summary>
        /// Height below stream bed at which water placement begins (streambed perimeter).
        /// </summary>
        public static float STREAMBED_WATER_PLACEMENT_THRESHOLD => Instance.StreamWater.StreamBedWaterPlacementThreshold;

        /// <summary>
        /// Height below stream bed at which block placement begins (blockbed perimeter - wider than water).
        /// </summary>
        public static float STREAMBED_BLOCK_PLACEMENT_THRESHOLD => Instance.StreamWater.StreamBedBlockPlacementThreshold;

        /// <summary>
        /// Number of iterations forward to look for cascade height adjustments.
        /// </summary>
        public static int WATER_FORWARD_OFFSET => Instance.StreamWater.WaterForwardOffset;

        /// <summary>
        /// How close to sea level before we begin clamping our streambeds down. Lower values mean clamping starts later.
        /// </summary>
        public static int SEA_LEVEL_FADE_START_OFFSET => Instance.StreamNoise.SeaLevelFade.SeaLevelFadeStartOffset;

        /// <summary>
        /// How close to sea level before our streambeds are clamped to the sea level. Lower values mean clamping starts later.
        /// </summary>
        public static int SEA_LEVEL_FADE_END_OFFSET => Instance.StreamNoise.SeaLevelFade.SeaLevelFadeEndOffset;

        // ==========================================
        // RAPIDS SETTINGS
        // ==========================================
        // Rapids extend the short sections of water flow above our calculated stream.

        /// <summary>
        /// Whether to enable rapids at stream edges (skips surface water gap at edges of wider streams).
        /// </summary>
        public static bool USE_RAPIDS_AT_STREAM_EDGES => Instance.StreamWater.RapidsAtStreamEdges.Enabled;

        /// <summary>
        /// Maximum normal steepness of the streambank or bed for our algorithms to 
        /// fill in the stream edges with small streams of water.
        /// A value of 1 means the terrain must have a magnitude of slope of 1 to the edges of the stream
        /// </summary>
        public static float RAPIDS_STEEPNESS_THRESHOLD => Instance.StreamWater.RapidsAtStreamEdges.SteepnessThreshold;

        /// <summary>
        /// Search radius for rapids steepness detection.
        /// Rapids are only placed where there's sufficient steepness within this radius.
        /// </summary>
        public static int RAPIDS_STEEPNESS_SEARCH_RADIUS => Instance.StreamWater.RapidsAtStreamEdges.SteepnessSearchRadius;

        // ==========================================
        // STREAM WATER PUSH PARTICLE SETTINGS
        // ==========================================
        // Calculates stream flow gradient by comparing downward vs upward positions along stream bezier curve
        // Uses flow magnitude for auto-pusher lengths and provides fountain particles for waterwheels and flow direction calculations

        /// <summary>
        /// Whether to enable automatic stream flow pushing.
        /// When enabled, particles are automatically pushed in the current direction of stream flow.
        /// </summary>
        public static bool STREAM_WATER_PUSH_ENABLED => Instance.StreamWater.StreamWaterPush.Enabled;

        /// <summary>
        /// Maximum pressure of push for flow magnitude calculation.
        /// A pushMagnitude of 1 is the maximum pressure of water falling off the land to the bottom
        /// A push perfectly straight on X, Y, or Z should calculate all flow in that direction.
        /// Higher push magnitudes will increase the flow.
        /// </summary>
        public static float STREAM_WATER_PUSH_MAGNITUDE => Instance.StreamWater.StreamWaterPush.PushMagnitude;

        /// <summary>
        /// Distance in bezier points to sample downstream when calculating stream flow gradient.
        /// Larger values provide smoother gradient calculations but take longer to process.
        /// </summary>
        public static int STREAM_WATER_PUSH_DOWNSTREAM_SAMPLE_DISTANCE => Instance.StreamWater.StreamWaterPush.DownstreamSampleDistance;

        /// <summary>
        /// Distance in bezier points to sample upstream when calculating stream flow gradient.
        /// Larger values provide smoother gradient calculations but take longer to process.
        /// </summary>
        public static int STREAM_WATER_PUSH_UPSTREAM_SAMPLE_DISTANCE => Instance.StreamWater.StreamWaterPush.UpstreamSampleDistance;

        /// <summary>
        /// Speed multiplier for upstream bank particles compared to downstream bed particles.
        /// Values greater than 1 make upstream particles move faster than downstream particles.
        /// Used to simulate faster flow outside curves compared to center flow.
        /// </summary>
        public static float STREAM_WATER_PUSH_BANK_SPEED_FACTOR => Instance.StreamWater.StreamWaterPush.BankSpeedFactor;

        // ==========================================
        // UPSTREAM BANK HEIGHT SAMPLING SETTINGS
        // ==========================================
        // Configures forward sampling for upstream bank height calculation
        // Provides anticipatory erosion effects by accessing terrain ahead along bezier curve

        /// <summary>
        /// Enable or disable upstream bank height sampling at various distances along the current bezier curve.
        /// When disabled, upstream bank height calculation uses zero offset (original behavior).
        /// </summary>
        public static bool UPSTREAM_BANK_HEIGHT_SAMPLING_ENABLED => Instance.StreamWater.UpstreamBankHeightSampling.Enabled;

        /// <summary>
        /// Distance interval between sample points in blocks.
        /// Each sample point accesses terrain at this spacing along the bezier curve.
        /// </summary>
        public static float UPSTREAM_BANK_HEIGHT_SAMPLE_INTERVAL_BLOCKS => Instance.StreamWater.UpstreamBankHeightSampling.SampleIntervalBlocks;

        /// <summary>
        /// Total sampling distance in blocks along the bezier curve.
        /// This determines how far ahead along the bezier curve terrain is sampled.
        /// </summary>
        public static float UPSTREAM_BANK_HEIGHT_TOTAL_DISTANCE_BLOCKS => Instance.StreamWater.UpstreamBankHeightSampling.TotalDistanceBlocks;

        //              BANK TO WATER SURFACE GAP SETTINGS             //
        /////////////////////////////////////////////////////////////////

        /// <summary>
        /// Gap between stream's banks (not bed) and water surface level (in blocks).
        /// </summary>
        public static int BANK_TO_WATER_SURFACE_GAP => Instance.StreamWater.BankToWaterSurfaceGap;



        // ==========================================
        // COASTAL TERRAIN EFFECTS
        // ==========================================

        /// <summary>
        /// Enable or disable lowering of terrain near ocean areas based on MapDrains blue border proximity.
        /// When enabled, terrain height is reduced using Percentile Based Reshaping technique based on distance from blue border areas.
        /// </summary>
        public static bool ENABLE_COASTAL_MAP_EFFECT => Instance.StreambedFeatures.CoastalTerrain.Enabled;

        /// <summary>
        /// Blur radius for our blur passes when mapping the coast.
        /// </summary>
        public static int COASTAL_MAP_BLUR_RADIUS => Instance.StreambedFeatures.CoastalTerrain.BlurRadius;

        /// <summary>
        /// Maximum terrain height increase in blocks.
        /// </summary>
        public static float INLAND_TERRAIN_MAX_RAISING => Instance.StreambedFeatures.CoastalTerrain.InlandMaxRaising;

        /// <summary>
        /// Maximum terrain height decrease in blocks.
        /// </summary>
        public static float COASTAL_TERRAIN_MAX_LOWERING => Instance.StreambedFeatures.CoastalTerrain.CoastalMaxLowering;

        /// <summary>
        /// COASTLINE_PERCENTILE is the most important value in this section. It controls our statistical strength of placements of bedrock height.
        /// 1 (most likely) -  is the peak or center of the bell-curve
        /// If our percentile is set to 90%, our algorithm will reach 90th catalyst value and place the sink there, we should satisfy 90% more likely for height based on highest statistical height of water .
        /// The remaining 10% chance of satisfying our percentile height is for the algorithm to go back into the 90% range for softer slope inland with varying heights all the way to 1.
        /// This subsection of 90% chance of satisfaction from 1-90  is influenced by the sink height in the topology.
        /// </summary>
        public static float COASTLINE_PERCENTILE => Instance.StreambedFeatures.CoastalTerrain.CoastlinePercentile;

        /// <summary>
        /// INLAND_LIFT_PERCENTILE goes further inland than COASTLINE_PERCENTILE. 
        /// If our percentile is set to 100%, our algorithm will only rise terrain, never drop- creating terraced lands on the inland side of whatever your CostalTerrain percentiles are, while fixing our CostalTerrain percentiles height at the statistically maximum sea level area.
        /// If a CoastalTerrain peak is 91%, or less, our InlandLiftPercentile will be unaffacted.
        /// </summary>
        public static float INLAND_LIFT_PERCENTILE => Instance.StreambedFeatures.CoastalTerrain.InlandLiftPercentile;

        /// <summary>
        /// Determines what is considered beach, from sea level inland. No actual gap on land vs at sea, higher values like 0.82 keep more of a consistent sandy border border with or without a SeaLevel_Gap. 
        /// </summary>
        public static float COASTAL_MAP_SAND_THRESHOLD => Instance.StreambedFeatures.CoastalTerrain.SandThreshold;


        // ==========================================
        // GROUNDWATER SETTINGS
        // ==========================================

        /// <summary>
        /// Enable subterranean water seeps and springs in your world.
        /// </summary>
        public static bool GROUNDWATER_ENABLED => Instance.StreambedFeatures.Groundwater.Enabled;

        /// <summary>
        /// Maximum depth below surface for water placement. How deep the seeps/springs will place.
        /// </summary>
        public static int GROUNDWATER_MAX_DEPTH => Instance.StreambedFeatures.Groundwater.MaxDepth;

        /// <summary>
        /// Minimum flow cap for water placement. 
        /// Pockets will only form where at least this much liquid flows, making flow higher.
        /// Super fractionally complicated and low flows will technically exist and be "fine", too small to be prettied though by water body - putting tiny pools under the grass effect everywhere.
        /// Higher will make the pockets more sparse and concentrate only at the maximum flow and at or around springs. Too high, and nothing appears.
        /// </summary>
        public static double GROUNDWATER_FLOW_THRESHOLD => Instance.StreambedFeatures.Groundwater.FlowThreshold;

        /// <summary>
        /// Radius to check for adjacent groundwater blocks.
        /// </summary>
        public static int GROUNDWATER_CONNECTIVITY_RADIUS => Instance.StreambedFeatures.Groundwater.ConnectivityRadius;

        /// <summary>
        /// Minimum number of adjacent groundwater blocks required to sustain water placement.
        /// </summary>
        public static int GROUNDWATER_CONNECTIVITY_THRESHOLD => Instance.StreambedFeatures.Groundwater.ConnectivityThreshold;

        /// <summary>
        /// Whether or not groundwater flows up or down (with gravity, May remove in future) over time. Higher numbers are slower drip/flow but more realistic look for water, will evacuate instead of pool dense underground areas.
        /// </summary>
        public static double GROUNDWATER_DRIP_TIME_SECONDS => Instance.StreambedFeatures.Groundwater.DripTimeSeconds;

        /// <summary>
        /// How often the groundwater will "flow" after down up, with realfunc based inverse flow, it will compact toward the surface then start again.
        /// </summary>
        public static double GROUNDWATER_SEEP_INTERVAL_SECONDS => Instance.StreambedFeatures.Groundwater.SeepIntervalSeconds;

        // ==========================================
        // FISH SPAWNING REGULATION
        // ==========================================
        // Prevents excessive fish spawning in streams by processing in phases per chunk

        /// <summary>
        /// Whether to enable stream fish spawning during water placement.
        /// When enabled, high-chance fish blocks spawn in outer rings of streams.
        /// </summary>
        public static bool STREAM_FISH_SPAWN_ENABLED => Instance.StreambedFeatures.StreamFishSpawn.Enabled;

        /// <summary>
        /// Base spawn chance for high-chance fish blocks during water block placement.
        /// Uses FishingBlockChance weighting (2/3 default, 1/5 cold water, 1/2 liquid).
        /// Higher values increase fish spawn probability for all high-chance fishing blocks.
        /// </summary>
        public static float STREAM_FISH_CHUNKGEN_BASE_SPAWN_CHANCE => Instance.StreambedFeatures.StreamFishSpawn.ChunkGenBaseSpawnChance;

        /// <summary>
        /// Additional spawn chance bonus for narrow streams (StreamWidth ≤ 3).
        /// Applied only to narrow streambank/valley perimeter positions during fish spawning.
        /// Higher values make narrow streams more likely to spawn fish in perimeter areas.
        /// </summary>
        public static float STREAM_FISH_CHUNKGEN_NARROW_STREAM_BONUS => Instance.StreambedFeatures.StreamFishSpawn.ChunkGenNarrowStreamBonus;

        /// <summary>
        /// Runtime multiplier for StreamFishSpawn blocks to add a little more fish than regular fishing blocks.
        /// Applied during server startup to modify existing high-chance fish blocks.
        /// Values > 1.0 increase spawn chance, values < 1.0 decrease spawn chance.
        /// Automatically detects ocean/river blocks during startup for best compatibility.
        /// </summary>
        public static float STREAM_FISH_RUNTIME_SPAWN_MULTIPLIER => Instance.StreambedFeatures.StreamFishSpawn.RuntimeSpawnMultiplier;

        /// <summary>
        /// Whether water wheels on waterway blocks blocks should turn when placed directly inside stream water.
        /// When disabled, wheels will not move even if the water under the wheel is stream water.
        /// </summary>
        public static bool STREAMS_MOVE_WATER_WHEELS => Instance.StreambedFeatures.StreamsMoveWaterWheels;

        /// <summary>
        /// Whether water under waterway wheels should power the wheels like rapids.
        /// When disabled, stream water under wheels will not power the waterway wheel.
        /// </summary>
        public static bool STREAM_WATER_POWERS_WHEELS_LIKE_RAPIDS => Instance.StreambedFeatures.StreamWaterPowersWheelsLikeRapids;

        // ==========================================
        // STREAMBANK DECORATION SETTINGS
        // ==========================================

        /// <summary>
        /// Whether to enable vegetation spawning on riverbanks and edges.
        /// When enabled, plants, reeds, and other vegetation spawn naturally along stream edges.
        /// </summary>
        public static bool STREAMBANK_VEGETATION_ENABLED => Instance.StreambankVegetation.Enabled;

        /// <summary>
        /// Maximum height above water level for streambank vegetation placement.
        /// Streambank vegetation can only be placed up to this height above the water surface.
        /// Must be less than the stream bank height (MAIN_STREAM_BANK_WIDTH_AT_ANCHOR) for proper placement.
        /// </summary>
        public static int STREAMBANK_VEGETATION_MAX_HEIGHT_ABOVE_WATER => Instance.StreambankVegetation.MaxHeightAboveWater;

        /// <summary>
        /// Whether to enable forest boost for streambank vegetation based on distance from drain.
        /// When enabled, vegetation spawn chance increases with distance from stream drain (forest depth).
        /// </summary>
        public static bool STREAMBANK_FOREST_BOOST_ENABLED => Instance.StreambankVegetation.ForestMapBoostEnabled;

        /// <summary>
        /// Forest boost multiplier for streambank vegetation spawn chance.
        /// This multiplier is applied to the base spawn chance based on FlowRate.
        /// Higher values increase vegetation density near streams.
        /// </summary>
        public static float STREAMBANK_FOREST_BOOST_MULTIPLIER => Instance.StreambankVegetation.ForestMapBoostMultiplier;

        // CATTAILS CONFIGURATION
        public static bool STREAMBANK_CATTAILS_ENABLED => Instance.StreambankVegetation.CattailsConfig.Enabled;
        /// <summary>
        /// The vegetation temperature and rainfall pairs are passed through unchanged. Nothing here
        /// checks that the minimum is at most the maximum.
        /// </summary>
        public static float STREAMBANK_CATTAILS_MIN_TEMP => Instance.StreambankVegetation.CattailsConfig.MinTemperature;
        public static float STREAMBANK_CATTAILS_MAX_TEMP => Instance.StreambankVegetation.CattailsConfig.MaxTemperature;
        public static float STREAMBANK_CATTAILS_MIN_RAIN => Instance.StreambankVegetation.CattailsConfig.MinRainfall;
        public static float STREAMBANK_CATTAILS_MAX_RAIN => Instance.StreambankVegetation.CattailsConfig.MaxRainfall;
        public static float STREAMBANK_CATTAILS_WEIGHT => Instance.StreambankVegetation.CattailsConfig.SpawnWeight;
        /// <summary>
        /// Patch minimum and maximum pairs are also passed through without a check. Whoever uses
        /// them must tolerate a minimum larger than the maximum if the config sets one.
        /// </summary>
        public static int STREAMBANK_CATTAILS_MIN_PATCH_SIZE => Instance.StreambankVegetation.CattailsConfig.MinPatchSize;
        public static int STREAMBANK_CATTAILS_MAX_PATCH_SIZE => Instance.StreambankVegetation.CattailsConfig.MaxPatchSize;
        public static int STREAMBANK_CATTAILS_PATCH_SPREAD_RADIUS => Instance.StreambankVegetation.CattailsConfig.PatchSpreadRadius;
        public static int STREAMBANK_CATTAILS_MAX_UNDERWATER_DEPTH => Instance.StreambankVegetation.CattailsConfig.MaxUnderwaterDepth;

        // PAPYRUS CONFIGURATION
        public static bool STREAMBANK_PAPYRUS_ENABLED => Instance.StreambankVegetation.PapyrusConfig.Enabled;
        public static float STREAMBANK_PAPYRUS_MIN_TEMP => Instance.StreambankVegetation.PapyrusConfig.MinTemperature;
        public static float STREAMBANK_PAPYRUS_MAX_TEMP => Instance.StreambankVegetation.PapyrusConfig.MaxTemperature;
        public static float STREAMBANK_PAPYRUS_MIN_RAIN => Instance.StreambankVegetation.PapyrusConfig.MinRainfall;
        public static float STREAMBANK_PAPYRUS_MAX_RAIN => Instance.StreambankVegetation.PapyrusConfig.MaxRainfall;
        public static float STREAMBANK_PAPYRUS_WEIGHT => Instance.StreambankVegetation.PapyrusConfig.SpawnWeight;
        public static int STREAMBANK_PAPYRUS_MIN_PATCH_SIZE => Instance.StreambankVegetation.PapyrusConfig.MinPatchSize;
        public static int STREAMBANK_PAPYRUS_MAX_PATCH_SIZE => Instance.StreambankVegetation.PapyrusConfig.MaxPatchSize;
        public static int STREAMBANK_PAPYRUS_PATCH_SPREAD_RADIUS => Instance.StreambankVegetation.PapyrusConfig.PatchSpreadRadius;
        public static int STREAMBANK_PAPYRUS_MAX_UNDERWATER_DEPTH => Instance.StreambankVegetation.PapyrusConfig.MaxUnderwaterDepth;

        // TULE GRASS CONFIGURATION
        public static bool STREAMBANK_TULE_ENABLED => Instance.StreambankVegetation.TuleConfig.Enabled;
        public static float STREAMBANK_TULE_MIN_TEMP => Instance.StreambankVegetation.TuleConfig.MinTemperature;
        public static float STREAMBANK_TULE_MAX_TEMP => Instance.StreambankVegetation.TuleConfig.MaxTemperature;
        public static float STREAMBANK_TULE_MIN_RAIN => Instance.StreambankVegetation.TuleConfig.MinRainfall;
        public static float STREAMBANK_TULE_MAX_RAIN => Instance.StreambankVegetation.TuleConfig.MaxRainfall;
        public static float STREAMBANK_TULE_WEIGHT => Instance.StreambankVegetation.TuleConfig.SpawnWeight;
        public static int STREAMBANK_TULE_MIN_PATCH_SIZE => Instance.StreambankVegetation.TuleConfig.MinPatchSize;
        public static int STREAMBANK_TULE_MAX_PATCH_SIZE => Instance.StreambankVegetation.TuleConfig.MaxPatchSize;
        public static int STREAMBANK_TULE_PATCH_SPREAD_RADIUS => Instance.StreambankVegetation.TuleConfig.PatchSpreadRadius;
        public static int STREAMBANK_TULE_MAX_UNDERWATER_DEPTH => Instance.StreambankVegetation.TuleConfig.MaxUnderwaterDepth;

        // BROWN SEDGE CONFIGURATION
        public static bool STREAMBANK_BROWNSEDGE_ENABLED => Instance.StreambankVegetation.BrownSedgeConfig.Enabled;
        public static float STREAMBANK_BROWNSEDGE_MIN_TEMP => Instance.StreambankVegetation.BrownSedgeConfig.MinTemperature;
        public static float STREAMBANK_BROWNSEDGE_MAX_TEMP => Instance.StreambankVegetation.BrownSedgeConfig.MaxTemperature;
        public static float STREAMBANK_BROWNSEDGE_MIN_RAIN => Instance.StreambankVegetation.BrownSedgeConfig.MinRainfall;
        public static float STREAMBANK_BROWNSEDGE_MAX_RAIN => Instance.StreambankVegetation.BrownSedgeConfig.MaxRainfall;
        public static float STREAMBANK_BROWNSEDGE_WEIGHT => Instance.StreambankVegetation.BrownSedgeConfig.SpawnWeight;
        public static int STREAMBANK_BROWNSEDGE_MIN_PATCH_SIZE => Instance.StreambankVegetation.BrownSedgeConfig.MinPatchSize;
        public static int STREAMBANK_BROWNSEDGE_MAX_PATCH_SIZE => Instance.StreambankVegetation.BrownSedgeConfig.MaxPatchSize;
        public static int STREAMBANK_BROWNSEDGE_PATCH_SPREAD_RADIUS => Instance.StreambankVegetation.BrownSedgeConfig.PatchSpreadRadius;
        public static int STREAMBANK_BROWNSEDGE_MAX_UNDERWATER_DEPTH => Instance.StreambankVegetation.BrownSedgeConfig.MaxUnderwaterDepth;

        // DRIFTWOOD CONFIGURATION
        public static bool STREAMBANK_DRIFTWOOD_ENABLED => Instance.StreambankVegetation.DriftwoodConfig.Enabled;
        public static float STREAMBANK_DRIFTWOOD_WEIGHT => Instance.StreambankVegetation.DriftwoodConfig.SpawnWeight;
        public static int STREAMBANK_DRIFTWOOD_MIN_PATCH_SIZE => Instance.StreambankVegetation.DriftwoodConfig.MinPatchSize;
        public static int STREAMBANK_DRIFTWOOD_MAX_PATCH_SIZE => Instance.StreambankVegetation.DriftwoodConfig.MaxPatchSize;
        public static int STREAMBANK_DRIFTWOOD_PATCH_SPREAD_RADIUS => Instance.StreambankVegetation.DriftwoodConfig.PatchSpreadRadius;
        public static float STREAMBANK_DRIFTWOOD_MIN_TEMP => Instance.StreambankVegetation.DriftwoodConfig.MinTemperature;
        public static float STREAMBANK_DRIFTWOOD_MAX_TEMP => Instance.StreambankVegetation.DriftwoodConfig.MaxTemperature;
        public static float STREAMBANK_DRIFTWOOD_MIN_RAIN => Instance.StreambankVegetation.DriftwoodConfig.MinRainfall;
        public static float STREAMBANK_DRIFTWOOD_MAX_RAIN => Instance.StreambankVegetation.DriftwoodConfig.MaxRainfall;

        // ROTTEN LOG CONFIGURATION
        public static bool STREAMBANK_ROTTENLOG_ENABLED => Instance.StreambankVegetation.RottenLogConfig.Enabled;
        public static float STREAMBANK_ROTTENLOG_WEIGHT => Instance.StreambankVegetation.RottenLogConfig.SpawnWeight;
        public static int STREAMBANK_ROTTENLOG_MIN_PATCH_SIZE => Instance.StreambankVegetation.RottenLogConfig.MinPatchSize;
        public static int STREAMBANK_ROTTENLOG_MAX_PATCH_SIZE => Instance.StreambankVegetation.RottenLogConfig.MaxPatchSize;
        public static int STREAMBANK_ROTTENLOG_PATCH_SPREAD_RADIUS => Instance.StreambankVegetation.RottenLogConfig.PatchSpreadRadius;
        public static float STREAMBANK_ROTTENLOG_MIN_TEMP => Instance.StreambankVegetation.RottenLogConfig.MinTemperature;
        public static float STREAMBANK_ROTTENLOG_MAX_TEMP => Instance.StreambankVegetation.RottenLogConfig.MaxTemperature;
        public static float STREAMBANK_ROTTENLOG_MIN_RAIN => Instance.StreambankVegetation.RottenLogConfig.MinRainfall;
        public static float STREAMBANK_ROTTENLOG_MAX_RAIN => Instance.StreambankVegetation.RottenLogConfig.MaxRainfall;

        // ==========================================
        // STREAMBED DECORATION SETTINGS
        // ==========================================

        /// <summary>
        /// Whether to enable decoration placement along the streambed and underwater.
        /// When enabled, rocks, boulders, plants, and aquatic vegetation spawn naturally on streambeds.
        /// </summary>
        public static bool STREAMBED_DECORATION_ENABLED => Instance.StreambedDecoration.Enabled;

        /// <summary>
        /// Maximum height above water level for streambed decoration placement.
        /// Streambed decoration can only be placed up to this height above the water surface to prevent decorations from spawning outside the stream bank.
        /// Must be less than the stream bank height (MAIN_STREAM_BANK_WIDTH_AT_ANCHOR) for proper placement.
        /// </summary>
        public static int STREAMBED_MAX_HEIGHT_ABOVE_WATER => Instance.StreambedDecoration.MaxHeightAboveWater;

        // CLAY DEPOSIT SETTINGS
        public static bool STREAMBED_CLAY_ENABLED => Instance.StreambedDecoration.StreamBedClay.Enabled;
        /// <summary>
        /// Clay radius and thickness come straight from the StreamBedClay section. Nothing here
        /// clamps or orders them.
        /// </summary>
        public static float STREAMBED_CLAY_SPAWN_WEIGHT => Instance.StreambedDecoration.StreamBedClay.SpawnWeight;
        public static int STREAMBED_CLAY_MIN_RADIUS => Instance.StreambedDecoration.StreamBedClay.MinRadius;
        public static int STREAMBED_CLAY_MAX_RADIUS => Instance.StreambedDecoration.StreamBedClay.MaxRadius;
        public static int STREAMBED_CLAY_MIN_THICKNESS => Instance.StreambedDecoration.StreamBedClay.MinThickness;
        public static int STREAMBED_CLAY_MAX_THICKNESS => Instance.StreambedDecoration.StreamBedClay.MaxThickness;

        // BOULDERS CONFIGURATION
        public static bool STREAMBED_BOULDERS_ENABLED => Instance.StreambedDecoration.BouldersConfig.Enabled;
        public static float STREAMBED_BOULDERS_WEIGHT => Instance.StreambedDecoration.BouldersConfig.SpawnWeight;
        public static int STREAMBED_BOULDERS_MIN_PATCH_SIZE => Instance.StreambedDecoration.BouldersConfig.MinPatchSize;
        public static int STREAMBED_BOULDERS_MAX_PATCH_SIZE => Instance.StreambedDecoration.BouldersConfig.MaxPatchSize;
        public static int STREAMBED_BOULDERS_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.BouldersConfig.PatchSpreadRadius;
        public static float STREAMBED_BOULDERS_MIN_TEMP => Instance.StreambedDecoration.BouldersConfig.MinTemperature;
        public static float STREAMBED_BOULDERS_MAX_TEMP => Instance.StreambedDecoration.BouldersConfig.MaxTemperature;
        public static float STREAMBED_BOULDERS_MIN_RAIN => Instance.StreambedDecoration.BouldersConfig.MinRainfall;
        public static float STREAMBED_BOULDERS_MAX_RAIN => Instance.StreambedDecoration.BouldersConfig.MaxRainfall;

        // STONES CONFIGURATION
        public static bool STREAMBED_STONES_ENABLED => Instance.StreambedDecoration.StonesConfig.Enabled;
        public static float STREAMBED_STONES_WEIGHT => Instance.StreambedDecoration.StonesConfig.SpawnWeight;
        public static int STREAMBED_STONES_MIN_PATCH_SIZE => Instance.StreambedDecoration.StonesConfig.MinPatchSize;
        public static int STREAMBED_STONES_MAX_PATCH_SIZE => Instance.StreambedDecoration.StonesConfig.MaxPatchSize;
        public static int STREAMBED_STONES_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.StonesConfig.PatchSpreadRadius;
        public static float STREAMBED_STONES_MIN_TEMP => Instance.StreambedDecoration.StonesConfig.MinTemperature;
        public static float STREAMBED_STONES_MAX_TEMP => Instance.StreambedDecoration.StonesConfig.MaxTemperature;
        public static float STREAMBED_STONES_MIN_RAIN => Instance.StreambedDecoration.StonesConfig.MinRainfall;
        public static float STREAMBED_STONES_MAX_RAIN => Instance.StreambedDecoration.StonesConfig.MaxRainfall;
        /// <summary>
        /// This chance is passed through without clamping. Any range, for example 0 to 1, is left
        /// to the caller to enforce.
        /// </summary>
        public static float STREAMBED_STONES_FLINT_CONVERSION_CHANCE => Instance.StreambedDecoration.StonesConfig.FlintConversionChance;

        // HORNWORT CONFIGURATION
        public static bool STREAMBED_HORNWORT_ENABLED => Instance.StreambedDecoration.HornwortConfig.Enabled;
        public static float STREAMBED_HORNWORT_WEIGHT => Instance.StreambedDecoration.HornwortConfig.SpawnWeight;
        public static int STREAMBED_HORNWORT_MIN_PATCH_SIZE => Instance.StreambedDecoration.HornwortConfig.MinPatchSize;
        public static int STREAMBED_HORNWORT_MAX_PATCH_SIZE => Instance.StreambedDecoration.HornwortConfig.MaxPatchSize;
        public static int STREAMBED_HORNWORT_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.HornwortConfig.PatchSpreadRadius;
        public static float STREAMBED_HORNWORT_MIN_TEMP => Instance.StreambedDecoration.HornwortConfig.MinTemperature;
        public static float STREAMBED_HORNWORT_MAX_TEMP => Instance.StreambedDecoration.HornwortConfig.MaxTemperature;
        public static float STREAMBED_HORNWORT_MIN_RAIN => Instance.StreambedDecoration.HornwortConfig.MinRainfall;
        public static float STREAMBED_HORNWORT_MAX_RAIN => Instance.StreambedDecoration.HornwortConfig.MaxRainfall;
        /// <summary>
        /// The water-depth bounds are integers in blocks and are read as given from the config.
        /// </summary>
        public static int STREAMBED_HORNWORT_MIN_WATER_DEPTH => Instance.StreambedDecoration.HornwortConfig.MinWaterDepth;
        public static int STREAMBED_HORNWORT_MAX_WATER_DEPTH => Instance.StreambedDecoration.HornwortConfig.MaxWaterDepth;
        public static float STREAMBED_HORNWORT_AVG_HEIGHT => Instance.StreambedDecoration.HornwortConfig.AverageHeight;
        public static float STREAMBED_HORNWORT_HEIGHT_VAR => Instance.StreambedDecoration.HornwortConfig.HeightVariation;

        // NORTHERN MILFOIL CONFIGURATION
        public static bool STREAMBED_NORTHERN_MILFOIL_ENABLED => Instance.StreambedDecoration.NorthernMilfoilConfig.Enabled;
        public static float STREAMBED_NORTHERN_MILFOIL_WEIGHT => Instance.StreambedDecoration.NorthernMilfoilConfig.SpawnWeight;
        public static int STREAMBED_NORTHERN_MILFOIL_MIN_PATCH_SIZE => Instance.StreambedDecoration.NorthernMilfoilConfig.MinPatchSize;
        public static int STREAMBED_NORTHERN_MILFOIL_MAX_PATCH_SIZE => Instance.StreambedDecoration.NorthernMilfoilConfig.MaxPatchSize;
        public static int STREAMBED_NORTHERN_MILFOIL_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.NorthernMilfoilConfig.PatchSpreadRadius;
        public static float STREAMBED_NORTHERN_MILFOIL_MIN_TEMP => Instance.StreambedDecoration.NorthernMilfoilConfig.MinTemperature;
        public static float STREAMBED_NORTHERN_MILFOIL_MAX_TEMP => Instance.StreambedDecoration.NorthernMilfoilConfig.MaxTemperature;
        public static float STREAMBED_NORTHERN_MILFOIL_MIN_RAIN => Instance.StreambedDecoration.NorthernMilfoilConfig.MinRainfall;
        public static float STREAMBED_NORTHERN_MILFOIL_MAX_RAIN => Instance.StreambedDecoration.NorthernMilfoilConfig.MaxRainfall;
        public static int STREAMBED_NORTHERN_MILFOIL_MIN_WATER_DEPTH => Instance.StreambedDecoration.NorthernMilfoilConfig.MinWaterDepth;
        public static int STREAMBED_NORTHERN_MILFOIL_MAX_WATER_DEPTH => Instance.StreambedDecoration.NorthernMilfoilConfig.MaxWaterDepth;
        public static float STREAMBED_NORTHERN_MILFOIL_AVG_HEIGHT => Instance.StreambedDecoration.NorthernMilfoilConfig.AverageHeight;
        public static float STREAMBED_NORTHERN_MILFOIL_HEIGHT_VAR => Instance.StreambedDecoration.NorthernMilfoilConfig.HeightVariation;

        // SPIKED MILFOIL CONFIGURATION
        public static bool STREAMBED_SPIKED_MILFOIL_ENABLED => Instance.StreambedDecoration.SpikedMilfoilConfig.Enabled;
        public static float STREAMBED_SPIKED_MILFOIL_WEIGHT => Instance.StreambedDecoration.SpikedMilfoilConfig.SpawnWeight;
        public static int STREAMBED_SPIKED_MILFOIL_MIN_PATCH_SIZE => Instance.StreambedDecoration.SpikedMilfoilConfig.MinPatchSize;
        public static int STREAMBED_SPIKED_MILFOIL_MAX_PATCH_SIZE => Instance.StreambedDecoration.SpikedMilfoilConfig.MaxPatchSize;
        public static int STREAMBED_SPIKED_MILFOIL_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.SpikedMilfoilConfig.PatchSpreadRadius;
        public static float STREAMBED_SPIKED_MILFOIL_MIN_TEMP => Instance.StreambedDecoration.SpikedMilfoilConfig.MinTemperature;
        public static float STREAMBED_SPIKED_MILFOIL_MAX_TEMP => Instance.StreambedDecoration.SpikedMilfoilConfig.MaxTemperature;
        public static float STREAMBED_SPIKED_MILFOIL_MIN_RAIN => Instance.StreambedDecoration.SpikedMilfoilConfig.MinRainfall;
        public static float STREAMBED_SPIKED_MILFOIL_MAX_RAIN => Instance.StreambedDecoration.SpikedMilfoilConfig.MaxRainfall;
        public static int STREAMBED_SPIKED_MILFOIL_MIN_WATER_DEPTH => Instance.StreambedDecoration.SpikedMilfoilConfig.MinWaterDepth;
        public static int STREAMBED_SPIKED_MILFOIL_MAX_WATER_DEPTH => Instance.StreambedDecoration.SpikedMilfoilConfig.MaxWaterDepth;
        public static float STREAMBED_SPIKED_MILFOIL_AVG_HEIGHT => Instance.StreambedDecoration.SpikedMilfoilConfig.AverageHeight;
        public static float STREAMBED_SPIKED_MILFOIL_HEIGHT_VAR => Instance.StreambedDecoration.SpikedMilfoilConfig.HeightVariation;

        // MUSKGRASS CONFIGURATION
        public static bool STREAMBED_MUSKGRASS_ENABLED => Instance.StreambedDecoration.MuskgrassConfig.Enabled;
        public static float STREAMBED_MUSKGRASS_WEIGHT => Instance.StreambedDecoration.MuskgrassConfig.SpawnWeight;
        public static int STREAMBED_MUSKGRASS_MIN_PATCH_SIZE => Instance.StreambedDecoration.MuskgrassConfig.MinPatchSize;
        public static int STREAMBED_MUSKGRASS_MAX_PATCH_SIZE => Instance.StreambedDecoration.MuskgrassConfig.MaxPatchSize;
        public static int STREAMBED_MUSKGRASS_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.MuskgrassConfig.PatchSpreadRadius;
        public static float STREAMBED_MUSKGRASS_MIN_TEMP => Instance.StreambedDecoration.MuskgrassConfig.MinTemperature;
        public static float STREAMBED_MUSKGRASS_MAX_TEMP => Instance.StreambedDecoration.MuskgrassConfig.MaxTemperature;
        public static float STREAMBED_MUSKGRASS_MIN_RAIN => Instance.StreambedDecoration.MuskgrassConfig.MinRainfall;
        public static float STREAMBED_MUSKGRASS_MAX_RAIN => Instance.StreambedDecoration.MuskgrassConfig.MaxRainfall;
        public static int STREAMBED_MUSKGRASS_MIN_WATER_DEPTH => Instance.StreambedDecoration.MuskgrassConfig.MinWaterDepth;
        public static int STREAMBED_MUSKGRASS_MAX_WATER_DEPTH => Instance.StreambedDecoration.MuskgrassConfig.MaxWaterDepth;
        public static float STREAMBED_MUSKGRASS_AVG_HEIGHT => Instance.StreambedDecoration.MuskgrassConfig.AverageHeight;
        public static float STREAMBED_MUSKGRASS_HEIGHT_VAR => Instance.StreambedDecoration.MuskgrassConfig.HeightVariation;

        // FEATHER MILFOIL CONFIGURATION
        public static bool STREAMBED_FEATHER_MILFOIL_ENABLED => Instance.StreambedDecoration.FeatherMilfoilConfig.Enabled;
        public static float STREAMBED_FEATHER_MILFOIL_WEIGHT => Instance.StreambedDecoration.FeatherMilfoilConfig.SpawnWeight;
        public static int STREAMBED_FEATHER_MILFOIL_MIN_PATCH_SIZE => Instance.StreambedDecoration.FeatherMilfoilConfig.MinPatchSize;
        public static int STREAMBED_FEATHER_MILFOIL_MAX_PATCH_SIZE => Instance.StreambedDecoration.FeatherMilfoilConfig.MaxPatchSize;
        public static int STREAMBED_FEATHER_MILFOIL_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.FeatherMilfoilConfig.PatchSpreadRadius;
        public static float STREAMBED_FEATHER_MILFOIL_MIN_TEMP => Instance.StreambedDecoration.FeatherMilfoilConfig.MinTemperature;
        public static float STREAMBED_FEATHER_MILFOIL_MAX_TEMP => Instance.StreambedDecoration.FeatherMilfoilConfig.MaxTemperature;
        public static float STREAMBED_FEATHER_MILFOIL_MIN_RAIN => Instance.StreambedDecoration.FeatherMilfoilConfig.MinRainfall;
        public static float STREAMBED_FEATHER_MILFOIL_MAX_RAIN => Instance.StreambedDecoration.FeatherMilfoilConfig.MaxRainfall;
        public static int STREAMBED_FEATHER_MILFOIL_MIN_WATER_DEPTH => Instance.StreambedDecoration.FeatherMilfoilConfig.MinWaterDepth;
        public static int STREAMBED_FEATHER_MILFOIL_MAX_WATER_DEPTH => Instance.StreambedDecoration.FeatherMilfoilConfig.MaxWaterDepth;
        public static float STREAMBED_FEATHER_MILFOIL_AVG_HEIGHT => Instance.StreambedDecoration.FeatherMilfoilConfig.AverageHeight;
        public static float STREAMBED_FEATHER_MILFOIL_HEIGHT_VAR => Instance.StreambedDecoration.FeatherMilfoilConfig.HeightVariation;

        // WATER CROWFOOT CONFIGURATION
        public static bool STREAMBED_WATER_CROWFOOT_ENABLED => Instance.StreambedDecoration.WaterCrowfootConfig.Enabled;
        public static float STREAMBED_WATER_CROWFOOT_WEIGHT => Instance.StreambedDecoration.WaterCrowfootConfig.SpawnWeight;
        public static int STREAMBED_WATER_CROWFOOT_MIN_PATCH_SIZE => Instance.StreambedDecoration.WaterCrowfootConfig.MinPatchSize;
        public static int STREAMBED_WATER_CROWFOOT_MAX_PATCH_SIZE => Instance.StreambedDecoration.WaterCrowfootConfig.MaxPatchSize;
        public static int STREAMBED_WATER_CROWFOOT_PATCH_SPREAD_RADIUS => Instance.StreambedDecoration.WaterCrowfootConfig.PatchSpreadRadius;
        public static float STREAMBED_WATER_CROWFOOT_MIN_TEMP => Instance.StreambedDecoration.WaterCrowfootConfig.MinTemperature;
        public static float STREAMBED_WATER_CROWFOOT_MAX_TEMP => Instance.StreambedDecoration.WaterCrowfootConfig.MaxTemperature;
        public static float STREAMBED_WATER_CROWFOOT_MIN_RAIN => Instance.StreambedDecoration.WaterCrowfootConfig.MinRainfall;
        public static float STREAMBED_WATER_CROWFOOT_MAX_RAIN => Instance.StreambedDecoration.WaterCrowfootConfig.MaxRainfall;
        public static int STREAMBED_WATER_CROWFOOT_MIN_WATER_DEPTH => Instance.StreambedDecoration.WaterCrowfootConfig.MinWaterDepth;
        public static int STREAMBED_WATER_CROWFOOT_MAX_WATER_DEPTH => Instance.StreambedDecoration.WaterCrowfootConfig.MaxWaterDepth;
        public static float STREAMBED_WATER_CROWFOOT_AVG_HEIGHT => Instance.StreambedDecoration.WaterCrowfootConfig.AverageHeight;
        public static float STREAMBED_WATER_CROWFOOT_HEIGHT_VAR => Instance.StreambedDecoration.WaterCrowfootConfig.HeightVariation;

        // ==========================================
        // STREAM SOUND SETTINGS
        // ==========================================

        /// <summary>
        /// Maximum volume for waterflow sounds from streams and rapids.
        /// Volume is scaled based on flow magnitude relative to this maximum value.
        /// </summary>
        public static float STREAM_SOUND_MAX_VOLUME => Instance.StreamSound.MaxVolume;

        /// <summary>
        /// Whether to enable custom waterflow sound for streams and rapids.
        /// When enabled, streams and rapids will play a custom waterflow sound.
        /// </summary>
        public static bool STREAM_SOUND_USE_CUSTOM_SOUND => Instance.StreamSound.EnableCustomStreamSound;

        /// <summary>
        /// Base low-pass filter frequency when on land.
        /// Lower values create more muffled sound when sound is on land.
        /// </summary>
        public static float STREAM_SOUND_LOWPASS_BASE => Instance.StreamSound.LowPassFilterBase;

        /// <summary>
        /// Additional low-pass filter frequency when on land.
        /// Base frequency when submerged in water.
        /// </summary>
        public static float STREAM_SOUND_LOWPASS_MINIMUM => Instance.StreamSound.LowPassFilterMinimum;

        /// <summary>
        /// Distance where sound volume falloff begins.
        /// Sounds beyond this distance start to fade.
        /// </summary>
        public static float STREAM_SOUND_DISTANCE_FALLOFF_START => Instance.StreamSound.DistanceFalloffStart;

        /// <summary>
        /// Distance where sound volume falloff ends.
        /// Sounds beyond this distance are at their minimum volume.
        /// </summary>
        public static float STREAM_SOUND_DISTANCE_FALLOFF_END => Instance.StreamSound.DistanceFalloffEnd;

        // ==========================================
        // FIXED CONSTANTS (DO NOT MODIFY)
        // ==========================================

        // Mathematical and system constants that should never be changed
        public static int DRAIN_DETECTION_OCEAN_OPACITY_THRESHOLD => 245;

        
        /// <summary>
        /// Final water flow stage index for accessing complete flow data.
        /// This is the last stage created by FlowStageProcessor: 2 pre-stages + all post-stages.
        /// </summary>
        public static int FINAL_WATERFLOW_STAGE_INDEX => PRE_FLOW_STAGES + FLOW_STAGE_ITERATIONS_PER_CHUNK - 1;

        /// <summary>
        /// Distance in a "straight line" that a main stream will iterate through, resolving collisions with 
        /// other streams, nudging, and binding to other streams.
        /// </summary>
        public static int MAIN_STREAM_PATH_ITERATION_DISTANCE => MAX_STREAM_LENGTH;

        /// <summary>
        /// Buffer around each path point that no other streams can occupy.
        /// </summary>
        public static int STREAM_GENERATION_BUFFER_BETWEEN_STREAMS => 2;
        
        /// <summary>
        /// Multiplier for cache sizing. Currently at 2
        /// </summary>
        public static int STREAM_MAP_SIZE_MULTIPLIER => 2;

        /// <summary>
        /// Fade end distance for stream mound suppression.
        /// This controls how close to the stream bank the suppression effect ends.
        /// The effect is strongest at the stream edge and fades out over this distance.
        /// </summary>
        public static int STREAM_MOUND_SUPPRESSION_FADE_END => 40;

        /// <summary>
        /// Debug Map Resolution in pixels.
        /// Lower values create faster generation but lower resolution maps
        /// </summary>
        public static int DEBUG_MAP_RESOLUTION_IN_PIXELS => 1024;

        /// <summary>
        /// Grid size for stream vector visualization in debug maps.
        /// Determines spacing between arrow indicators showing stream flow direction.
        /// </summary>
        public static int DEBUG_MAP_VECTOR_GRID_SIZE => 21;

        /// <summary>
        /// Extra segment sample distance for coastal calculations during landform generation.
        /// </summary>
        public static int STORY_STRUCTURE_COASTAL_SAMPLE_DISTANCE => 37;

        /// <summary>
        /// Fade radius for coastal effects during landform generation.
        /// </summary>
        public static int STORY_STRUCTURE_COASTAL_FADE_RADIUS => 40;




        // ==========================================
        // EROSION SETTINGS
        // ==========================================
        // Voronoi-based ridge and gully generation parameters
        //
        // Configuration Flow:
        // 1. Configuration settings → 2. Noise setup → 3. Enhancement → 4. Application

        // BASE EROSION CONTROLS
        /// <summary>
        /// Whether to enable erosion ridge and gully effects.
        /// When enabled, Voronoi noise is processed and applied to terrain.
        /// When disabled, terrain remains unmodified.
        /// </summary>
        public static bool EROSION_ENABLED => Instance.TerrainErosion.Enabled;

        /// <summary>
        /// Overall strength of erosion ridge and gully effects.
        /// Scales the Voronoi noise value before applying to terrain.
        /// </summary>
        public static float EROSION_STRENGTH => Instance.TerrainErosion.Strength;

        /// <summary>
        /// Terrain chunk size used when sampling slopes for erosion.
        /// </summary>
        public static TerrainChunkSize EROSION_SLOPE_RESOLUTION => (TerrainChunkSize)Instance.TerrainErosion.SlopeResolution;

        /// <summary>
        /// Frequency of the Voronoi cells used for erosion.
        /// </summary>
        public static float EROSION_CELL_FREQUENCY => Instance.TerrainErosion.CellFrequency;

        /// <summary>
        /// Number of erosion noise octaves.
        /// </summary>
        public static int EROSION_OCTAVE_COUNT => Instance.TerrainErosion.OctaveCount;

        /// <summary>
        /// Amount of detail carried into successive erosion octaves.
        /// </summary>
        public static float EROSION_DETAIL => Instance.TerrainErosion.Detail;

        /// <summary>
        /// Frequency multiplier between successive erosion octaves.
        /// </summary>
        public static float EROSION_LACUNARITY => Instance.TerrainErosion.Lacunarity;

        /// <summary>
        /// Strength of branching in the erosion gully pattern.
        /// </summary>
        public static float EROSION_BRANCH_STRENGTH => Instance.TerrainErosion.BranchStrength;

        /// <summary>
        /// How smooth or accentuated of a slope our noise starts with in gully creation areas (wide dips in the terrain)
        /// </summary>
        public static float EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE => Instance.TerrainErosion.ErosionSlopeSensitivityInitialOctave;

        /// <summary>
        /// How smooth or accentuated of a slope our noise will follow during details in gully creation areas (wide dips in the terrain)
        /// </summary>
        public static float EROSION_SLOPE_SENSITIVITY_SUCCESSIVE_OCTAVES => Instance.TerrainErosion.ErosionSlopeSensitivitySuccessiveOctaves;

        /// <summary>
        /// Strength of ridge section of our erosion modifications (the positive additions) in the initial octave of our erosion noise maps.
        /// </summary>
        public static float RIDGE_MAP_SENSITIVITY_INITIAL_OCTAVE => Instance.TerrainErosion.RidgeMapSensitivityInitialOctave;

        /// <summary>
        /// Strength of ridge section of our erosion modifications in the successive octaves of erosion modifications
        /// </summary>
        public static float RIDGE_MAP_SENSITIVITY_SUCCESSIVE_OCTAVES => Instance.TerrainErosion.RidgeMapSensitivitySuccessiveOctaves;

        /// <summary>
        /// Sensitivity for erosion slope calculation in the initial octave.
        /// </summary>
        public static float EROSION_BOUNDARY_ROUNDING_INITIAL_OCTAVE => Instance.TerrainErosion.ErosionBoundaryRoundingInitialOctave;

        /// <summary>
        /// Noise size changes multiplier affecting slope erosion in successive octaves.
        /// </summary>
        public static float EROSION_BOUNDARY_ROUNDING_SUCCESSIVE_OCTAVES => Instance.TerrainErosion.ErosionBoundaryRoundingSuccessiveOctaves;

        /// <summary>
        /// Minimum frequency before full noise treatment in erosion algorithm.
        /// Below this slope, erosion is scaled by slopeFactor (0-1).
        /// </summary>
        public static float EROSION_WAVE_MIN_FREQUENCY => Instance.TerrainErosion.ErosionWaveMinFrequency;

        /// <summary>
        /// Slope value where erosion is fully applied (slopeFactor = 1.0).
        /// Balances vertical similarity to realistic erosion (similar to river delta sediment settling spread)
        /// which want a soft meandering curve, or lower numbers could say emphasize on physically steeper underlying terrain of cliffs and 
        /// mountains and slants.
        /// </summary>
        public static float FULL_EROSION_WAVE_FREQUENCY_AT_THIS_STEEPNESS => Instance.TerrainErosion.FullErosionWaveFrequencyAtThisSteepness;

        /// <summary>
        /// Multiplier for terrain steepness effect on erosion wave height reduction.
        /// </summary>
        public static float STEEPNESS_EFFECT_ON_EROSION_WAVE_FREQUENCY => Instance.TerrainErosion.SteepnessEffectOnErosionWaveFrequency;

        /// <summary>
        /// MassPowerBeforeFade galculation: Massive terrain edge spikes or dips are avoided by doing this. 
        /// Fade toward power 1 for wider gullies on flat lands
        /// </summary>
        public static float GULLY_FADE_ON_FLAT_SLOPES => Instance.TerrainErosion.GullyFadeOnFlatSlopes;

        /// <summary>
        /// Terrain steepness threshold for dampening gullies on flat slopes.
        /// </summary>
        public static float GULLY_FADE_SLOPE_THRESHOLD => Instance.TerrainErosion.GullyFadeSlopeThreshold;

        /// <summary>
        /// MassPowerBeforeFade galculation: Massive terrain edge spikes or dips are avoided by doing this. 
        /// Fade erosion toward no power before steep terrain.
        /// </summary>
        public static float STEEP_SLOPE_FADE_START => Instance.TerrainErosion.SteepSlopeFadeStart;

        /// <summary>
        /// Steepness value where fade is fully removed.
        /// </summary>
        public static float STEEP_SLOPE_FADE_END => Instance.TerrainErosion.SteepSlopeFadeEnd;

        /// <summary>
        /// Controls the overall roundness of the ridge section of our erosion modifications (the positive additions)
        /// 1.0 for best performance and stability
        /// When at 1.0, naturally due to post-process pass there is no true rounding occuring by default.
        /// The stability of our terrain checks ensures rounding is performed only when appropriate.
        /// 2+ for greater roundness of the top edge of hills. Below these bounds, our step-noising algorithm may perform weird visual artifacts.
        /// </summary>
        public static float EROSION_RIDGE_ROUNDING => Instance.TerrainErosion.RidgeRounding;

        /// <summary>
        /// Controls the overall roundness of the gully section of our erosion modifications (the negative reductions like canyons).
        /// 1.0 for best performance and stability
        /// When at 1.0, naturally due to post-process pass there is no true rounding occuring by default.
        /// The stability of our terrain checks ensures rounding is performed only when appropriate.
        /// 2+ for greater roundness of the top edge of hills. Below these bounds, our step-noising algorithm may perform weird visual artifacts.
        /// </summary>
        public static float EROSION_GULLY_ROUNDING => Instance.TerrainErosion.GullyRounding;
    }
}
