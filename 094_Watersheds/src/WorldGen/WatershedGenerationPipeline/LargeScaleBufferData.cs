using ProtoBuf;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

[ProtoContract]
public class LargeScaleBufferData
{
    [ProtoMember(1)] public int Version { get; set; }
    
    // MUTABLE: A large chunk is buffered by none, one, or many large streams
    [ProtoMember(2)] public ConcurrentHashSetOfLargeChunkCoordinatesContainer BufferedByLargeStreams { get; set; } = 
        new ConcurrentHashSetOfLargeChunkCoordinatesContainer();
    
    /// <summary>
    /// Derived from the set and not saved; it reflects the count at the moment of the call.
    /// </summary>
    [ProtoIgnore]
    public bool IsBuffered => BufferedByLargeStreams.Value.Count > 0; 

    internal LargeScaleBufferData()
    { 
        Version = 5;
    } // protobuf-net DI
}
