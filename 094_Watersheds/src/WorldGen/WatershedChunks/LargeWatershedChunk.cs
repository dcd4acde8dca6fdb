using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.Profiling;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedGenerationPipeline;

namespace Watersheds.WorldGen.WatershedChunks;

/// <summary>
/// Represents a water drainage system that is 64x64 blocks in size. This class encapsulates the 
/// geometry, state, and generation data associated with a specific watershed.
/// </summary>
/// <remarks>This class is typically used to represent or manipulate a physical watershed area, such as
/// determining its composition, calculating flow, and generating a relevant map location.</remarks>
[ProtoContract]
public class LargeWatershedChunk : WatershedChunk
{
    /// <summary>
    /// The unique coordinate of this chunk in the world.
    /// </summary>
    [ProtoMember(22)]
    public LargeChunkMapCoordinate Coordinate { get; init; }

    /// <summary>
    /// The type of terrain this chunk is composed of (e.g. land, hills, mountain, etc).
    /// </summary>
    [ProtoMember(23)]
    public ChunkType Type { get; init; }

    /// <summary>
    /// Defines the flow of the large watershed (drain) into a smape channel or a sink.
    /// </summary>
    [ProtoMember(24)]
    public MainStreamPathingData<LargeChunkMapCoordinate>? largeMainStreamPathingData = null;

    /// <summary>
    /// Writes go through SetOnceWithLockHelper, but protobuf fills the public field (tag 24)
    /// directly, so loading a chunk bypasses this setter.
    /// </summary>
    public MainStreamPathingData<LargeChunkMapCoordinate>? LargeMainStreamPathingData
    {
        get => largeMainStreamPathingData;
        set => SetOnceWithLockHelper.SetOnce(this, ref largeMainStreamPathingData, value);
    }

    /// <summary>
    /// Data that must be passed down for the next chunk of the same scale to be generated.
    /// </summary>
    [ProtoMember(26)]
    public InheritableSampleData? InheritableSampleData { get; set; }

    /// <summary>
    /// The property is getter-only, so protobuf fills the backing field. The initializer gives
    /// newly built chunks an empty container.
    /// </summary>
    [field: ProtoMember(25)]
    public StreamsDrainCoordinatesContainer<LargeChunkMapCoordinate> LargeStreamsInfluencingThisChunk { get; } = new();

    public override (int, int) GetCoordinate() => new (Coordinate.X, Coordinate.Z);

    /// <summary>
    /// A large chunk is a 2x2 block of 32-block small chunks.
    /// </summary>
    public override int GetChunkSize() => 64;

    public override ChunkScale GetScale() => ChunkScale.Large;

    [ProtoIgnore]
    private SmallWatershedChunk[]? _containedSmallChunks = null;
    /// <summary>
    /// Built on the first call and kept for the object's lifetime. It is ProtoIgnore, so a loaded
    /// chunk builds it again. Entries follow quadrant index 0..3, and each small chunk is requested
    /// at the SmallSlopeSample stage. Throws if any of the four comes back null.
    /// </summary>
    public SmallWatershedChunk[] GetContainedSmallChunks(WatershedGeneration watershedGeneration)
    {
        if (_containedSmallChunks == null)
        {
            // Contained small coordinates are ordered by quadrant
            SmallChunkMapCoordinate[] containedSmallCoordinates = Coordinate.GetContainedSmallChunks();

            SmallWatershedChunk[] chunks = new SmallWatershedChunk[4];

            for (int quadIndex = 0; quadIndex < 4; quadIndex++)
            {
                SmallChunkMapCoordinate containedCoordinate = containedSmallCoordinates[quadIndex];
                SmallWatershedChunk chunk = watershedGeneration.EnsureSmallChunkAtStage(containedCoordinate.X, containedCoordinate.Z, GenerationStage.SmallSlopeSample) ??
                    throw new Exception($"Failed to load small chunk {containedCoordinate} for large chunk {Coordinate}. Chunk is null (out of bounds).");

                chunks[quadIndex] = chunk;
            }

            _containedSmallChunks = chunks;
        }

        return _containedSmallChunks;
    }

    /// <summary>
    /// We want to know if this chunk is a drain.
    /// Sink or drain. Sink being a sink, as in we have reached a dead end.
    /// These chunks will be responsible for carving the main river and will connect to the ocean or main method of terrain collection.
    /// </summary>
    /// <returns>true if the chunk is a drain type; otherwise, false.</returns>
    public bool IsDrain() => Type.IsDrainType();

    public LargeWatershedChunk(LargeChunkMapCoordinate chunkCoordinate,
                               WatershedGeneration watershedGeneration,
                               SlopeSampleData slopeSampleData)
    {
        // New chunks start at version 5. On load, protobuf replaces this with the stored value
        // (tag 1).
        Version = 5;

        Coordinate = chunkCoordinate;
        SlopeSampleData = slopeSampleData;

        BufferData = new LargeScaleBufferData();

        // A chunk the Rivers compatibility layer knows as a river is typed RIVER_DRAIN, whatever
        // its height.
        if (WatershedsMod.IsRiversLoaded && RiversCompatibility.IsKnownRiverLargeChunk(chunkCoordinate.X, chunkCoordinate.Z))
        {
            Type = ChunkType.RIVER_DRAIN;
        }
        else
        {
            int averageHeight = slopeSampleData.SlopeSampleFlowStage.Slope.Height;

            // Strict less-than: with sea level 110 and sensitivity 4, an average height of 105 is
            // a drain and 106 is land.
            bool isDrain = averageHeight < WatershedsMod.SeaLevel - WatershedsConfigAccess.DRAIN_CHUNK_DETECTION_SENSITIVITY;

            Type = isDrain ? ChunkType.DRAIN : ChunkType.LAND;
        }

        // The type is cached in storage during construction, before the chunk is published
        // anywhere.
        watershedGeneration.chunkStorage.SetCachedChunkType(new(chunkCoordinate.X, chunkCoordinate.Z), Type, ChunkScale.Large);
        // The storage reference is not serialized, so a deserialized chunk has none until this is
        // called again.
        SetWatershedChunkStorage(watershedGeneration.chunkStorage);
    }

    // This one is needed by proto buf for deserialization
    internal LargeWatershedChunk() 
    {
        // Coordinate and Type stay at their defaults here and come from the stored data.
        Version = 5;
        BufferData = new LargeScaleBufferData();
    }
}
