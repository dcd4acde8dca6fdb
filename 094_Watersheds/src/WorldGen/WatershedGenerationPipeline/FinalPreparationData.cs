using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

using ProtoBuf;

// Data stored for the final stage of each chunk, the last thing chunk needs before being available for definition generation
[ProtoContract]
public class FinalPreparationData
{
    [ProtoMember(1)] public int Version { get; set; }
    
    /// <summary>
    /// Null when no chunk has been recorded; init-only, so it is set only at creation or by
    /// protobuf-net on load.
    /// </summary>
    [ProtoMember(2)] public SmallChunkMapCoordinate? WithinFinalPreparationRadiusOfThisChunk { get; init; }
    
    internal FinalPreparationData() { Version = 5; }
}
