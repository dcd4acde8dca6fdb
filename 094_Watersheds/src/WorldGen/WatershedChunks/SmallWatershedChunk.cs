using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.Profiling;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Water;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;

namespace Watersheds.WorldGen.WatershedChunks;

/// <summary>
/// Represents a small watershed chunk with its main stream path data, coordinates, type, and profiling information.
/// </summary>
/// <remarks>The <see cref="SmallWatershedChunk"/> class encapsulates the structure and properties of a watershed chunk, including its
/// spatial coordinates, terrain type, and associated data. This class is designed to support complex 
/// simulations, achieving a 1:64 ratio to a typical vintage story 16x16x16 mineral chunk.</remarks>
[ProtoContract]
public class SmallWatershedChunk : WatershedChunk
{
    /// <summary>
    /// The unique coordinate of this chunk in the world.
    /// </summary>
    [ProtoMember(20)]
    public SmallChunkMapCoordinate Coordinate { get; init; }

    /// <summary>
    /// The type of terrain this chunk is composed of (e.g. land, hills, mountain, etc).
    /// </summary>
    [ProtoMember(21)]
    public ChunkType Type { get; init; }

    /// <summary>
    /// Defines the flow of the small watershed (drain) into a smape (link to large drain) or a sink.
    /// </summary>
    [ProtoMember(22)]
    public MainStreamPathingData<SmallChunkMapCoordinate>? mainStreamPathingData = null;

    /// <summary>
    /// Writes go through SetOnceWithLockHelper, but protobuf fills the public field (tag 22)
    /// directly, so loading a chunk bypasses this setter.
    /// </summary>
    public MainStreamPathingData<SmallChunkMapCoordinate>? MainStreamPathingData
    {
        get => mainStreamPathingData;
        set => SetOnceWithLockHelper.SetOnce(this, ref mainStreamPathingData, value);
    }

    public override (int, int) GetCoordinate() => new(Coordinate.X, Coordinate.Z);

    /// <summary>
    /// This is half the large chunk edge, so four small chunks tile one 64x64 large chunk.
    /// </summary>
    public override int GetChunkSize() => 32;

    public override ChunkScale GetScale() => ChunkScale.Small;

    public SmallWatershedChunk(SmallChunkMapCoordinate chunkCoordinate,
                               Slope chunkSlope,
                               WatershedGeneration watershedGeneration,
                               SlopeSampleData slopeSampleData)
    {
        Version = 5;

        Coordinate = chunkCoordinate;

        // This uses the same priority as the large chunk: the river check first, then the height
        // test. Here the test uses the passed chunkSlope, not slopeSampleData.
        if (WatershedsMod.IsRiversLoaded && RiversCompatibility.IsKnownRiverChunk(chunkCoordinate.X, chunkCoordinate.Z))
        {
            Type = ChunkType.RIVER_DRAIN;
        }
        else if (chunkSlope.Height < WatershedsMod.SeaLevel - WatershedsConfigAccess.DRAIN_CHUNK_DETECTION_SENSITIVITY)
        {
            Type = ChunkType.DRAIN;
        }
        else
        {
            Type = ChunkType.LAND;
        }

        // The type is cached in storage before the chunk is published.
        watershedGeneration.chunkStorage.SetCachedChunkType(new(chunkCoordinate.X, chunkCoordinate.Z), Type, ChunkScale.Small);

        SlopeSampleData = slopeSampleData;
        BufferData = new LargeScaleBufferData();

        // The storage reference is not serialized, so a deserialized chunk needs it set again.
        SetWatershedChunkStorage(watershedGeneration.chunkStorage);
    }

    // This one is needed by proto buf for deserialization
    internal SmallWatershedChunk() 
    {
        Version = 5;
        BufferData = new LargeScaleBufferData();
    }
}
