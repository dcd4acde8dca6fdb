/*
 * Schedules and runs final preparation for one small chunk. Execute casts the chunk to
 * SmallWatershedChunk, runs SmallFinalPreparationStage and throws only on Failed. Before this can
 * run, the containing large chunk must reach LARGE_FINAL_PREPARATION and the surrounding small
 * chunks must reach SMALL_TRIBUTARY_STREAM.
 */
using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.FinalPreparationStages.Small;

/// <summary>
/// Executes SmallFinalPreparationStage for a single small chunk.
/// </summary>
public class SmallFinalPreparationExecutor : IWorkUnitExecutor
{
    private readonly SmallFinalPreparationStage stage = new();

    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var coordinate = ((SmallWatershedChunk)chunk).Coordinate;
        var watershedGeneration = coordinator.GetWatershedGeneration();

        var result = stage.TryCompleteStage(coordinate, watershedGeneration);

        if (result == TryCompleteStageResult.Failed)
        {
            throw new InvalidOperationException($"SmallFinalPreparation failed for chunk at {coordinate.X}, {coordinate.Z}");
        }
    }

    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        // Direct neighbor: small tributary stream must be complete
        return WorkUnitDefinitions.SMALL_TRIBUTARY_STREAM;
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        // Containing large chunk: LARGE_FINAL_PREPARATION
        int largeX = chunkX / 2;
        int largeZ = chunkZ / 2;
        yield return new ExtendedDependency(largeX, largeZ, WorkUnitDefinitions.LARGE_FINAL_PREPARATION);

        int radius = WorkUnitDefinitions.FinalPrepRadius;
        // This covers every cell within the radius except the chunk itself and its four direct
        // neighbours, which GetRequiredNeighborWorkUnit handles. A radius of 2 gives 20 cells.
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                if (dx == 0 && dz == 0) continue; // skip self
                if (Math.Abs(dx) + Math.Abs(dz) == 1) continue; // skip direct neighbors

                // Extended dependencies need to ensure tributary streams are complete
                yield return new ExtendedDependency(
                    chunkX + dx,
                    chunkZ + dz,
                    WorkUnitDefinitions.SMALL_TRIBUTARY_STREAM);
            }
        }
    }
}
