/*
 * Fixes the conflict analyzer to small-scale chunk coordinates. It reads chunks and drain-chunk
 * streams from the generation's chunk storage and maps each hook onto a property of the
 * small-scale stream system. Chunk lookup only searches storage and never generates a chunk. Any
 * chunk not found is reported as out of bounds, which the base class skips.
 */
using System.Diagnostics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.MainStreamValidationStages.Small;

public class SmallMainStreamConflictAnalyzer
    : MainStreamConflictAnalyzer<SmallChunkMapCoordinate, SmallWatershedChunk, StreamSystem<SmallChunkMapCoordinate>, MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate>>
{
    public SmallMainStreamConflictAnalyzer(WatershedGeneration watershedGeneration, Stopwatch stopwatch)
        : base(watershedGeneration, stopwatch)
    {
    }

    protected override FindOrGenerateChunkResult FindOrGenerateChunk(SmallChunkMapCoordinate coordinate, out SmallWatershedChunk chunk)
    {
        chunk = watershedGeneration.chunkStorage.GetSmall((coordinate.X, coordinate.Z));
        // A missing chunk counts as out of bounds, so FindConflictingStreams leaves it out instead
        // of failing.
        return chunk == null ? FindOrGenerateChunkResult.OutOfBounds : FindOrGenerateChunkResult.Found;
    }

    protected override StreamSystem<SmallChunkMapCoordinate> GetStreamSystem(SmallChunkMapCoordinate drainCoordinate)
    {
        // Converts the coordinate to an (x, z) tuple to look up the stream whose drain chunk sits
        // there; the result can be null, which the base class skips.
        return watershedGeneration.chunkStorage.GetDrainChunksStream(((int, int))drainCoordinate);
    }

    protected override ConcurrentHashSet<SmallChunkMapCoordinate> GetPotentialMainStreamPath(SmallWatershedChunk chunk)
    {
        // The result is null when the chunk has no pathing data or no potential path; the base
        // class checks for null before iterating.
        return chunk.MainStreamPathingData?.PotentialFinalMainStreamPath?.Value;
    }

    protected override MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> GetMainStreamContainer(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        return stream.MainStreamChunkCoordinatesContainer;
    }

    protected override IReadOnlyList<SmallChunkMapCoordinate> GetOrderedCoordinates(MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container)
    {
        return container.GetOrderedCoordinates();
    }

    protected override int GetContainerCount(MainStreamChunkCoordinatesContainer<SmallChunkMapCoordinate> container)
    {
        return container.Count;
    }

    protected override Dictionary<StreamSystem<SmallChunkMapCoordinate>, SmallChunkMapCoordinate>? GetConflictingStreams(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        // The property is the base class's conflict cache; null means not yet computed.
        return stream.ConflictingStreams;
    }

    protected override void SetConflictingStreams(StreamSystem<SmallChunkMapCoordinate> stream, Dictionary<StreamSystem<SmallChunkMapCoordinate>, SmallChunkMapCoordinate>? conflicts)
    {
        stream.ConflictingStreams = conflicts;
    }

    protected override SmallChunkMapCoordinate GetDrainCoordinate(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        return stream.DrainCoordinate;
    }

    protected override double GetTotalFlow(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        return stream.TotalFlow;
    }

    protected override int GetStrongerStreamChainDepth(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        // This property serves as the chain-depth cache; the base class reads any value of zero or
        // more as already calculated.
        return stream.StrongerStreamChainDepth;
    }

    protected override void SetStrongerStreamChainDepth(StreamSystem<SmallChunkMapCoordinate> stream, int depth)
    {
        stream.StrongerStreamChainDepth = depth;
    }
}
