/*
 * Bends each watershed chunk's terrain slope toward the nearest drain chunk and seeds its water
 * flow stages with the result. Execute calls CreateDrainPressureDataForChunk. For a drain chunk,
 * that method records the chunk as its own drain at distance 0. For any other chunk it calls
 * FindClosestDrainChunk, which recurses through SearchAllNeighboursForClosestDrain and
 * SearchNeighbourChunkForDrainChunk over stored north, east, south and west neighbours with a
 * shrinking step budget. If a drain lies within the configured radius,
 * CreateDrainPressuredFlowStage turns the slope angle toward it. InitializePreFlowStages then
 * copies the stages into WaterFlowData, so DrainPressureData must be assigned first.
 */
using System;
using ProtoBuf;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages;

/// <summary>
/// Serializable record of the nearest drain: how many neighbour steps away it is and its
/// small-scale coordinate. Large drains are stored by their northwest small chunk. The empty
/// primary constructor lets the Version initializer of 5 run for every instance, including those
/// built by the two-argument constructor through this().
/// </summary>
[ProtoContract]
public readonly struct ClosestDrainChunk()
{
    public ClosestDrainChunk(int distanceAway, SmallChunkMapCoordinate coordinate) : this()
    {
        DistanceAway = distanceAway;
        Coordinate = coordinate;
    }

    [ProtoMember(1)]
    public int Version { get; init; } = 5;

    [ProtoMember(2)]
    public int DistanceAway { get; init; }

    [ProtoMember(3)]
    public SmallChunkMapCoordinate Coordinate { get; init; }
}


public static class DrainPressure
{
    /// <summary>
    /// A chunk that already has DrainPressureData returns Completed and is not recomputed.
    /// Otherwise the data is built and stored, and only then are the pre-flow stages initialised,
    /// because that step reads DrainPressureData.
    /// </summary>
    public static TryCompleteStageResult Execute<TCoordinate, TChunk>(
        TChunk watershedChunk,
        TCoordinate chunkCoordinate,
        WatershedGeneration watershedGeneration,
        System.Diagnostics.Stopwatch? stopwatch)
        where TChunk : WatershedChunk
        where TCoordinate : struct, IChunkCoordinate
    {
        if (watershedChunk.DrainPressureData != null) return TryCompleteStageResult.Completed;

        var drainPressureData = CreateDrainPressureDataForChunk(watershedChunk, chunkCoordinate, watershedGeneration, stopwatch);

        // A null result is reported as OutOfBounds and leaves DrainPressureData unset, so a later
        // call tries again.
        if (drainPressureData == null) return TryCompleteStageResult.OutOfBounds;

        watershedChunk.DrainPressureData = drainPressureData;

        InitializePreFlowStages(watershedChunk);

        return TryCompleteStageResult.Completed;
    }

