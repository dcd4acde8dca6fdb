using System.Collections.Generic;
using System.Diagnostics;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Small;

/// <summary>
/// Generates tributary stream data for each small stream in the world.
///
/// For each small stream with a drain chunk, this stage identifies all river inflow chunks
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
/// - Upstream must have completed <see cref="GenerationStage.SmallWaterFlow"/> to ensure all accumulation
///   data is finalized before tracing inflow patterns.
/// - Upstream must have completed <see cref="GenerationStage.SmallSlopeSample"/>
///   to ensure elevation data is available.
/// </summary>
internal class SmallTributaryStreamGeneration : TributaryStreamGeneration<SmallChunkMapCoordinate, SmallWatershedChunk, StreamSystem<SmallChunkMapCoordinate>, StreamChunkSection<SmallChunkMapCoordinate>, TributaryStream<SmallChunkMapCoordinate>>
{
    /// <summary>
    /// Small streams need tributary junctions at least 4 chunks from the mouth and 2 from the
    /// source, which is stricter than large streams.
    /// </summary>
    protected override int MinChunksAwayFromMouth => 4;

    protected override int MinChunksAwayFromSource => 2;

    /// <summary>
    /// Lookup only, with no generation: a chunk missing from storage is reported as OutOfBounds,
    /// and stage and stopwatch are ignored.
    /// </summary>
    protected override (FindOrGenerateChunkResult, SmallWatershedChunk) FindOrGenerateChunk(WatershedGeneration gen, GenerationStage stage, SmallChunkMapCoordinate coordinate, Stopwatch sw)
    {
        var smallChunk = gen.chunkStorage.GetSmall((coordinate.X, coordinate.Z));
        var result = smallChunk == null ? FindOrGenerateChunkResult.OutOfBounds : FindOrGenerateChunkResult.Found;
        return (result, smallChunk);
    }

    protected override StreamSystem<SmallChunkMapCoordinate> GetDrainChunkStream(SmallWatershedChunk drainChunk)
    {
        // Throws if the chunk has no pathing data, so callers must pass real drain chunks.
        return drainChunk.MainStreamPathingData.DrainChunkStream;
    }

    protected override List<TributaryStream<SmallChunkMapCoordinate>> GetTributaryStreams(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        return stream.TributaryStreams;
    }

    protected override SmallChunkMapCoordinate GetDrainCoordinate(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        return stream.DrainCoordinate;
    }

    /// <summary>
    /// Order comes from the container and sets the sequence in which main-stream chunks are scanned
    /// for inflows.
    /// </summary>
    protected override IReadOnlyList<SmallChunkMapCoordinate> GetOrderedMainStreamCoordinates(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        return stream.MainStreamChunkCoordinatesContainer.GetOrderedCoordinates();
    }

    protected override bool MainStreamContains(StreamSystem<SmallChunkMapCoordinate> stream, SmallChunkMapCoordinate coord)
    {
        return stream.MainStreamChunkCoordinatesContainer.Contains(coord);
    }

    protected override StreamChunkSection<SmallChunkMapCoordinate> CreateStreamSection(SmallChunkMapCoordinate coord, float heightRange, double flow)
    {
        return new StreamChunkSection<SmallChunkMapCoordinate>(coord, heightRange, flow);
    }

    protected override TributaryStream<SmallChunkMapCoordinate> CreateTributaryStream(StreamChunkSection<SmallChunkMapCoordinate> connectionSection)
    {
        return new TributaryStream<SmallChunkMapCoordinate>(connectionSection);
    }

    protected override void AddChunkToTributaryPath(TributaryStream<SmallChunkMapCoordinate> tributary, StreamChunkSection<SmallChunkMapCoordinate> section)
    {
        tributary.AddChunkToPath(section);
    }

    protected override List<StreamChunkSection<SmallChunkMapCoordinate>> GetTributaryStreamPath(TributaryStream<SmallChunkMapCoordinate> tributary)
    {
        return tributary.StreamPath;
    }

    protected override void SetTributaryValid(TributaryStream<SmallChunkMapCoordinate> tributary, bool isValid)
    {
        tributary.IsValid = isValid;
    }

    protected override bool IsTributaryValid(TributaryStream<SmallChunkMapCoordinate> tributary)
    {
        return tributary.IsValid;
    }

    protected override int GetTributaryStreamPathCount(TributaryStream<SmallChunkMapCoordinate> tributary)
    {
        return tributary.StreamPath.Count;
    }

    protected override GenerationStage GetWaterFlowStage()
    {
        return GenerationStage.SmallWaterFlow;
    }

    protected override GenerationStage GetSlopeSampleStage()
    {
        return GenerationStage.SmallSlopeSample;
    }

    /// <summary>
    /// Records that this chunk is influenced by the stream draining at the given coordinate; the
    /// bool comes from storage.
    /// </summary>
    protected override bool AddStreamInfluence((int X, int Z) chunkCoord, SmallChunkMapCoordinate streamDrainCoord)
    {
        return watershedGeneration.chunkStorage.AddSmallStreamInfluence(chunkCoord, streamDrainCoord);
    }

    protected override ChunkType GetChunkType(SmallWatershedChunk chunk)
    {
        return chunk.Type;
    }

    protected override bool IsValidStream(StreamSystem<SmallChunkMapCoordinate> stream)
    {
        // Null-conditional, so a null stream or null validation counts as invalid instead of
        // throwing.
        return stream?.Validation?.Status == StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid;
    }

    protected override HashSet<SmallChunkMapCoordinate> GetAdjacentChunks(TributaryStream<SmallChunkMapCoordinate> tributary)
    {
        return tributary.GetAdjacentChunks();
    }

    protected override SmallChunkMapCoordinate GetStreamSectionCoordinate(StreamChunkSection<SmallChunkMapCoordinate> section)
    {
        return section.worldChunkCoordinate;
    }

    /// <summary>
    /// Inflow direction rules are shared with the large variant, so both scales accept the same
    /// inflow angles.
    /// </summary>
    protected override bool IsValidInflowChunk(SmallWatershedChunk neighborChunk, SmallWatershedChunk currentChunk, int angleTowardsCurrentChunk)
    {
        return InflowValidationUtility.IsValidInflowChunk(neighborChunk, currentChunk, angleTowardsCurrentChunk);
    }

    /// <summary>
    /// Returns null for a chunk missing from storage or with no influence data yet.
    /// </summary>
    protected override IEnumerable<SmallChunkMapCoordinate>? GetStreamsInfluencingChunk(SmallChunkMapCoordinate chunkCoordinate)
    {
        var chunk = watershedGeneration.chunkStorage.GetSmall((chunkCoordinate.X, chunkCoordinate.Z));
        return chunk?.StreamsInfluencingThisChunk?.Value;
    }
}
