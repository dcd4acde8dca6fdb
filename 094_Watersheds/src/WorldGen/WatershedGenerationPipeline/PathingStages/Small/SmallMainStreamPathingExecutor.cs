/*
 * Runs one main-stream pathing iteration for a small-scale chunk when the work queue hands it a
 * work unit. It also tells the queue which neighbor work unit must be finished first. The first
 * pathing step waits on the last water-flow iteration, and each later step waits on the previous
 * pathing step.
 */
using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Small;

public class SmallMainStreamPathingExecutor : IWorkUnitExecutor
{
    private readonly SmallMainStreamPathingStages stage = new();

    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var coord = ((SmallWatershedChunk)chunk).Coordinate;
        var gen = coordinator.GetWatershedGeneration();
        // The iteration index is the offset from the pathing base, so work unit
        // SMALL_MAIN_STREAM_PATH_BASE + 3 runs iteration 3.
        var iteration = workUnit - WorkUnitDefinitions.SMALL_MAIN_STREAM_PATH_BASE;

        var result = stage.TryCompleteIteration(coord, gen, iteration);

        if (result == TryCompleteStageResult.Failed)
            throw new InvalidOperationException($"SmallMainStreamPathing iteration {iteration} failed for chunk at {coord.X}, {coord.Z}");
    }

    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        // Work unit SMALL_MAIN_STREAM_PATH_BASE + 2 yields BASE + 1 here.
        if (targetWorkUnit == WorkUnitDefinitions.SMALL_MAIN_STREAM_PATH_BASE)
        {
            return WorkUnitDefinitions.SMALL_WATER_FLOW_BASE + WorkUnitDefinitions.FlowIterations - 1;
        }

        return targetWorkUnit - 1;
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        // Not currently used for this system
        yield break;
    }
}