    /// <summary>
    /// A small chunk of a drain type, or a large chunk reporting IsDrain, keeps its unmodified
    /// terrain stage with itself as the drain at distance 0. Drains pass 0 as the last argument,
    /// while other chunks pass the search radius.
    /// </summary>
    static DrainPressureData? CreateDrainPressureDataForChunk<TCoordinate>(
        WatershedChunk watershedChunk,
        TCoordinate chunkCoordinate,
        WatershedGeneration watershedGeneration,
        System.Diagnostics.Stopwatch? stopwatch)
        where TCoordinate : struct, IChunkCoordinate
    {
        ArgumentNullException.ThrowIfNull(watershedChunk);

        if (chunkCoordinate.Scale == ChunkScale.Small)
        {
            if (watershedChunk is SmallWatershedChunk smallWatershedChunk && smallWatershedChunk.Type.IsDrainType())
            {
                return ImmutableUnitCreator.CreateDrainPressureData(
                    watershedChunk.TerrainSampleStage,
                    new ClosestDrainChunk(0, smallWatershedChunk.Coordinate),
                    0);

            }
        }
        else
        {
            if (watershedChunk is LargeWatershedChunk largeWatershedChunk)
            {
                if (largeWatershedChunk.IsDrain())
                {
                    return ImmutableUnitCreator.CreateDrainPressureData(
                        watershedChunk.TerrainSampleStage,
                        new ClosestDrainChunk(0, largeWatershedChunk.Coordinate.ToNorthwestSmallChunk()),
                        0);
                }
            }
        }

        var distanceToSearchInChunks = WatershedsConfigAccess.PRESSURE_TOWARDS_DRAIN_RADIUS_IN_CHUNKS;

        var closestDrainChunk = FindClosestDrainChunk(watershedChunk, chunkCoordinate, distanceToSearchInChunks, watershedGeneration,
            stopwatch);

        FlowStage flowStage;
        ClosestDrainChunk? propogatedClosestDrainChunk;

        // With no drain, or one beyond the radius, the chunk keeps its unbiased terrain stage and
        // records no closest drain.
        if (!closestDrainChunk.HasValue || closestDrainChunk.Value.DistanceAway > distanceToSearchInChunks)
        {
            flowStage = watershedChunk.TerrainSampleStage;
            propogatedClosestDrainChunk = null;
        }
        else
        {
            flowStage = CreateDrainPressuredFlowStage(
                watershedChunk,
                chunkCoordinate,
                closestDrainChunk.Value);

            propogatedClosestDrainChunk = closestDrainChunk.Value;
        }

        return ImmutableUnitCreator.CreateDrainPressureData(
            flowStage,
            propogatedClosestDrainChunk,
            distanceToSearchInChunks);
    }

    /// <summary>
    /// This is the recursive step of the search. A drain chunk returns distance 0. A small chunk
    /// that is not LAND, or any chunk with no budget left, ends its branch with null, so paths
    /// cross only LAND small chunks but any large chunk. Otherwise all four neighbours are searched
    /// with one less step, so recursion depth never exceeds the starting budget.
    /// </summary>
    static ClosestDrainChunk? FindClosestDrainChunk<TCoordinate>(
    WatershedChunk watershedChunk,
    TCoordinate chunkCoordinate,
    int distanceToSearchInChunks,
    WatershedGeneration watershedGeneration,
    System.Diagnostics.Stopwatch? stopwatch)
    where TCoordinate : struct, IChunkCoordinate
    {
        ArgumentNullException.ThrowIfNull(watershedChunk);
        ArgumentOutOfRangeException.ThrowIfNegative(distanceToSearchInChunks);

        if (chunkCoordinate.Scale == ChunkScale.Small)
        {
            var smallWatershedChunk = watershedChunk as SmallWatershedChunk;
            if (smallWatershedChunk != null && smallWatershedChunk.Type.IsDrainType())
            {
                return new ClosestDrainChunk(0, smallWatershedChunk.Coordinate);
            }
            // smallWatershedChunk is null for a chunk that is not a SmallWatershedChunk, and null
            // never equals LAND, so such a chunk also ends the branch.
            if (smallWatershedChunk?.Type != ChunkType.LAND || distanceToSearchInChunks == 0)
            {
                return null;
            }
        }
        else
        {
            if (watershedChunk is LargeWatershedChunk largeWatershedChunk)
            {
                if (largeWatershedChunk.IsDrain())
                {
                    return new ClosestDrainChunk(0, largeWatershedChunk.Coordinate.ToNorthwestSmallChunk());
                }
            }
            if (distanceToSearchInChunks == 0)
            {
                return null;
            }
        }


        var closestDrainChunk =
            SearchAllNeighboursForClosestDrain(chunkCoordinate, distanceToSearchInChunks, watershedGeneration, stopwatch);

        if (closestDrainChunk.HasValue)
        {
            // Results beyond the configured radius are dropped at every recursion level.
            if (closestDrainChunk.Value.DistanceAway > WatershedsConfigAccess.PRESSURE_TOWARDS_DRAIN_RADIUS_IN_CHUNKS)
            {
                closestDrainChunk = null;
            }
        }

        return closestDrainChunk;
    }

