/*
 * Runs the large tributary stage as a work-queue unit. The incoming chunk is cast to a large
 * chunk, and its coordinate and the coordinator's WatershedGeneration go to one stage instance
 * held for the executor's lifetime. A Failed result becomes an exception, while OutOfBounds and
 * Completed return quietly.
 */
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Large;

/// <summary>
/// Gathers all tributary streams of any stream which influences this chunk.
/// </summary>
public class LargeTributaryStreamExecutor : IWorkUnitExecutor
{
    private readonly LargeTributaryStreamStage stage = new();

    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        // The cast assumes the scheduler only passes large chunks here.
        var largeCoord = ((LargeWatershedChunk)chunk).Coordinate;
        var gen = coordinator.GetWatershedGeneration();

        TryCompleteStageResult result = stage.TryCompleteStage(largeCoord, gen);

        if (result == TryCompleteStageResult.Failed)
        {
            throw new System.InvalidOperationException(
                $"LargeTributaryStream failed for chunk at {largeCoord.X}, {largeCoord.Z}");
        }
    }

    /// <summary>
    /// No neighbor work unit or extended dependency is declared for this stage.
    /// </summary>
    public int GetRequiredNeighborWorkUnit(int targetWorkUnit) => -1;

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        yield break;
    }
}
