/*
 * Protobuf record of one chunk's drain pressure result: the flow stage that was computed, the
 * nearest drain chunk if there is one, and how many chunks away the search reached.
 * ImmutableUnitCreator fills it through init-only setters.
 */
using ProtoBuf;
using Vintagestory.API.MathTools;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;


[ProtoContract]
public class DrainPressureData
{
    [ProtoMember(1)] public int Version { get; set; }

    [ProtoMember(2)] public required FlowStage DrainchunkPressureFlowStage  { get; init; }
    /// <summary>
    /// Nullable and not required, so a record can be built with no closest drain.
    /// </summary>
    [ProtoMember(3)] public ClosestDrainChunk? ClosestDrainChunk { get; init; } 
    [ProtoMember(4)] public required int ChunkDistanceSearchedForNearbyDrain { get; init; }

    /// <summary>
    /// Being internal steers callers to the factory, and new instances start at Version 5.
    /// </summary>
    internal DrainPressureData() { Version = 5; } // protobuf-net DI       
}
