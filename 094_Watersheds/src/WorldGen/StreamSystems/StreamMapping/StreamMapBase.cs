using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Threading.Tasks;
using Vintagestory.API.MathTools;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems.StreamMapping.Meandering;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Terrain;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping {
    /// <summary>
    /// Abstract base class for stream maps that provides common functionality for generating
    /// stream networks with different coordinate systems (pixel vs chunk coordinates).
    /// </summary>
    /// <typeparam name="TCoordinate">The type of coordinate system (PixelMapCoordinate or ChunkGenerationMapCoordinate)</typeparam>
    public abstract partial class StreamMapBase<TCoordinate> : IDisposable where TCoordinate : IChunkCoordinate {
        #region Core Data Members

        // Disposal flag
        private bool disposed = false;

        // Core stream data
        protected readonly ConcurrentHashSet<StreamChunkSection<TCoordinate>> streamMapChunkSections;

        // Stream geometry data
        protected readonly int chunksInMapRowOrColumn;

        // Stream width/fade parameters (initialized from config at construction)
        protected readonly float streambedWidthAtAnchor;
        protected readonly float bankWidthAtAnchor;
        protected readonly float valleyWidthAtAnchor;

        // Shared noise configuration
        protected readonly StreamShapeNoise streamShapeNoise;

        protected readonly StreamCoordinateTransformerBase<TCoordinate> coordinateTransformer;

        // Tributary flag
        protected readonly bool isTributary;

        // Minimum width constraints for the tapering formula
        protected readonly float minimumBedWidth;
        protected readonly float minimumBankWidth;

        // Threshold scalars based on pixel scale
        protected readonly float pixelScaleFactor;

        /// <summary>
        /// Length in chunks used for scaling stream width calculations.
        /// Streams with chunk counts at this length have their configured width values used without scaling.
        /// </summary>
        protected readonly float streamScalingAnchorLength;

        // Whether meander iterations are applied later, one at a time
        protected bool meanderingDeferred;

        #endregion

        #region Public Properties

        /// <summary>The coordinate transformer used for this stream map.</summary>
        public StreamCoordinateTransformerBase<TCoordinate> CoordinateTransformer { get => coordinateTransformer; }

        /// <summary>Indicates whether this stream map is for a tributary stream.</summary>
        public bool IsTributary { get => isTributary; }

        /// <summary>Indicates whether meandering is enabled for this stream.</summary>
        public bool MeanderingEnabled { get => meanderingEnabled; }

        /// <summary>Indicates whether braided stream mode is enabled for this stream.</summary>
        public bool BraidedStreamEnabled { get => braidedStreamEnabled; }

        /// <summary>Indicates whether meander direction is flipped for this stream.</summary>
        public bool MeanderDirectionFlipped { get => meanderDirectionFlipped; }

        /// <summary>The drain X coordinate of the stream network this stream belongs to.</summary>
        public int DrainX { get => drainX; }

        /// <summary>The drain Z coordinate of the stream network this stream belongs to.</summary>
        public int DrainZ { get => drainZ; }

        /// <summary>
        /// Per-stream precomputed distance of each curve point (in pixels) from the drain end of the stream.
        /// </summary>
        public float[] CurvePointDistancesToEnd { get; set; }

        /// <summary>Raw terrain heights at each curve point, pre-smoothing.</summary>
        public int[] CurvePointRawTerrainHeights { get; set; }

        /// <summary>Height differences at curve points after smoothing has been applied.</summary>
        public float[] CurvePointSmoothedHeightDifferences { get; set; }

        /// <summary>Slope-derived Y displacements at each curve point before smoothing.</summary>
        public float[] CurvePointSmoothedSlopeDisplacements { get; set; }

        /// <summary>Additional pool depth at each curve point from meander bends.</summary>
        public float[] CurvePointPoolDepths { get; set; }

        /// <summary>Valley layer data (alpha and position compressed rasters).</summary>
        public StreamLayer Valley { get; set; }

        /// <summary>Bank layer data (alpha and position compressed rasters).</summary>
        public StreamLayer Bank { get; set; }

        /// <summary>
        /// Bed layer data (alpha and position compressed rasters).
        /// </summary>
        public StreamLayer Bed { get; set; }

        /// <summary>
        /// Compressed raster of historical meander path indices per map pixel for the bed layer.
        /// Each pixel value indicates the index of the path that was rendered last at that pixel.
        /// </summary>
        public StreamMapLayerCompressed BedHistoricalPathIndex { get; set; }

        /// <summary>
        /// The chunk points that define this stream.
        /// </summary>
        public StreamChunkSection<TCoordinate>[] ChunkPoints { get; set; }

        /// <summary>
        /// The Bezier curve points generated from the chunk points.
        /// On normal streams, these have one additional point per ChunkSize blocks of length.
        /// On small streams, these have many more points to provide enough detail for layer computation.
        /// </summary>
        public Vector2[] CurvePoints { get; set; }

        /// <summary>
        /// Historical curve point arrays stored during meandering iterations.
        /// Each entry is the curve points state at a captured iteration for the braided
        /// stream system's historical split paths.
        /// </summary>
        public List<Vector2[]> HistoricalCurvePoints { get; protected set; }

        /// <summary>Total width of the map in pixels (including padding).</summary>
        public int WidthPixels { get; }

        /// <summary>Total height of the map in pixels (including padding).</summary>
        public int HeightPixels { get; }

        /// <summary>
        /// The maximum stream size in the drain network this stream was generated from in chunks.
        /// </summary>
        public int MaxStreamSizeInChunks { get; }

        /// <summary>Total size of the map in blocks (including padding).</summary>
        public int MapSize { get; }

        /// <summary>
        /// The size of a chunk in blocks in the drain network this stream was generated from.
        /// </summary>
        public int ChunkSize { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the base stream map with common parameters.
        /// </summary>
        /// <param name="streamMapChunkSections">The set of chunk sections that define this stream.</param>
        /// <param name="coordinateTransformer">The coordinate transformer for this stream.</param>
        /// <param name="maxStreamSizeInChunks">The maximum stream size in chunks.</param>
        /// <param name="drainX">The drain X coordinate.</param>
        /// <param name="drainZ">The drain Z coordinate.</param>
        /// <param name="isTributary">Whether this is a tributary stream.</param>
        /// <param name="deferMeandering">Whether to defer meandering until all drains are processed. Used to enable
        /// multiple meandering passes across all drains so streams that join middle of other streams don't get 
        /// overwritten by meandering streams.</param>
        protected StreamMapBase(
            ConcurrentHashSet<StreamChunkSection<TCoordinate>> streamMapChunkSections,
            StreamCoordinateTransformerBase<TCoordinate> coordinateTransformer,
            int maxStreamSizeInChunks,
            int drainX,
            int drainZ,
            bool isTributary = false,
            bool deferMeandering = false) {

            meanderingDeferred = deferMeandering;

            this.streamMapChunkSections = streamMapChunkSections;
            this.coordinateTransformer = coordinateTransformer;
            this.MaxStreamSizeInChunks = maxStreamSizeInChunks;
            this.drainX = drainX;
            this.drainZ = drainZ;

            // Read per-stream meandering settings from config
            this.meanderingEnabled = WatershedsConfigAccess.IsMeanderingEnabled(drainX, drainZ);
            this.braidedStreamEnabled = WatershedsConfigAccess.IsBraidedStreamEnabled(drainX, drainZ);
            this.meanderDirectionFlipped = WatershedsConfigAccess.IsMeanderDirectionFlipped(drainX, drainZ);

            // Calculate common dimensions
            ChunkSize = this.coordinateTransformer.ChunkSize;
            // The map spans the largest stream length on each side plus the centre chunk, so with
            // MaxStreamSizeInChunks 10 it is 21 chunks wide; at ChunkSize 32 and one block column
            // per pixel that is 672 pixels.
            chunksInMapRowOrColumn = MaxStreamSizeInChunks * 2 + 1;
            WidthPixels = HeightPixels = chunksInMapRowOrColumn * ChunkSize / this.coordinateTransformer.BlockColumnsPerPixel;
            MapSize = (MaxStreamSizeInChunks * 2 + 1) * ChunkSize;

            // Calculate stream scaling anchor length and streamBedWidthAtAnchor
            int curvePointsPerChunk = this.coordinateTransformer.ChunkSize / 32;
            curvePointsPerChunk = Math.Max(1, curvePointsPerChunk);
            // The anchor length is divided by the points per chunk; for example 40 / 4 = 10.
            streamScalingAnchorLength = (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH / curvePointsPerChunk;
            // A zero or negative configured anchor length would otherwise cause division by zero
            // in every width and noise ratio below.
            if (streamScalingAnchorLength <= 0) {
                streamScalingAnchorLength = 1; // Fallback to avoid division by zero
            }

            // Initialize width parameters - use per-stream scaled values that cap at full strength
            // when the stream reaches STREAM_SCALING_ANCHOR_LENGTH chunks.
            this.isTributary = isTributary;
            // Config widths are in blocks, and multiplying by this factor turns them into pixels;
            // at 4 block columns per pixel a 12-block bed is 3 pixels.
            pixelScaleFactor = 1f / this.coordinateTransformer.BlockColumnsPerPixel;

            if (isTributary) {
                streambedWidthAtAnchor = WatershedsConfigAccess.TRIBUTARY_STREAM_BED_WIDTH_AT_ANCHOR * pixelScaleFactor;
                bankWidthAtAnchor = WatershedsConfigAccess.TRIBUTARY_STREAM_BANK_WIDTH_AT_ANCHOR * pixelScaleFactor;
                valleyWidthAtAnchor = WatershedsConfigAccess.TRIBUTARY_STREAM_VALLEY_WIDTH_AT_ANCHOR * pixelScaleFactor;
                minimumBedWidth = WatershedsConfigAccess.TRIBUTARY_STREAM_MINIMUM_BED_WIDTH * pixelScaleFactor;
                minimumBankWidth = WatershedsConfigAccess.TRIBUTARY_STREAM_MINIMUM_BANK_WIDTH * pixelScaleFactor;
            } else {
                streambedWidthAtAnchor = WatershedsConfigAccess.MAIN_STREAM_BED_WIDTH_AT_ANCHOR * pixelScaleFactor;
                bankWidthAtAnchor = WatershedsConfigAccess.MAIN_STREAM_BANK_WIDTH_AT_ANCHOR * pixelScaleFactor;
                valleyWidthAtAnchor = WatershedsConfigAccess.MAIN_STREAM_VALLEY_WIDTH_AT_ANCHOR * pixelScaleFactor;
                minimumBedWidth = WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BED_WIDTH * pixelScaleFactor;
                minimumBankWidth = WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BANK_WIDTH * pixelScaleFactor;
            }

            streamShapeNoise = WatershedsConfigAccess.STREAM_SHAPE_NOISE;
        }

        /// <summary>
        /// Initializes a stream map from a serialized form without requiring ConcurrentHashSet.
        /// Sets streamMapChunkSections to null since it's only needed during generation.
        /// </summary>
        /// <param name="coordinateTransformer">The coordinate transformer for this stream.</param>
        /// <param name="maxStreamSizeInChunks">The maximum stream size in chunks.</param>
        /// <param name="drainX">The drain X coordinate.</param>
        /// <param name="drainZ">The drain Z coordinate.</param>
        /// <param name="isTributary">Whether this is a tributary stream.</param>
        protected StreamMapBase(
            StreamCoordinateTransformerBase<TCoordinate> coordinateTransformer,
            int maxStreamSizeInChunks,
            int drainX,
            int drainZ,
            bool isTributary) {

            // A map restored from serialized form never runs meander iterations one at a time.
            meanderingDeferred = false;

            // No chunk sections are kept here, so GenerateChunkPoints must not be reached on a map
            // built by this constructor.
            this.streamMapChunkSections = null;
            this.coordinateTransformer = coordinateTransformer;
            this.MaxStreamSizeInChunks = maxStreamSizeInChunks;
            this.drainX = drainX;
            this.drainZ = drainZ;

            this.meanderingEnabled = WatershedsConfigAccess.IsMeanderingEnabled(drainX, drainZ);
            this.braidedStreamEnabled = WatershedsConfigAccess.IsBraidedStreamEnabled(drainX, drainZ);
            this.meanderDirectionFlipped = WatershedsConfigAccess.IsMeanderDirectionFlipped(drainX, drainZ);

            ChunkSize = this.coordinateTransformer.ChunkSize;
            chunksInMapRowOrColumn = MaxStreamSizeInChunks * 2 + 1;
            WidthPixels = HeightPixels = chunksInMapRowOrColumn * ChunkSize / this.coordinateTransformer.BlockColumnsPerPixel;
            MapSize = (MaxStreamSizeInChunks * 2 + 1) * ChunkSize;

            // Calculate stream scaling anchor length and streamBedWidthAtAnchor
            int curvePointsPerChunk = this.coordinateTransformer.ChunkSize / 32;
            curvePointsPerChunk = Math.Max(1, curvePointsPerChunk);
            streamScalingAnchorLength = (float)WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH / curvePointsPerChunk;
            if (streamScalingAnchorLength <= 0) {
                streamScalingAnchorLength = 1; // Fallback to avoid division by zero
            }

            this.isTributary = isTributary;
            pixelScaleFactor = 1f / this.coordinateTransformer.BlockColumnsPerPixel;

            if (isTributary) {
                streambedWidthAtAnchor = WatershedsConfigAccess.TRIBUTARY_STREAM_BED_WIDTH_AT_ANCHOR * pixelScaleFactor;
                bankWidthAtAnchor = WatershedsConfigAccess.TRIBUTARY_STREAM_BANK_WIDTH_AT_ANCHOR * pixelScaleFactor;
                valleyWidthAtAnchor = WatershedsConfigAccess.TRIBUTARY_STREAM_VALLEY_WIDTH_AT_ANCHOR * pixelScaleFactor;
                minimumBedWidth = WatershedsConfigAccess.TRIBUTARY_STREAM_MINIMUM_BED_WIDTH * pixelScaleFactor;
                minimumBankWidth = WatershedsConfigAccess.TRIBUTARY_STREAM_MINIMUM_BANK_WIDTH * pixelScaleFactor;
            } else {
                streambedWidthAtAnchor = WatershedsConfigAccess.MAIN_STREAM_BED_WIDTH_AT_ANCHOR * pixelScaleFactor;
                bankWidthAtAnchor = WatershedsConfigAccess.MAIN_STREAM_BANK_WIDTH_AT_ANCHOR * pixelScaleFactor;
                valleyWidthAtAnchor = WatershedsConfigAccess.MAIN_STREAM_VALLEY_WIDTH_AT_ANCHOR * pixelScaleFactor;
                minimumBedWidth = WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BED_WIDTH * pixelScaleFactor;
                minimumBankWidth = WatershedsConfigAccess.MAIN_STREAM_MINIMUM_BANK_WIDTH * pixelScaleFactor;
            }

            streamShapeNoise = WatershedsConfigAccess.STREAM_SHAPE_NOISE;
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Releases the compressed layer rasters held by this stream map.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the bed, bank, valley and historical path index layers once.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // Dispose can be called more than once, and the layers are released only on the first
            // call.
            if (disposed) {
                return;
            }

            // The layers are disposed only on an explicit Dispose, never when called from a
            // finalizer.
            if (disposing) {
                Bed?.Dispose();
                Bank?.Dispose();
                Valley?.Dispose();
                BedHistoricalPathIndex?.Dispose();
            }

            disposed = true;
        }

        #endregion

        #region Stream Generation Method

        #region Protected Methods

        /// <summary>
        /// Optionally creates a task for stream mouth layer computation.
        /// PixelStreamMap overrides this when spring mouth rendering is enabled.
        /// </summary>
        protected virtual Task? CreateStreamMouthLayerTask() => null;

        protected virtual Action? CreateStreamMouthLayerAction() => null;

        /// <summary>
        /// Generates the complete stream map including chunk points, curve points, and stream layers.
        /// Optionally collects detailed timing data for each phase of generation.
        /// </summary>
        protected void GenerateStreamMap(
            TCoordinate startCoordinate,
            WorldMapCoordinate? lowestPointWorldCoordinate = null,
            StreamProfilingData profilingData = null) {
            DateTime chunkPointsStartTime = DateTime.Now;

            // Generate chunk points based on the specific coordinate system
            ChunkPoints = GenerateChunkPoints(startCoordinate, lowestPointWorldCoordinate);

            if (profilingData != null) {
                profilingData.ChunkPointsTimeMs = (DateTime.Now - chunkPointsStartTime).TotalMilliseconds;
            }

            // At least two chunk points are needed, because the interpolation and the noise fade
            // both index the segment between a point and the next one.
            if (ChunkPoints == null || ChunkPoints.Length < 2) {
                throw new InvalidOperationException($"Cannot generate stream map for stream on drain ({drainX}, {drainZ}) because it only has {ChunkPoints?.Length ?? 0} chunk points.");
            }

            // Initialize curve generation profiling if requested
            if (profilingData != null) {
                profilingData.CurveGeneration = new CurveGenerationProfilingData();
            }

            // Generate curve points using shared logic
            CurvePoints = GenerateCurvePoints(profilingData?.CurveGeneration);

            // Precompute per-curve-point distances from source end for bend pools
            DateTime distStart = DateTime.Now;
            // Distances must exist before pool depths, because CalculateCurvePointPoolDepths reads
            // CurvePointDistancesToEnd.
            CurvePointDistancesToEnd = CalculateCurvePointDistances();
            if (profilingData != null) {
                profilingData.DistanceCalculationTimeMs = (DateTime.Now - distStart).TotalMilliseconds;
            }

            // Bend pool depth needs curvature from finalized CurvePoints —
            // compute AFTER generation so it doesn't get overwritten by any phase
            if (WatershedsConfigAccess.BEND_POOL_ENABLED) {
                // When bend pools are disabled this property keeps its earlier value, which is
                // null on a new map, and SamplePoolDepthAtPixel then returns 0.
                CurvePointPoolDepths = CalculateCurvePointPoolDepths();
            }

            // Initialize layer computation profiling if requested
            if (profilingData != null) {
                profilingData.LayerComputation = new LayerComputationProfilingData();
            }

            (Bed, Bank, Valley) = ComputeLayers(profilingData?.LayerComputation);

            // Stream map has no padding
            DateTime terrainSamplingTimeStart = DateTime.Now;
            // These three steps must run in this order, because each step reads the array the
            // previous one stored, and heights are sampled only after CurvePoints are final.
            CurvePointRawTerrainHeights = GetSampledCurvePointTerrainHeights();
            CurvePointSmoothedHeightDifferences = CalculateSmoothTerrainHeightDifferences();
            CurvePointSmoothedSlopeDisplacements = CalculateSmoothedCurveSlopeDisplacements();
            if (profilingData != null) {
                profilingData.TerrainSamplingTimeMs = (DateTime.Now - terrainSamplingTimeStart).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Generates the ordered chunk points for this stream.
        /// Subclasses override this to provide coordinate-system-specific transformation.
        /// </summary>
        /// <remarks>
        /// Standard implementation delegates to <see cref="StreamPathUtility"/> which
        /// sorts chunk sections and transforms them into pixel coordinates.
        /// </remarks>
        protected virtual StreamChunkSection<TCoordinate>[] GenerateChunkPoints(
            TCoordinate startCoordinate,
            WorldMapCoordinate? lowestPointWorldCoordinate = null) {
            StreamChunkSection<TCoordinate>[] orderedChunkSections = StreamPathUtility.OrderChunkSections(
                startCoordinate, streamMapChunkSections);

            return StreamPathUtility.TransformToChunkPoints(
                orderedChunkSections,
                lowestPointWorldCoordinate,
                coordinateTransformer.WorldChunkToStreamMapCoordinate,
                coordinateTransformer.WorldToPixelCoordinate,
                coordinateTransformer.BlockColumnsPerPixel);
        }

        /// <summary>
        /// Generates curve points from chunk points using Bezier curves.
        /// Shared between regular and temp stream maps.
        /// Detects small streams and increases Bezier resolution accordingly.
        /// Optionally collects timing data for each sub-phase of curve generation.
        /// </summary>
        protected Vector2[] GenerateCurvePoints(CurveGenerationProfilingData profilingData = null) {
            // Check if this is a small stream (increased resolution from curve point resolution)
            int curvePointResolution = coordinateTransformer.ChunkSize / 32;

            // For small streams, interpolate additional control points before Bezier generation
            // This ensures the Bezier curve spans the entire stream distance
            StreamChunkSection<TCoordinate>[] controlPoints;
            // Subdividing only happens when a chunk holds more than one curve point, that is when
            // ChunkSize is at least 64.
            if (curvePointResolution > 1) {
                controlPoints = InterpolateControlPoints(ChunkPoints, curvePointResolution);
            } else {
                controlPoints = ChunkPoints;
            }

            // Small streams get many more Bezier points for better sampling
            int bezierPointCount = (controlPoints.Length + 2) * 32;

            // Generate Bezier curve points
            DateTime bezierStartTime = DateTime.Now;
            Vector2[] baseBezierCurvePoints = BezierCurveUtility.ComputeCurve(controlPoints, bezierPointCount);
            if (profilingData != null) {
                profilingData.BezierComputationTimeMs = (DateTime.Now - bezierStartTime).TotalMilliseconds;
            }

            // Apply natural path variation
            Vector2[] curvePoints = GenerateNaturalPathVariation(baseBezierCurvePoints, profilingData);

            return curvePoints;
        }

        /// <summary>
        /// Interpolates additional points between each pair of chunk points for small streams.
        /// This ensures the generated Bezier curve spans the entire stream distance uniformly.
        /// </summary>
        /// <param name="chunkPoints">The original chunk points from terrain sampling</param>
        /// <param name="pointMultiplier">How many control points to create per original chunk point</param>
        /// <returns>Interpolated chunk points with evenly spaced positions between original points</returns>
        private static StreamChunkSection<TCoordinate>[] InterpolateControlPoints(StreamChunkSection<TCoordinate>[] chunkPoints, int pointMultiplier) {
            // Nothing can be interpolated with fewer than two points or with a multiplier of one,
            // so the input array is returned unchanged.
            if (chunkPoints.Length < 2 || pointMultiplier <= 1) {
                return chunkPoints;
            }

            // The output has Length × multiplier points, so 5 chunk points with multiplier 4
            // become 20 control points.
            int interpolatedCount = chunkPoints.Length * pointMultiplier;
            StreamChunkSection<TCoordinate>[] interpolated = new StreamChunkSection<TCoordinate>[interpolatedCount];

            for (int i = 0; i < interpolatedCount; i++) {
                // Position along the original chunk points (0.0 to chunkPoints.Length - 1)
                float sourcePosition = (float)i / (interpolatedCount - 1) * (chunkPoints.Length - 1);

                // Which original segment this point falls within
                int segmentIndex = Math.Min((int)sourcePosition, chunkPoints.Length - 2);
                // The clamp above puts the final point on the last segment with t = 1, instead of
                // reading past the array end.
                float t = sourcePosition - segmentIndex;

                StreamChunkSection<TCoordinate> start = chunkPoints[segmentIndex];
                StreamChunkSection<TCoordinate> end = chunkPoints[segmentIndex + 1];

                // Interpolate StreamMapCoordinate positions
                int interpX = (int)(start.streamMapCoordinate.Value.X + t * (end.streamMapCoordinate.Value.X - start.streamMapCoordinate.Value.X));
                int interpZ = (int)(start.streamMapCoordinate.Value.Z + t * (end.streamMapCoordinate.Value.Z - start.streamMapCoordinate.Value.Z));
                PixelMapCoordinate interpMapCoord = new PixelMapCoordinate(interpX, interpZ);

                // Interpolate other properties
                float interpHeight = start.heightRange + t * (end.heightRange - start.heightRange);
                double interpFlow = start.flow + t * (end.flow - start.flow);

                // Every interpolated point keeps the world chunk coordinate of the start of its
                // segment; only position, height range and flow are blended.
                interpolated[i] = new StreamChunkSection<TCoordinate>(
                    start.worldChunkCoordinate,
                    interpHeight,
                    interpFlow,
                    interpMapCoord);
            }

            return interpolated;
        }

        /// <summary>
        /// Progressive meandering state: the original Bezier curve points and how many
        /// iterations have been applied so far. Used to generate a variation from the
        /// real terrain-following curve and apply a few more iterations per game tick.
        /// </summary>
        protected Vector2[] originalBezierPoints;
        protected int currentMeanderIteration = 0;

        #region Meandering Configuration

        // Per-stream meandering flags (read once at construction)
        protected readonly bool meanderingEnabled;

        // Per-stream braided stream flag
        protected readonly bool braidedStreamEnabled;

        // Per-stream meander direction flip
        protected readonly bool meanderDirectionFlipped;

        // Per-stream drain coordinates used for config lookups
        protected readonly int drainX;
        protected readonly int drainZ;

        // Meandering threshold distance scalers based on pixel scale;
        protected int meanderingChunkPointCount;
        protected float meanderingMouthFadeDistance;
        protected float meanderingSourceFadeDistance;

        #endregion

        /// <summary>
        /// Generates a natural variation of the Bezier curve using noise-based shape variation.
        /// Applies noise to existing curve points to create bendy path characteristics while
        /// maintaining control over the stream slope.
        /// Also applies meandering algorithm to create realistic stream bends.
        /// </summary>
        /// <param name="baseBezierCurvePoints">The base Bezier curve points to vary</param>
        /// <param name="profilingData">Optional profiling data collection</param>
        /// <returns>Varied curve points with natural path characteristics and meandering effect</returns>
        protected Vector2[] GenerateNaturalPathVariation(Vector2[] baseBezierCurvePoints, CurveGenerationProfilingData profilingData = null) {
            // Generate noise-based shape variation first
            DateTime noiseStartTime = DateTime.Now;
            Vector2[] curvePoints = StreamPathVariation.GenerateNoiseVariation(
                baseBezierCurvePoints,
                streamShapeNoise,
                basePointIndex => CalculateFadedNoiseForBezierPoint(basePointIndex, baseBezierCurvePoints.Length),
                meanderingEnabled);
            
            if (profilingData != null) {
                profilingData.NoiseVariationTimeMs = (DateTime.Now - noiseStartTime).TotalMilliseconds;
            }

            // Store the original Bezier points on the heap so subsequent iterations can restart
            // from them without allocating a new array each time.
            originalBezierPoints = baseBezierCurvePoints;

            // Apply meandering algorithm using sine-generation with iterative crossed-sine generation
            if (meanderingEnabled) {
                if (profilingData != null) {
                    profilingData.Meandering = new MeanderingProfilingData();
                }

                // In deferred mode only the fade settings are prepared here, and the iterations
                // are then driven one at a time through ApplySingleMeanderIteration.
                if (meanderingDeferred) {
                    // Deferred mode: just compute settings, skip meander iterations entirely.
                    InitializeMeanderingSettings();
                    currentMeanderIteration = 0;
                } else {
                    // Apply meandering iterations immediately
                    curvePoints = ApplySineGeneratedCurveMeandering(curvePoints, baseBezierCurvePoints, profilingData?.Meandering);
                }
            }

            return curvePoints;
        }

        /// <summary>
        /// Computes meander iteration settings (chunk-point count, fade distances) without
        /// applying any meander passes. Called when meandering is deferred.
        /// </summary>
        protected void InitializeMeanderingSettings() {
            int streamLength = ChunkPoints.Length;
            int curvePointResolution = coordinateTransformer.ChunkSize / 32;
            int meanderingChunkPointCount = streamLength * curvePointResolution;
            this.meanderingChunkPointCount = meanderingChunkPointCount;

            // The fade distances scale with stream length relative to the anchor; 40 meander
            // points against an anchor of 20 doubles the configured fade distances.
            float anchorConstant = (float)meanderingChunkPointCount / WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;
            float baseMouthFade = braidedStreamEnabled ? WatershedsConfigAccess.BRAIDED_MOUTH_FADE_DISTANCE_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_MOUTH_FADE_DISTANCE_AT_ANCHOR;
            float baseSourceFade = braidedStreamEnabled ? WatershedsConfigAccess.BRAIDED_SOURCE_FADE_DISTANCE_AT_ANCHOR : WatershedsConfigAccess.MEANDERING_SOURCE_FADE_DISTANCE_AT_ANCHOR;
            meanderingMouthFadeDistance = baseMouthFade * anchorConstant * pixelScaleFactor;
            meanderingSourceFadeDistance = baseSourceFade * anchorConstant * pixelScaleFactor;

            // Clear historical curve points for deferred mode
            HistoricalCurvePoints = new List<Vector2[]>();
        }

        /// <summary>
        /// Applies a single meander iteration when deferred mode is active.
        /// Returns true if more iterations remain; false if all have been applied.
        /// </summary>
        public bool ApplySingleMeanderIteration() {
            // Outside deferred mode all iterations have already run inside
            // GenerateNaturalPathVariation, so this call does nothing and returns false.
            if (!meanderingEnabled || !meanderingDeferred) {
                return false;
            }

            int maxIterations = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_MEANDERING_ITERATIONS
                : WatershedsConfigAccess.MEANDERING_ITERATIONS;

            if (currentMeanderIteration >= maxIterations) {
                return false;
            }

            // A zero chunk point count means the settings were never prepared, and a non-positive
            // anchor length would have made the fade distances meaningless.
            if (meanderingChunkPointCount <= 0 || WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH <= 0) {
                return false;
            }

            CurvePoints = MeanderingAlgorithm.ApplyMeandering(
                CurvePoints,
                1,
                meanderingChunkPointCount,
                isTributary,
                streambedWidthAtAnchor,
                pixelScaleFactor,
                meanderingMouthFadeDistance,
                meanderingSourceFadeDistance,
                HeightDifferenceCallback,
                originalBezierPoints,
                braidedStreamEnabled,
                null,
                meanderDirectionFlipped);

            currentMeanderIteration++;

            // Store historical curve points for braided streams: capture every
            // BRAIDED_STREAM_CAPTURE_GAP-th iteration counting back from the final one,
            // keeping at most BRAIDED_STREAM_HISTORICAL_ITERATIONS captures.
            int historicalCapIterations = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_STREAM_HISTORICAL_ITERATIONS
                : 0;

            // CurvePoints now holds the completed meander iteration state.
            if (historicalCapIterations > 0 && currentMeanderIteration < maxIterations) {
                int captureGap = WatershedsConfigAccess.BRAIDED_STREAM_CAPTURE_GAP;
                if (captureGap <= 0) captureGap = 1;
                
                // The final iteration becomes the current path, so captures count back from the one before it.
                int cutoffIteration = maxIterations - 1;

                int stepsBack = cutoffIteration - currentMeanderIteration;
                if (stepsBack >= 0 && stepsBack % captureGap == 0 && stepsBack / captureGap < historicalCapIterations) {
                    // A clone is stored because the next iteration replaces CurvePoints, and the
                    // list is filled oldest first.
                    HistoricalCurvePoints.Add((Vector2[])CurvePoints.Clone());
                }
            }

            return currentMeanderIteration < maxIterations;
        }

        /// <summary>
        /// Returns the number of meander iterations that have been applied to this stream.
        /// </summary>
        public int CurrentMeanderIteration => currentMeanderIteration;

        /// <summary>
        /// Returns true if all meander iterations are complete.
        /// </summary>
        public bool IsMeanderingComplete => currentMeanderIteration >= (braidedStreamEnabled
            ? WatershedsConfigAccess.BRAIDED_MEANDERING_ITERATIONS
            : WatershedsConfigAccess.MEANDERING_ITERATIONS);

        /// <summary>
        /// Recomputes curve point distances from source. Public for deferred meander correction.
        /// </summary>
        public float[] CalculateCurvePointDistancesPublic() {
            return CalculateCurvePointDistances();
        }

        /// <summary>
        /// Recomputes bed/bank/valley layers. Public for deferred meander correction.
        /// </summary>
        public (StreamLayer, StreamLayer, StreamLayer) ComputeLayersPublic(LayerComputationProfilingData profilingData) {
            return ComputeLayers(profilingData);
        }

        /// <summary>
        /// Re-samples curve point terrain heights. Public for deferred meander correction.
        /// </summary>
        public int[] GetSampledCurvePointTerrainHeightsPublic() {
            return GetSampledCurvePointTerrainHeights();
        }


        protected Vector2[] ApplySineGeneratedCurveMeandering(Vector2[] points, Vector2[] originalBezierPoints, MeanderingProfilingData profilingData = null) {
            // At least three points are needed for the meandering algorithm to bend a path;
            // shorter paths come back unchanged.
            if (points.Length < 3) {
                return points;
            }

            // Capture braided mode and iteration count once up front so a concurrent
            // config change cannot shift the iteration count mid-run.
            int meanderingIterations = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_MEANDERING_ITERATIONS
                : WatershedsConfigAccess.MEANDERING_ITERATIONS;

            // Calculate curve point amount for reaching scaling anchor length
            int streamLength = ChunkPoints.Length;
            int curvePointResolution = coordinateTransformer.ChunkSize / 32;
            int meanderingChunkPointCount = streamLength * curvePointResolution;

            // Fade distance anchored to sample-point count from the configured chunk length.
            // Same chunk distance = same fade regardless of resolution.
            float anchorConstant = (float)meanderingChunkPointCount / WatershedsConfigAccess.STREAM_SCALING_ANCHOR_LENGTH;
            float baseMouthFade = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_MOUTH_FADE_DISTANCE_AT_ANCHOR
                : WatershedsConfigAccess.MEANDERING_MOUTH_FADE_DISTANCE_AT_ANCHOR;
            float baseSourceFade = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_SOURCE_FADE_DISTANCE_AT_ANCHOR
                : WatershedsConfigAccess.MEANDERING_SOURCE_FADE_DISTANCE_AT_ANCHOR;
            float meanderingMouthFadeDistance = baseMouthFade * anchorConstant * pixelScaleFactor;
            float meanderingSourceFadeDistance = baseSourceFade * anchorConstant * pixelScaleFactor;
            Vector2[] result = points;

            // Track inner timing data for meandering algorithm
            var innerData = profilingData != null
                ? new MeanderingAlgorithm.MeanderingProfile()
                : null;

            // Determine which passes are captured as historical paths: counting back from the
            // penultimate pass, every BRAIDED_STREAM_CAPTURE_GAP-th pass is stored, up to
            // BRAIDED_STREAM_HISTORICAL_ITERATIONS captures.
            int historicalCapIterations = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_STREAM_HISTORICAL_ITERATIONS
                : 0;
            int captureGap = WatershedsConfigAccess.BRAIDED_STREAM_CAPTURE_GAP;
            if (captureGap <= 0) captureGap = 1;
            // The stored passes match the deferred path: with 10 passes storyEndIndex is 8, and a
            // zero-based pass i corresponds to iteration i + 1 in ApplySingleMeanderIteration.
            int storyEndIndex = meanderingIterations - 2; // penultimate pass

            // Each full run replaces the history, so a second run never appends captures to an
            // older set.
            this.HistoricalCurvePoints = new List<Vector2[]>();

            for (int i = 0; i < meanderingIterations; i++) {
                var iterStart = DateTime.Now;
                result = MeanderingAlgorithm.ApplyMeandering(
                    result,
                    1,
                    meanderingChunkPointCount,
                    isTributary,
                    streambedWidthAtAnchor,
                    pixelScaleFactor,
                    meanderingMouthFadeDistance,
                    meanderingSourceFadeDistance,
                    HeightDifferenceCallback,
                    originalBezierPoints,
                    braidedStreamEnabled,
                    innerData,
                    meanderDirectionFlipped);

                // Store full-width snapshot of this pass's result.
                if (historicalCapIterations > 0 && i <= storyEndIndex) {
                    int stepsBack = storyEndIndex - i;
                    if (stepsBack % captureGap == 0 && stepsBack / captureGap < historicalCapIterations) {
                        HistoricalCurvePoints.Add((Vector2[])result.Clone());
                    }
                }

                if (profilingData != null) {
                    var elapsedMs = (DateTime.Now - iterStart).TotalMilliseconds;
                    profilingData.IterationTimesMs.Add(elapsedMs);
                }
            }

            // Copy inner timing data into the separated profiling structure
            if (profilingData != null && innerData != null) {
                profilingData.SineGenerationTimeMs = innerData.SineGenerationTimeMs;
                profilingData.BitangentDisplacementTimeMs = innerData.BitangentDisplacementTimeMs;
                profilingData.OxbowCutoffTimeMs = innerData.OxbowCutoffTimeMs;
                profilingData.SmoothingTimeMs = innerData.SmoothingTimeMs;
            }

            return result;
        }

        /// <summary>
        /// More efficient height difference method that avoids expensive PixelsToWorldCoordinates calls
        /// Looks up the maximum height range around the curve point via GetMaxHeightRangeInManhattanRadius
        /// </summary>
        private float HeightDifferenceCallback(Vector2 curvePointPixel) {
            // First try exact coordinate match
            WorldMapCoordinate? worldCoord = coordinateTransformer.PixelToWorldCoordinate(SmallStreamCoordinateTransformer.Vector2ToMapCoordinate(curvePointPixel));

            // If exact match fails (curve point slightly out of bounds), clamp within stream bounds and try again
            if (!worldCoord.HasValue) {
                // Points that meander slightly off the map are pulled onto the edge pixel before a
                // second lookup.
                float clampedX = Math.Clamp(curvePointPixel.X, 0, coordinateTransformer.WidthPixels - 1);
                float clampedZ = Math.Clamp(curvePointPixel.Y, 0, coordinateTransformer.HeightPixels - 1);

                worldCoord = coordinateTransformer.PixelToWorldCoordinate(new PixelMapCoordinate(clampedX, clampedZ));

                // If still null (stream bounds issue), return 0 as absolute fallback
                if (!worldCoord.HasValue) {
                    // Returning 0 treats a point that still has no world position as flat terrain
                    // for the meander calculation.
                    return 0f;
                }
            }
            
            WorldMapCoordinate worldChunckCoord = worldCoord.Value;

            TCoordinate mapCoordinate = coordinateTransformer.WorldToMapChunkCoordinate(worldChunckCoord);
            int searchRadius = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_STEEP_TERRAIN_SEARCH_RADIUS
                : WatershedsConfigAccess.MEANDERING_STEEP_TERRAIN_SEARCH_RADIUS;
            float maxHeightRange = (float)GetMaxHeightRangeInManhattanRadius(mapCoordinate, searchRadius);
            return maxHeightRange;
        }

        /// <summary>
        /// Interpolates noise by (point index / total #points) as proxy for distance upstream and calculates
        /// final noise in range 0 - 1 representing percent faded for all noise paramters. Also adds extra
        /// fadeout near source so noise can realign with source.
        /// </summary>
        protected StreamShapeNoise CalculateFadedNoiseForBezierPoint(int bezierPointIndex, int totalBezierPoints) {
            // Calculate the current curve point count-based distance from the drain end
            float curvePointsPerChunk = (float)totalBezierPoints / (ChunkPoints.Length + 2);
            float distanceFromDrain = bezierPointIndex / curvePointsPerChunk;
            // Index 0 lies ChunkPoints.Length + 2 chunks from the mouth and the last index about
            // 0, so noise is strongest at the start of the array and fades toward its end.
            float curvePointDistanceFromMouth = ChunkPoints.Length + 2 - distanceFromDrain;

            // Divide stream Length by anchor length to get percentage scalar
            float scaledStreamLength = curvePointDistanceFromMouth / streamScalingAnchorLength;

            // Use the Bezier point index directly for interpolation
            float bezierProgression = (float)bezierPointIndex / (totalBezierPoints - 1);

            // Calculate position in terms of original chunk points
            float chunkPointPosition = bezierProgression * (ChunkPoints.Length - 1);
            int chunkIndexA = (int)Math.Floor(chunkPointPosition);
            int chunkIndexB = Math.Min(chunkIndexA + 1, ChunkPoints.Length - 1);
            float interpolationFactor = chunkPointPosition - chunkIndexA;

            // Calculate the current stream height range for faded noise and fade it out if it exceeds threshold.
            float heightRangeA = ChunkPoints[chunkIndexA].heightRange;
            float heightRangeB = ChunkPoints[chunkIndexB].heightRange;
            float streamHeightRange = GameMath.Lerp(heightRangeA, heightRangeB, interpolationFactor);
            // A height range at or above MAX_HEIGHT_RANGE_FOR_NOISE_FADEOUT removes the noise
            // entirely, and a flat section keeps the full amount.
            float noiseFactorAbovePixelDepthThreshold = 1.0f - Math.Clamp(streamHeightRange / WatershedsConfigAccess.MAX_HEIGHT_RANGE_FOR_NOISE_FADEOUT, 0, 1);
            noiseFactorAbovePixelDepthThreshold = (float)Math.Pow(noiseFactorAbovePixelDepthThreshold, WatershedsConfigAccess.HEIGHT_RANGE_SCALAR_POWER);
            // Lengths past the anchor give a base above 1, so the faded percent can go over 1 and
            // increase the displacement and lacunarity beyond their configured values.
            scaledStreamLength = (float)Math.Pow(scaledStreamLength, WatershedsConfigAccess.STREAM_LENGTH_SCALAR_POWER);

            float fadedPercent = noiseFactorAbovePixelDepthThreshold * scaledStreamLength;

            // Fade noise in over the first CONNECTION_POINT_NOISE_FADE_DISTANCE points
            // near shared connection points between streams
            // using Hermite smoothstep interpolation (3t² - 2t³) to avoid jitters from
            // the linear fade derivative discontinuity.
            float connectionPointNoiseFadeConstant = 1.0f;
            if (bezierPointIndex < WatershedsConfigAccess.CONNECTION_POINT_NOISE_FADE_DISTANCE) {
                float t = (float)bezierPointIndex / (float)WatershedsConfigAccess.CONNECTION_POINT_NOISE_FADE_DISTANCE;
                // This is smoothstep: at t = 0.25 it gives 0.156, and at t = 0.5 it gives 0.5, so
                // the noise starts at zero at index 0 and has zero slope there.
                connectionPointNoiseFadeConstant = t * t * (3f - 2f * t);
            }

            StreamShapeNoise fadedStreamShapeNoise = new StreamShapeNoise() {
                scale = streamShapeNoise.scale,                // Keep frequency constant
                octaves = streamShapeNoise.octaves,            // Keep detail level constant
                persistence = streamShapeNoise.persistence,    // Keep frequency relationship constant
                lacunarity = GameMath.Lerp(1.0f, streamShapeNoise.lacunarity, fadedPercent),
                displacement = streamShapeNoise.displacement * pixelScaleFactor * fadedPercent * connectionPointNoiseFadeConstant
            };

            return fadedStreamShapeNoise;
        }

        /// <summary>
        /// Finds the raw index of the curve point nearest to given world coordinate as well as its distance.
        /// </summary>
        /// <param name="x">The x coordinate of the world position</param>
        /// <param name="z">The z coordinate of the world position</param>
        /// <returns>Tuple of (index, distance) for the nearest curve point</returns>
        public (int index, float distance) FindNearestCurvePointForWaterHeight(float x, float z, float? distanceFromValleyStart) {
            if (distanceFromValleyStart != null) {
                // The walk back is capped at 15 blocks, and it is then scaled by 0.3, so the
                // largest shift is 4.5 blocks converted to pixels.
                var walkbackDistance = 15;
                distanceFromValleyStart = Math.Clamp(distanceFromValleyStart.Value, 0, walkbackDistance);

                // 1. Find the closest point on the stream
                var (baseIndex, baseDistance) = FindNearestCurvePoint(x, z);

                // 2. Find the stream's *actually spatial* flow direction at this point.
                //    Looking ahead +2 indices strips away intrabend meandering S-waves
                //    and retains the true drop-line towards the mouth.
                Vector2 streamFlowDirection;
                // The flow direction needs the point two steps ahead, so the last two curve points
                // return the nearest point without any walk back.
                if (baseIndex < this.CurvePoints.Length - 2) {
                    streamFlowDirection = Vector2.Normalize(this.CurvePoints[baseIndex + 2] - this.CurvePoints[baseIndex]);
                } else {
                    // At the downstream mouth, just use the base index
                    return (baseIndex, baseDistance);
                }

                // 3. Walk back upstream along the macro stream flow to find the "valley" start point
                var walkbackDistancePixels = distanceFromValleyStart.Value * pixelScaleFactor;
                var walkbackMultiplier = 0.3f;
                Vector2 walkbackPoint = new Vector2(x, z) - streamFlowDirection * walkbackDistancePixels * walkbackMultiplier;
                var (adjustedIndex, adjustedDistance) = FindNearestCurvePoint(walkbackPoint.X, walkbackPoint.Y);

                return (adjustedIndex, adjustedDistance);
            } else {
                // Normal water point for water fill calculation - use direct curve point detection
                var (index, distance) = FindNearestCurvePoint(x, z);

                return (index, distance);
            }
        }

        /// <summary>
        /// Finds the nearest curve point to given world coordinate.
        /// </summary>
        public (int index, float distance) FindNearestCurvePoint(float x, float z) {
            // On an empty curve this returns index 0 with a very large distance, so callers must
            // make sure CurvePoints has entries.
            int bestIndex = 0;
            float bestDistanceSquared = float.MaxValue;

            // Find the closest curve point
            for (int i = 0; i < CurvePoints.Length; i++) {
                float deltaX = CurvePoints[i].X - x;
                float deltaZ = CurvePoints[i].Y - z;
                float distanceSquared = deltaX * deltaX + deltaZ * deltaZ;

                if (distanceSquared < bestDistanceSquared) {
                    bestDistanceSquared = distanceSquared;
                    bestIndex = i;
                }
            }

            return (bestIndex, MathF.Sqrt(bestDistanceSquared));
        }

        /// <summary>
        /// Finds the nearest index and distance on a specific array of path-like points.
        /// Reused by varied historical stream paths (such as braided split paths) for accurate smoothness,
        /// spatial distance-to-centerline, and to ensure seamless alignment with full-resolution tunnel collision.
        /// </summary>
        /// <param name="curvePoints">List of points defining the path/centerline.</param>
        /// <param name="x">World X coordinate.</param>
        /// <param name="z">World Z coordinate.</param>
        /// <returns>Tuple of (index, distance) for the nearest curve point.</returns>
        public static (int index, float distance) FindNearestCurvePointOnPath(Vector2[] curvePoints, float x, float z) {
            if (curvePoints == null || curvePoints.Length == 0) {
                // Here an empty or null path is signalled with index -1 and float.MaxValue, which
                // callers must check before indexing.
                return (-1, float.MaxValue);
            }

            int bestIndex = 0;
            float bestDistanceSquared = float.MaxValue;

            for (int i = 0; i < curvePoints.Length; i++) {
                float deltaX = curvePoints[i].X - x;
                float deltaZ = curvePoints[i].Y - z;
                float distanceSquared = deltaX * deltaX + deltaZ * deltaZ;

                if (distanceSquared < bestDistanceSquared) {
                    bestDistanceSquared = distanceSquared;
                    bestIndex = i;
                }
            }

            return (bestIndex, MathF.Sqrt(bestDistanceSquared));
        }

        /// <summary>
        /// Returns the largest absolute smoothed height difference within searchRadius points on
        /// each side, clipped to the array bounds, or 0 when heights are not yet computed.
        /// </summary>
        public float GetMaxSteepnessNearCurvePoint(int curvePointIndex, int searchRadius) {
            if (CurvePointSmoothedHeightDifferences == null || CurvePointSmoothedHeightDifferences.Length == 0) {
                return 0f;
            }

            int startIndex = Math.Max(0, curvePointIndex - searchRadius);
            int endIndex = Math.Min(CurvePointSmoothedHeightDifferences.Length - 1, curvePointIndex + searchRadius);

            float maxSteepness = 0f;
            for (int i = startIndex; i <= endIndex; i++) {
                float steepness = MathF.Abs(CurvePointSmoothedHeightDifferences[i]);
                if (steepness > maxSteepness) {
                    maxSteepness = steepness;
                }
            }

            return maxSteepness;
        }

        /// <summary>
        /// Returns the meander-bend pool depth at the given map pixel position, scaled by bed alpha.
        /// Returns 0 when pools are disabled or no pool data exists.
        /// </summary>
        public float SamplePoolDepthAtPixel(float pixelX, float pixelZ, float bedAlpha) {
            if (CurvePointPoolDepths == null || CurvePointPoolDepths.Length == 0) {
                return 0f;
            }

            int nearestIndex = FindNearestCurvePoint(pixelX, pixelZ).index;

            if (nearestIndex < 0 || nearestIndex >= CurvePointPoolDepths.Length) {
                return 0f;
            }

            float rawPoolDepth = CurvePointPoolDepths[nearestIndex];
            return rawPoolDepth * bedAlpha;
        }

        /// <summary>
        /// Returns the curve points for a historical split path at the given index.
        /// Indices outside the historical paths return the current curve points.
        /// </summary>
        public Vector2[] GetCurvePointsForHistoricalPathIndex(int pathIndex) {
            int historicalCount = HistoricalCurvePoints?.Count ?? 0;
            // Any index outside the stored history, including the current path's index
            // historicalCount and negative values, returns CurvePoints.
            if (pathIndex >= 0 && pathIndex < historicalCount) {
                return HistoricalCurvePoints![pathIndex];
            }
            return CurvePoints;
        }

        /// <summary>Total meander paths available for nearest-path comparison (historical + current).</summary>
        public int TotalPathCount => (HistoricalCurvePoints?.Count ?? 0) + 1;

        /// <summary>
        /// Calculates the distance from the mouth of the stream for each curve point, which can be used to determine the "distance from valley start" for water seeding.
        /// Distances are in pixels, so they can be converted to meters using the stream's pixel scale.
        /// </summary>
        protected float[] CalculateCurvePointDistances() {
            float[] distances = new float[CurvePoints.Length];

            // First point is at distance 0 from valley start
            distances[0] = 0f;

            // Calculate cumulative distance for each subsequent point
            float cumulativeDistance = 0f;
            for (int i = 1; i < CurvePoints.Length; i++) {
                float deltaX = CurvePoints[i].X - CurvePoints[i - 1].X;
                float deltaZ = CurvePoints[i].Y - CurvePoints[i - 1].Y;
                float segmentDistance = MathF.Sqrt(deltaX * deltaX + deltaZ * deltaZ);
                cumulativeDistance += segmentDistance;
                distances[i] = cumulativeDistance;
            }

            return distances;
        }

        #region Layer Computation Methods

        #region Layer Computation

        /// <summary>
        /// Computes the three layer rasters (bed, bank, valley) for this stream map.
        /// Optionally collects detailed timing data for each layer computation phase.
        /// </summary>
        protected virtual (StreamLayer bed, StreamLayer bank, StreamLayer valley) ComputeLayers(LayerComputationProfilingData profilingData = null) {
            // Number of sections to break polyline into for width changes within one pass
            int numberOfWidthChangeSections = ChunkPoints.Length * 8;

            // Every raster is WidthPixels × HeightPixels ushorts, so one map of 672 × 672 pixels
            // needs seven arrays of 451,584 entries each.
            int totalPixels = WidthPixels * HeightPixels;

            ushort[] bedAlphaPixels = null, bedPositionBetweenDrainAndSourceRatioPixels = null, bedHistoricalPathIndexPixels = null;
            ushort[] bankAlphaPixels = null, bankPositionBetweenDrainAndSourceRatioPixels = null;
            ushort[] valleyAlphaPixels = null, valleyPositionBetweenDrainAndSourceRatioPixels = null;

            try {
                // ArrayPool may hand back arrays longer than totalPixels and with old contents,
                // which is why only the first totalPixels entries are cleared below and used
                // afterwards.
                bedAlphaPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);
                bedPositionBetweenDrainAndSourceRatioPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);
                bedHistoricalPathIndexPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);
                bankAlphaPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);
                bankPositionBetweenDrainAndSourceRatioPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);
                valleyAlphaPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);
                valleyPositionBetweenDrainAndSourceRatioPixels = ArrayPool<ushort>.Shared.Rent(totalPixels);

                // The layer computation accumulates into these buffers, so leftover values from an
                // earlier rent would show up as stray bed, bank or valley pixels.
                Array.Clear(bedAlphaPixels, 0, totalPixels);
                Array.Clear(bedPositionBetweenDrainAndSourceRatioPixels, 0, totalPixels);
                Array.Clear(bedHistoricalPathIndexPixels, 0, totalPixels);
                Array.Clear(bankAlphaPixels, 0, totalPixels);
                Array.Clear(bankPositionBetweenDrainAndSourceRatioPixels, 0, totalPixels);
                Array.Clear(valleyAlphaPixels, 0, totalPixels);
                Array.Clear(valleyPositionBetweenDrainAndSourceRatioPixels, 0, totalPixels);

            // When braided, draw historical paths first (at reduced opacity) so the current path
            // wins pixel-by-pixel at shared locations — acting as beautiful laid-down braids of riverbed.
            int historicalCount = HistoricalCurvePoints?.Count ?? 0;
            var pathsToRender = new List<(Vector2[] points, float opacity, ushort pathIndex)>();
            float minOpacity = WatershedsConfigAccess.BRAIDED_STREAM_MIN_OPACITY;
            float maxOpacity = WatershedsConfigAccess.BRAIDED_STREAM_MAX_OPACITY;
            // Historical opacity rises linearly with age but never reaches maxOpacity, because t
            // stops at (count-1)/count; with 4 historical paths t is 0, 0.25, 0.5 and 0.75.
            for (int h = 0; h < historicalCount; h++) {
                float t = (float)h / historicalCount;
                float opacity = minOpacity + (maxOpacity - minOpacity) * t;
                pathsToRender.Add((HistoricalCurvePoints[h], opacity, (ushort)h));
            }
            // Current path always last, at full opacity
            pathsToRender.Add((CurvePoints, 1.0f, (ushort)historicalCount));

            ParallelOptions parallelOptions = new ParallelOptions() {
                MaxDegreeOfParallelism = WatershedsMod.MaxThreads
            };

            Action? streamMouthAction = CreateStreamMouthLayerAction();

            Action[] renderActions = [
                () =>
                {
                    DateTime bedStartTime = DateTime.Now;
                    Dictionary<(int, int), StreamLayerComputation.BrushPatterns> brushPatternCache = new();

                    foreach ((Vector2[] pathCurvePoints, float alphaMultiplier, ushort pathIndexForLayer) in pathsToRender) {
                        // Each path is split into numberOfWidthChangeSections runs of curve points
                        // so the width can taper along the stream; section lengths are fractional,
                        // so 100 points in 16 sections gives runs of 6 or 7 points.
                        float sectionLength = (float)pathCurvePoints.Length / numberOfWidthChangeSections;
                        for (int s = 0; s < numberOfWidthChangeSections; s++) {
                            int startIdx = (int)(s * sectionLength);
                            int endIdx = (int)((s + 1) * sectionLength);
                            // The last section takes every remaining point so truncating to int
                            // never drops the tail of the path.
                            int count = (s == numberOfWidthChangeSections - 1) ? (pathCurvePoints.Length - startIdx) : (endIdx - startIdx);

                            float t = (float)s / numberOfWidthChangeSections;
                            // Section 0 maps to the full chunk length and the last section maps
                            // close to zero, so widths are largest at the start of the point array
                            // and shrink toward its end.
                            float chunkPointPosition = (1.0f - t) * ChunkPoints.Length;
                            // The ratio is not capped at 1, so streams longer than the anchor
                            // length get widths beyond the configured anchor width; with 20 chunk
                            // points and an anchor of 10 the first section uses ratio 2.
                            float scalingAnchorRatio = chunkPointPosition / streamScalingAnchorLength;

                            float maxWidth = minimumBedWidth + (streambedWidthAtAnchor - minimumBedWidth) * scalingAnchorRatio;
                            // Only a lower bound applies, so short sections never fall below the
                            // minimum bed width, even when the ratio goes toward zero.
                            maxWidth = Math.Max(minimumBedWidth, maxWidth);

                            StreamLayerComputation.ComputeStreamLayerSection(
                                pathCurvePoints,
                                startIdx,
                                count,
                                WidthPixels,
                                HeightPixels,
                                maxWidth,
                                0f,
                                scalingAnchorRatio,
                                bedAlphaPixels,
                                bedPositionBetweenDrainAndSourceRatioPixels,
                                alphaMultiplier,
                                bedHistoricalPathIndexPixels,
                                pathIndexForLayer,
                                brushPatternCache);
                        }
                    }

                    if (profilingData != null) {
                        profilingData.BedLayerTimeMs = (DateTime.Now - bedStartTime).TotalMilliseconds;
                    }
                },
                () =>
                {
                    DateTime bankStartTime = DateTime.Now;
                    Dictionary<(int, int), StreamLayerComputation.BrushPatterns> brushPatternCache = new();

                    foreach ((Vector2[] pathCurvePoints, float alphaMultiplier, _) in pathsToRender) {
                        float sectionLength = (float)pathCurvePoints.Length / numberOfWidthChangeSections;
                        for (int s = 0; s < numberOfWidthChangeSections; s++) {
                            int startIdx = (int)(s * sectionLength);
                            int endIdx = (int)((s + 1) * sectionLength);
                            int count = (s == numberOfWidthChangeSections - 1) ? (pathCurvePoints.Length - startIdx) : (endIdx - startIdx);

                            float t = (float)s / numberOfWidthChangeSections;
                            float chunkPointPosition = (1.0f - t) * ChunkPoints.Length;
                            float scalingAnchorRatio = chunkPointPosition / streamScalingAnchorLength;

                            float maxBedWidth = minimumBedWidth + (streambedWidthAtAnchor - minimumBedWidth) * scalingAnchorRatio;
                            // The bank is drawn from the bed width outward to its own width, so
                            // both widths taper with the same ratio and the same minimums.
                            float maxWidth = minimumBankWidth + (bankWidthAtAnchor - minimumBankWidth) * scalingAnchorRatio;
                            maxBedWidth = Math.Max(minimumBedWidth, maxBedWidth);
                            maxWidth = Math.Max(minimumBankWidth, maxWidth);

                            StreamLayerComputation.ComputeStreamLayerSection(
                                pathCurvePoints,
                                startIdx,
                                count,
                                WidthPixels,
                                HeightPixels,
                                maxWidth,
                                maxBedWidth,
                                scalingAnchorRatio,
                                bankAlphaPixels,
                                bankPositionBetweenDrainAndSourceRatioPixels,
                                alphaMultiplier,
                                null,
                                0,
                                brushPatternCache);
                        }
                    }

                    if (profilingData != null) {
                        profilingData.BankLayerTimeMs = (DateTime.Now - bankStartTime).TotalMilliseconds;
                    }
                },
                () =>
                {
                    DateTime valleyStartTime = DateTime.Now;
                    Dictionary<(int, int), StreamLayerComputation.BrushPatterns> brushPatternCache = new();

                    float minValleyMultiplier = 0.01f;
                    float valleyGrowthCurve = 0.45f;

                    foreach ((Vector2[] pathCurvePoints, float alphaMultiplier, _) in pathsToRender) {
                        float sectionLength = (float)pathCurvePoints.Length / numberOfWidthChangeSections;
                        for (int s = 0; s < numberOfWidthChangeSections; s++) {
                            // The valley loop draws every section except the last one.
                            if (s != numberOfWidthChangeSections - 1) {
                                int startIdx = (int)(s * sectionLength);
                                int endIdx = (int)((s + 1) * sectionLength);
                                int count = endIdx - startIdx;

                                float t = (float)s / numberOfWidthChangeSections;
                                float chunkPointPosition = (1.0f - t) * ChunkPoints.Length;

                                // Since chunkPointPosition is inverted, downstream is low index, upstream is high index.
                                // We want steeper valleys as we approach the mouth (lower indices).
                                float normalizedDistanceFromMouth = chunkPointPosition / ChunkPoints.Length; // 0 at mouth, 1 at source
                                // With valleyGrowthCurve 0.45, a section halfway along gives
                                // 0.5^0.45 ≈ 0.73, then × 1.125 ≈ 0.82; the clamp keeps the factor
                                // between 0.01 and 1.
                                float convergenceCurve = (float)Math.Pow(normalizedDistanceFromMouth, valleyGrowthCurve);
                                convergenceCurve *= 1.125f; // Offset to allow middle sections to grow wider
                                convergenceCurve = Math.Clamp(convergenceCurve, minValleyMultiplier, 1.0f);

                                // The convergence factor narrows only the inner bank edge of the
                                // valley; the outer valley width below still uses the plain length
                                // ratio.
                                float scalingAnchorRatio = (chunkPointPosition / streamScalingAnchorLength) * convergenceCurve;

                                float maxBankWidth = minimumBankWidth + (bankWidthAtAnchor - minimumBankWidth) * scalingAnchorRatio;
                                maxBankWidth = Math.Max(minimumBankWidth, maxBankWidth);

                                float valleyScalingAnchorRatio = chunkPointPosition / streamScalingAnchorLength;
                                // The valley width has no minimum and no lower clamp, so it goes
                                // toward zero as chunkPointPosition does.
                                float maxValleyWidth = valleyWidthAtAnchor * valleyScalingAnchorRatio;

                                StreamLayerComputation.ComputeStreamLayerSection(
                                    pathCurvePoints,
                                    startIdx,
                                    count,
                                    WidthPixels,
                                    HeightPixels,
                                    maxValleyWidth,
                                    maxBankWidth,
                                    valleyScalingAnchorRatio,
                                    valleyAlphaPixels,
                                    valleyPositionBetweenDrainAndSourceRatioPixels,
                                    alphaMultiplier,
                                    null,
                                    0,
                                    brushPatternCache);
                            }
                        }
                    }

                    if (profilingData != null) {
                        profilingData.ValleyLayerTimeMs = (DateTime.Now - valleyStartTime).TotalMilliseconds;
                    }
                }
            ];

            // Conditionally add stream mouth layer task when the subclass provides one
            var renderList = new List<Action>(renderActions);
            if (streamMouthAction != null) {
                renderList.Add(() => {
                    var mouthStart = DateTime.Now;
                    streamMouthAction();
                    if (profilingData != null) {
                        profilingData.StreamMouthLayerTimeMs = (DateTime.Now - mouthStart).TotalMilliseconds;
                    }
                });
            }

            // The bed, bank and valley actions each write only their own arrays and use their own
            // brush cache, so they can run at once; only the bed action writes the historical path
            // index raster.
            Parallel.Invoke(parallelOptions, renderList.ToArray());

            StreamLayer bed = new StreamLayer(
                new StreamMapLayerCompressed(bedAlphaPixels, WidthPixels, HeightPixels),
                new StreamMapLayerCompressed(bedPositionBetweenDrainAndSourceRatioPixels, WidthPixels, HeightPixels)
            );
            BedHistoricalPathIndex = new StreamMapLayerCompressed(bedHistoricalPathIndexPixels, WidthPixels, HeightPixels);

            StreamLayer bank = new StreamLayer(
                new StreamMapLayerCompressed(bankAlphaPixels, WidthPixels, HeightPixels),
                new StreamMapLayerCompressed(bankPositionBetweenDrainAndSourceRatioPixels, WidthPixels, HeightPixels)
            );

            StreamLayer valley = new StreamLayer(
                new StreamMapLayerCompressed(valleyAlphaPixels, WidthPixels, HeightPixels),
                new StreamMapLayerCompressed(valleyPositionBetweenDrainAndSourceRatioPixels, WidthPixels, HeightPixels)
            );

            return (bed, bank, valley);
            } finally {
                // All seven buffers go back to the shared pool even when the method returns
                // normally, so the StreamMapLayerCompressed objects built above must not keep a
                // reference to them.
                if (bedAlphaPixels != null) ArrayPool<ushort>.Shared.Return(bedAlphaPixels);
                if (bedPositionBetweenDrainAndSourceRatioPixels != null) ArrayPool<ushort>.Shared.Return(bedPositionBetweenDrainAndSourceRatioPixels);
                if (bedHistoricalPathIndexPixels != null) ArrayPool<ushort>.Shared.Return(bedHistoricalPathIndexPixels);
                if (bankAlphaPixels != null) ArrayPool<ushort>.Shared.Return(bankAlphaPixels);
                if (bankPositionBetweenDrainAndSourceRatioPixels != null) ArrayPool<ushort>.Shared.Return(bankPositionBetweenDrainAndSourceRatioPixels);
                if (valleyAlphaPixels != null) ArrayPool<ushort>.Shared.Return(valleyAlphaPixels);
                if (valleyPositionBetweenDrainAndSourceRatioPixels != null) ArrayPool<ushort>.Shared.Return(valleyPositionBetweenDrainAndSourceRatioPixels);
            }
        }

        #endregion
        #endregion
        #endregion

        #endregion

        #region Debug Methods

        /// <summary>
        /// Samples stream point raw terrain heights from curve point coordinates.
        /// Pre-PostErosion block column heights for unsmoothed meander curves.
        /// </summary>
        /// <returns>Array of height values for each stream curve point in the same order as curve points</returns>
        public int[] GetSampledCurvePointTerrainHeights() {
            // Heights come from post-erosion terrain, so this must run after that terrain exists
            // for the stream's area.
            WatershedsGenTerra genTerra = WatershedsMod.Instance.watershedsGenTerra;
            int[] rawHeights = new int[CurvePoints.Length];

            for (int i = 0; i < CurvePoints.Length; i++) {
                PixelMapCoordinate pixelCoord = SmallStreamCoordinateTransformer.Vector2ToMapCoordinate(CurvePoints[i]);
                WorldMapCoordinate? worldCoord = coordinateTransformer.PixelToWorldCoordinate(pixelCoord);
                if (!worldCoord.HasValue) {
                    // Clamp coordinates to valid range as fallback
                    float clampedX = Math.Clamp(pixelCoord.X, 0, coordinateTransformer.WidthPixels - 1);
                    float clampedZ = Math.Clamp(pixelCoord.Z, 0, coordinateTransformer.HeightPixels - 1);
                    worldCoord = coordinateTransformer.PixelToWorldCoordinate(new PixelMapCoordinate(clampedX, clampedZ));

                    if (!worldCoord.HasValue) {
                        // When a point still has no world position it repeats the previous height,
                        // so the difference step sees no change; only the first point falls back
                        // to a fixed value.
                        rawHeights[i] = i > 0 ? rawHeights[i - 1] : 100;
                        continue;
                    }
                }
                WorldMapCoordinate worldChunkCoord = worldCoord.Value;
                rawHeights[i] = genTerra.GetPostErosionBlockColumnHeight(worldChunkCoord);
            }

            return rawHeights;
        }

        /// <summary>
        /// Calculates height differences between consecutive curve points, averaged over a lookahead window.
        /// </summary>
        /// <returns>Array of current-minus-previous height differences in curve height units</returns>
        private float[] CalculateSmoothTerrainHeightDifferences() {
            if (!WatershedsConfigAccess.ENABLE_STREAMBED_HEIGHT_SMOOTHING) {
                // With smoothing off all differences are zero, so
                // CalculateSmoothedCurveSlopeDisplacements returns all zeros as well.
                return new float[CurvePointRawTerrainHeights.Length];
            }

            int[] rawHeightDiffs = new int[CurvePointRawTerrainHeights.Length];

            for (int i = 0; i < CurvePointRawTerrainHeights.Length; i++) {
                if (i > 0) {
                    // Difference between curve points, with a downhill increase being positive and uphill a decrease
                    rawHeightDiffs[i] = CurvePointRawTerrainHeights[i] - CurvePointRawTerrainHeights[i - 1];
                } else {
                    // First point has no previous point, so set to zero
                    rawHeightDiffs[i] = 0;
                }
            }

            // Lookahead window size for smoothing
            int maxStreambedSmootingLookaheadDistance = WatershedsConfigAccess.STREAMBED_SMOOTHING_LOOKAHEAD_DISTANCE;

            float[] smoothedHeightDiffs = new float[CurvePointRawTerrainHeights.Length];
            for (int i = 0; i < rawHeightDiffs.Length; i++) {
                float sum = 0f;
                int count = 0;

                // Average this curve point's height diff with the rest of the lookahead window
                for (int j = 0; j <= maxStreambedSmootingLookaheadDistance; j++) {
                    int index = i + j;
                    if (index >= rawHeightDiffs.Length) {
                        // apply the last point's value for remaining smoothing calculation
                        sum += rawHeightDiffs[rawHeightDiffs.Length - 1];
                    } else {
                        sum += rawHeightDiffs[index];
                    }
                    count++;
                }

                // Simple moving average of vertical slope offset
                smoothedHeightDiffs[i] = sum / count;
            }

            return smoothedHeightDiffs;
        }

        /// <summary>
        /// Smooths pixel-level slope displacements by recomputing from the smoothed CurvePointSmoothedHeightDifferences.
        /// Separated from terrain height sampling to keep those phases independently testable.
        /// </summary>
        /// <returns>Per-curve-point raw slope Y displacements</returns>
        private float[] CalculateSmoothedCurveSlopeDisplacements() {
            if (CurvePointSmoothedHeightDifferences == null || CurvePointSmoothedHeightDifferences.Length == 0) {
                return Array.Empty<float>();
            }

            float[] rawCurveSlopeDisplacements = new float[CurvePointSmoothedHeightDifferences.Length];
            float multiplier = WatershedsConfigAccess.STREAMBED_DEPTH_MULTIPLIER;

            for (int i = 0; i < CurvePointSmoothedHeightDifferences.Length; i++) {
                float smoothedHeightDiff = CurvePointSmoothedHeightDifferences[i];
                // Only rising differences give a displacement; flat and falling ones give 0 before
                // the second pass.
                if (smoothedHeightDiff > 0f) {
                    float yDispacement = smoothedHeightDiff * multiplier;
                    rawCurveSlopeDisplacements[i] = Math.Max(yDispacement, 0);
                } else {
                    rawCurveSlopeDisplacements[i] = 0f;
                }
            }

            // Second pass: smooth over the entire stream length to filter micro-bumps
            // while natively preserving true macro-level canyons.
            int maxStreambedSmoothingLookbehindDistance = WatershedsConfigAccess.STREAMBED_SMOOTHING_LOOKAHEAD_DISTANCE;
            float[] finalCurveSlopeDisplacements = new float[rawCurveSlopeDisplacements.Length];
            for (int i = 0; i < rawCurveSlopeDisplacements.Length; i++) {
                float sum = 0f;
                int count = 0;
                for (int j = 0; j <= maxStreambedSmoothingLookbehindDistance; j++) {
                    int index = i - j; // Moving backward toward the source is naturally the steeper interval
                    // Indices before the start repeat the first value, so every average uses
                    // lookahead + 1 samples.
                    if (index < 0) {
                        sum += rawCurveSlopeDisplacements[0];
                    } else {
                        sum += rawCurveSlopeDisplacements[index];
                    }
                    count++;
                }
                finalCurveSlopeDisplacements[i] = sum / count;
            }

            return finalCurveSlopeDisplacements;
        }

        /// <summary>
        /// Calculates per-curve-point pool depths based on meander bend curvature.
        /// Applies a smoothing window to create a more natural depth transition along bends.
        /// </summary>
        private float[] CalculateCurvePointPoolDepths() {
            if (CurvePoints == null || CurvePoints.Length < 3) {
                return Array.Empty<float>();
            }

            float maxBoost = WatershedsConfigAccess.BEND_POOL_MAX_DEPTH_BOOST;
            float curvatureThreshold = WatershedsConfigAccess.BEND_POOL_CURVATURE_THRESHOLD;
            int smoothingWindow = WatershedsConfigAccess.BEND_POOL_SMOOTHING_WINDOW;
            int lookAroundDistance = WatershedsConfigAccess.BEND_POOL_LOOK_AROUND_DISTANCE;

            float[] poolDepths = new float[CurvePoints.Length];

            float[] distances = CurvePointDistancesToEnd;
            // The last cumulative distance is the full length; if every point coincides it is 0
            // and the normalised distances below become NaN.
            float totalLength = distances[^1];

            // Calculate raw curvature for each point
            float[] curvatures = new float[CurvePoints.Length];
            for (int i = 0; i < CurvePoints.Length; i++) {
                float curvature = MeanderingMath.CreateCurvatureForPoint(CurvePoints, i, lookAroundDistance);
                curvatures[i] = Math.Abs(curvature);
            }

            // Thresholded binary value before applying smoothing window:
            // 1 if the point is above curvature threshold (value that kicks in pools), 0 otherwise
            float[] thresholdedCurvatures = new float[CurvePoints.Length];
            for (int i = 0; i < CurvePoints.Length; i++) { 
                // Only points at or above the threshold count as bend points; the smoothing window
                // then turns this 0/1 mask into a fraction.
                thresholdedCurvatures[i] = curvatures[i] >= curvatureThreshold ? 1f : 0f;
            }

            // Apply smoothing window
            float[] smoothedCurvatures = new float[CurvePoints.Length];
            int halfWindow = smoothingWindow / 2;
            for (int i = 0; i < CurvePoints.Length; i++) {
                float sum = 0f;
                int count = 0;
                // The window is clipped at both ends, so edge points average fewer neighbours;
                // with a window of 5, point 0 averages points 0 to 2.
                for (int j = Math.Max(0, i - halfWindow); j <= Math.Min(CurvePoints.Length - 1, i + halfWindow); j++) {
                    sum += thresholdedCurvatures[j];
                    count++;
                }
                smoothedCurvatures[i] = sum / count;
            }

            // Calculate pool depth for each point and multiply by the value of
            // the config multiplier which is scaled by the stream's anchor length and length
            for (int i = 0; i < CurvePoints.Length; i++) {
                float normalizedDist = CurvePointDistancesToEnd[i] / totalLength;
                float chunkPointPosition = (1.0f - normalizedDist) * ChunkPoints.Length;
                float scalingAnchorRatio = chunkPointPosition / streamScalingAnchorLength;
                // Unlike the layer widths, pool depth is capped at full strength once the position
                // reaches the anchor length.
                float scalar_anchored = Math.Min(scalingAnchorRatio, 1);
                // A point whose whole window is past the threshold at full strength gets the whole
                // BEND_POOL_MAX_DEPTH_BOOST.
                poolDepths[i] = smoothedCurvatures[i] * maxBoost * scalar_anchored;
            }

            return poolDepths;
        }

        /// <summary>
        /// Calculates the distance of a pixel along the stream from valley start (downstream end).
        /// </summary>
        /// <param name="streamMapPixelCoordinate">The position in pixel coordinates</param>
        /// <returns>Distance from valley start in blocks</returns>
        public float CalculateDistanceFromValleyStart(PixelMapCoordinate streamMapPixelCoordinate) {
            // Find the nearest curve point using the specialized method
            var (nearestPointIndex, _) = FindNearestCurvePoint(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
            Vector2 nearestPoint = CurvePoints[nearestPointIndex];

            // Calculate direction from nearest curve point to pixel DOWNSTREAM toward valley start
            // Since curve points go from upstream to valley start, we reverse this direction
            Vector2 pixelPosition = new Vector2(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
            // When the pixel sits exactly on its nearest curve point the direction is NaN, every
            // bounds check fails, and the method returns 0.
            Vector2 directionToStart = Vector2.Normalize(pixelPosition - nearestPoint);

            // Trace away from the curve until leaving the full-strength valley
            float pixelStep = 1.0f / coordinateTransformer.BlockColumnsPerPixel;
            Vector2 testPos = pixelPosition;
            while (testPos.X >= 0 && testPos.X < WidthPixels &&
                   testPos.Y >= 0 && testPos.Y < HeightPixels) {

                // Use integer coordinates directly for more reliable sampling
                int x = (int)testPos.X;
                int z = (int)testPos.Y;

                // Sample valley alpha directly at the integer coordinates
                if (Valley.Alpha.SamplePoint(x, z) != 1) {
                    // Found valley start! Calculate distance in pixels along the straight path
                    float straightLineDistance = Vector2.Distance(pixelPosition, testPos);
                    
                    // Convert to blocks for more intuitive results
                    float distanceInBlocks = straightLineDistance * coordinateTransformer.BlockColumnsPerPixel;
                    return distanceInBlocks;
                }

                testPos += directionToStart * pixelStep;
            }

            // A walk that leaves the map without finding such a pixel returns 0.
            return 0f;
        }


        /// <summary>
        /// Draws chunk points and the mouth chunk point on a given debug image.
        /// </summary>
        /// <param name="g">The graphics canvas to draw on</param>
        /// <param name="regularColor">The color to draw regular chunk points.</param>
        /// <param name="specialPointColor">Optional special color for the point at specialPointIndex (for single stream debug maps)</param>
        /// <param name="specialPointIndex">Optional index of special point to highlight (used for single stream debug)</param>
        public virtual void DrawChunkPointsOnDebugMap(Graphics g, Color regularColor, Color? specialPointColor = null, int specialPointIndex = -1) {
            int pointDiameter = 6;
            using (var regularBrush = new SolidBrush(regularColor))
            using (var specialBrush = specialPointColor.HasValue ? new SolidBrush(specialPointColor.Value) : null) {
                // Draw chunk points
                for (int i = 0; i < ChunkPoints.Length; i++) {
                    var pixelCoord = ChunkPoints[i].streamMapCoordinate.Value;
                    // The integer division 6 / 2 = 3 moves the top-left corner so the circle is
                    // centred on the point.
                    float centerPixelX = pixelCoord.X - pointDiameter / 2;
                    float centerPixelZ = pixelCoord.Z - pointDiameter / 2;

                    // Use special color for the highlighted point if specified
                    bool isSpecialPoint = specialPointIndex >= 0 && i == specialPointIndex;
                    var brush = isSpecialPoint && specialBrush != null ? specialBrush : regularBrush;

                    g.FillEllipse(brush, centerPixelX, centerPixelZ, pointDiameter, pointDiameter);
                }
            }
        }

        #endregion
    }
}
