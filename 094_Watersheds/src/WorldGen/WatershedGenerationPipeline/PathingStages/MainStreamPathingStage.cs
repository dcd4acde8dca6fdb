/*
 * Extends a watershed's main stream one chunk at a time, moving upstream from the stream's current
 * top to a neighbouring chunk whose water flows into it. Subclasses supply chunk access, chunk
 * scale, pathing data and stream storage through the abstract hooks. This class decides which
 * neighbours count as valid inflow and caches that per chunk. It scores candidates by flow
 * magnitude weighted by direction relative to the drain, with optional beam-limited lookahead, and
 * appends the best one. ProcessPathingWorkerThread spreads work through a shared queue: each
 * success enqueues the four orthogonal neighbours with the iteration reduced by one, and a shared
 * dictionary keeps coordinates from being redone at an equal or lower iteration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages;

/// <summary>
/// TCoordinate must be a struct coordinate that exposes X, Z and the four compass neighbours,
/// because every method here builds neighbours and distances from those. TPathingData and
/// TStreamSection are reference types, so GetPathingData can report a chunk without pathing data by
/// returning null.
/// </summary>
public abstract class MainStreamPathingStage<
    TCoordinate,
    TChunk,
    TPathingData,
    TStreamSystem,
    TStreamSection>
    where TCoordinate : struct, IChunkCoordinate
    where TChunk : WatershedChunk
    where TPathingData : class
    where TStreamSection : class
{
    /// <summary>
    /// Shared generation context that supplies chunkStorage for the neighbour, chunk-type and
    /// drain-area caches and is passed to every FindOrGenerateChunk call. It must be assigned
    /// before any method here runs.
    /// </summary>
    public WatershedGeneration watershedGeneration;
    /// <summary>
    /// Returns both a status and the chunk. Callers in this class treat Found and Generated as
    /// success, and only GetOrCreateNeighborCache also accepts OutOfBounds. The stage argument is
    /// the water flow stage everywhere except the drain-area check, which asks only for the slope
    /// sample stage.
    /// </summary>
    protected abstract (FindOrGenerateChunkResult FindOrGenerateChunkResult, TChunk chunk) FindOrGenerateChunk(WatershedGeneration gen, GenerationStage stage, TCoordinate coordinate, Stopwatch? sw);
    protected abstract ChunkScale GetChunkScale();
    protected abstract TPathingData? GetPathingData(TChunk chunk);
    protected abstract TPathingData CreatePathingData();
    protected abstract void SetPathingData(TChunk chunk, TPathingData data);
    protected abstract TCoordinate GetChunkCoordinate(TChunk chunk);
    protected abstract TStreamSystem GetStreamSystem(TPathingData data);
    protected abstract TCoordinate GetTopOfMainStream(TStreamSystem stream);
    protected abstract TCoordinate GetDrainCoordinate(TStreamSystem stream);
    protected abstract bool MainStreamContains(TStreamSystem stream, TCoordinate coordinate);
    protected abstract TStreamSection CreateStreamSection(TCoordinate coordinate, float heightRange, double flow);
    protected abstract bool AddMainStreamChunkCoordinate(TStreamSystem stream, TStreamSection section);
    /// <summary>
    /// If this returns false after AddMainStreamChunkCoordinate succeeded, PathMainStream throws,
    /// whereas the result of TryAddToFinalPath is ignored.
    /// </summary>
    protected abstract bool TryAddStream(TPathingData data, int iteration, TCoordinate drainCoordinate);
    protected abstract bool TryAddToFinalPath(TPathingData data, TCoordinate drainCoordinate);
    /// <summary>
    /// Memoises lookahead scores. It is concurrent because worker threads can share one stage
    /// instance, and TryAdd keeps whichever score is stored first if two threads compute the same
    /// key.
    /// </summary>
    protected readonly ConcurrentDictionary<(TCoordinate drain, TCoordinate current, TCoordinate coord, int depth, int iteration), double> pathScoreCache = new();

    protected abstract GenerationStage GetWaterFlowStage();
    protected abstract GenerationStage GetSlopeSampleStage();

    public abstract string GetStreamPathingKeyPrefix();
    protected abstract string GetStreamPathingDataInitKeyPrefix();

    protected abstract void SetIsDrainAreaLargeEnough(TPathingData data, bool value);

    /// <summary>
    /// Decides whether water in adjacentChunk flows into currentChunk.
    /// angleTowardsCurrentChunksDirection is the bearing from the adjacent chunk toward the current
    /// one; GetOrCreateNeighborCache passes 270 for the north neighbour, 0 for east, 90 for south
    /// and 180 for west. The out value caps which stream iterations may use this inflow.
    /// </summary>
    protected virtual bool IsValidFlow(TChunk? adjacentChunk, TChunk? currentChunk, int angleTowardsCurrentChunksDirection, out int validForIterationsBelowThis)
    {
        // With no cap, PathMainStream skips an inflow only when streamIterationIndex is at least
        // this value, which cannot happen for int.MaxValue.
        validForIterationsBelowThis = int.MaxValue;

        // A missing chunk on either side is never a valid inflow.
        if (adjacentChunk == null || currentChunk == null)
            return false;

        // Reads Type from whichever scale of chunk this is; any other WatershedChunk subtype is
        // treated as OUT_OF_BOUNDS.
        var adjacentChunkType = adjacentChunk as SmallWatershedChunk is { Type: var smallAdjacentType }
            ? smallAdjacentType
            : (adjacentChunk as LargeWatershedChunk is { Type: var largeAdjacentType } ? largeAdjacentType : ChunkType.OUT_OF_BOUNDS);

        var currentChunkType = currentChunk as SmallWatershedChunk is { Type: var smallCurrentType }
            ? smallCurrentType
            : (currentChunk as LargeWatershedChunk is { Type: var largeCurrentType } ? largeCurrentType : ChunkType.OUT_OF_BOUNDS);

        var isAdjacentSmall = adjacentChunk is SmallWatershedChunk;
        var isAdjacentLarge = adjacentChunk is LargeWatershedChunk;
        var isCurrentSmall = currentChunk is SmallWatershedChunk;
        var isCurrentLarge = currentChunk is LargeWatershedChunk;

        // Both chunks must be the same scale, because the coordinate and angle comparisons below
        // assume a single grid.
        if ((isAdjacentSmall && isCurrentLarge) || (isAdjacentLarge && isCurrentSmall))
        {
            throw new InvalidOperationException($"IsValidFlow called with mismatched chunk scales: adjacent is {adjacentChunk.GetType().Name}, current is {currentChunk.GetType().Name}");
        }

        // The first three rejections are blocking chunk types, terrain flagged as too rough for
        // streams, and coordinates excluded at this scale. A chunk with no slope sample data
        // passes the roughness check.
        if (adjacentChunkType.IsBlockingType())
            return false;

        if (adjacentChunk.SlopeSampleData?.IsTerrainTooRoughForStreams ?? false)
            return false;

        var chunkCoord = GetChunkCoordinate(adjacentChunk);
        if (StoryStructureStreamExclusion.IsExcluded(chunkCoord.X, chunkCoord.Z, GetChunkScale()))
            return false;

        // Without a computed flow stage there is no slope to compare, so the neighbour is
        // rejected.
        var adjacentLastFlowStage = adjacentChunk.WaterFlowData?.CurrentLastFlowStage;
        if (adjacentLastFlowStage == null)
            return false;

        // For inflow into a drain chunk only the adjacent slope's direction matters; the current
        // chunk's flow, the height test and the combined-vector test below are all skipped.
        if (currentChunkType.IsDrainType())
        {
            var angleHere = adjacentLastFlowStage.Slope.DegreesAngle;
            // Example: an adjacent slope at 350° against a bearing of 10° gives 340, which the
            // next step folds to 20, well within the limit.
            var dif = Math.Abs(angleHere - angleTowardsCurrentChunksDirection);

            if (dif > 180)
                dif = 360 - dif; // always compare en the lesser side of the angle.

            // Allow 1 degree margin for adjacent streams to converge into the drain.
            // This accounts for boundary cases where an adjacent stream flows toward a drain
            // from an adjacent angle (like 91°).
            if (dif > 91)
                return false;

            // A drain inflow is still capped by how far the adjacent chunk lies from its closest
            // drain.
            SetIterationValidityFromDrainDistance(adjacentChunk, ref validForIterationsBelowThis);
            return true;
        }

        // Inflow into a non-drain chunk needs flow stages on both sides, because height and
        // direction are compared.
        var currentLastFlowStage = currentChunk.WaterFlowData?.CurrentLastFlowStage;
        if (currentLastFlowStage == null)
            return false;

        // Example: with a current height of 10, an adjacent height of 8 or less is rejected and 9
        // is accepted. A neighbour just under 2 units lower still counts as inflow.
        if (adjacentLastFlowStage.Slope.Height <= currentLastFlowStage.Slope.Height - 2)
        {
            // if it you must go upstream to get here, dont path to it.
            return false;
        }

        // Handle both high and low magnitude chunks using a unified slope-based approach
        if (adjacentLastFlowStage.Slope.Magnitude < WatershedsConfigAccess.MINIMUM_SLOPE_MAGNITUDE_FOR_DIRECTIONAL_INFLOW)
        {
            // For very low magnitude, we're more lenient since direction doesn't matter much anyway
            SetIterationValidityFromDrainDistance(adjacentChunk, ref validForIterationsBelowThis);
            return true;
        }

        // Compares the adjacent slope's bearing with the bearing into the current chunk, using
        // Mapping.GetDifferenceBetweenDegreeAngles. A difference above 91 means the adjacent chunk
        // drains away from the current one.
        var angleTowardsAdjacentChunksDirection = Mapping.GetDifferenceBetweenDegreeAngles(
            adjacentLastFlowStage.Slope.DegreesAngle,
            angleTowardsCurrentChunksDirection);

        // Allow 1 degree margin for adjacent streams to converge into the drain.
        // This accounts for boundary cases where an adjacent stream flows toward a drain
        // from an adjacent angle (like 91°).
        if (angleTowardsAdjacentChunksDirection > 91)
            return false;

        // Calculate direction vectors for accurate angle calculation
        var angleTowardsCurrentInRadians = adjacentLastFlowStage.Slope.DegreesAngle * Math.PI / 180.0;
        // Both slopes become vectors scaled by their flow magnitudes, so the final test uses the
        // direction of the combined flow rather than either slope alone. A strong current flow can
        // therefore turn a marginal inflow away.
        var angleTowardsAdjacentInRadians = currentLastFlowStage.Slope.DegreesAngle * Math.PI / 180.0;

        // Convert to flow vectors scaled by magnitude
        var adjacentFlowX = Math.Sin(angleTowardsCurrentInRadians) * adjacentLastFlowStage.Magnitude;
        // Angle convention: 0° maps to (0, -1) and 90° maps to (1, 0), so angles turn clockwise
        // from negative Z.
        var adjacentFlowZ = (-Math.Cos(angleTowardsCurrentInRadians)) * adjacentLastFlowStage.Magnitude;

        var currentFlowX = Math.Sin(angleTowardsAdjacentInRadians) * currentLastFlowStage.Magnitude;
        var currentFlowZ = (-Math.Cos(angleTowardsAdjacentInRadians)) * currentLastFlowStage.Magnitude;

        // Combined vector
        var combinedX = adjacentFlowX + currentFlowX;
        var combinedZ = adjacentFlowZ + currentFlowZ;

        // Calculate angle using Math.Atan2 for accurate angle in all quadrants
        var combinedAngleRadians = Math.Atan2(combinedX, -combinedZ);
        var combinedAngleDegrees = combinedAngleRadians * 180.0 / Math.PI;

        // Normalize to [0, 360)
        if (combinedAngleDegrees < 0)
            combinedAngleDegrees += 360;

        var angleTowardsAdjacentInCombinedVector = Mapping.GetDifferenceBetweenDegreeAngles(combinedAngleDegrees, angleTowardsCurrentChunksDirection);

        // Allow 1 degree margin for adjacent streams to converge into the drain.
        // This accounts for boundary cases where an adjacent stream flows toward a drain
        // from an adjacent angle (like 91°).
        if (angleTowardsAdjacentInCombinedVector > 91)
        {
            return false;
        }

        // Reached only when the combined flow also points into the current chunk.
        SetIterationValidityFromDrainDistance(adjacentChunk, ref validForIterationsBelowThis);

        return true;
    }

    /// <summary>
    /// Caps the out value by the adjacent chunk's distance to its closest drain: 1 gives 2, 2 gives
    /// 4 and 3 gives 6. Any other distance, or missing drain pressure data, leaves the value
    /// unchanged. With PathMainStream's test, a chunk two away can only be used by iterations 0 to
    /// 3.
    /// </summary>
    private static void SetIterationValidityFromDrainDistance<TChunkType>(TChunkType adjacentChunk, ref int validForIterationsBelowThis) where TChunkType : WatershedChunk
    {
        if (adjacentChunk.DrainPressureData?.ClosestDrainChunk is { } closestDrainChunkInNeighbourhood)
        {
            var distanceFromDrainsLargestFlow = closestDrainChunkInNeighbourhood.DistanceAway;

            // streams one away from the drain should only follow into start, not continue.
            if (distanceFromDrainsLargestFlow == 1)
                validForIterationsBelowThis = 2;

            // streams two away from the drain should path into the drain, and the first chunk towards the drain.
            if (distanceFromDrainsLargestFlow == 2)
                validForIterationsBelowThis = 2 * 2;

            // streams three away from the drain should path into the drain, the first chunk towards the drain and the second chunk towards the drain.
            if (distanceFromDrainsLargestFlow == 3)
                validForIterationsBelowThis = 3 * 2;
        }
    }

    /// <summary>
    /// Weights a candidate by whether it leads away from the drain. It compares the unit direction
    /// from current to drain with the one from current to candidate. Up to 90° the weight is 1.
    /// Beyond that it moves linearly toward PATHING_AWAY_FROM_DRAIN_SCALAR, reached at 180°.
    /// Example: a candidate at 135° gives factor 0.5, halfway between 1 and the configured scalar.
    /// </summary>
    protected virtual float CalculateDirectionScalar(TCoordinate currentCoordinate, TCoordinate candidateCoordinate, TCoordinate drainCoordinate)
    {
        float deltaX = drainCoordinate.X - currentCoordinate.X;
        float deltaZ = drainCoordinate.Z - currentCoordinate.Z;
        var magDrain = (float)Math.Sqrt(deltaX * deltaX + deltaZ * deltaZ);

        var directionScalar = 1.0f;

        // Guards the division when the current chunk is the drain itself; the candidate is then
        // weighted neutrally.
        if (magDrain <= 0.001f)
            return directionScalar;

        deltaX /= magDrain;
        deltaZ /= magDrain;

        float candNx = candidateCoordinate.X - currentCoordinate.X;
        float candNz = candidateCoordinate.Z - currentCoordinate.Z;
        var magC = (float)Math.Sqrt(candNx * candNx + candNz * candNz);
        // Same guard for a candidate at the current coordinate.
        if (magC <= 0.001f)
            return directionScalar;
        candNx /= magC;
        candNz /= magC;

        var dot = deltaX * candNx + deltaZ * candNz;
        // Float rounding can push the dot product of two unit vectors slightly past ±1, where Acos
        // would return NaN.
        dot = Math.Clamp(dot, -1.0f, 1.0f);
        var angleFromDrainDeg = (float)(Math.Acos(dot) * 180.0 / Math.PI);

        if (angleFromDrainDeg <= 90.0f)
        {
            return directionScalar;
        }

        var factor = (angleFromDrainDeg - 90.0f) / (180.0f - 90.0f);
        directionScalar = 1.0f + (WatershedsConfigAccess.PATHING_AWAY_FROM_DRAIN_SCALAR - 1.0f) * factor;

        return directionScalar;
    }

    /// <summary>
    /// Reports whether enough drain chunks lie around this drain for a stream, reading the
    /// chunk-storage cache first. On a miss it counts drains and loads the drain chunk only to the
    /// slope sample stage. It then records the answer on the chunk's pathing data, creating that
    /// data if the chunk has none.
    /// </summary>
    protected virtual bool GetOrCacheDrainAreaLargeEnough(TCoordinate drainChunkCoordinate)
    {
        // Check cache first
        var cachedResult = watershedGeneration.chunkStorage.GetCachedIsDrainAreaLargeEnough((drainChunkCoordinate.X, drainChunkCoordinate.Z), GetChunkScale());
        if (cachedResult != null)
        {
            return cachedResult.Value;
        }

        // Calculate if not cached
        var drainCountInArea = CountDrainChunksInArea(drainChunkCoordinate);
        var drainChunk = FindOrGenerateChunk(watershedGeneration, GetSlopeSampleStage(), drainChunkCoordinate, null).chunk;

        // Get or create pathing data
        var streamPathingData = GetPathingData(drainChunk);
        if (streamPathingData == null)
        {
            var newPathingData = CreatePathingData();
            SetPathingData(drainChunk, newPathingData);
            streamPathingData = newPathingData;
        }

        if (drainCountInArea < WatershedsConfigAccess.NUMBER_OF_DRAIN_CHUNKS_WITHIN_AREA_FOR_STREAM)
        {
            SetIsDrainAreaLargeEnough(streamPathingData, false);
            return false;
        }

        SetIsDrainAreaLargeEnough(streamPathingData, true);
        return true;
    }

    /// <summary>
    /// Counts drain-type chunks in a diamond, meaning all chunks within Manhattan distance
    /// DRAIN_AREA_RADIUS, including the drain itself. It returns as soon as the threshold is
    /// reached. Example: radius 2 covers 1 + 3 + 5 + 3 + 1 = 13 cells. Types come from the
    /// storage's cached type lookup rather than full chunk generation.
    /// </summary>
    private int CountDrainChunksInArea(TCoordinate drainChunkCoordinate)
    {
        var radius = WatershedsConfigAccess.DRAIN_AREA_RADIUS;
        var thresholdCount = WatershedsConfigAccess.NUMBER_OF_DRAIN_CHUNKS_WITHIN_AREA_FOR_STREAM;
        // Local copies keep the field reads and the scale call out of the nested loop.
        var localGenerationForCells = watershedGeneration;
        var localChunkStorage = localGenerationForCells.chunkStorage;
        var localChunkScale = GetChunkScale();
        var baseX = drainChunkCoordinate.X;
        var baseZ = drainChunkCoordinate.Z;
        var count = 0;

        for (var dx = -radius; dx <= radius; dx++)
        {
            // Calculate diamond bounds for this row: |dx| + |dz| <= radius
            var absDx = dx < 0 ? -dx : dx;
            var maxDz = radius - absDx;
            var coordX = baseX + dx;

            for (var dz = -maxDz; dz <= maxDz; dz++)
            {
                var cellChunkType = localChunkStorage.GetCachedChunkType((coordX, baseZ + dz), localChunkScale, localGenerationForCells);

                if (!cellChunkType.IsDrainType())
                    continue;

                count++;
                if (count >= thresholdCount)
                    return count;
            }
        }
        return count;
    }

    /// <summary>
    /// Scores a candidate as its flow magnitude times its direction scalar, plus the best score
    /// among its own valid inflow neighbours, recursing up to PATHING_LOOKAHEAD_DEPTH.
    /// visitedInPath holds the chunks on the current branch, so the search never loops. Example
    /// with depth 2: the depth-0 score is mag(A)·dir(A) plus the largest mag(B)·dir(B) over A's
    /// beam, since depth 1 is the last level.
    /// </summary>
    protected virtual double EvaluatePathWithLookahead(
        TCoordinate currentCoordinate,
        TCoordinate candidateCoordinate,
        TCoordinate drainCoordinate,
        TStreamSystem streamSystem,
        int streamIterationIndex,
        int currentDepth,
        HashSet<TCoordinate> visitedInPath)
    {
        // The score depends on the stream's drain and the chunk it is approached from, so both are
        // in the key. The key omits the visited set, and the cache is never cleared in this class.
        var cacheKey = (drainCoordinate, currentCoordinate, candidateCoordinate, currentDepth, streamIterationIndex);
        if (pathScoreCache.TryGetValue(cacheKey, out var cachedScore))
            return cachedScore;

        // These zero results are returned without being cached.
        if (currentDepth >= WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH || visitedInPath.Contains(candidateCoordinate))
            return 0;

        // Lookahead can generate chunks up to the water flow stage as a side effect.
        var candidateChunk = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), candidateCoordinate, null).chunk;
        if (candidateChunk == null || candidateChunk.WaterFlowData == null)
            return 0;

        var flowMagnitude = candidateChunk.WaterFlowData.CurrentLastFlowStage.Magnitude;
        var directionScalar = CalculateDirectionScalar(currentCoordinate, candidateCoordinate, drainCoordinate);

        var currentScore = flowMagnitude * directionScalar;

        // Optimization: At the final depth level, skip the expensive lookahead evaluation
        // since we won't recurse further. Just return the current score.
        if (currentDepth >= WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH - 1 || WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH == 0)
        {
            pathScoreCache.TryAdd(cacheKey, currentScore);
            return currentScore;
        }

        // Copies the visited set instead of adding to it, so sibling branches each see only their
        // own ancestors.
        var newVisited = new HashSet<TCoordinate>();
        foreach (var c in visitedInPath)
        {
            newVisited.Add(c);
        }
        newVisited.Add(candidateCoordinate);

        // Uses the same neighbour cache as PathMainStream. A miss can generate the candidate's
        // four neighbours.
        var candidateNeighbors = GetOrCreateNeighborCache(candidateCoordinate);
        if (candidateNeighbors.isOutOfBounds || candidateNeighbors.validInflowNeighboursForIteration.IsEmpty)
        {
            pathScoreCache.TryAdd(cacheKey, currentScore);
            return currentScore;
        }

        var lookaheadScores = new List<double>();

        // The beam keeps only neighbours this iteration may use that are not on the branch.
        // Strongest flow comes first, with ties broken by X and then Z, so the result does not
        // depend on ConcurrentBag enumeration order. The width is capped by the unfiltered count.
        var beamWidth = Math.Min(WatershedsConfigAccess.PATHING_LOOKAHEAD_BEAM_WIDTH, candidateNeighbors.validInflowNeighboursForIteration.Count);
        var processableNeighbors = candidateNeighbors.validInflowNeighboursForIteration
            .Where(n => streamIterationIndex < n.flowIterationIndex && !newVisited.Contains(n.coordinate))
            .Select(n =>
            {
                var chunk = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), n.coordinate, null).chunk;
                return (n.coordinate, n.flowIterationIndex, chunk?.WaterFlowData?.CurrentLastFlowStage?.Magnitude ?? 0);
            })
            .OrderByDescending(n => n.Item3)
            .ThenBy(n => n.coordinate.X)
            .ThenBy(n => n.coordinate.Z)
            .Take(beamWidth)
            .ToList();

        // Skips a neighbour that would touch the main stream in two or more places, as
        // PathMainStream does.
        foreach (var (neighborCoordinate, neighborIndex, _) in processableNeighbors)
        {
            List<TCoordinate> surroundingCoordinates =
            [
                neighborCoordinate,
                (TCoordinate)neighborCoordinate.North(),
                (TCoordinate)neighborCoordinate.East(),
                (TCoordinate)neighborCoordinate.South(),
                (TCoordinate)neighborCoordinate.West()
            ];
            // Counts the neighbour itself plus its four orthogonal neighbours that are already on
            // the main stream.
            var totalNeighborCount = surroundingCoordinates.Count(c => MainStreamContains(streamSystem, c));

            // if two or more main stream coordinates are neighbouring this, dont go near
            if (totalNeighborCount >= 2)
            {
                continue;
            }

            var deeperScore = EvaluatePathWithLookahead(
                candidateCoordinate,
                neighborCoordinate,
                drainCoordinate,
                streamSystem,
                streamIterationIndex,
                currentDepth + 1,
                newVisited);

            lookaheadScores.Add(deeperScore);
        }

        // Only the best continuation is added; a candidate with no usable continuation keeps its
        // own score.
        var maxLookaheadScore = lookaheadScores.Count > 0 ? lookaheadScores.Max() : 0.0;
        var finalScore = currentScore + maxLookaheadScore;

        pathScoreCache.TryAdd(cacheKey, finalScore);
        return finalScore;
    }

    /// <summary>
    /// Returns a chunk's four orthogonal neighbours and the ones that flow into it, each with its
    /// iteration cap. The result is read from chunk storage when cached; useCache false skips both
    /// the read and the write. If any neighbour is out of bounds, the result is returned with an
    /// empty inflow list and is not cached.
    /// </summary>
    protected virtual ChunkNeighbours GetOrCreateNeighborCache(TCoordinate chunkCoordinate, bool useCache = true)
    {
        // Check cache first
        if (useCache)
        {
            var cachedNeighbours = watershedGeneration.chunkStorage.GetCachedNeighbours<ChunkNeighbours>((chunkCoordinate.X, chunkCoordinate.Z), GetChunkScale());
            if (cachedNeighbours != null)
            {
                return cachedNeighbours;
            }
        }

        // Cache miss - create new neighbors
        var isOutOfBounds = false;

        var neighbours = new ChunkNeighbours(chunkCoordinate);
        var neighboursCreated = true;

        // Loads one neighbour at the water flow stage. OutOfBounds counts as created but flags the
        // whole result; any status other than Found, Generated or OutOfBounds makes creation fail.
        bool FindOrGenerateNeighbourChunk(TCoordinate coordinate, out TChunk neighbourChunk)
        {
            var res = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), coordinate, null);

            neighbourChunk = res.chunk;

            if (res.FindOrGenerateChunkResult == FindOrGenerateChunkResult.OutOfBounds)
            {
                isOutOfBounds = true;
            }

            return res.FindOrGenerateChunkResult == FindOrGenerateChunkResult.Found ||
                   res.FindOrGenerateChunkResult == FindOrGenerateChunkResult.Generated ||
                   res.FindOrGenerateChunkResult == FindOrGenerateChunkResult.OutOfBounds;
        }

        TChunk north;
        TChunk east;
        TChunk south;
        TChunk west;

        neighboursCreated &= FindOrGenerateNeighbourChunk(neighbours.North, out north);
        neighboursCreated &= FindOrGenerateNeighbourChunk(neighbours.East, out east);
        neighboursCreated &= FindOrGenerateNeighbourChunk(neighbours.South, out south);
        neighboursCreated &= FindOrGenerateNeighbourChunk(neighbours.West, out west);

        if (!neighboursCreated)
        {
            // Reached when a neighbour could be neither found, generated nor reported out of
            // bounds.
            throw new Exception($"Neighbour cache failed to create at X:{chunkCoordinate.X},Z:{chunkCoordinate.Z}");
        }

        if (isOutOfBounds)
        {
            return neighbours;
        }

        var currentChunk = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), chunkCoordinate, null).chunk;

        neighbours.validInflowNeighboursForIteration = [];

        // Each bearing points from that neighbour toward this chunk, and IsValidFlow compares it
        // with the neighbour's slope.
        if (IsValidFlow(north, currentChunk, 270, out var northValidIterations))
            neighbours.validInflowNeighboursForIteration.Add((neighbours.North, northValidIterations));

        if (IsValidFlow(east, currentChunk, 0, out var eastValidIterations))
            neighbours.validInflowNeighboursForIteration.Add((neighbours.East, eastValidIterations));

        if (IsValidFlow(south, currentChunk, 90, out var southValidIterations))
            neighbours.validInflowNeighboursForIteration.Add((neighbours.South, southValidIterations));

        if (IsValidFlow(west, currentChunk, 180, out var westValidIterations))
            neighbours.validInflowNeighboursForIteration.Add((neighbours.West, westValidIterations));

        // Store in cache
        if (useCache)
        {
            // Stored only after the inflow list is filled, so an entry cached here is complete.
            watershedGeneration.chunkStorage.SetCachedNeighbours((chunkCoordinate.X, chunkCoordinate.Z), neighbours, GetChunkScale());
        }

        return neighbours;
    }

    /// <summary>
    /// Per-chunk neighbour record. The four orthogonal coordinates are fixed at construction, and
    /// the bag holds pairs of an inflow coordinate and its iteration cap. ConcurrentBag enumerates
    /// in no set order, which is why the lookahead beam sorts explicitly.
    /// </summary>
    public class ChunkNeighbours
    {
        public readonly TCoordinate ChunkCoordinate;
        public readonly TCoordinate North;
        public readonly TCoordinate East;
        public readonly TCoordinate South;
        public readonly TCoordinate West;

        /// <summary>
        /// Read by PathMainStream and the lookahead to skip a chunk entirely.
        /// </summary>
        public bool isOutOfBounds;

        public ConcurrentBag<(TCoordinate coordinate, int flowIterationIndex)> validInflowNeighboursForIteration;

        public ChunkNeighbours(TCoordinate chunkCoordinate)
        {
            ChunkCoordinate = chunkCoordinate;
            North = (TCoordinate)chunkCoordinate.North();
            East = (TCoordinate)chunkCoordinate.East();
            South = (TCoordinate)chunkCoordinate.South();
            West = (TCoordinate)chunkCoordinate.West();

            validInflowNeighboursForIteration = [];
        }
    }

    /// <summary>
    /// Extends a stream by one chunk. Starting at the top of the main stream, it considers the
    /// valid inflow neighbours this iteration may use that do not crowd the stream, and picks the
    /// highest score. On a tie the first one enumerated wins, because the comparison is strict. It
    /// then appends a section and registers the stream on the new chunk. It returns unchanged when
    /// out of bounds, when there is no inflow, or when no candidate passes.
    /// </summary>
    protected virtual void PathMainStream(TPathingData streamPathingData, int streamIterationIndex)
    {
        var stream = GetStreamSystem(streamPathingData);
        var currentCoordinate = GetTopOfMainStream(stream);
        var drainCoordinate = GetDrainCoordinate(stream);
        var neighbors = GetOrCreateNeighborCache(currentCoordinate);
        if (neighbors.isOutOfBounds)
            return;

        var validInflowNeighbors = neighbors.validInflowNeighboursForIteration;
        if (validInflowNeighbors.IsEmpty)
            return;

        TChunk? bestCandidateChunk = default;
        // The null check lets the first passing candidate win even with a score of zero or less.
        var bestCandidateScore = 0.0;

        // if pathing depth = 0, dont waste time (all evaluate LookAheads to 0).
        if (WatershedsConfigAccess.PATHING_LOOKAHEAD_DEPTH > 0)
        {
            // Seeding the visited set with the stream top keeps lookahead from routing back
            // through it.
            var visitedInPath = new HashSet<TCoordinate> { currentCoordinate };
            foreach (var item in validInflowNeighbors)
            {
                var candidateCoordinate = item.coordinate;
                var flowIndex = item.flowIterationIndex;
                // Example: a cap of 4, for a chunk two away from a drain, admits iterations 0 to 3
                // only.
                if (streamIterationIndex >= flowIndex)
                    continue;

                List<TCoordinate> surroundingCoordinates =
                [
                    candidateCoordinate,
                    (TCoordinate)candidateCoordinate.North(),
                    (TCoordinate)candidateCoordinate.East(),
                    (TCoordinate)candidateCoordinate.South(),
                    (TCoordinate)candidateCoordinate.West()
                ];
                // Counting includes the candidate itself, so a candidate already on the stream, or
                // one next to the stream in addition to its contact with the top, is skipped.
                var totalNeighborCount = surroundingCoordinates.Count(coord => MainStreamContains(stream, coord));

                if (totalNeighborCount >= 2)
                    continue;

                var candidateChunk = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), candidateCoordinate, null).chunk;

                // Depth 0 gives the full lookahead composite for this first step.
                var compositeScore = EvaluatePathWithLookahead(
                    currentCoordinate,
                    candidateCoordinate,
                    drainCoordinate,
                    stream,
                    streamIterationIndex,
                    0,
                    visitedInPath);

                if (bestCandidateChunk == null || bestCandidateScore < compositeScore)
                {
                    bestCandidateChunk = candidateChunk;
                    bestCandidateScore = compositeScore;
                }
            }
        }
        else
        {

            // Same filters without lookahead. The score is the same magnitude-times-direction term
            // the lookahead starts from, computed directly and not cached.
            foreach (var item in validInflowNeighbors)
            {
                var candidateCoordinate = item.coordinate;
                var flowIndex = item.flowIterationIndex;
                if (streamIterationIndex >= flowIndex)
                    continue;

                List<TCoordinate> surroundingCoordinates =
                [
                    candidateCoordinate,
                    (TCoordinate)candidateCoordinate.North(),
                    (TCoordinate)candidateCoordinate.East(),
                    (TCoordinate)candidateCoordinate.South(),
                    (TCoordinate)candidateCoordinate.West()
                ];
                var totalNeighborCount = surroundingCoordinates.Count(coord => MainStreamContains(stream, coord));

                if (totalNeighborCount >= 2)
                    continue;

                var candidateChunk = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), candidateCoordinate, null).chunk;

                // Fast local scoring when lookahead depth is 0
                var flowMagnitude = candidateChunk.WaterFlowData.CurrentLastFlowStage.Magnitude;
                var directionScalar = CalculateDirectionScalar(currentCoordinate, candidateCoordinate, drainCoordinate);
                var localScore = flowMagnitude * directionScalar;

                if (bestCandidateChunk == null || bestCandidateScore < localScore)
                {
                    bestCandidateChunk = candidateChunk;
                    bestCandidateScore = localScore;
                }
            }
        }

        if (bestCandidateChunk == null)
            return;

        // The coordinate comes from the chosen chunk itself rather than from the bag entry.
        var nextCoordinate = GetChunkCoordinate(bestCandidateChunk);

        // The chosen chunk gets pathing data before the section is added, because TryAddStream and
        // TryAddToFinalPath work on it.
        var nextPathingData = GetPathingData(bestCandidateChunk);
        if (nextPathingData == null)
        {
            var newNextPathingData = CreatePathingData();
            SetPathingData(bestCandidateChunk, newNextPathingData);
            nextPathingData = newNextPathingData;
        }

        // A chunk without slope sample data contributes a height range of 0.
        var heightRange = bestCandidateChunk.SlopeSampleData?.HeightRange ?? 0;

        var magnitude = bestCandidateChunk.WaterFlowData.CurrentLastFlowStage.Magnitude;

        var streamSection = CreateStreamSection(nextCoordinate, heightRange, magnitude);

        // When this returns false, nothing is registered on the new chunk's pathing data.
        var addResult = AddMainStreamChunkCoordinate(stream, streamSection);

        if (addResult)
        {
            nextPathingData = GetPathingData(bestCandidateChunk);
            var streamAdded = TryAddStream(nextPathingData, streamIterationIndex, drainCoordinate);
            if (!streamAdded)
            {
                throw new InvalidOperationException($"Failed to add stream for iteration {streamIterationIndex} with drain coordinate {drainCoordinate}");
            }

            TryAddToFinalPath(nextPathingData, drainCoordinate);
        }
    }


    /// <summary>
    /// Worker loop; several threads can share the queue and the dictionary. Each item is a
    /// coordinate plus its remaining iteration budget. Items are dequeued, claimed, loaded at the
    /// water flow stage and passed to iterateStream; a success records the iteration and enqueues
    /// the four neighbours at one less. Example: a seed at iteration 2 reaches chunks up to
    /// Manhattan distance 2, because iteration 0 enqueues nothing.
    /// </summary>
    public virtual void ProcessPathingWorkerThread(
        ConcurrentQueue<(int x, int z, int iteration)> processQueue,
        ConcurrentDictionary<(int x, int z), int> processedCoordinatesIterations,
        Func<int, int, int, TChunk, bool> iterateStream,
        Action<TPathingData, int> updateIterationIndex,
        Func<TPathingData, int> getIterationIndex,
        CancellationToken cancellationToken)
    {
        // The four orthogonal steps, matching the neighbour directions used for inflow.
        var directions = new[] {
            (1, 0),
            (-1, 0),
            (0, 1),
            (0, -1)
        };

        while (!cancellationToken.IsCancellationRequested)
        {
            if (!TryDequeueWorkItem(processQueue, out var current))
            {
                // Queue is empty and we've waited enough - exit loop
                break;
            }

            var (currentX, currentZ, currentIteration) = current;

            // once cancellation is checked, if valid iteration index, continue because cancellation has maybe been requested from the front end.
            if (currentIteration < 0)
                continue;

            // Skip if this coordinate has already been processed at this iteration level or higher
            if (!ShouldProcessIteration(processedCoordinatesIterations, currentX, currentZ, currentIteration))
                continue;

            // Builds the typed coordinate from the raw queue integers.
            var chunkCoordinate = ChunkCoordinateFactory<TCoordinate>.Create(currentX, currentZ);

            // A chunk that is not found or generated is dropped, but its coordinate stays claimed
            // in the dictionary at this iteration.
            if (!TryLoadChunk(chunkCoordinate, out var currentChunk))
                continue;

            var existingData = GetPathingData(currentChunk);
            if (existingData == null)
            {
                var newPathingData = CreatePathingData();
                SetPathingData(currentChunk, newPathingData);
                existingData = newPathingData;
            }

            // Skip if we've already processed this chunk at a higher iteration
            if (existingData != null)
            {
                // The dictionary records claims, while this index records successful iterations on
                // the chunk's own pathing data, so a chunk already completed at this level or
                // higher is skipped.
                var existingIterationIndex = getIterationIndex(existingData);
                if (existingIterationIndex >= currentIteration)
                    continue;
            }

            // A false result stops the spread from this chunk.
            var iterationResult = iterateStream(currentX, currentZ, currentIteration, currentChunk);
            if (iterationResult)
            {
                HandleSuccessfulIteration(currentChunk, currentIteration, currentX, currentZ, getIterationIndex, updateIterationIndex, processQueue, directions);
            }
        }
    }

    /// <summary>
    /// Any failed dequeue returns false, and the caller ends its loop on false. The yield only
    /// gives other threads a moment before the second emptiness check.
    /// </summary>
    private static bool TryDequeueWorkItem(
        ConcurrentQueue<(int x, int z, int iteration)> processQueue,
        out (int x, int z, int iteration) current)
    {
        if (!processQueue.TryDequeue(out current))
        {
            if (processQueue.IsEmpty)
            {
                Thread.Yield();

                if (processQueue.IsEmpty)
                {
                    return false;
                }
            }

            current = default;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Claims a coordinate for an iteration with compare-and-swap. An absent key is added; an
    /// existing value is raised only if the new iteration is higher, and a lost race retries.
    /// Example: with 3 stored, an item at 5 updates it and is processed, and a later item at 4 is
    /// dropped.
    /// </summary>
    private static bool ShouldProcessIteration(
        ConcurrentDictionary<(int x, int z), int> processedCoordinatesIterations,
        int x,
        int z,
        int iteration)
    {
        while (true)
        {
            if (!processedCoordinatesIterations.TryGetValue((x, z), out var oldValue))
            {
                if (processedCoordinatesIterations.TryAdd((x, z), iteration))
                    return true;
                continue;
            }

            // The item is processed only if it raises the stored iteration, so an item for an
            // already claimed coordinate at the same or a lower iteration is dropped.
            if (oldValue >= iteration)
                return false;

            if (processedCoordinatesIterations.TryUpdate((x, z), iteration, oldValue))
                return true;
        }
    }

    /// <summary>
    /// Only Found or Generated succeed; OutOfBounds and any other result fail.
    /// </summary>
    private bool TryLoadChunk(TCoordinate chunkCoordinate, out TChunk chunk)
    {
        var (result, loadedChunk) = FindOrGenerateChunk(watershedGeneration, GetWaterFlowStage(), chunkCoordinate, null);
        chunk = loadedChunk;
        return result is FindOrGenerateChunkResult.Found
            or FindOrGenerateChunkResult.Generated;
    }

    /// <summary>
    /// Raises the chunk's recorded iteration index to currentIteration unless it is already at or
    /// above it. The loop repeats while a read after the update still shows a lower value. Then the
    /// spread continues to the neighbours.
    /// </summary>
    private void HandleSuccessfulIteration(
        TChunk currentChunk,
        int currentIteration,
        int currentX,
        int currentZ,
        Func<TPathingData, int> getIterationIndex,
        Action<TPathingData, int> updateIterationIndex,
        ConcurrentQueue<(int x, int z, int iteration)> processQueue,
        (int dx, int dz)[] directions)
    {
        var pathingData = GetPathingData(currentChunk);

        // Update the iteration index
        do
        {
            var existingIndex = getIterationIndex(pathingData);
            if (existingIndex >= currentIteration)
                break;

            updateIterationIndex(pathingData, currentIteration);
        } while (getIterationIndex(pathingData) != currentIteration && getIterationIndex(pathingData) < currentIteration);

        // Enqueue neighbors
        if (currentIteration > 0)
        {
            // Duplicate and backtracking entries are allowed into the queue, because
            // ShouldProcessIteration filters them when they are dequeued.
            foreach (var (dx, dz) in directions)
            {
                var nextX = currentX + dx;
                var nextZ = currentZ + dz;
                // Coordinates are not bounds-checked here; out-of-range ones fail in TryLoadChunk.
                processQueue.Enqueue((nextX, nextZ, currentIteration - 1));
            }
        }
    }
}
