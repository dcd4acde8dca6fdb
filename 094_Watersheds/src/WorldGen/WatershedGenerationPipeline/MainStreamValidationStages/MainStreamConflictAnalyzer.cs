/*
 * Works out which other stream systems' main streams lie close enough to a given stream's main
 * stream to clash with it, ranks the clashing streams by strength, and measures how long a chain
 * of ever-stronger rivals sits above a stream. Subclasses fix the coordinate scale and supply
 * chunk lookup, stream lookup and the per-stream caches through the abstract hooks.
 * FindConflictingStreams and CalculateChainDepth write their results into those caches, so a later
 * call returns the stored value until something clears it. Streams found to be too short are
 * handed to a caller-supplied callback instead of being counted as conflicts. GetAffectedChunks is
 * static so other stages can reuse the same buffer-zone shape.
 */
using System.Diagnostics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.Config.WatershedsConfigAccess;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages;

public abstract class MainStreamConflictAnalyzer<TCoordinate, TChunk, TStreamSystem, TMainStreamContainer>
    where TCoordinate : struct, IChunkCoordinate
    where TChunk : WatershedChunk
{
    protected readonly WatershedGeneration watershedGeneration;
    protected readonly Stopwatch stopwatch;

    /// <summary>
    /// Scale-specific hooks. The conflict map and the chain depth are read and written through
    /// these, so they act as caches on each stream system.
    /// </summary>
    protected abstract FindOrGenerateChunkResult FindOrGenerateChunk(TCoordinate coordinate, out TChunk chunk);
    protected abstract TStreamSystem GetStreamSystem(TCoordinate drainCoordinate);
    protected abstract ConcurrentHashSet<TCoordinate> GetPotentialMainStreamPath(TChunk chunk);
    protected abstract TMainStreamContainer GetMainStreamContainer(TStreamSystem stream);
    protected abstract IReadOnlyList<TCoordinate> GetOrderedCoordinates(TMainStreamContainer container);
    protected abstract int GetContainerCount(TMainStreamContainer container);
    protected abstract Dictionary<TStreamSystem, TCoordinate>? GetConflictingStreams(TStreamSystem stream);
    protected abstract void SetConflictingStreams(TStreamSystem stream, Dictionary<TStreamSystem, TCoordinate>? conflicts);
    protected abstract TCoordinate GetDrainCoordinate(TStreamSystem stream);
    protected abstract double GetTotalFlow(TStreamSystem stream);
    protected abstract int GetStrongerStreamChainDepth(TStreamSystem stream);
    protected abstract void SetStrongerStreamChainDepth(TStreamSystem stream, int depth);

    protected MainStreamConflictAnalyzer(WatershedGeneration watershedGeneration, Stopwatch stopwatch)
    {
        this.watershedGeneration = watershedGeneration;
        this.stopwatch = stopwatch;
    }

    public Dictionary<TStreamSystem, TCoordinate> FindConflictingStreams(TStreamSystem stream, Action<TStreamSystem> markAsTooShort)
    {
        // A non-null cached map is returned as is, even when empty; a stream must have its cache
        // set back to null before conflicts are searched again.
        var cachedConflicts = GetConflictingStreams(stream);
        if (cachedConflicts != null)
        {
            return cachedConflicts;
        }

        // The search area is the stream's main-stream chunks plus every chunk within the buffer
        // distance of them.
        var affectedChunks = GetAffectedChunks(GetOrderedCoordinates(GetMainStreamContainer(stream)), STREAM_GENERATION_BUFFER_BETWEEN_STREAMS);
        var conflicts = new Dictionary<TStreamSystem, TCoordinate>();

        foreach (var coordinate in affectedChunks)
        {
            var result = FindOrGenerateChunk(coordinate, out var chunk);
            // Chunks that cannot be found or generated are skipped rather than treated as an
            // error.
            if (result is not (FindOrGenerateChunkResult.Found or FindOrGenerateChunkResult.Generated))
            {
                continue;
            }

            var potentialMainStreamPath = GetPotentialMainStreamPath(chunk);
            if (potentialMainStreamPath == null)
            {
                continue;
            }

            foreach (var potentialMainStreamChunk in potentialMainStreamPath)
            {
                // Each coordinate on a chunk's potential main-stream path is used as a drain
                // coordinate to find the stream system it belongs to. Null results, streams
                // already recorded and the stream itself are all skipped.
                var conflictingStreamSystem = GetStreamSystem(potentialMainStreamChunk);
                if (conflictingStreamSystem == null || conflicts.ContainsKey(conflictingStreamSystem) || EqualityComparer<TStreamSystem>.Default.Equals(stream, conflictingStreamSystem))
                {
                    continue;
                }

                // The minimum length depends on the runtime scale of the coordinate; any other
                // coordinate type throws.
                var minStreamLength = potentialMainStreamChunk switch
                {
                    LargeChunkMapCoordinate => LARGE_SCALE_MIN_STREAM_LENGTH,
                    SmallChunkMapCoordinate => SMALL_SCALE_MIN_STREAM_LENGTH,
                    _ => throw new Exception("Unimplemented coordinate scale used.")
                };

                var conflictMainStreamContainer = GetMainStreamContainer(conflictingStreamSystem);
                var conflictMainStreamLength = GetContainerCount(conflictMainStreamContainer);

                // Check if this conflicting stream will be rejected as too short during its own validation
                // This prevents deadlock when both streams are marked as too short during conflict detection
                // which can happen when processing a conflict graph chain.
                if (conflictMainStreamLength < minStreamLength)
                {
                    // Mark this stream as too short so we don't deadlock waiting for it to be rejected later
                    markAsTooShort(conflictingStreamSystem);
                    continue;
                }

                // The stored value is the affected chunk where the clash was first seen, not the
                // path coordinate itself; the ContainsKey check keeps that first entry.
                conflicts.Add(conflictingStreamSystem, coordinate);
            }
        }

        // Caching here means repeated calls during chain-depth recursion do not repeat the chunk
        // scan.
        SetConflictingStreams(stream, conflicts);
        return conflicts;
    }

    /// Checks if two streams' main streams conflict (their affected chunk zones overlap)
    public bool DoStreamsConflict(TStreamSystem stream1, TStreamSystem stream2)
    {
        // Returns true when any main-stream chunk of stream2 lies within the buffer's Manhattan
        // distance of some main-stream chunk of stream1.
        var stream1AffectedChunks = GetAffectedChunks(
            GetOrderedCoordinates(GetMainStreamContainer(stream1)), STREAM_GENERATION_BUFFER_BETWEEN_STREAMS);

        return GetOrderedCoordinates(GetMainStreamContainer(stream2)).Any(stream1AffectedChunks.Contains);
    }

    /// <summary>
    /// Determines if one stream is stronger than another based on total flow.
    /// Uses deterministic tiebreakers for equal flow.
    /// </summary>
    public bool IsStreamStrongerThanConflict(TStreamSystem stream, TStreamSystem conflictingStream)
    {
        var streamFlow = GetTotalFlow(stream);
        var conflictingFlow = GetTotalFlow(conflictingStream);

        // Example: flows 5.0 and 5.0 with drains (3, 7) and (3, 2): X ties, Z 7 > 2, so the first
        // stream wins. Streams with equal flow and the same drain are each weaker than the other.
        return streamFlow > conflictingFlow ||
               (streamFlow == conflictingFlow && TiebreakStreamStrength(stream, conflictingStream));
    }

    /// <summary>
    /// Filters conflicting streams to only those that are stronger than this stream.
    /// Returns a dictionary of stronger streams only.
    /// </summary>
    public Dictionary<TStreamSystem, TCoordinate> GetStrongerStreamSystems(TStreamSystem streamSystem, Dictionary<TStreamSystem, TCoordinate> conflictingStreams)
    {
        var strongerStreams = new Dictionary<TStreamSystem, TCoordinate>();

        foreach (var (conflictingStream, coord) in conflictingStreams)
        {
            // A conflict is kept when this stream does not beat it: the conflict has more flow, or
            // the flow ties and this stream loses the drain tiebreak.
            if (!IsStreamStrongerThanConflict(streamSystem, conflictingStream))
            {
                strongerStreams.TryAdd(conflictingStream, coord);
            }
        }

        return strongerStreams;
    }

    /// <summary>
    /// Recursively calculates the chain depth from this stream to the furthest downstream stronger stream.
    /// Returns cached result if already calculated.
    /// </summary>
    public int CalculateChainDepth(TStreamSystem stream, int maxDepth, Action<TStreamSystem> markAsTooShort)
    {
        // A negative stored depth means not yet calculated. Any value of zero or more is trusted,
        // even if it came from a call with a different maxDepth.
        var cachedDepth = GetStrongerStreamChainDepth(stream);
        if (cachedDepth >= 0)
        {
            return cachedDepth;
        }

        // A stream with no stronger conflicting streams has depth 1.
        var currentDepth = 1;
        var conflicts = FindConflictingStreams(stream, markAsTooShort);

        // Build list of stronger streams
        var strongerConflicting = new List<TStreamSystem>();
        foreach (var (conflictingStream, _) in conflicts)
        {
            // Only strictly stronger rivals are followed. Each step moves up in flow or in the
            // drain tiebreak, so a stream is not visited again along one chain.
            if (!EqualityComparer<TStreamSystem>.Default.Equals(conflictingStream, stream) && IsStreamStrongerThanConflict(conflictingStream, stream))
            {
                strongerConflicting.Add(conflictingStream);
            }
        }

        foreach (var conflictingStream in strongerConflicting)
        {
            // Once the depth reaches the cap, the remaining stronger streams are not explored.
            if (currentDepth >= maxDepth)
            {
                SetStrongerStreamChainDepth(stream, maxDepth);
                return maxDepth;
            }

            // Example: A is weaker than B, B is weaker than C, and C has no stronger rival. Then C
            // = 1, B = 2 and A = 3. With maxDepth 2, B stores 2, A reaches 3 and is clamped to 2.
            var conflictDepth = CalculateChainDepth(conflictingStream, maxDepth, markAsTooShort);
            currentDepth = Math.Max(currentDepth, conflictDepth + 1);
        }

        var clampedDepth = Math.Min(currentDepth, maxDepth);
        SetStrongerStreamChainDepth(stream, clampedDepth);
        return clampedDepth;
    }

    private bool TiebreakStreamStrength(TStreamSystem stream1, TStreamSystem stream2)
    {
        var stream1DrainCoordinate = GetDrainCoordinate(stream1);
        var stream2DrainCoordinate = GetDrainCoordinate(stream2);
        // Larger drain X wins; only when X ties does larger Z decide.
        return stream1DrainCoordinate.X == stream2DrainCoordinate.X
            ? stream1DrainCoordinate.Z > stream2DrainCoordinate.Z
            : stream1DrainCoordinate.X > stream2DrainCoordinate.X;
    }

    /// <summary>
    /// Gets all chunks affected by main stream generation (main stream chunks + buffer zone).
    /// </summary>
    public static HashSet<TCoordinate> GetAffectedChunks(IEnumerable<TCoordinate> streamChunkCoordinates, int radius)
    {
        var affectedChunks = new HashSet<TCoordinate>();
        // The result is the union of a diamond (Manhattan distance ≤ radius) around each
        // coordinate. Radius 1 gives 5 chunks per coordinate and radius 2 gives 13. With radius 0
        // or below, only the coordinates themselves are included.
        foreach (var coord in streamChunkCoordinates)
        {
            affectedChunks.Add(coord);
            for (var dx = -radius; dx <= radius; dx++)
            {
                var maxDz = radius - Math.Abs(dx);
                for (var dz = -maxDz; dz <= maxDz; dz++)
                {
                    // CreateCoordinate keeps the scale of the source coordinate; the cast brings
                    // it back to TCoordinate so it can go into the set.
                    var neighborCoord = (TCoordinate)coord.CreateCoordinate(coord.X + dx, coord.Z + dz);
                    affectedChunks.Add(neighborCoord);
                }
            }
        }
        return affectedChunks;
    }
}
