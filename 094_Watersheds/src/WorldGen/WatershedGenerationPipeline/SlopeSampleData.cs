/*
 * Protobuf record of a chunk's slope sampling: its lowest sampled point, the resulting flow stage,
 * whether the terrain is too rough for streams, and the height range. The raw sample heights and
 * their world coordinates are optional.
 */
using ProtoBuf;
using Watersheds.WorldGen.Coordinates;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

[ProtoContract]
public class SlopeSampleData
{
    [ProtoMember(1)] public int Version { get; set; }

    [ProtoMember(2)] public required MapCoordinate LowestSampledPointOnChunk { get; init; }

    [ProtoMember(3)] public required FlowStage SlopeSampleFlowStage { get; init; }
    [ProtoMember(4)] public required bool IsTerrainTooRoughForStreams { get; init; }
    [ProtoMember(5)] public required int HeightRange { get; init; }
    /// <summary>
    /// Nullable and not required, so a record may leave out the raw samples.
    /// </summary>
    [ProtoMember(6)] public int[]? SampleHeights { get; init; }
    [ProtoMember(7)] public MapCoordinate[]? SampleWorldCoordinates  { get; init; }
    internal SlopeSampleData() { Version = 5; } // protobuf-net DI       
}