    /// <summary>
    /// Neighbours are queried north, east, south and west, and the smallest distance plus one step
    /// is kept. Because the comparison is strict, a tie keeps the earlier direction. The result is
    /// null if no neighbour yields a drain.
    /// </summary>
    static ClosestDrainChunk? SearchAllNeighboursForClosestDrain<TCoordinate>(
        TCoordinate centerCoordinate,
        int distanceToSearchInChunks,
        WatershedGeneration watershedGeneration,
        System.Diagnostics.Stopwatch? stopwatch)
        where TCoordinate : struct, IChunkCoordinate
    {
        var closestDrainChunk = (ClosestDrainChunk?)null;

        var neighbourCoordinates = new TCoordinate[]
        {
            (TCoordinate)centerCoordinate.North(),
            (TCoordinate)centerCoordinate.East(),
            (TCoordinate)centerCoordinate.South(),
            (TCoordinate)centerCoordinate.West()
        };

        foreach (var neighbourCoordinate in neighbourCoordinates)
        {
            var closestDrainNeighbour = SearchNeighbourChunkForDrainChunk(
                neighbourCoordinate,
                distanceToSearchInChunks,
                watershedGeneration,
                stopwatch);

            if (closestDrainNeighbour.HasValue)
            {
                // This adds the step to the neighbour: a neighbour that is itself a drain reports
                // 0, which becomes 1 here.
                var distance = closestDrainNeighbour.Value.DistanceAway + 1;

                if (closestDrainChunk is null || closestDrainChunk.Value.DistanceAway > distance)
                {
                    closestDrainChunk = new ClosestDrainChunk(distance, closestDrainNeighbour.Value.Coordinate);
                }
            }
        }

        return closestDrainChunk;
    }

    /// <summary>
    /// The neighbour is looked up in small or large storage according to its scale. A neighbour
    /// absent from storage yields null and blocks that path.
    /// </summary>
    static ClosestDrainChunk? SearchNeighbourChunkForDrainChunk<TCoordinate>(
    TCoordinate neighbourCoordinate,
    int distanceToSearchInChunks,
    WatershedGeneration watershedGeneration,
    System.Diagnostics.Stopwatch? stopwatch)
    where TCoordinate : struct, IChunkCoordinate
    {
        if (neighbourCoordinate.Scale == ChunkScale.Small)
        {
            var neighbourWatershedChunk = watershedGeneration.chunkStorage.GetSmall(
                (neighbourCoordinate.X, neighbourCoordinate.Z));

            if (neighbourWatershedChunk != null)
            {
                return FindClosestDrainChunk(neighbourWatershedChunk,
                    neighbourCoordinate,
                    distanceToSearchInChunks - 1,
                    watershedGeneration,
                    stopwatch);
            }
        }
        else
        {
            var neighbourWatershedChunk = watershedGeneration.chunkStorage.GetLarge(
                (neighbourCoordinate.X, neighbourCoordinate.Z));

            if (neighbourWatershedChunk != null)
            {
                return FindClosestDrainChunk(neighbourWatershedChunk,
                    neighbourCoordinate,
                    distanceToSearchInChunks - 1,
                    watershedGeneration,
                    stopwatch);
            }
        }

        return null;
    }

