/*
 * Runs the large-chunk water-flow stage as one work-queue unit. Execute takes the chunk's
 * coordinate and the coordinator's generation and hands them to a reused LargeWaterFlowStages,
 * which builds every missing flow iteration for that chunk in one call. The dependency methods
 * tell the queue which neighbouring work must finish first.
 */
using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Large;

public class LargeWaterFlowExecutor : IWorkUnitExecutor
{
    private readonly LargeWaterFlowStages stage = new();

    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var watershedChunk = (LargeWatershedChunk)chunk;
        var mapCoordinate = watershedChunk.Coordinate;
        var generation = coordinator.GetWatershedGeneration();

        // The workUnit argument is not passed on, so the stage always targets the last configured
        // iteration, whichever unit triggered it.
        var result = stage.TryCompleteStage(mapCoordinate, generation);
        if (result == TryCompleteStageResult.Failed)
        {
            throw new InvalidOperationException($"LargeWaterFlow failed for chunk at {mapCoordinate.X}, {mapCoordinate.Z}");
        }
    }

    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        return WaterFlowCommon.WaterFlowExecutorHelper.GetRequiredNeighborWorkUnit(targetWorkUnit, WorkUnitDefinitions.LARGE_WATER_FLOW_BASE, WorkUnitDefinitions.LARGE_DRAIN_PRESSURE);
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        yield break;
    }
}
