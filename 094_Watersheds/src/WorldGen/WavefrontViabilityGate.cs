using System.Collections.Concurrent;
using Watersheds.Config;
using Watersheds.Profiling;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkUnitDefinitions;

namespace Watersheds.WorldGen;

/// <summary>
/// Decides how far each chunk's compute runs (the wavefront viability gate) and prepares the
/// barrier reachability aprons of the chunks around a chunk that is taken to its final preparation.
///
/// A chunk is stream-possible if a viable drain can be reached from the conductive chunks around it
/// within the pathing budget. A chunk that is not stream-possible is only taken to the gate floor,
/// so its expensive water flow work is skipped.
///
/// A chunk's barrier apron is a bitmask over the cells around it that its reachability flood touches.
/// </summary>
public sealed class WavefrontViabilityGate
{
    private readonly WatershedGeneration generation;

    public WavefrontViabilityGate(WatershedGeneration generation)
    {
        this.generation = generation;
    }

    /// <summary>
    /// The highest work unit a small chunk may be pushed to: the final preparation if a stream is
    /// possible, otherwise the gate floor.
    /// </summary>
    public int ComputeSmallCeiling(int chunkX, int chunkZ)
    {
        if (IsStreamPossible(chunkX, chunkZ, ChunkScale.Small))
        {
            return WorkUnitDefinitions.SMALL_FINAL_PREPARATION;
        }
        return SmallFloor();
    }

    private static int SmallFloor()
    {
        return WorkUnitDefinitions.GateFloor(false);
    }

    /// <summary>
    /// Prefetch target computed through the cached viability predicate only, never triggering flood computation.
    /// On a cache miss the chunk gets the gate floor.
    /// </summary>
    public int ComputeSmallPrefetchTarget(int chunkX, int chunkZ)
    {
        // A cached false and a missing entry both give the floor.
        return generation.chunkStorage.GetCachedIsStreamPossible((chunkX, chunkZ), ChunkScale.Small) == true
            ? WorkUnitDefinitions.SMALL_FINAL_PREPARATION
            : SmallFloor();
    }

    public int ComputeLargeCeiling(int chunkX, int chunkZ)
    {
        if (IsStreamPossible(chunkX, chunkZ, ChunkScale.Large))
        {
            return WorkUnitDefinitions.LARGE_FINAL_PREPARATION;
        }
        return WorkUnitDefinitions.LARGE_SLOPE_SAMPLE;
    }
    /// <summary>"Could it participate in a stream?": whether a viable drain can be reached by a breadth-first search
    /// over conductive chunks, seeded from the conductive chunks within the stream terrain influence radius and
    /// limited by the pathing budget.
    /// Cached through the chunk storage (negative results included).
    /// </summary>
    public bool IsStreamPossible(int chunkX, int chunkZ, ChunkScale scale)
    {
        var cached = generation.chunkStorage.GetCachedIsStreamPossible((chunkX, chunkZ), scale);
        // Negative results are cached too, so a chunk with no stream path is never flooded again.
        if (cached.HasValue) return cached.Value;

        var computed = FloodIsStreamPossible(chunkX, chunkZ, scale);
        generation.chunkStorage.SetCachedIsStreamPossible((chunkX, chunkZ), computed, scale);
        return computed;
    }

