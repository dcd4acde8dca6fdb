using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Vintagestory.API.MathTools;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
    public partial class MainStreamMap<TCoordinate> : StreamMapBase<TCoordinate>
        where TCoordinate : IChunkCoordinate
    {

        /// <summary>
        /// Mouth fade layer. It is assigned only inside the action from
        /// CreateStreamMouthLayerAction, which may run on a worker thread, and it stays unchanged
        /// when the stream has fewer than two chunk points.
        /// </summary>
        public StreamLayer StreamMouthFade { get; private set; }

        // Stores the main stream's drain chunk coordinate (for looking up tributary chunks)
        public TCoordinate MainStreamDrainChunkCoordinate { get; }

        // Indicates whether this stream is a river drain stream (river exists parallel)
        public bool IsRiverDrainStream { get; private set; }

        // Tributary connection points and their effects
        private readonly List<TributaryConnectionInfo> tributaryConnections = new();

        /// <summary>
        /// Records where a tributary joins the main stream. NearestCurvePointIndex indexes
        /// CurvePoints and CurvePointDistancesToEnd.
        /// </summary>
        public struct TributaryConnectionInfo
        {
            public int NearestCurvePointIndex { get; set; }
            public float TributaryWidthFactor { get; set; }
            public float DistanceFromDrain { get; set; }
        }

        /// <summary>
        /// Only the mouth fade layer is owned here. The base class disposes the bed, bank and
        /// valley layers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StreamMouthFade?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Generation constructor. It resolves the drain location before building the map, and a
        /// river centreline wins over the lowest sampled point.
        /// </summary>
        public MainStreamMap(
            TCoordinate mainStreamDrainChunkCoordinate,
            ConcurrentHashSet<StreamChunkSection<TCoordinate>> streamChunkCoordinates,
            StreamProfilingData profilingData = null,
            int blockColumnsPerPixel = 1,
            bool deferMeandering = false
        ) : base(streamChunkCoordinates, CreateCoordinateTransformer(mainStreamDrainChunkCoordinate, blockColumnsPerPixel), WatershedsConfigAccess.MAX_STREAM_LENGTH * WatershedsConfigAccess.STREAM_MAP_SIZE_MULTIPLIER, mainStreamDrainChunkCoordinate.X, mainStreamDrainChunkCoordinate.Z, false, deferMeandering)
        {
            MainStreamDrainChunkCoordinate = mainStreamDrainChunkCoordinate;

            // Check if this stream's drain point is a river drain
            WorldMapCoordinate? riverCenterline = GetRiverCenterlineForRiverDrain(mainStreamDrainChunkCoordinate);
            // Can still be null, for example for a small-scale drain that is not a river drain.
            // GenerateStreamMap then gets no explicit drain location.
            WorldMapCoordinate? drainLocation = riverCenterline ?? GetLowestPointForLargeScaleStream(mainStreamDrainChunkCoordinate);
            // True only when a river centreline was found, not merely when the chunk is typed as a
            // river drain.
            IsRiverDrainStream = riverCenterline.HasValue;

            // Runs the full generation. Any tributary connections registered later only take
            // effect when the layers are computed again.
            GenerateStreamMap(mainStreamDrainChunkCoordinate, drainLocation, profilingData);
        }

        // Constructor for deserialization
        public MainStreamMap(
            TCoordinate mainStreamDrainChunkCoordinate,
            int blockColumnsPerPixel,
            bool isRiverDrainStream,
            StreamLayer bed,
            StreamLayer bank,
            StreamLayer valley,
            StreamLayer streamMouthFade,
            StreamMapLayerCompressed bedHistoricalPathIndex,
            System.Numerics.Vector2[] curvePoints,
            float[] curvePointDistancesToEnd,
            float[] curvePointSmoothedSlopeDisplacements,
            float[] curvePointSmoothedHeightDifferences,
            int[] curvePointRawTerrainHeights,
            float[] curvePointPoolDepths,
            List<System.Numerics.Vector2[]> historicalCurvePoints
        ) : base(
            CreateCoordinateTransformer(mainStreamDrainChunkCoordinate, blockColumnsPerPixel),
            WatershedsConfigAccess.MAX_STREAM_LENGTH * WatershedsConfigAccess.STREAM_MAP_SIZE_MULTIPLIER,
            mainStreamDrainChunkCoordinate.X,
            mainStreamDrainChunkCoordinate.Z,
            false
        ) // Don't transform coordinates, they're already transformed
        {
            // Deserialization path. Everything comes from stored data, so no storage or river
            // lookups happen and no layers are recomputed.
            MainStreamDrainChunkCoordinate = mainStreamDrainChunkCoordinate;
            IsRiverDrainStream = isRiverDrainStream;
            Bed = bed;
            Bank = bank;
            Valley = valley;
            StreamMouthFade = streamMouthFade;
            BedHistoricalPathIndex = bedHistoricalPathIndex;
            CurvePoints = curvePoints;
            CurvePointDistancesToEnd = curvePointDistancesToEnd;
            CurvePointSmoothedSlopeDisplacements = curvePointSmoothedSlopeDisplacements;
            CurvePointSmoothedHeightDifferences = curvePointSmoothedHeightDifferences;
            CurvePointRawTerrainHeights = curvePointRawTerrainHeights;
            CurvePointPoolDepths = curvePointPoolDepths;
            HistoricalCurvePoints = historicalCurvePoints;
        }

        /// <summary>
        /// Gets the river centerline coordinate for a river drain chunk.
        /// For large scale drains, checks the 2x2 grid of small chunks the drain covers.
        /// </summary>
        private static WorldMapCoordinate? GetRiverCenterlineForRiverDrain(TCoordinate drainChunkCoordinate)
        {
            // Without the river mod loaded, no drain is treated as a river drain.
            if (!WatershedsMod.IsRiversLoaded)
                return null;

            WatershedChunkStorage storage = WatershedsMod.Instance?.watershedGeneration?.chunkStorage;
            if (storage == null)
                return null;

            // Check chunk type based on scale
            ChunkType? chunkType = drainChunkCoordinate.Scale switch
            {
                ChunkScale.Large => storage.GetLarge((drainChunkCoordinate.X, drainChunkCoordinate.Z))?.Type,
                ChunkScale.Small => storage.GetSmall((drainChunkCoordinate.X, drainChunkCoordinate.Z))?.Type,
                _ => null
            };

            // A missing chunk gives a null type, which also lands here and returns null.
            if (chunkType != ChunkType.RIVER_DRAIN)
                return null;

            // Try to find the river centerline by checking the drain chunk
            // For large scale drains, check the 2x2 grid of small chunks
            int checkChunkX, checkChunkZ;

            // A large chunk index times two is the first of the four small chunk indices it
            // covers. This matches the chunk sizes of 64 and 32.
            if (drainChunkCoordinate.Scale == ChunkScale.Large)
            {
                // Large drain spans 2x2 small chunks
                int baseSmallChunkX = drainChunkCoordinate.X * 2;
                int baseSmallChunkZ = drainChunkCoordinate.Z * 2;

                // Try to find a known river chunk in the 2x2 grid
                checkChunkX = baseSmallChunkX;
                // If no small chunk in the 2x2 grid is a known river chunk, the lookup falls back
                // to the grid's first corner.
                checkChunkZ = baseSmallChunkZ;

                bool found = false;
                // Search order is dx-major: (0,0), (0,1), (1,0), (1,1). The first hit wins.
                for (int dx = 0; dx <= 1 && !found; dx++)
                {
                    for (int dz = 0; dz <= 1 && !found; dz++)
                    {
                        if (RiversCompatibility.IsKnownRiverChunk(baseSmallChunkX + dx, baseSmallChunkZ + dz))
                        {
                            checkChunkX = baseSmallChunkX + dx;
                            checkChunkZ = baseSmallChunkZ + dz;
                            found = true;
                        }
                    }
                }
            }
            else
            {
                checkChunkX = drainChunkCoordinate.X;
                checkChunkZ = drainChunkCoordinate.Z;
            }

            // Get the river centerline coordinate (forward along river flow direction)
            float config = WatershedsConfigAccess.RIVER_CONNECTION_DOWNSTREAM_OFFSET;
            (int worldX, int worldZ)? riverCoord = RiversCompatibility.GetNearestRiverCenterlineWorldCoordinate(checkChunkX, checkChunkZ, config);

            // The river mod found no centreline near the chosen chunk, so the caller falls back to
            // the lowest point.
            if (!riverCoord.HasValue)
                return null;

            return new WorldMapCoordinate(riverCoord.Value.worldX, riverCoord.Value.worldZ);
        }

        // Gets the lowest point coordinate for large scale stream drains
        private static WorldMapCoordinate? GetLowestPointForLargeScaleStream(TCoordinate drainChunkCoordinate)
        {
            // Only large chunks carry the slope sample data used here. Small drains get null.
            if (drainChunkCoordinate.Scale != ChunkScale.Large)
                return null;

            WatershedChunkStorage storage = WatershedsMod.Instance?.watershedGeneration?.chunkStorage;
            if (storage == null)
                return null;

            LargeWatershedChunk chunk = storage.GetLarge((drainChunkCoordinate.X, drainChunkCoordinate.Z));
            if (chunk?.SlopeSampleData == null)
                return null;

            MapCoordinate lowestPoint = chunk.SlopeSampleData.LowestSampledPointOnChunk;
            return new WorldMapCoordinate(lowestPoint.X, lowestPoint.Z);
        }

        /// <summary>
        /// With no registered tributaries, the base rendering is used unchanged and no width
        /// modifiers are built.
        /// </summary>
        protected override (StreamLayer bed, StreamLayer bank, StreamLayer valley) ComputeLayers(LayerComputationProfilingData profilingData = null)
        {
            // Without tributary connections, use the base implementation
            if (tributaryConnections.Count == 0)
            {
                return base.ComputeLayers(profilingData);
            }

            // Calculate width modifiers based on tributary connections
            float[] widthModifiers = CalculateWidthModifiersWithTributaries();

            // Compute layers with modified widths
            return ComputeLayersWithModifiedWidths(widthModifiers);
        }

        /// <summary>
        /// Builds one width multiplier per curve point, starting at 1.0. Each point is raised near
        /// tributary joins, then everything is scaled down relative to the first point.
        /// </summary>
        private float[] CalculateWidthModifiersWithTributaries()
        {
            float[] modifiers = new float[CurvePoints.Length];

            // Start with base modifiers of 1.0 (no change)
            for (int i = 0; i < modifiers.Length; i++)
            {
                modifiers[i] = 1.0f;
            }

            // Apply tributary effects
            foreach (TributaryConnectionInfo tributary in tributaryConnections)
            {
                // Calculate the upstream width factor accumulation
                // revenue = 1 - (distance to end at connection / distance to end at last curve point)
                float revenue = 1f - (CurvePointDistancesToEnd[tributary.NearestCurvePointIndex] / CurvePointDistancesToEnd[^1]);
                // A join at the source end leaves no upstream accumulation to widen, so it adds no effect
                if (!(revenue > 0f))
                {
                    continue;
                }
                // Worked example: distance 30 at the join and 100 at the last point gives revenue
                // 0.7. With a width factor of 0.3, the diagonal is sqrt(0.49 + 0.09) ≈ 0.762, so
                // the peak multiple is about 1.088.
                float diagonalLength = MathF.Sqrt((revenue * revenue) + (tributary.TributaryWidthFactor * tributary.TributaryWidthFactor));
                float accumulationMultiple = diagonalLength / revenue;

                // Apply smoothing around the tributary connection point
                // The effect diminishes both upstream and downstream from the connection
                int smoothingRadius = 50; // Number of curve points to affect

                // The window is clamped to the curve. endIdx is exclusive, so it reaches 49 points
                // downstream of the join but 50 upstream.
                int startIdx = Math.Max(0, tributary.NearestCurvePointIndex - smoothingRadius);
                int endIdx = Math.Min(CurvePoints.Length, tributary.NearestCurvePointIndex + smoothingRadius);

                for (int idx = startIdx; idx < endIdx; idx++)
                {
                    float distanceFromTributary = Math.Abs(idx - tributary.NearestCurvePointIndex);

                    // Smoothing function: full effect at connection, tapering to zero at edges
                    // Using cubic interpolation for smooth transition
                    float t = 1f - (distanceFromTributary / smoothingRadius);
                    // At the join t = 1 and the full multiple applies. At 25 points away t = 0.5,
                    // which smoothsteps to 0.5. At 50 points away t = 0 and the multiplier is 1.
                    t = t * t * (3f - 2f * t); // Smoothstep function

                    // Linear interpolation between base value (1.0) and the ending width modifier at the connection peak (accumulationMultiple)
                    float effectStrength = GameMath.Lerp(1f, accumulationMultiple, t);

                    // Apply the modifier
                    modifiers[idx] = Math.Max(modifiers[idx], effectStrength);
                }
            }

            // Scale modifiers down relative to the first curve point's value, less strongly further along the curve
            float sourceValue = modifiers[0];


            // Normalisation happens only when the first point was raised. Point 0 is fully divided
            // by sourceValue. At half the length fadeStrength is 0.875, and near the end it
            // approaches 0.5, so half the division still applies there.
            if (sourceValue > 1f)
            {
                for (int i = 0; i < modifiers.Length; i++)
                {
                    float percentage = (float)i / modifiers.Length;
                    float fadeStrength = 1f - percentage * percentage * 0.5f;
                    modifiers[i] = GameMath.Lerp(modifiers[i], modifiers[i] / sourceValue, fadeStrength);
                }
            }

            return modifiers;
        }

        /// <summary>
        /// Computes stream layers with per-point width modifiers from tributaries.
        /// Parallelizes bed, bank, valley and stream mouth layer rendering.
        /// </summary>
        private (StreamLayer bedLayer, StreamLayer bankLayer, StreamLayer valleyLayer) ComputeLayersWithModifiedWidths(float[] widthModifiers)
        {
            // Divide the stream into number of total block tasks (8 sections per chunk point)
            // This allows better parallelization since width calculations are now cheap
            const int blocksPerChunkPoint = 8;
            // Sections are evenly spaced along each path. A path of 4 chunk points gives 32
            // sections, each with its own averaged width.
            int numberOfWidthChangeSections = ChunkPoints.Length * blocksPerChunkPoint;

            // Pre-allocate all pixel buffers once per layer
            int totalPixels = WidthPixels * HeightPixels;

            ushort[] bedAlphaPixels = null;
            ushort[] bedPositionPixels = null;
            ushort[] bankAlphaPixels = null;
            ushort[] bankPositionPixels = null;
            ushort[] valleyAlphaPixels = null;
            ushort[] valleyPositionPixels = null;

            try
            {
                bedAlphaPixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
                bedPositionPixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
                bankAlphaPixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
                bankPositionPixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
                valleyAlphaPixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
                valleyPositionPixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);

                // Pooled arrays can be longer than requested and can hold earlier data. Only the
                // first totalPixels entries are cleared, and only those are drawn into.
                System.Array.Clear(bedAlphaPixels, 0, totalPixels);
                System.Array.Clear(bedPositionPixels, 0, totalPixels);
                System.Array.Clear(bankAlphaPixels, 0, totalPixels);
                System.Array.Clear(bankPositionPixels, 0, totalPixels);
                System.Array.Clear(valleyAlphaPixels, 0, totalPixels);
                System.Array.Clear(valleyPositionPixels, 0, totalPixels);

                // Get all paths to render (historical paths from earlier updates + current path)
                // Historical paths are already curved and smoothed at generation time
                int historicalPathCount = HistoricalCurvePoints?.Count ?? 0;

                List<(Vector2[] points, float historicalColor)> pathsToRender = [];
                for (int i = 0; i < historicalPathCount; i++)
                {
                    // Historical paths get evenly spaced values below 1.0. With two older paths
                    // they are 1/3 and 2/3, and the current path is added last with 1.0.
                    float historicalPathColor = (i + 1) / (float)(historicalPathCount + 1);
                    pathsToRender.Add((HistoricalCurvePoints[i], historicalPathColor));
                }
                pathsToRender.Add((CurvePoints, 1.0f)); // 1.0 = current/most up-to-date path

                // Parallelize bed, bank, and valley layers independently across 3 tasks
                ParallelOptions parallelOptions = new() { MaxDegreeOfParallelism = WatershedsMod.MaxThreads };

                // Each task writes only its own layer's buffers and brush cache. The tasks share
                // only read-only inputs, so they can run concurrently.
                var tasks = new System.Action[]
                {
            // Bed layer rendering task (shared across all paths)
            () =>
            {
                // Cache brush patterns per task to avoid dictionary contention
                var localBrushCache = new Dictionary<(int rx, int ry), StreamLayerComputation.BrushPatterns>();

                foreach (var (currentPath, historicalColor) in pathsToRender)
                {
                    // The same section count is used for every path, so shorter older paths get
                    // fewer points per section.
                    float coordinatesPerWidthChangeSection = (float)currentPath.Length / numberOfWidthChangeSections;
                    // Maps path indices onto modifier indices, because older paths can have a
                    // different length than CurvePoints.
                    float widthModifierMapScaling = (float)widthModifiers.Length / currentPath.Length;

                    for (int sectionIndex = 0; sectionIndex < numberOfWidthChangeSections; sectionIndex++)
                    {
                        // Truncation can leave sections empty or uneven.
                        int startIndex = (int)(sectionIndex * coordinatesPerWidthChangeSection);
                        int endIndex = (int)((sectionIndex + 1) * coordinatesPerWidthChangeSection);

                        int count = endIndex - startIndex;

                        if (sectionIndex == numberOfWidthChangeSections - 1)
                        {
                            // The last section takes the remainder so that no trailing points are
                            // dropped by truncation.
                            count = currentPath.Length - startIndex;
                        }

                        // Calculate average width modifier for this section
                        int modifierStart = Math.Min((int)(startIndex * widthModifierMapScaling), widthModifiers.Length - 1);
                        int modifierEnd = Math.Min((int)(endIndex * widthModifierMapScaling), widthModifiers.Length);
                        float avgWidthModifier;
                        if (modifierEnd > modifierStart)
                        {
                            float modifierSum = 0f;
                            for (int m = modifierStart; m < modifierEnd; m++)
                            {
                                modifierSum += widthModifiers[m];
                            }
                            avgWidthModifier = modifierSum / (modifierEnd - modifierStart);
                        }
                        else
                        {
                            avgWidthModifier = widthModifiers[modifierStart];
                        }

                        // Calculate width anchor based on the section's position along the stream
                        // Invert percentage: 1.0 at source (start) -> 0.0 at drain (end)
                        float streamPercentage = 1f - (float)sectionIndex / numberOfWidthChangeSections;
                        float distanceFromDrainFinish = streamPercentage * ChunkPoints.Length;
                        // Calculate width using exact formulas for continuity
                        float currentStreamScalingRatio = distanceFromDrainFinish / streamScalingAnchorLength;
                        // Only the part above the minimum is scaled by the tributary modifier, so
                        // widening never shrinks the minimum width.
                        float currentStreambedAnchor = minimumBedWidth + (streambedWidthAtAnchor - minimumBedWidth) * currentStreamScalingRatio * avgWidthModifier;
                        // Post-process: clamp to minimum width to ensure solid point at drain
                        currentStreambedAnchor = Math.Max(minimumBedWidth, currentStreambedAnchor);

                        // Compute bed segment
                        var bedLocalBrushCache = localBrushCache;
                        StreamLayerComputation.ComputeStreamLayerSection(currentPath, startIndex, count, WidthPixels, HeightPixels, currentStreambedAnchor, 0, currentStreamScalingRatio, bedAlphaPixels, bedPositionPixels, historicalColor, null, 0, bedLocalBrushCache);
                    }
                }
            },
            // Bank layer rendering task (shared across all paths)
            () =>
            {
                // Cache brush patterns per task to avoid dictionary contention
                var localBrushCache = new Dictionary<(int rx, int ry), StreamLayerComputation.BrushPatterns>();

                foreach (var (currentPath, historicalColor) in pathsToRender)
                {
                    float coordinatesPerWidthChangeSection = (float)currentPath.Length / numberOfWidthChangeSections;
                    float widthModifierMapScaling = (float)widthModifiers.Length / currentPath.Length;

                    for (int sectionIndex = 0; sectionIndex < numberOfWidthChangeSections; sectionIndex++)
                    {
                        int startIndex = (int)(sectionIndex * coordinatesPerWidthChangeSection);
                        int endIndex = (int)((sectionIndex + 1) * coordinatesPerWidthChangeSection);

                        int count = endIndex - startIndex;

                        if (sectionIndex == numberOfWidthChangeSections - 1)
                        {
                            count = currentPath.Length - startIndex;
                        }

                        // Calculate average width modifier for this section
                        int modifierStart = Math.Min((int)(startIndex * widthModifierMapScaling), widthModifiers.Length - 1);
                        int modifierEnd = Math.Min((int)(endIndex * widthModifierMapScaling), widthModifiers.Length);
                        float avgWidthModifier;
                        if (modifierEnd > modifierStart)
                        {
                            float modifierSum = 0f;
                            for (int m = modifierStart; m < modifierEnd; m++)
                            {
                                modifierSum += widthModifiers[m];
                            }
                            avgWidthModifier = modifierSum / (modifierEnd - modifierStart);
                        }
                        else
                        {
                            avgWidthModifier = widthModifiers[modifierStart];
                        }

                        // Calculate widths per-section based on the section's position along the stream
                        // Invert percentage: 1.0 at source (start) -> 0.0 at drain (end)
                        float streamPercentage = 1f - (float)sectionIndex / numberOfWidthChangeSections;
                        float distanceFromDrainFinish = streamPercentage * ChunkPoints.Length;
                        // Calculate width using exact formulas for continuity
                        float currentStreamScalingRatio = distanceFromDrainFinish / streamScalingAnchorLength;
                        // The bed width is recomputed here because it is the inner edge of the
                        // bank band. It must stay identical to the bed task's value.
                        float currentStreambedAnchor = minimumBedWidth + (streambedWidthAtAnchor - minimumBedWidth) * currentStreamScalingRatio * avgWidthModifier;
                        // The bank uses the same formula as the bed with its own minimum and
                        // anchor width.
                        float currentBankAnchor = minimumBankWidth + (bankWidthAtAnchor - minimumBankWidth) * currentStreamScalingRatio * avgWidthModifier;
                        // Post-process: clamp to minimum width to ensure solid point at drain
                        currentStreambedAnchor = Math.Max(minimumBedWidth, currentStreambedAnchor);
                        currentBankAnchor = Math.Max(minimumBankWidth, currentBankAnchor);

                        // Compute bank segment
                        var bankLocalBrushCache = localBrushCache;
                        StreamLayerComputation.ComputeStreamLayerSection(currentPath, startIndex, count, WidthPixels, HeightPixels, currentBankAnchor, currentStreambedAnchor, currentStreamScalingRatio, bankAlphaPixels, bankPositionPixels, historicalColor, null, 0, bankLocalBrushCache);
                    }
                }
            },
            // Valley layer rendering task (shared across all paths)
            () =>
            {
                // Cache brush patterns per task to avoid dictionary contention
                var localBrushCache = new Dictionary<(int rx, int ry), StreamLayerComputation.BrushPatterns>();

                foreach (var (currentPath, historicalColor) in pathsToRender)
                {
                    float coordinatesPerWidthChangeSection = (float)currentPath.Length / numberOfWidthChangeSections;
                    float widthModifierMapScaling = (float)widthModifiers.Length / currentPath.Length;

                    for (int sectionIndex = 0; sectionIndex < numberOfWidthChangeSections; sectionIndex++)
                    {
                        // Skip the last section - it will be overwritten by the mouth of stream layer
                        if (sectionIndex == numberOfWidthChangeSections - 1)
                        {
                            continue;
                        }

                        int startIndex = (int)(sectionIndex * coordinatesPerWidthChangeSection);
                        int endIndex = (int)((sectionIndex + 1) * coordinatesPerWidthChangeSection);

                        int count = endIndex - startIndex;

                        // Calculate average width modifier for this section
                        int modifierStart = Math.Min((int)(startIndex * widthModifierMapScaling), widthModifiers.Length - 1);
                        int modifierEnd = Math.Min((int)(endIndex * widthModifierMapScaling), widthModifiers.Length);
                        float avgWidthModifier;
                        if (modifierEnd > modifierStart)
                        {
                            float modifierSum = 0f;
                            for (int m = modifierStart; m < modifierEnd; m++)
                            {
                                modifierSum += widthModifiers[m];
                            }
                            avgWidthModifier = modifierSum / (modifierEnd - modifierStart);
                        }
                        else
                        {
                            avgWidthModifier = widthModifiers[modifierStart];
                        }
                        // Reduce tributary influence on valley width (halve the excess over 1.0)
                        avgWidthModifier = 1f + (avgWidthModifier - 1f) * 0.5f;

                        // Calculate widths per-section based on the section's position along the stream
                        // Invert percentage: 1.0 at source (start) -> 0.0 at drain (end)
                        float streamPercentage = 1f - (float)sectionIndex / numberOfWidthChangeSections;
                        float distanceFromDrainFinish = streamPercentage * ChunkPoints.Length;
                        // Calculate width using exact formulas for continuity
                        float currentStreamScalingRatio = distanceFromDrainFinish / streamScalingAnchorLength;
                        // Apply a power curve to the relative position, then multiply by a constant factor
                        float valleyCorrectionFactor = distanceFromDrainFinish / ChunkPoints.Length;
                        // Example at mid-stream: 0.5^0.45 ≈ 0.732, and multiplying by 1.125 gives
                        // about 0.824. Near the source the value exceeds 1 and is clamped to 1.
                        valleyCorrectionFactor = (float)Math.Pow(valleyCorrectionFactor, 0.45f);
                        valleyCorrectionFactor *= 1.125f;
                        valleyCorrectionFactor = Math.Clamp(valleyCorrectionFactor, 0.01f, 1f);
                        // Pulls the valley's inner edge closer toward the drain than the plain
                        // ratio would.
                        float currentStreamScalingRatioWithoutExpAmp = distanceFromDrainFinish / streamScalingAnchorLength * valleyCorrectionFactor;
                        // Inner edge of the valley follows the corrected bank width
                        float currentBankAnchor = minimumBankWidth + (bankWidthAtAnchor - minimumBankWidth) * currentStreamScalingRatioWithoutExpAmp * avgWidthModifier;
                        // The valley's outer width has no minimum term and no clamp. It scales
                        // straight from zero.
                        float currentValleyAnchor = valleyWidthAtAnchor * currentStreamScalingRatio * avgWidthModifier;
                        // Post-process: clamp to minimum width to ensure solid point at drain
                        currentBankAnchor = Math.Max(minimumBankWidth, currentBankAnchor);

                        // Compute valley segment
                        var valleyLocalBrushCache = localBrushCache;
                        StreamLayerComputation.ComputeStreamLayerSection(currentPath, startIndex, count, WidthPixels, HeightPixels, currentValleyAnchor, currentBankAnchor, currentStreamScalingRatio, valleyAlphaPixels, valleyPositionPixels, historicalColor, null, 0, valleyLocalBrushCache);
                    }
                }
            },
                };

                // Add stream mouth fade to the parallel tasks
                System.Action streamMouthFadeAction = CreateStreamMouthLayerAction();
                if (streamMouthFadeAction != null)
                {
                    // The mouth fade runs alongside the three layer tasks. It writes to its own
                    // rented buffer and sets StreamMouthFade.
                    tasks = [.. tasks, streamMouthFadeAction];
                }

                // Blocks until every task has finished, so the pixel buffers are complete before
                // the layers are built from them.
                Parallel.Invoke(parallelOptions, tasks);

                // Construct final layers
                StreamLayer bedLayer = new(
                    new StreamMapLayerCompressed(bedAlphaPixels, WidthPixels, HeightPixels),
                    new StreamMapLayerCompressed(bedPositionPixels, WidthPixels, HeightPixels));

                StreamLayer bankLayer = new(
                    new StreamMapLayerCompressed(bankAlphaPixels, WidthPixels, HeightPixels),
                    new StreamMapLayerCompressed(bankPositionPixels, WidthPixels, HeightPixels));

                StreamLayer valleyLayer = new(
                    new StreamMapLayerCompressed(valleyAlphaPixels, WidthPixels, HeightPixels),
                    new StreamMapLayerCompressed(valleyPositionPixels, WidthPixels, HeightPixels));

                return (bedLayer, bankLayer, valleyLayer);
            }
            finally
            {
                // Return all pooled buffers
                if (bedAlphaPixels != null) System.Buffers.ArrayPool<ushort>.Shared.Return(bedAlphaPixels);
                if (bedPositionPixels != null) System.Buffers.ArrayPool<ushort>.Shared.Return(bedPositionPixels);
                if (bankAlphaPixels != null) System.Buffers.ArrayPool<ushort>.Shared.Return(bankAlphaPixels);
                if (bankPositionPixels != null) System.Buffers.ArrayPool<ushort>.Shared.Return(bankPositionPixels);
                if (valleyAlphaPixels != null) System.Buffers.ArrayPool<ushort>.Shared.Return(valleyAlphaPixels);
                if (valleyPositionPixels != null) System.Buffers.ArrayPool<ushort>.Shared.Return(valleyPositionPixels);
            }
        }

        /// <summary>
        /// Returns null when no action exists, so callers must handle a null task.
        /// </summary>
        protected override Task CreateStreamMouthLayerTask()
        {
            Action taskAction = CreateStreamMouthLayerAction();
            if (taskAction == null)
            {
                return null;
            }
            return Task.Run(taskAction);
        }

        protected override Action CreateStreamMouthLayerAction()
        {
            int totalPixels = WidthPixels * HeightPixels;
            // The buffer is rented when the action is created, not when it runs, and it is
            // returned in the action's finally block.
            ushort[] streamMouthFadePixels = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
            System.Array.Clear(streamMouthFadePixels, 0, totalPixels);

            return () =>
            {
                try
                {
                    // With fewer than two points there is no drain direction, so no fade layer is
                    // stored.
                    if (ChunkPoints.Length < 2)
                    {
                        return; // Not enough points for a stream
                    }

                    // Get the drain position and direction
                    Vector2 drainPos = new Vector2(ChunkPoints[0].streamMapCoordinate.Value.X, ChunkPoints[0].streamMapCoordinate.Value.Z);
                    Vector2 nextPos = new Vector2(ChunkPoints[1].streamMapCoordinate.Value.X, ChunkPoints[1].streamMapCoordinate.Value.Z);
                    // Points from the second chunk point toward the drain, so a positive offset
                    // pushes the fade centre beyond the drain, away from the stream.
                    Vector2 drainDirection = Vector2.Normalize(drainPos - nextPos);

                    // Use different offset and radius for river drains vs stream drains
                    float offsetBlockColumns = IsRiverDrainStream ? WatershedsConfigAccess.RIVER_DRAIN_FADE_OFFSET : WatershedsConfigAccess.STREAM_DRAIN_FADE_OFFSET;
                    float fadeRadiusBlockColumns = IsRiverDrainStream ? WatershedsConfigAccess.RIVER_DRAIN_FADE_RADIUS : WatershedsConfigAccess.STREAM_DRAIN_FADE_RADIUS;

                    // Convert offset and radius to pixels
                    float offsetPixels = offsetBlockColumns / coordinateTransformer.BlockColumnsPerPixel;
                    float fadeRadiusPixels = fadeRadiusBlockColumns / coordinateTransformer.BlockColumnsPerPixel;

                    Vector2 fadeCenter = CurvePoints[0] + drainDirection * offsetPixels; // Offset along drain direction for both
                    // Rounding up makes the weight grid cover the whole radius. Cells beyond the
                    // true radius stay at weight 0.
                    int radiusInt = (int)Math.Ceiling(fadeRadiusPixels);

                    // Precompute distance weights instead of calculating per-pixel
                    float[,] distanceWeights = new float[(radiusInt * 2) + 1, (radiusInt * 2) + 1];
                    for (int dy = 0; dy < distanceWeights.GetLength(0); dy++)
                    {
                        for (int dx = 0; dx < distanceWeights.GetLength(1); dx++)
                        {
                            float distX = dx - radiusInt;
                            float distZ = dy - radiusInt;
                            float distance = MathF.Sqrt((distX * distX) + (distZ * distZ));
                            float normalizedDistance = distance / fadeRadiusPixels;

                            if (normalizedDistance < 1.0f)
                            {
                                // Smoothstep instead of linear for smooth falloff
                                float t = 1.0f - normalizedDistance;
                                t = t * t * (3.0f - 2.0f * t);
                                distanceWeights[dy, dx] = t;
                            }
                        }
                    }

                    // Apply the fade layer
                    int fadeMinX = Math.Max(0, (int)(fadeCenter.X - radiusInt));
                    int fadeMinY = Math.Max(0, (int)(fadeCenter.Y - radiusInt));
                    int fadeMaxX = Math.Min(WidthPixels, (int)(fadeCenter.X + radiusInt + 1));
                    int fadeMaxY = Math.Min(HeightPixels, (int)(fadeCenter.Y + radiusInt + 1));

                    for (int pz = fadeMinY; pz < fadeMaxY; pz++)
                    {
                        for (int px = fadeMinX; px < fadeMaxX; px++)
                        {
                            float dx = px - fadeCenter.X;
                            float dz = pz - fadeCenter.Y;

                            // Truncation toward zero combined with a fractional centre can shift
                            // the index by one. The range check below guards against that.
                            int weightIdxX = (int)(dx + radiusInt);
                            int weightIdxY = (int)(dz + radiusInt);

                            if (weightIdxX >= 0 && weightIdxX < distanceWeights.GetLength(1) &&
                                weightIdxY >= 0 && weightIdxY < distanceWeights.GetLength(0))
                            {
                                float weight = distanceWeights[weightIdxY, weightIdxX];

                                if (weight > 0)
                                {
                                    int idx = (pz * WidthPixels) + px;
                                    // A weight of 1 maps to 65535. Pixels are assigned directly,
                                    // not blended, because this buffer holds only the fade.
                                    ushort fadeValue = (ushort)(weight * 65535);
                                    streamMouthFadePixels[idx] = fadeValue;
                                }
                            }
                        }
                    }

                    // Store the mouth fade layer
                    StreamMouthFade = new StreamLayer(
                        new StreamMapLayerCompressed(streamMouthFadePixels, WidthPixels, HeightPixels),
                        null); // Position data unused (constant drain direction)
                }
                finally
                {
                    System.Buffers.ArrayPool<ushort>.Shared.Return(streamMouthFadePixels);
                }
            };
        }

        public void DebugMapDrawChunkPoints(Graphics g, Color regularColor, Color drainColor)
        {
            // Main stream doesn't care about time, so use 0
            base.DrawChunkPointsOnDebugMap(g, regularColor, drainColor, 0);
        }

        /// <summary>
        /// Must be called before the layers are computed again. Repeated joins at the same spot add
        /// separate entries that are combined by max.
        /// </summary>
        public void RegisterTributaryConnection(PixelMapCoordinate connectionPointPixel, float tributaryWidthFactor)
        {
            // Find the nearest curve point to this connection
            int nearestIndex = FindNearestCurvePoint(connectionPointPixel.X, connectionPointPixel.Z).Item1;

            // Get the distance from drain for this point
            float distanceFromDrain = CurvePointDistancesToEnd?[nearestIndex] ?? 0f;

            tributaryConnections.Add(new TributaryConnectionInfo
            {
                NearestCurvePointIndex = nearestIndex,
                TributaryWidthFactor = tributaryWidthFactor,
                DistanceFromDrain = distanceFromDrain
            });
        }

        public IReadOnlyList<TributaryConnectionInfo> GetTributaryConnections()
        {
            // This is a read-only view of the live list, so later registrations appear in it.
            return tributaryConnections.AsReadOnly();
        }


    }
}
