/*
 * Protobuf record of terrain sample positions grouped by quadrant, with the height sampled at each
 * position keyed by that same position.
 */
using System.Collections.Generic;
using ProtoBuf;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

[ProtoContract]
public class InheritableSampleData
{
    [ProtoMember(1)] public int Version { get; set; }
    
    [ProtoMember(2)] public Dictionary<QuadrantIndex, List<SamplePosition>> AllPositionsByQuadrant { get; init; }
    [ProtoMember(3)] public Dictionary<SamplePosition, int> SampledHeights  { get; init; }
    /// <summary>
    /// Both dictionaries stay null unless an initializer sets them.
    /// </summary>
    internal InheritableSampleData() { Version = 5; }
}
