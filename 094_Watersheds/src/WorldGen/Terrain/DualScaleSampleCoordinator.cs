using System;
using System.Collections.Generic;
using System.Linq;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Terrain;

/// <summary>
/// Central coordinator that determines ALL terrain samples needed within a large chunk.
/// Large chunk samples = a spread-out selection from all 4 subchunks' small chunk samples.
/// Deduplicates sample locations and ensures full height map coverage.
/// </summary>
public class DualScaleSampleCoordinator
{
    /// <summary>
    /// Local sample offsets are wrapped into 0..31, the edge length of a small chunk.
    /// </summary>
    private const int CHUNK_SIZE_SMALL = 32;

    /// <summary>
    /// Collect ALL terrain sample coordinates that will be needed for this large chunk.
    /// Returns collected samples ready to process for both small and large scales.
    ///
    /// This mirrors GetCoordinatesToSampleLargerLanscape which uses the mainstream/influence
    /// processes to find out what things we need to sample into a height map.
    /// Used to ensure that all provisional height maps are fully covered by samples.
    /// This is done AFTER initialization, but BEFORE moving into generation gauntlet.
    /// </summary>
    public static DualScaleSamplePlan CalculateSamplePlan(
        LargeChunkMapCoordinate largeCoordinate,
        int seed)
    {
        // Per small chunk slope sampling
        var smallChunkCoordinateToSamples = new Dictionary<QuadrantIndex, List<SamplePosition>>();

        // For large-scale slope, we need sampling points that cover the full 64x64 area
        var allSmallChunkSamples = new List<SamplePosition>();

        // Gather all small chunk sample coordinates
        for (int quadIndex = 0; quadIndex < 4; quadIndex++)
        {
            var quadrant = (QuadrantIndex)quadIndex;
            var smallChunkCoord = largeCoordinate.GetSmallChunkByQuadrant(quadIndex);

            // System.Random with a fixed seed repeats its sequence, so the same seed and
            // coordinate always give the same offsets.
            var slopeSamples = GetCoordinatesToSample(WatershedsConfigAccess.TERRAIN_SAMPLES_PER_CHUNK, seed, smallChunkCoord);

            var processedSamplesPerChunk = new List<SamplePosition>();

            var baseWorldPosition = smallChunkCoord.ToWorldCoordinate();
            while (slopeSamples.Count > 0)
            {
                (int localX, int localZ) = slopeSamples.Dequeue();

                // Local offsets become world positions by adding the small chunk origin.
                int worldX = baseWorldPosition.X + localX;
                int worldZ = baseWorldPosition.Z + localZ;

                var samplePosition = new SamplePosition(worldX, worldZ, quadrant);

                processedSamplesPerChunk.Add(samplePosition);
                allSmallChunkSamples.Add(samplePosition);
            }

            smallChunkCoordinateToSamples[quadrant] = processedSamplesPerChunk;
        }
        // Large-scale samples are chosen from the small-chunk samples, so this scale adds no new
        // terrain reads. With 8 samples per chunk, 32 candidates yield 8.
        var selectedLargeChunkSamples = SelectSpreadOutSamples(allSmallChunkSamples, WatershedsConfigAccess.TERRAIN_SAMPLES_PER_CHUNK, seed);

        return new DualScaleSamplePlan(smallChunkCoordinateToSamples, selectedLargeChunkSamples);
    }


    /// <summary>
    /// Generates a collection of randomized local coordinates offset using seed and position. 
    /// Provide a seed for repeatable generation.
    /// </summary>
    /// <param name="samplesPerChunkSlope">The total number of samples to append to the processing queue.</param>
    /// <returns>A filled queue of local coordinate samples to process for each chunk.</returns>
    private static Queue<(int, int)> GetCoordinatesToSample(int samplesPerChunkSlope, int seed, SmallChunkMapCoordinate chunkCoordinate)
    {
        const double workingSamplesPerChunkSlopeX = 24.156085319894167;
        const double workingSamplesPerChunkSlopeZ = 18.234889311937703;
        Random rand = new(seed + chunkCoordinate.X + chunkCoordinate.Z);

        // The upper bound of Next is exclusive, so the start offset ranges from 0 to 30.
        int randOffsetStart = rand.Next(0, CHUNK_SIZE_SMALL - 1);
        var slopeSampleList = new Queue<(int, int)>();
        for (int i = 1 + randOffsetStart; i <= samplesPerChunkSlope + randOffsetStart; i++)
        {
            // Each step adds a fixed non-integer stride, which is then wrapped, to scatter the
            // points. The cast truncates before the modulo.
            int x = (int)(CHUNK_SIZE_SMALL / 2d + workingSamplesPerChunkSlopeX * i);
            int z = (int)(CHUNK_SIZE_SMALL / 2d + workingSamplesPerChunkSlopeZ * i);

            // Every term is positive, so % keeps x and z in 0..31; for example, 40 becomes 8. Two
            // values of i can land on the same cell, so the queue may hold duplicates.
            x %= CHUNK_SIZE_SMALL;
            z %= CHUNK_SIZE_SMALL;
            slopeSampleList.Enqueue((x, z));
        }

        return slopeSampleList;
    }

    /// <summary>
    /// Select samples that are spread out across the chunk.
    /// This gives a good stratified sample of the whole 64x64 area.
    /// </summary>
    private static List<SamplePosition> SelectSpreadOutSamples(List<SamplePosition> all, int count, int seed)
    {
        // When there are no more candidates than requested, a copy of all of them is returned
        // without spreading.
        if (all.Count <= count)
            return all.ToList();

        var result = new List<SamplePosition>();
        // Start with a random starting point
        var remaining = new HashSet<SamplePosition>(all);
        var rand = new Random(seed);
        // The seeded start makes the selection repeatable for the same seed and the same input
        // order.
        var start = all[rand.Next(all.Count)];
        result.Add(start);
        remaining.Remove(start);
        
        // Greedily add points that are furthest from already selected points
        while (result.Count < count && remaining.Count > 0)
        {
            SamplePosition? bestCandidate = null;
            int maxMinDistance = -1;

            // Each round checks every remaining candidate against every selected point, about
            // count² × n distance checks in total.
            foreach (var candidate in remaining)
            {
                int minDistance = int.MaxValue;
                foreach (var selected in result)
                {
                    // Manhattan distance.
                    int distance = Math.Abs(candidate.WorldX - selected.WorldX) +
                                   Math.Abs(candidate.WorldZ - selected.WorldZ);
                    minDistance = Math.Min(minDistance, distance);
                }

                // Strict greater-than keeps the first candidate seen on a tie, so set enumeration
                // order decides ties.
                if (minDistance > maxMinDistance)
                {
                    maxMinDistance = minDistance;
                    bestCandidate = candidate;
                }
            }
            
            if (bestCandidate.HasValue)
            {
                result.Add(bestCandidate.Value);
                remaining.Remove(bestCandidate.Value);
            }
        }
        
        return result;
    }
}