    /// <summary>
    /// The adjustment is PEAK_ANGLE_PRESSURE_TOWARDS_DRAIN times the inverse slope magnitude times
    /// the inverse drain distance, each clamped to [0, 1], so gentle slopes near a drain bend most.
    /// Example: magnitude 4 and distance 2 give 0.25 × 0.5 = 0.125 of the peak angle.
    /// </summary>
    private static FlowStage CreateDrainPressuredFlowStage<TCoordinate>(
        WatershedChunk watershedChunk,
        TCoordinate chunkCoordinate,
        ClosestDrainChunk closestDrainChunk)
        where TCoordinate : struct, IChunkCoordinate
    {
        ArgumentNullException.ThrowIfNull(watershedChunk);

        var pressureFlowStage = watershedChunk.TerrainSampleStage;
        var terrainSample = pressureFlowStage.Slope;

        // A magnitude of 0 or below 1 clamps this factor to 1, and a negative one clamps it to 0.
        // The distance is at least 1 here, because drain chunks returned earlier.
        var magnitude = 1.0 / pressureFlowStage.Magnitude;
        var distanceWeighting = 1.0 / (double)closestDrainChunk.DistanceAway;

        magnitude = Math.Clamp(magnitude, 0, 1);
        distanceWeighting = Math.Clamp(distanceWeighting, 0, 1);

        var peakAngleTowardsDrain = WatershedsConfigAccess.PEAK_ANGLE_PRESSURE_TOWARDS_DRAIN;

        var adjustment = peakAngleTowardsDrain * magnitude * distanceWeighting;

        WorldMapCoordinate chunkCenter;
        WorldMapCoordinate drainCenter;

        if (chunkCoordinate.Scale == ChunkScale.Small)
        {
            var smallChunkCoordinate = new SmallChunkMapCoordinate(chunkCoordinate.X, chunkCoordinate.Z);
            chunkCenter = smallChunkCoordinate.GetCenterWorldCoordinate();

            drainCenter = closestDrainChunk.Coordinate.GetCenterWorldCoordinate();
        }
        else
        {
            var largeChunkCoordinate = new LargeChunkMapCoordinate(chunkCoordinate.X, chunkCoordinate.Z);
            chunkCenter = largeChunkCoordinate.GetCenterWorldCoordinate();

            // The small-scale drain coordinate is halved to find its large chunk; for example,
            // small (7, 4) becomes large (3, 2).
            var largeDrainCoordinateConvert = new LargeChunkMapCoordinate(
                closestDrainChunk.Coordinate.X / 2, closestDrainChunk.Coordinate.Z / 2);

            drainCenter = largeDrainCoordinateConvert.GetCenterWorldCoordinate();
        }

        var vecFromChunkToDrain = new Vintagestory.API.MathTools.Vec2d(
            (drainCenter.X - chunkCenter.X), (drainCenter.Z - chunkCenter.Z));

        // The direction from chunk centre to drain centre, in degrees, is combined with the slope
        // angle by AdjustAngle using weight 1 and the computed adjustment.
        var polarVecChunkToDrain = Mapping.CardinalVectorToDegreesPolarVector(vecFromChunkToDrain);

        var adjustedAngle = Mapping.AdjustAngle(terrainSample.DegreesAngle, polarVecChunkToDrain.Angle, 1, adjustment);

        // Only the angle changes. Magnitude and height are kept, and the new stage reuses the
        // original stage magnitude.
        var biasedTerrainSample = new Slope(terrainSample.Magnitude, adjustedAngle, terrainSample.Height);

        var flowStage = new FlowStage(biasedTerrainSample, 1, pressureFlowStage.Magnitude);

        return flowStage;
    }

    /// <summary>
    /// WaterFlowData is created if absent. The slope sample stage goes under TerrainSampled and the
    /// drain pressure stage under DrainPressure, each only if missing, so a repeat call changes
    /// nothing. SlopeSampleData and DrainPressureData must already be set.
    /// </summary>
    public static void InitializePreFlowStages<TChunk>(TChunk chunk)
        where TChunk : WatershedChunk
    {
        ArgumentNullException.ThrowIfNull(chunk);

        chunk.WaterFlowData ??= ImmutableUnitCreator.CreateWaterFlowData();

        if (!chunk.WaterFlowData.HasFlowStage((int)WaterFlowCommon.FlowingIndex.TerrainSampled))
        {
            var terrainSampleStage = chunk.SlopeSampleData.SlopeSampleFlowStage;

            chunk.WaterFlowData.AddFlowStage((int)WaterFlowCommon.FlowingIndex.TerrainSampled, terrainSampleStage);
        }

        if (!chunk.WaterFlowData.HasFlowStage((int)WaterFlowCommon.FlowingIndex.DrainPressure))
        {
            var terrainSampleStage = chunk.DrainPressureData.DrainchunkPressureFlowStage;

            chunk.WaterFlowData.AddFlowStage((int)WaterFlowCommon.FlowingIndex.DrainPressure, terrainSampleStage);
        }
    }
}
