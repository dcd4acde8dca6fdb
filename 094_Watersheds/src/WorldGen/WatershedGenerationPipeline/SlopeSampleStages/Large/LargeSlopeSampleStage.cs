/*
 * Samples terrain heights for one large watershed chunk, reduces them to a slope, a roughness flag
 * and a height range, and publishes a LargeWatershedChunk into the generation's chunk storage.
 * TryCompleteStage stores the chunk coordinate and generation in fields, and the private helpers
 * read those fields rather than taking parameters. A chunk that the generation already holds is
 * reported completed without new work. When Syrera Sea Level is not loaded, a chunk lying wholly
 * in ocean gets a flat synthetic drain instead of sampled heights. The static method repeats the
 * sampling math and returns the raw values without publishing anything.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;
using Vintagestory.ServerMods;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Large
{
    // Stage for sampling large watershed chunks
    public class LargeSlopeSampleStage : WatershedGenStage<LargeChunkMapCoordinate, LargeWatershedChunk>
    {
        private GenTerraSampler terrainSampler;
        private int worldSeed;
        /// <summary>
        /// Upper bound for the flow steepness derived from slope magnitude; for example a magnitude
        /// of 22.4 is clamped to 15.
        /// </summary>
        private const double MAX_SLOPE_STEEPNESS = 15.0;

        // Current context being processed
        private WatershedGeneration watershedGeneration;
        /// <summary>
        /// Set on each TryCompleteStage call and read by HasChunkAlreadyCompleted,
        /// IsFullOceanChunk, CreateOceanDrainChunk and CreateDetailedException.
        /// </summary>
        private LargeChunkMapCoordinate chunkCoordinate;

        public LargeSlopeSampleStage(GenTerraSampler terrainSampler, int worldSeed)
        {
            this.terrainSampler = terrainSampler;
            this.worldSeed = worldSeed;
        }

        public override TryCompleteStageResult TryCompleteStage(LargeChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
        {
            // Both fields must be assigned before any helper runs, because every helper reads them
            // instead of taking arguments.
            this.watershedGeneration = watershedGeneration;
            this.chunkCoordinate = chunkCoordinate;

            // Returning Completed for an existing chunk keeps a repeated call from building and
            // publishing a second chunk for the same coordinate.
            if (HasChunkAlreadyCompleted())
            {
                return TryCompleteStageResult.Completed;
            }

            try
            {
                return CreateAndProcessLargeChunk();
            }
            catch (Exception exception)
            {
                // The rethrown exception wraps the original as its inner exception and adds the
                // chunk coordinate to the message.
                throw CreateDetailedException(exception);
            }
        }

        private bool HasChunkAlreadyCompleted()
        {
            var result = watershedGeneration.TryFindLargeChunkWithCoordinates(chunkCoordinate, out _);
            // Only Found counts as done; every other lookup result falls through to building the
            // chunk.
            return result == TryFindChunkResult.Found;
        }

        private TryCompleteStageResult CreateAndProcessLargeChunk()
        {
            // Without Syrera Sea Level loaded, chunks that are entirely ocean become drains directly.
            if (!WatershedsMod.IsSyreraSeaLevelLoaded && IsFullOceanChunk())
            {
                return CreateOceanDrainChunk();
            }

            // The plan gives both the positions actually sampled for this chunk (SelectedForLarge)
            // and every planned position grouped by quadrant, which is kept later for inheritance.
            var samplePlan = DualScaleSampleCoordinator.CalculateSamplePlan(chunkCoordinate, worldSeed);
            var sampledHeights = terrainSampler.SampleTerrainHeightsBatch(samplePlan.SelectedForLarge);
            // Erosion is applied before the min, max, median, roughness and slope steps, so all of
            // them describe eroded heights.
            sampledHeights = terrainSampler.ApplyErosionToHeights(sampledHeights);

            // Find min height and coordinates
            int minHeight = int.MaxValue, maxHeight = int.MinValue;
            // Because the comparison is strictly less-than, ties keep the first sample reached;
            // with heights 110, 95, 95 the coordinate of the first 95 is kept.
            MapCoordinate centerOfCheapestSample = new MapCoordinate(0, 0);

            foreach (var sample in sampledHeights)
            {
                int height = sample.Value;

                if (height < minHeight)
                {
                    minHeight = height;
                    centerOfCheapestSample = new MapCoordinate(sample.Key.WorldX, sample.Key.WorldZ);
                }
                if (height > maxHeight)
                {
                    maxHeight = height;
                }
            }

            int medianHeight = SmallSlopeSampleStage.MedianHeight(sampledHeights.Values);
            // For example a maximum of 140 and a minimum of 95 give a range of 45.
            int height_range = maxHeight - minHeight;

            // Convert sampled heights to arrays for roughness calculation
            var coordinates = new MapCoordinate[sampledHeights.Count];
            // Both arrays are filled in one enumeration, so coordinates[i] and heights[i] always
            // describe the same sample.
            var heights = new int[sampledHeights.Count];
            int index = 0;
            foreach (var sample in sampledHeights)
            {
                coordinates[index] = new MapCoordinate(sample.Key.WorldX, sample.Key.WorldZ);
                heights[index] = sample.Value;
                index++;
            }

            // Calculate roughness using the selected sample points after erosion
            float terrainRoughness = TerrainRoughnessCalculator.CalculateRoughnessRMSE(coordinates, heights);

            // Check if terrain is too rough for large chunk processing
            bool isTerrainTooRough = TerrainRoughnessCalculator.IsTerrainTooRough(terrainRoughness, WatershedsConfigAccess.LARGE_CHUNK_ROUGHNESS_THRESHOLD);

            // Create vector from center coordinate and calculate slope
            var worldCenter = chunkCoordinate.GetCenterWorldCoordinate();
            // The median height becomes the Y of the reference point, so the slope vector is
            // measured against the median rather than the lowest sample.
            Vec3i chunkLocation = new Vec3i(worldCenter.X, medianHeight, worldCenter.Z);

            // Convert samples to a coordinate-to-height map for the slope vector
            var mappingSamples = new Dictionary<MapCoordinate, int>();
            // Keyed by world X and Z only, so if two sample positions share a column the later
            // one's height overwrites the earlier.
            foreach (var sample in sampledHeights)
            {
                mappingSamples[new MapCoordinate(sample.Key.WorldX, sample.Key.WorldZ)] = sample.Value;
            }
            var slopeAsCardinalVector = SmallSlopeSampleStage.HeightSamplesToCardinalSlopeVector(mappingSamples, chunkLocation);
            var slopeAsDegreesPolarVector = Mapping.CardinalVectorToDegreesPolarVector(slopeAsCardinalVector);
            // The polar vector's length becomes the slope magnitude and its angle, in degrees, the
            // direction; the median height is carried along as the slope's height.
            var slope = new Slope(slopeAsDegreesPolarVector.Length, slopeAsDegreesPolarVector.Angle, medianHeight);

            // Clamping keeps the steepness handed to FlowStage between 0 and MAX_SLOPE_STEEPNESS
            // whatever magnitude the vector produced.
            float slopeSteepness = Math.Clamp((float)slope.Magnitude, 0f, (float)MAX_SLOPE_STEEPNESS);
            var flowStage = new FlowStage(slope, 0, slopeSteepness);

            // Create data for large chunks with the roughness flag and no interpolation
            var sampleData = ImmutableUnitCreator.CreateSlopeSampleData(
                centerOfCheapestSample,
                flowStage,
                isTerrainTooRough,
                height_range,
                null,  // No interpolation for pure successful chunks
                null   // No track count for this constructor
            );

            // Create inheritable sample data
            var inheritableSampleData = new InheritableSampleData
            {
                AllPositionsByQuadrant = new Dictionary<QuadrantIndex, List<Terrain.SamplePosition>>(samplePlan.AllByQuadrant),
                SampledHeights = sampledHeights
            };

            // The chunk carries the full quadrant plan and all eroded heights, not just the
            // summary; the quadrant dictionary is a new dictionary, but its lists are the same
            // list objects as in the plan.
            var chunk = new LargeWatershedChunk(chunkCoordinate, watershedGeneration, sampleData)
            {
                InheritableSampleData = inheritableSampleData
            };

            // Publishing under the LARGE_SLOPE_SAMPLE work unit is what puts the chunk into
            // watershedGeneration.chunkStorage.
            chunk.PublishNewChunk(WorkUnitDefinitions.LARGE_SLOPE_SAMPLE, watershedGeneration.chunkStorage);
            return TryCompleteStageResult.Completed;
        }

        /// <summary>
        /// Returns true only if every ocean map value covering the chunk is at or above
        /// the drain detection threshold.
        /// Uses lock(generator) on the shared instance for thread safety.
        /// </summary>
        private bool IsFullOceanChunk()
        {
            int oceanScale = TerraGenConfig.oceanMapScale;
            var generator = WatershedsMod.Instance?.OceanDepthGenerator;
            // With no ocean generator available, the chunk is treated as not ocean and goes
            // through normal sampling.
            if (generator == null) return false;

            // Chunk coordinates are scaled to ocean map cells by integer division; with chunk X 10
            // and a scale of 32, mapStart is 640 / 32 = 20 and mapLength is 64 / 32 = 2.
            int mapStart = chunkCoordinate.X * 64 / oceanScale;
            int mapZStart = chunkCoordinate.Z * 64 / oceanScale;
            // Math.Max keeps at least one cell when the scale exceeds 64 and the division would
            // give 0.
            int mapLength = Math.Max(1, 64 / oceanScale);

            int[] depthValues;
            // The generator instance is shared, so calls into GenLayer are serialised by locking
            // on it.
            lock (generator)
                depthValues = generator.GenLayer(mapStart, mapZStart, mapLength, mapLength);

            int threshold = WatershedsConfigAccess.DRAIN_DETECTION_OCEAN_OPACITY_THRESHOLD;
            for (int i = 0; i < depthValues.Length; i++)
            {
                // One cell below the threshold is enough to make the chunk count as not fully
                // ocean, and the loop stops there.
                if (depthValues[i] < threshold) return false;
            }
            return true;
        }

        private TryCompleteStageResult CreateOceanDrainChunk()
        {
            // The same plan as the sampled path is computed, so inheriting chunks find the same
            // quadrant positions for a drain chunk.
            var samplePlan = DualScaleSampleCoordinator.CalculateSamplePlan(chunkCoordinate, worldSeed);

            const int drainHeight = 1;
            var worldCenter = chunkCoordinate.GetCenterWorldCoordinate();
            var centerCoordinate = new MapCoordinate(worldCenter.X, worldCenter.Z);
            // A zero magnitude and zero angle, with the roughness flag false and a height range of
            // 0, describe a flat chunk.
            var zeroSlope = new Slope(0.0, 0.0, drainHeight);
            var zeroFlowStage = new FlowStage(zeroSlope, 0, 0.0);
            var sampleData = ImmutableUnitCreator.CreateSlopeSampleData(
                centerCoordinate, zeroFlowStage, false, 0, null, null);

            // Every planned position, not only SelectedForLarge, gets the drain height, so every
            // position in the inherited plan has a height.
            var syntheticHeights = new Dictionary<SamplePosition, int>();
            foreach (var quadrant in samplePlan.AllByQuadrant)
            {
                foreach (var position in quadrant.Value)
                {
                    syntheticHeights[position] = drainHeight;
                }
            }

            var inheritableSampleData = new InheritableSampleData
            {
                AllPositionsByQuadrant = new Dictionary<QuadrantIndex, List<SamplePosition>>(samplePlan.AllByQuadrant),
                SampledHeights = syntheticHeights
            };

            var chunk = new LargeWatershedChunk(chunkCoordinate, watershedGeneration, sampleData)
            {
                InheritableSampleData = inheritableSampleData
            };

            chunk.PublishNewChunk(WorkUnitDefinitions.LARGE_SLOPE_SAMPLE, watershedGeneration.chunkStorage);
            return TryCompleteStageResult.Completed;
        }

        private Exception CreateDetailedException(Exception originalException)
        {
            // The message holds the chunk coordinate, the original message and stack trace, and
            // one level of inner exception if present.
            var errorMessage = new System.Text.StringBuilder()
                .AppendLine($"Failed to complete large slope sampling stage for chunk at X:{chunkCoordinate.X}, Z:{chunkCoordinate.Z}")
                .AppendLine($"Error: {originalException.Message}")
                .AppendLine($"Stack trace: {originalException.StackTrace}");

            if (originalException.InnerException != null)
            {
                errorMessage.AppendLine($"Inner exception: {originalException.InnerException.Message}")
                           .AppendLine($"Inner stack trace: {originalException.InnerException.StackTrace}");
            }

            return new Exception(errorMessage.ToString(), originalException);
        }

        /// <summary>
        /// Pure slope generation for a large chunk without publishing a chunk.
        /// Returns the raw slope together with height range, roughness and the sample data.
        /// </summary>
        public static RawSlopeGenerationResult? TryGenerateRawLargeChunkSlope(
            LargeChunkMapCoordinate chunkCoordinate,
            GenTerraSampler terrainSampler,
            int worldSeed)
        {
            // Fails before any sampling when no sampler is given.
            ArgumentNullException.ThrowIfNull(terrainSampler);

            // Sampling, erosion, extremes, median and roughness follow the same steps as
            // CreateAndProcessLargeChunk, but there is no ocean check, no steepness clamp and
            // nothing is published.
            var samplePlan = DualScaleSampleCoordinator.CalculateSamplePlan(chunkCoordinate, worldSeed);
            var sampledHeights = terrainSampler.SampleTerrainHeightsBatch(samplePlan.SelectedForLarge);
            sampledHeights = terrainSampler.ApplyErosionToHeights(sampledHeights);

            // Find min height and cheapest sample's coordinate (matches the stage path)
            int minHeight = int.MaxValue, maxHeight = int.MinValue;
            MapCoordinate centerOfCheapestSample = new MapCoordinate(0, 0);
            foreach (var sample in sampledHeights)
            {
                int height = sample.Value;
                if (height < minHeight)
                {
                    minHeight = height;
                    centerOfCheapestSample = new MapCoordinate(sample.Key.WorldX, sample.Key.WorldZ);
                }
                if (height > maxHeight)
                {
                    maxHeight = height;
                }
            }

            int medianHeight = SmallSlopeSampleStage.MedianHeight(sampledHeights.Values);
            int heightRange = maxHeight - minHeight;

            // Coordinate-array slices used by both roughness and slope-vector step
            var mappingSamples = new Dictionary<MapCoordinate, int>();
            var coordinates = new MapCoordinate[sampledHeights.Count];
            var heights = new int[sampledHeights.Count];
            int index = 0;
            // One pass fills the parallel arrays and the coordinate-to-height map that the
            // roughness and slope steps use.
            foreach (var sample in sampledHeights)
            {
                var coord = new MapCoordinate(sample.Key.WorldX, sample.Key.WorldZ);
                coordinates[index] = coord;
                heights[index] = sample.Value;
                mappingSamples[coord] = sample.Value;
                index++;
            }

            float terrainRoughness = TerrainRoughnessCalculator.CalculateRoughnessRMSE(coordinates, heights);
            bool isTerrainTooRough = TerrainRoughnessCalculator.IsTerrainTooRough(terrainRoughness, WatershedsConfigAccess.LARGE_CHUNK_ROUGHNESS_THRESHOLD);

            var worldCenter = chunkCoordinate.GetCenterWorldCoordinate();
            Vec3i chunkLocation = new Vec3i(worldCenter.X, medianHeight, worldCenter.Z);
            var slopeAsCardinalVector = SmallSlopeSampleStage.HeightSamplesToCardinalSlopeVector(mappingSamples, chunkLocation);
            var slopeAsDegreesPolarVector = Mapping.CardinalVectorToDegreesPolarVector(slopeAsCardinalVector);
            var slope = new Slope(slopeAsDegreesPolarVector.Length, slopeAsDegreesPolarVector.Angle, medianHeight);

            // The heights and coordinates arrays are returned as built, in sampled order,
            // alongside the unclamped slope.
            return new RawSlopeGenerationResult(
                slope,
                heightRange,
                terrainRoughness,
                isTerrainTooRough,
                centerOfCheapestSample,
                heights,
                coordinates);
        }
    }
}
