using System.Collections.Generic;
using System.Diagnostics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Large;

/// <summary>
/// Generates tributary stream data for each large stream in the world.
///
/// This stage implements the core mechanism for modeling inflow chunks that form tributary
/// (branch) streams. A tributary is a chunk that flows into a stream from outside the stream's
/// basin.
///
/// For each large stream with a drain chunk, this stage identifies all river inflow chunks
/// (neighbor chunks that flow into stream chunks but are not part of the stream) and traces
/// backwards along inflow paths to form tributary streams.
///
/// Each tributary is then assigned properties from its downstream connection point:
/// - Elevation range (height)
/// - Flow magnitude
///
/// The tributary's path is stored as a list of <see cref="StreamChunkSection{U}"/> objects
/// and added to the parent stream's <see cref="StreamSystem{U}.TributaryStreams"/> collection.
///
/// Once complete, each stream's tributaries are cached to avoid redundant generation.
///
/// Dependencies:
/// - Upstream must have completed <see cref="GenerationStage.LargeWaterFlow"/> to ensure all accumulation
///   data is finalized before tracing inflow patterns.
/// - Upstream must have completed <see cref="GenerationStage.SmallSlopeSample"/>
///   to ensure elevation data is available.
/// </summary>
internal class LargeTributaryStreamGeneration : TributaryStreamGeneration<LargeChunkMapCoordinate, LargeWatershedChunk, StreamSystem<LargeChunkMapCoordinate>, StreamChunkSection<LargeChunkMapCoordinate>, TributaryStream<LargeChunkMapCoordinate>>
{
    /// <summary>
    /// Large streams allow junctions 2 chunks from the mouth and 1 from the source, since each
    /// large chunk covers more ground.
    /// </summary>
    protected override int MinChunksAwayFromMouth => 2;

    protected override int MinChunksAwayFromSource => 1;

    /// <summary>
    /// Lookup only, with no generation: a missing chunk counts as OutOfBounds, and stage and
    /// stopwatch are ignored.
    /// </summary>
    protected override (FindOrGenerateChunkResult, LargeWatershedChunk) FindOrGenerateChunk(WatershedGeneration gen, GenerationStage stage, LargeChunkMapCoordinate coordinate, Stopwatch sw)
    {
        var largeChunk = gen.chunkStorage.GetLarge((coordinate.X, coordinate.Z));
        var result = largeChunk == null ? FindOrGenerateChunkResult.OutOfBounds : FindOrGenerateChunkResult.Found;
        return (result, largeChunk);
    }

    protected override StreamSystem<LargeChunkMapCoordinate> GetDrainChunkStream(LargeWatershedChunk drainChunk)
    {
        // Throws if the chunk has no large pathing data, so callers must pass real drain chunks.
        return drainChunk.LargeMainStreamPathingData.DrainChunkStream;
    }

    protected override List<TributaryStream<LargeChunkMapCoordinate>> GetTributaryStreams(StreamSystem<LargeChunkMapCoordinate> stream)
    {
        return stream.TributaryStreams;
    }

    protected override LargeChunkMapCoordinate GetDrainCoordinate(StreamSystem<LargeChunkMapCoordinate> stream)
    {
        return stream.DrainCoordinate;
    }

    /// <summary>
    /// Order comes from the container and sets the scan sequence for inflow search.
    /// </summary>
    protected override IReadOnlyList<LargeChunkMapCoordinate> GetOrderedMainStreamCoordinates(StreamSystem<LargeChunkMapCoordinate> stream)
    {
        return stream.MainStreamChunkCoordinatesContainer.GetOrderedCoordinates();
    }

    protected override bool MainStreamContains(StreamSystem<LargeChunkMapCoordinate> stream, LargeChunkMapCoordinate coord)
    {
        return stream.MainStreamChunkCoordinatesContainer.Contains(coord);
    }

    protected override StreamChunkSection<LargeChunkMapCoordinate> CreateStreamSection(LargeChunkMapCoordinate coord, float heightRange, double flow)
    {
        return new StreamChunkSection<LargeChunkMapCoordinate>(coord, heightRange, flow);
    }

    protected override TributaryStream<LargeChunkMapCoordinate> CreateTributaryStream(StreamChunkSection<LargeChunkMapCoordinate> connectionSection)
    {
        return new TributaryStream<LargeChunkMapCoordinate>(connectionSection);
    }

    protected override void AddChunkToTributaryPath(TributaryStream<LargeChunkMapCoordinate> tributary, StreamChunkSection<LargeChunkMapCoordinate> section)
    {
        tributary.AddChunkToPath(section);
    }

    protected override List<StreamChunkSection<LargeChunkMapCoordinate>> GetTributaryStreamPath(TributaryStream<LargeChunkMapCoordinate> tributary)
    {
        return tributary.StreamPath;
    }

    protected override void SetTributaryValid(TributaryStream<LargeChunkMapCoordinate> tributary, bool isValid)
    {
        tributary.IsValid = isValid;
    }

    protected override bool IsTributaryValid(TributaryStream<LargeChunkMapCoordinate> tributary)
    {
        return tributary.IsValid;
    }

    protected override int GetTributaryStreamPathCount(TributaryStream<LargeChunkMapCoordinate> tributary)
    {
        return tributary.StreamPath.Count;
    }

    protected override GenerationStage GetWaterFlowStage()
    {
        return GenerationStage.LargeWaterFlow;
    }

    protected override GenerationStage GetSlopeSampleStage()
    {
        // Large tracing reads the small slope stage, so small slope sampling must be complete
        // before large tributaries run.
        return GenerationStage.SmallSlopeSample;
    }

    /// <summary>
    /// Records the large stream's influence on this chunk in storage.
    /// </summary>
    protected override bool AddStreamInfluence((int X, int Z) chunkCoord, LargeChunkMapCoordinate streamDrainCoord)
    {
        return watershedGeneration.chunkStorage.AddLargeStreamInfluence(chunkCoord, streamDrainCoord);
    }

    protected override ChunkType GetChunkType(LargeWatershedChunk chunk)
    {
        return chunk.Type;
    }

    protected override bool IsValidStream(StreamSystem<LargeChunkMapCoordinate> stream)
    {
        // A null stream or null validation counts as invalid instead of throwing.
        return stream?.Validation?.Status == StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid;
    }

    protected override HashSet<LargeChunkMapCoordinate> GetAdjacentChunks(TributaryStream<LargeChunkMapCoordinate> tributary)
    {
        return tributary.GetAdjacentChunks();
    }

    protected override LargeChunkMapCoordinate GetStreamSectionCoordinate(StreamChunkSection<LargeChunkMapCoordinate> section)
    {
        return section.worldChunkCoordinate;
    }

    /// <summary>
    /// Uses the same inflow angle rules as the small variant.
    /// </summary>
    protected override bool IsValidInflowChunk(LargeWatershedChunk neighborChunk, LargeWatershedChunk currentChunk, int angleTowardsCurrentChunk)
    {
        return InflowValidationUtility.IsValidInflowChunk(neighborChunk, currentChunk, angleTowardsCurrentChunk);
    }

    /// <summary>
    /// Returns null for a chunk missing from storage or with no large influence data yet.
    /// </summary>
    protected override IEnumerable<LargeChunkMapCoordinate>? GetStreamsInfluencingChunk(LargeChunkMapCoordinate chunkCoordinate)
    {
        var chunk = watershedGeneration.chunkStorage.GetLarge((chunkCoordinate.X, chunkCoordinate.Z));
        return chunk?.LargeStreamsInfluencingThisChunk?.Value;
    }
}