    private bool FloodIsStreamPossible(int chunkX, int chunkZ, ChunkScale scale)
    {
        var radius = WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_RADIUS;
        var limit = WorkUnitDefinitions.PathingIterations;
        var queue = new Queue<(int x, int z, int distance)>();
        var visited = new HashSet<(int x, int z)>();
        var classified = new HashSet<(int x, int z)>();
        // Every cell of the (2*radius+1) square around the chunk is a seed; a radius of 2 gives 25
        // candidates. Seeds start at distance 0, so cells in the radius do not use pathing budget.
        for (int d = -radius; d <= radius; d++)
        {
            for (int e = -radius; e <= radius; e++)
            {
                var sx = chunkX + d;
                var sz = chunkZ + e;
                if (visited.Add((sx, sz)) && IsConductive(sx, sz, scale, classified))
                {
                    queue.Enqueue((sx, sz, 0));
                }
            }
        }
        while (queue.Count > 0)
        {
            var (cx, cz, d) = queue.Dequeue();
            foreach (var offset in CardinalOffsets)
            {
                var nx = cx + offset.dx;
                var nz = cz + offset.dz;
                Classify(nx, nz, scale, classified, out var type, out var conductive);
                // A drain is checked on every neighbour before the budget test, so a drain one
                // step beyond the last budgeted cell still counts.
                if (type.IsDrainType() && IsViableDrain(nx, nz, scale))
                {
                    return true;
                }
                // Cells at distance limit are expanded for drains but not enqueued further,
                // capping the search at limit steps from the seeds.
                if (d < limit && conductive && visited.Add((nx, nz)))
                {
                    queue.Enqueue((nx, nz, d + 1));
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Computes and caches the barrier aprons of every chunk within the final preparation radius,
    /// before a chunk's final preparation begins.
    /// </summary>
    public void EnsureReachableApronsForValidationSet(int chunkX, int chunkZ, ChunkScale scale)
    {
        var radius = WorkUnitDefinitions.FinalPrepRadius;
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                EnsureReachableApron(chunkX + dx, chunkZ + dz, scale);
            }
        }
    }

    /// <summary>
    /// Gets one chunk's barrier reachability apron from the cache, computing and caching it on a miss.
    /// Returns null for chunks out of bounds.
    /// </summary>
    private byte[] EnsureReachableApron(int chunkX, int chunkZ, ChunkScale scale)
    {
        if (IsOutOfBounds(chunkX, chunkZ, scale)) return null;

        var presence = generation.chunkStorage.GetCachedReachableApron((chunkX, chunkZ), scale);
        if (presence is not null) return presence;

        var computed = ComputeReachableApron(chunkX, chunkZ, scale);
        generation.chunkStorage.SetCachedReachableApron((chunkX, chunkZ), computed, scale);
        return computed;
    }

    private byte[] ComputeReachableApron(int chunkX, int chunkZ, ChunkScale scale)
    {
        var budget = WorkUnitDefinitions.PathingIterations;
        var totalExpansionStreamBlocks = WatershedsConfigAccess.STREAM_GENERATION_BUFFER_BETWEEN_STREAMS;
        var classified = new HashSet<(int x, int z)>();

        // Flood from the chunk itself to find the cells it can reach.
        var reach = ConductiveFloodFrom([(chunkX, chunkZ)], budget, scale, classified, markDrains: false);

        // Seeds: conductive cells within Manhattan distance totalExpansionStreamBlocks of a reached cell
        var seeds = new HashSet<(int x, int z)>();
        foreach (var (px, pz) in reach)
        {
            for (var dx = -totalExpansionStreamBlocks; dx <= totalExpansionStreamBlocks; dx++)
            {
                // Manhattan diamond: with a buffer of 2, dx = 1 leaves dz from -1 to 1.
                var radiusRemaining = totalExpansionStreamBlocks - (dx < 0 ? -dx : dx);
                for (var dz = -radiusRemaining; dz <= radiusRemaining; dz++)
                {
                    var candidate = (px + dx, pz + dz);
                    if (!seeds.Contains(candidate) && IsConductive(candidate.Item1, candidate.Item2, scale, classified))
                        seeds.Add(candidate);
                }
            }
        }

        // Second flood from the seeds, also taking in the drains bordering it.
        var apronReach = ConductiveFloodFrom(seeds, budget, scale, classified, markDrains: true);

        // Set a bit for each apron offset around the chunk that the second flood reached
        var bytes = new byte[ValidationApronGeometry.MaskByteCount];
        var offsets = ValidationApronGeometry.Offsets;
        for (var i = 0; i < offsets.Length; i++)
        {
            // Bit i corresponds to Offsets[i]; the mask length is fixed by
            // ValidationApronGeometry.MaskByteCount.
            if (apronReach.Contains((chunkX + offsets[i].dx, chunkZ + offsets[i].dz)))
            ValidationApronGeometry.SetBit(bytes, i);
        }
        return bytes;
    }

    /// <summary>Breadth-first flood over conductive cells from the seeds, up to the given budget; optionally includes the drain cells bordering the flood.</summary>
    private HashSet<(int x, int z)> ConductiveFloodFrom(IEnumerable<(int x, int z)> seeds, int budget, ChunkScale scale, HashSet<(int x, int z)> classified, bool markDrains)
    {
        var visited = new HashSet<(int x, int z)>();
        var queue = new Queue<(int x, int z, int distance)>();
        foreach (var seed in seeds)
        {
            if (visited.Add(seed)) queue.Enqueue((seed.x, seed.z, 0));
        }
        while (queue.Count > 0)
        {
            var (cx, cz, d) = queue.Dequeue();
            // Seeds at distance budget or more are kept in the result but not expanded.
            if (d >= budget) continue;
            foreach (var offset in CardinalOffsets)
            {
                var nx = cx + offset.dx;
                var nz = cz + offset.dz;
                Classify(nx, nz, scale, classified, out var type, out var conductive);
                if (conductive)
                {
                    if (visited.Add((nx, nz))) queue.Enqueue((nx, nz, d + 1));
                }
                else if (markDrains && type.IsDrainType())
                { 
                    // Drain cells are recorded but never enqueued, so the flood does not continue
                    // through them.
                    visited.Add((nx, nz)); 
                }
            }
        }
        return visited;
    }

    /// <summary>Classification predicate for crossing cells. Does NOT require the neighbor to be stream-capable.</summary>
    private bool IsConductive(int x, int z, ChunkScale scale, HashSet<(int x, int z)> classified) 
    {
        Classify(x, z, scale, classified, out _, out var conductive);
        return conductive;
    }

    private void Classify(int x, int z, ChunkScale scale, HashSet<(int x, int z)> classified, out ChunkType type, out bool conductive)
    {
        // Out-of-bounds cells are never conductive, so floods stop at the map edge.
        if (IsOutOfBounds(x, z, scale))
        {
            type = ChunkType.OUT_OF_BOUNDS;
            conductive = false;
            classified.Add((x, z));
            return;
        }
        var cached = generation.chunkStorage.TryGetCachedChunkType((x, z), scale, out type);
        type = generation.chunkStorage.GetCachedChunkType((x, z), scale, generation);
        classified.Add((x, z));
        // Only LAND can conduct; drains and every other type end a path.
        if (type != ChunkType.LAND)
        {
            conductive = false;
            return;
        }
        if (StoryStructureStreamExclusion.IsExcluded(x, z, scale))
        {
            conductive = false;
            return;
        }
        // Checking roughness can force a neighbour chunk up to its slope sample stage, so this is
        // the costly step and runs last.
        conductive = !IsTerrainTooRough(x, z, scale);
    }

    private static GlobalTerrainSampleProfiler.FrontierClassification ClassifyFrontierCost(bool wasCached, ChunkType type) => wasCached ? GlobalTerrainSampleProfiler.FrontierClassification.CacheHit : type switch
    {
        ChunkType.DRAIN => GlobalTerrainSampleProfiler.FrontierClassification.OceanMap,
        ChunkType.RIVER_DRAIN => GlobalTerrainSampleProfiler.FrontierClassification.River,
        _ => GlobalTerrainSampleProfiler.FrontierClassification.FullSample,
    };

    /// <summary>A drain counts as viable if it has enough other drain chunks nearby</summary>
    private bool IsViableDrain(int x, int z, ChunkScale scale)
    {
        var cached = generation.chunkStorage.GetCachedIsDrainAreaLargeEnough((x, z), scale);
        if (cached.HasValue) return cached.Value;

        var densityCount = CountDrainChunksInArea(x, z, scale);
        // The computed density result is not written back to the cache here.
        return densityCount >= WatershedsConfigAccess.NUMBER_OF_DRAIN_CHUNKS_WITHIN_AREA_FOR_STREAM;
    }

    /// <summary>Short-circuits once <c>NUMBER_OF_DRAIN_CHUNKS_WITHIN_AREA_FOR_STREAM</c> is reached as the rule is a boolean.</summary>
    private int CountDrainChunksInArea(int originX, int originZ, ChunkScale scale)
    {
        var drainRadius = WatershedsConfigAccess.DRAIN_AREA_RADIUS;
        var required = WatershedsConfigAccess.NUMBER_OF_DRAIN_CHUNKS_WITHIN_AREA_FOR_STREAM;
        var count = 0;
        for (var qx = -drainRadius; qx <= drainRadius; qx++)
        {
            // Diamond of Manhattan radius drainRadius; with radius 2 it covers 13 chunks, the
            // origin included.
            var width = drainRadius - (qx < 0 ? -qx : qx);
            var cx = originX + qx;
            for (var qz = -width; qz <= width; qz++)
            {
                var type = generation.chunkStorage.GetCachedChunkType((cx, originZ + qz), scale, generation);
                // Returns as soon as the required count is reached, so the result is exact only
                // below that threshold.
                if (type.IsDrainType() && ++count >= required) return count;
            }
        }
        return count;
    }

    /// <summary>
    /// Consults a chunk's slope sample for terrain too rough to host a stream.
    /// A missing chunk or sample counts as not too rough.
    /// </summary>
    private bool IsTerrainTooRough(int x, int z, ChunkScale scale)
    {
        if (scale == ChunkScale.Small)
        {
            var neighbor = generation.EnsureSmallChunkAtStage(x, z, GenerationStage.SmallSlopeSample);
            if (neighbor is null) return false;
            return neighbor.SlopeSampleData?.IsTerrainTooRoughForStreams == true;
        }
        var largeNeighbor = generation.EnsureLargeChunkAtStage(x, z, GenerationStage.LargeSlopeSample);
        if (largeNeighbor is null) return false;
        return largeNeighbor.SlopeSampleData?.IsTerrainTooRoughForStreams == true;
    }

    private bool IsOutOfBounds(int x, int z, ChunkScale scale)
    {
        var mapSizeX = generation.api.WorldManager.MapSizeX / 32;
        var mapSizeZ = generation.api.WorldManager.MapSizeZ / 32;
        if (scale == ChunkScale.Small)
        {
            return x < 0 || x >= mapSizeX || z < 0 || z >= mapSizeZ;
        }

        var n1x = x * 2;
        var n1z = z * 2;
        var n2x = n1x + 1;
        var n2z = n1z + 1;
        return n1x < 0 || n2x >= mapSizeX || n1z < 0 || n2z >= mapSizeZ;
    }

    private static readonly (int dx, int dz)[] CardinalOffsets =
    {
        (1, 0), (-1, 0), (0, 1), (0, -1)
    };
}
