/*
 * Stores a chunk's water flow stages by iteration number in a concurrent dictionary, which
 * protobuf-net serializes from the private field. Each iteration is added once through
 * AddFlowStage and is only read afterwards. The current index is derived from the count, so
 * iterations are expected to be added as 0, 1, 2 with no gaps.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ProtoBuf;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Large;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

// Per-stage (per-iteration) lock-free dictionary storage
// - Each iteration is write-once, then read-many
[ProtoContract]
public class WaterFlowData
{
    [ProtoMember(1)] public int Version { get; set; }
    
    [ProtoMember(2)] private readonly ConcurrentDictionary<int, FlowStage> _flowStages = new();

    internal WaterFlowData() { Version = 5; }
    
    public WaterFlowData(bool initialize)
    {
        Version = 5;
    }
    
    public int FlowStageCount => _flowStages.Count;
    
    /// <summary>
    /// Count minus one: with stages 0 to 2 stored, the count is 3 and this is 2; with no stages
    /// stored, it is -1.
    /// </summary>
    public int CurrentFlowStageIterationIndex => FlowStageCount - 1;
    
    /// <summary>
    /// This is -2 when the store is empty and -1 with one stage, and lookups at either index find
    /// nothing.
    /// </summary>
    public int PreviousFlowStageIterationIndex => CurrentFlowStageIterationIndex - 1;
    /// <summary>
    /// Null when no stages exist, or when a gap means Count - 1 is not a stored key.
    /// </summary>
    public FlowStage? CurrentLastFlowStage => _flowStages.TryGetValue(CurrentFlowStageIterationIndex, out var lastStage) 
        ? lastStage : null;
    
    // Safe accessor
    public bool TryGetFlowStage(int iteration, out FlowStage? stage)
    {
        return _flowStages.TryGetValue(iteration, out stage);
    }
    
    // Check if stage exists
    public bool HasFlowStage(int iteration)
    {
        return _flowStages.ContainsKey(iteration);
    }
    
    // Add method - each iteration can only be created once
    internal void AddFlowStage(int iteration, FlowStage stage)
    {
        // TryAdd makes the duplicate check atomic, so when two threads add the same iteration only
        // one succeeds and the other throws.
        if (!_flowStages.TryAdd(iteration, stage))
            throw new InvalidOperationException(
                $"FlowStage {iteration} already exists - each iteration can only be created once");
    }
}
