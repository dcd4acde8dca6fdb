using System.Threading;
using ProtoBuf;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

[ProtoContract]
public class MainStreamPathingData<TCoordinate> where TCoordinate : struct, IChunkCoordinate
{
    [ProtoMember(1)] public int Version { get; set; }
    
    // MUTABLE: Used internally during iterative pathing, incremented N times
    [ProtoMember(2, IsRequired = true)] internal int PathingIterationRef = -1;
    
    // MUTABLE: Each iteration N outputs a set of potentials (K) that are exactly 1 distance closer to drain
    // No overlap between iterations, guaranteeing chronological order by coordinate value
    // Strictly increasing across iterations, allowing Selection Phase iterate these sorted coordinates
    // and include only the ones whose mainflow directed graph flows to drain
    [ProtoMember(4)] public StreamsDrainCoordinatesContainer<TCoordinate> PotentialFinalMainStreamPath { get; } = new();
    
    // MUTABLE: Maps iterations to potential stream drains, used by selection phase to find valid paths
    // Added by PathingStage, consumed/modified by MainStreamValidation stage
    [ProtoMember(5)] public MainStreamPathsContainer<TCoordinate> MainStreamPathsContainer { get; } = new();
    
    /// <summary>
    /// Field initializers run before this body, so PathingIterationRef starts at -1 unless saved
    /// data replaces it.
    /// </summary>
    internal MainStreamPathingData() { Version = 5; }
    
    
    // Provides thread-safe parallel stream exploration during chunk pathing stage by path tracing for multiple drains in parallel
    public int CurrentPathingIterationIndex 
    { 
        // CompareExchange with 0 and 0 is an atomic read; it writes only when the value is already
        // 0, so the value never changes.
        get => Interlocked.CompareExchange(ref PathingIterationRef, 0, 0);
        // Full-fence write, paired with the getter, so parallel pathing threads see the new index.
        set => Interlocked.Exchange(ref PathingIterationRef, value);
    }

    // IMMUTABLE: Once selected, defines the stream drain for this chunk and never changes
    // Required for tributary stage which survives ProtoBuf round-trip
    [ProtoMember(3)] public StreamSystem<TCoordinate>? DrainChunkStream { get; set; }

    // IMMUTABLE: Set once by SelectDrainStream when buffer zone is valid (>1 chunks)
    // Determines whether tributary streams can be generated for this drain
    [ProtoMember(6)] public bool IsDrainAreaLargeEnoughForStream { get; set; }

    /// <summary>
    /// Adds a stream candidate to the pathing graph for a spawn chunk.
    /// </summary>
    /// <param name="stage">The iteration this stream was discovered.</param>
    /// <param name="streamDrainCoordinate">The terminal drain coordinate for this stream path.</param>
    /// <returns>True if the stream was added; false if already exists.</returns>
    public bool TryAddStream(int stage, TCoordinate streamDrainCoordinate)
    {
        // Returns false when the stage has no set yet; no set is created here, so the stage's set
        // must exist in the container first.
        if (!MainStreamPathsContainer.PotentialStreamsDrainCoordinatesByStageContainer.Value.TryGetValue(stage,
                out var streamDrains)) return false;
        
        // Also false when the coordinate is already in that stage's set, so a duplicate drain is
        // not added twice.
        return streamDrains.TryAdd(streamDrainCoordinate);
    }
    
    // Get all the main stream paths that this chunk spawns
    public bool TryGetStreams(int stage, out ConcurrentHashSet<TCoordinate>? streamsDrainCoordinates) =>
        MainStreamPathsContainer.PotentialStreamsDrainCoordinatesByStageContainer.Value
            .TryGetValue(stage, out streamsDrainCoordinates);
}
