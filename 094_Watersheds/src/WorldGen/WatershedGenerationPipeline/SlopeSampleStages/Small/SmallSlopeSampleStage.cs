/*
 * Builds the slope record for one small watershed chunk and publishes it to the generation's chunk
 * storage. TryCompleteStage stores the coordinate and generation in fields that the private
 * helpers read. It then rejects off-map chunks and skips chunks that were already published.
 * Otherwise it reads this quadrant's height samples from the parent large chunk, samples and
 * erodes any the parent lacks, and derives median height, vertical range, roughness, a downhill
 * vector and a rainfall-weighted flow magnitude. Chunks in deep ocean get a flat drain record
 * instead. The static methods repeat the slope maths without publishing, for callers that only
 * need raw results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small
{
    /// <summary>
    /// Stage that samples terrain heights and calculates slope for a watershed chunk.
    /// </summary>
    public class SmallSlopeSampleStage : WatershedGenStage<SmallChunkMapCoordinate, SmallWatershedChunk>
    {
        /// <summary>
        /// Upper bound on the slope magnitude used as a multiplier in CalculateSlopeMagnitude, so
        /// very steep chunks cannot scale flow without limit.
        /// </summary>
        private const double MAX_SLOPE_STEEPNESS = 15.0;
        /// <summary>
        /// Half of the 32-block chunk width, so chunk X * 32 + 16 is the middle block column.
        /// </summary>
        private const int CHUNK_CENTER_OFFSET = 16;

        private readonly ICoreServerAPI api;
        private readonly int RegionSize;
        private readonly GenTerraSampler terrainSampler;
        /// <summary>
        /// Per-call state that TryCompleteStage sets and the helpers read; two overlapping calls on
        /// one instance would overwrite each other's coordinate.
        /// </summary>
        private WatershedGeneration watershedGeneration;
        private SmallChunkMapCoordinate chunkCoordinate;

        public SmallSlopeSampleStage(ICoreServerAPI api, int regionSize, GenTerraSampler terrainSampler)
        {
            this.api = api;
            this.RegionSize = regionSize;
            this.terrainSampler = terrainSampler;
        }

        public override TryCompleteStageResult TryCompleteStage(SmallChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
        {
            this.watershedGeneration = watershedGeneration;
            this.chunkCoordinate = chunkCoordinate;

            if (!IsChunkInBounds())
            {
                return TryCompleteStageResult.OutOfBounds;
            }

            // A chunk already present in storage counts as done, so scheduling the same coordinate
            // again returns Completed without sampling.
            if (HasChunkAlreadyCompleted())
            {
                return TryCompleteStageResult.Completed;
            }

            // Any exception from building the chunk, including the missing-parent and
            // missing-quadrant checks, is rethrown wrapped with the chunk position and inner
            // details.
            try
            {
                return CreateAndProcessChunkSlope();
            }
            catch (Exception ex)
            {
                throw CreateDetailedException(ex);
            }
        }

        private bool IsChunkInBounds()
        {
            // Map size is in blocks and a small chunk spans 32 blocks; for a 1024-block-wide map,
            // valid X runs from 0 to 31.
            int maxChunkX = api.WorldManager.MapSizeX / 32;
            int maxChunkZ = api.WorldManager.MapSizeZ / 32;

            return chunkCoordinate.X >= 0
                && chunkCoordinate.X < maxChunkX
                && chunkCoordinate.Z >= 0
                && chunkCoordinate.Z < maxChunkZ;
        }

        private bool HasChunkAlreadyCompleted()
        {
            return watershedGeneration.TryFindChunkWithCoordinates(chunkCoordinate, out _) == TryFindChunkResult.Found;
        }

        private TryCompleteStageResult CreateAndProcessChunkSlope()
        {
            // The parent large chunk must already exist with its inheritable sample data, because
            // this stage reads its samples instead of sampling everything anew.
            LargeChunkMapCoordinate parentLargeCoord = chunkCoordinate.ToLargeChunkCoordinate();

            TryFindChunkResult findResult = watershedGeneration.TryFindLargeChunkWithCoordinates(parentLargeCoord, out LargeWatershedChunk parentLargeChunk);
            if (findResult != TryFindChunkResult.Found || parentLargeChunk == null)
            {
                throw new InvalidOperationException($"Parent large chunk at {parentLargeCoord} not found for small chunk {chunkCoordinate}");
            }

            // Detect ocean drain chunks from the ocean opacity map; these get a flat
            // drain slope instead of a sampled one.
            if (!WatershedsMod.IsSyreraSeaLevelLoaded && IsHighOceanOpacityChunk())
                {
                    // The parent lookup above still runs first, so drain chunks also need their
                    // parent present.
                    return CreateOceanDrainChunk(parentLargeChunk);
                }

            // The quadrant number picks which of the parent's per-quadrant sample lists belongs to
            // this small chunk.
            int quadrantInLarge = chunkCoordinate.GetQuadrantInLargeChunk();
            QuadrantIndex quadrant = (QuadrantIndex)quadrantInLarge;

            if (parentLargeChunk.InheritableSampleData == null ||
                !parentLargeChunk.InheritableSampleData.AllPositionsByQuadrant.TryGetValue(quadrant, out List<SamplePosition> positions))
            {
                throw new InvalidOperationException($"No inheritable sample data found for quadrant {quadrant} in large chunk {parentLargeCoord}");
            }

            // Samples are keyed by map coordinate, so two positions with the same X and Z collapse
            // to one entry and the later height wins.
            var heightSamples = new Dictionary<MapCoordinate, int>();
            int minHeight = int.MaxValue;
            int maxHeight = int.MinValue;
            var minHeightLocation = new MapCoordinate(0, 0);

            var missingPositions = new List<SamplePosition>();

            // The minimum only moves on a strictly lower height, so on ties minHeightLocation
            // keeps the first such position, and inherited samples are seen before fresh ones.
            foreach (var pos in positions)
            {
                if (parentLargeChunk.InheritableSampleData.SampledHeights.TryGetValue(pos, out int height))
                {
                    var coord = new MapCoordinate(pos.WorldX, pos.WorldZ);
                    heightSamples[coord] = height;
                    if (height < minHeight)
                    {
                        minHeight = height;
                        minHeightLocation = coord;
                    }
                    if (height > maxHeight)
                        maxHeight = height;
                }
                else
                {
                    missingPositions.Add(pos);
                }
            }

            // Only positions the parent has no height for are sampled, in one batch, and then
            // merged into the same map and the same min/max tracking.
            if (missingPositions.Count > 0)
            {
                var sampledHeights = terrainSampler.SampleTerrainHeightsBatch(missingPositions);

                // Apply the same erosion pass the inherited sample data went through,
                // so freshly sampled heights stay consistent with the inherited ones.
                sampledHeights = terrainSampler.ApplyErosionToHeights(sampledHeights);

                foreach (var kvp in sampledHeights)
                {
                    int height = kvp.Value;
                    var coord = new MapCoordinate(kvp.Key.WorldX, kvp.Key.WorldZ);
                    heightSamples[coord] = height;
                    if (height < minHeight)
                    {
                        minHeight = height;
                        minHeightLocation = coord;
                    }
                    if (height > maxHeight)
                        maxHeight = height;
                }
            }

            // With no samples at all, MedianHeight indexes position -1 and throws, and
            // TryCompleteStage wraps that exception.
            int medianHeight = MedianHeight(heightSamples.Values);
            int verticalRange = maxHeight - minHeight;

            float roughness = TerrainRoughnessCalculator.CalculateRoughnessRMSE(heightSamples);
            bool isTooRough = TerrainRoughnessCalculator.IsTerrainTooRough(
                roughness,
                WatershedsConfigAccess.SMALL_CHUNK_ROUGHNESS_THRESHOLD);

            // The slope vector is measured from the chunk centre at median height, so samples
            // below the median pull it toward themselves.
            var worldCoord = chunkCoordinate.GetCenterWorldCoordinate();
            var centreOrigin = new Vec3i(worldCoord.X, medianHeight, worldCoord.Z);

            var chunkVector = HeightSamplesToCardinalSlopeVector(heightSamples, centreOrigin);

            var polarVector = Mapping.CardinalVectorToDegreesPolarVector(chunkVector);

            var chunkSlope = new Slope(polarVector.Length, polarVector.Angle, medianHeight);

            // The flow magnitude is rainfall at the chunk centre times the clamped slope
            // steepness, and it goes into the FlowStage below.
            float chunkSlopeMagnitude = CalculateSlopeMagnitude(chunkSlope);

            // Heights and coordinates are filled in one dictionary enumeration, so index i of each
            // array refers to the same sample.
            int[] heights = new int[heightSamples.Count];
            MapCoordinate[] coordinates = new MapCoordinate[heightSamples.Count];
            int index = 0;
            foreach (var kvp in heightSamples)
            {
                heights[index] = kvp.Value;
                coordinates[index] = kvp.Key;
                index++;
            }

            var slopeSampleData = ImmutableUnitCreator.CreateSlopeSampleData(
                minHeightLocation,
                new FlowStage(chunkSlope, 0, chunkSlopeMagnitude),
                isTooRough,
                verticalRange,
                heights,
                coordinates);

            var chunk = new SmallWatershedChunk(chunkCoordinate, chunkSlope, watershedGeneration, slopeSampleData);
            chunk.PublishNewChunk(WorkUnitDefinitions.SMALL_SLOPE_SAMPLE, watershedGeneration.chunkStorage);

            return TryCompleteStageResult.Completed;
        }

        /// <summary>
        /// Checks whether this chunk lies in a highly opaque ocean zone by sampling
        /// the ocean map at the chunk centre against the drain detection threshold.
        /// </summary>
        private bool IsHighOceanOpacityChunk()
        {
            // The chunk centre in blocks is divided by the ocean map scale to find its ocean map
            // cell; one 1x1 cell is generated and its value is compared with the configured
            // threshold.
            int oceanScale = TerraGenConfig.oceanMapScale;
            var oceanDepthGenerator = WatershedsMod.Instance?.OceanDepthGenerator;
            // With no ocean generator available, no chunk is treated as a drain.
            if (oceanDepthGenerator == null)
                return false;

            WorldMapCoordinate center = chunkCoordinate.GetCenterWorldCoordinate();
            int sampleX = center.X / oceanScale;
            int sampleZ = center.Z / oceanScale;

            int[] sample;
            // The generator instance is shared, so calls to GenLayer are serialized by locking on
            // it.
            lock (oceanDepthGenerator)
            {
                sample = oceanDepthGenerator.GenLayer(sampleX, sampleZ, 1, 1);
            }

            int sunScore = sample[0];
            return sunScore >= WatershedsConfigAccess.DRAIN_DETECTION_OCEAN_OPACITY_THRESHOLD;
        }

        private TryCompleteStageResult CreateOceanDrainChunk(LargeWatershedChunk largeChunk)
        {
            int quadrantInLarge = chunkCoordinate.GetQuadrantInLargeChunk();
            QuadrantIndex quadrant = (QuadrantIndex)quadrantInLarge;

            // Drain chunks take their sample positions from the parent quadrant if present and
            // otherwise use an empty list; they never read or sample heights.
            List<SamplePosition> positions = largeChunk.InheritableSampleData?.AllPositionsByQuadrant
                ?.GetValueOrDefault(quadrant) ?? new List<SamplePosition>();

            // Every position gets height 1 and the slope is zero, so the record is flat. The chunk
            // centre is recorded as the lowest-point location, roughness is false and vertical
            // range is 0.
            int uniformHeight = 1;

            var worldCoord = chunkCoordinate.GetCenterWorldCoordinate();
            var centreOrigin = new MapCoordinate(worldCoord.X, worldCoord.Z);

            var chunkSlope = new Slope(0, 0, uniformHeight);

            int[] heights = new int[positions.Count];
            MapCoordinate[] coordinates = new MapCoordinate[positions.Count];
            for (int i = 0; i < positions.Count; i++)
            {
                heights[i] = uniformHeight;
                coordinates[i] = new MapCoordinate(positions[i].WorldX, positions[i].WorldZ);
            }

            var slopeSampleData = ImmutableUnitCreator.CreateSlopeSampleData(
                centreOrigin,
                new FlowStage(chunkSlope, 0, 0),
                false,
                0,
                heights,
                coordinates);

            var chunk = new SmallWatershedChunk(chunkCoordinate, chunkSlope, watershedGeneration, slopeSampleData);
            chunk.PublishNewChunk(WorkUnitDefinitions.SMALL_SLOPE_SAMPLE, watershedGeneration.chunkStorage);

            return TryCompleteStageResult.Completed;
        }

        private Exception CreateDetailedException(Exception originalException)
        {
            // The message carries the chunk position plus the message and stack of the original
            // exception and of one level of inner exception; the original stays attached as
            // InnerException.
            var errorMessage = new StringBuilder();
            errorMessage
                .AppendLine($"Failed to complete slope sampling stage for chunk at X:{chunkCoordinate.X}, Z:{chunkCoordinate.Z}")
                .AppendLine($"Error: {originalException.Message}")
                .AppendLine($"Stack trace: {originalException.StackTrace}");

            if (originalException.InnerException != null)
            {
                errorMessage.AppendLine($"Inner exception: {originalException.InnerException.Message}")
                           .AppendLine($"Inner stack trace: {originalException.InnerException.StackTrace}");
            }

            return new Exception(errorMessage.ToString(), originalException);
        }

        private float CalculateSlopeMagnitude(Slope chunkSlope)
        {
            var chunkCenter = new BlockPos(
                chunkCoordinate.X * 32 + CHUNK_CENTER_OFFSET,
                chunkSlope.Height,
                chunkCoordinate.Z * 32 + CHUNK_CENTER_OFFSET
            );

            // Rainfall comes from the climate at the supplied date; if that lookup returns null, a
            // generated value for the chunk and region size is used.
            ClimateCondition climate = api.World.BlockAccessor.GetClimateAt(chunkCenter, EnumGetClimateMode.ForSuppliedDate_TemperatureRainfallOnly);
            float chunkRainfall = climate?.WorldgenRainfall ?? TerrainGenerationLib.GenerateChunkRainfall(chunkCenter, RegionSize);

            // Magnitude is clamped to 0..15 before weighting; for example, rainfall 0.5 with
            // magnitude 20 gives 0.5 * 15 = 7.5.
            float slopeMultiplier = Math.Clamp((float)chunkSlope.Magnitude, 0f, (float)MAX_SLOPE_STEEPNESS);

            return chunkRainfall * slopeMultiplier;
        }

        /// <summary>
        /// Uses the coordinate stored by the last TryCompleteStage call, so it only has meaning
        /// after that call.
        /// </summary>
        public RawSlopeGenerationResult? TryGenerateRawChunkSlope()
        {
            return TryGenerateRawChunkSlope(chunkCoordinate, terrainSampler);
        }

        /// <summary>
        /// Unlike the stage, this samples every height fresh from the pre-watersheds terrain and
        /// applies erosion. It returns slope, range and roughness without publishing or computing
        /// rainfall flow.
        /// </summary>
        public static RawSlopeGenerationResult? TryGenerateRawChunkSlope(SmallChunkMapCoordinate chunkCoordinate, GenTerraSampler genTerraSampling)
        {
            ArgumentNullException.ThrowIfNull(genTerraSampling, nameof(genTerraSampling));

            PreWatershedsHeightSamples preWatershedsHeightSamples = genTerraSampling.SamplePreWatershedsChunkHeights(chunkCoordinate);
            var heightSamples = genTerraSampling.ApplyErosionToHeights(preWatershedsHeightSamples.HeightSamples);
            int medianHeight = MedianHeight(heightSamples.Values);
            var worldCoord = chunkCoordinate.GetCenterWorldCoordinate();
            var centreOrigin = new Vec3i(worldCoord.X, medianHeight, worldCoord.Z);

            var chunkVector = HeightSamplesToCardinalSlopeVector(heightSamples, centreOrigin);
            var polarVector = Mapping.CardinalVectorToDegreesPolarVector(chunkVector);
            Slope chunkSlope = new Slope(polarVector.Length, polarVector.Angle, medianHeight);

            int[] heights = new int[heightSamples.Count];
            MapCoordinate[] coordinates = new MapCoordinate[heightSamples.Count];
            int index = 0;
            foreach (var kvp in heightSamples)
            {
                heights[index] = kvp.Value;
                coordinates[index] = kvp.Key;
                index++;
            }

            // Calculate basic vertical range and min height location
            int minHeight = int.MaxValue;
            // Ties keep the first entry met in dictionary order.
            int maxHeight = int.MinValue;
            MapCoordinate minHeightLocation = new MapCoordinate(0, 0);
            foreach (var kvp in heightSamples)
            {
                if (kvp.Value < minHeight)
                {
                    minHeight = kvp.Value;
                    minHeightLocation = kvp.Key;
                }
                if (kvp.Value > maxHeight)
                    maxHeight = kvp.Value;
            }
            int verticalRange = maxHeight - minHeight;

            float roughness = TerrainRoughnessCalculator.CalculateRoughnessRMSE(heightSamples);
            bool isTooRough = TerrainRoughnessCalculator.IsTerrainTooRough(roughness, WatershedsConfigAccess.SMALL_CHUNK_ROUGHNESS_THRESHOLD);

            return new RawSlopeGenerationResult(
                chunkSlope,
                verticalRange,
                roughness,
                isTooRough,
                minHeightLocation,
                heights,
                coordinates
            );
        }

        /// <summary>
        /// With an even count, the two middle values are averaged by integer division, so 20 and 31
        /// give 25; with an odd count the middle value is returned, so 3, 7, 9 gives 7.
        /// </summary>
        public static int MedianHeight(ICollection<int> heights)
        {
            var sortedHeights = heights.ToArray();
            Array.Sort(sortedHeights);
            int midIndex = sortedHeights.Length / 2;

            if (sortedHeights.Length % 2 == 0)
            {
                var avgHeight = (sortedHeights[midIndex - 1] + sortedHeights[midIndex]) / 2;
                return avgHeight;
            }
            else
            {
                return sortedHeights[midIndex];
            }
        }

        /// <summary>
        /// For each sample, adds a vector whose length is centre height minus sample height and
        /// which points from the centre toward the sample, then averages them. The result points
        /// downhill, and its X/Y are world X/Z.
        /// </summary>
        public static Vec2d HeightSamplesToCardinalSlopeVector(Dictionary<MapCoordinate, int> sampledHeights, Vec3i centreOriginVec)
        {
            ArgumentNullException.ThrowIfNull(sampledHeights, nameof(sampledHeights));
            ArgumentNullException.ThrowIfNull(centreOriginVec, nameof(centreOriginVec));

            if (sampledHeights.Count == 0)
            {
                throw new ArgumentException("Height samples dictionary cannot be empty", nameof(sampledHeights));
            }

            var totalSlopeVector = new Vec2d();

            foreach (var sample in sampledHeights)
            {
                // Distance to the sample is ignored; only direction and height difference count.
                // Example: with the centre at (0, 64, 0), a sample at (10, 0) with height 60 adds
                // (4, 0), and a sample at (-10, 0) with height 68 also adds (4, 0), so the average
                // is (4, 0) toward +X.
                double heightDifference = centreOriginVec.Y - sample.Value;
                // A sample exactly at the centre gives Atan2(0, 0) = 0 and adds its difference
                // along +X.
                double angle = Math.Atan2(sample.Key.Z - centreOriginVec.Z, sample.Key.X - centreOriginVec.X);

                Vec2d slopeContribution = new Vec2d(
                    heightDifference * Math.Cos(angle),
                    heightDifference * Math.Sin(angle)
                );

                totalSlopeVector.X += slopeContribution.X;
                totalSlopeVector.Y += slopeContribution.Y;
            }

            // Dividing by the sample count turns the sum into a mean, so the length does not grow
            // with the number of samples.
            Vec2d averageSlopeVector = totalSlopeVector / (float)sampledHeights.Count;

            return averageSlopeVector;
        }
    }
}
