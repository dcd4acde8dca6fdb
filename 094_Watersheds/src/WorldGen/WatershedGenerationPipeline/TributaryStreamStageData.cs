using ProtoBuf;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

/// <summary>
/// Tributary stage data that tracks struggling chunk attempts and side selection state.
/// Persisted to ProtoBuf for restart safety.
/// </summary>
[ProtoContract]
public class TributaryStreamStageData
{
    [ProtoMember(1)] public int Version { get; set; }
    [ProtoMember(2)] public int LastUsedSideInt { get; set; }
    [ProtoMember(3)] public int ConsecutiveFailures { get; set; }
    [ProtoMember(4, IsRequired = true)] public bool UseFreeSideSelection { get; set; } = true; // Default: true = try free sides
    
    /// <summary>
    /// Initializers and this body run before protobuf-net fills members, so a new instance has
    /// Version 5, both counters at 0 and free-side selection on.
    /// </summary>
    internal TributaryStreamStageData() { Version = 5; }
}
