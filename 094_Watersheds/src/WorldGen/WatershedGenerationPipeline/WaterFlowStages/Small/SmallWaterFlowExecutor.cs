/*
 * Runs one small-chunk water-flow iteration per work unit. The work unit's offset from
 * SMALL_WATER_FLOW_BASE selects the iteration, SmallWaterFlowStages does the work, and
 * GetRequiredNeighborWorkUnit tells the queue which neighbour unit must finish first.
 */
using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Small;

public class SmallWaterFlowExecutor : IWorkUnitExecutor
{
    private readonly SmallWaterFlowStages stage = new();

    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var watershedChunk = (SmallWatershedChunk)chunk;
        var mapCoordinate = watershedChunk.Coordinate;
        var generation = coordinator.GetWatershedGeneration();
        // For example, SMALL_WATER_FLOW_BASE + 2 gives iteration 2, which the stage stores at
        // flow-stage index 4.
        var iterationIndex = workUnit - WorkUnitDefinitions.SMALL_WATER_FLOW_BASE;

        var result = stage.TryCompleteIteration(mapCoordinate, generation, iterationIndex);
        // OutOfBounds passes silently; only Failed throws.
        if (result == TryCompleteStageResult.Failed)
        {
            throw new InvalidOperationException($"SmallWaterFlow iteration {iterationIndex} failed for chunk at {mapCoordinate.X}, {mapCoordinate.Z}");
        }
    }

    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        return WaterFlowCommon.WaterFlowExecutorHelper.GetRequiredNeighborWorkUnit(targetWorkUnit, WorkUnitDefinitions.SMALL_WATER_FLOW_BASE, WorkUnitDefinitions.SMALL_DRAIN_PRESSURE);
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        yield break;
    }
}
