/*
 * Schedules and runs final preparation for one large chunk. Execute casts the chunk to
 * LargeWatershedChunk and runs LargeFinalPreparationStage on its coordinate. It throws only when
 * the stage returns Failed, so OutOfBounds passes silently. The dependency methods require
 * surrounding chunks to reach LARGE_TRIBUTARY_STREAM first.
 */
using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.FinalPreparationStages.Large;

/// <summary>
/// Executes LargeFinalPreparationStage for a single large chunk.
/// </summary>
public class LargeFinalPreparationExecutor : IWorkUnitExecutor
{
    private readonly LargeFinalPreparationStage stage = new();

    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var coordinate = ((LargeWatershedChunk)chunk).Coordinate;
        var watershedGeneration = coordinator.GetWatershedGeneration();

        var result = stage.TryCompleteStage(coordinate, watershedGeneration);

        if (result == TryCompleteStageResult.Failed)
        {
            throw new InvalidOperationException($"LargeFinalPreparation failed for chunk at {coordinate.X}, {coordinate.Z}");
        }
    }

    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        // Direct neighbor: large tributary stream must be complete
        return WorkUnitDefinitions.LARGE_TRIBUTARY_STREAM;
    }

    /// <summary>
    /// This yields every cell in the (2r+1) square except the chunk itself and its four direct
    /// neighbours, which GetRequiredNeighborWorkUnit already covers; diagonals are included. A
    /// radius of 2 gives 25 − 1 − 4 = 20 dependencies.
    /// </summary>
    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        int radius = WorkUnitDefinitions.FinalPrepRadius;

        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                if (dx == 0 && dz == 0) continue; // skip self
                if (Math.Abs(dx) + Math.Abs(dz) == 1) continue; // skip direct neighbors

                // Extended dependencies need to ensure large tributary streams are complete
                yield return new ExtendedDependency(
                    chunkX + dx,
                    chunkZ + dz,
                    WorkUnitDefinitions.LARGE_TRIBUTARY_STREAM);
            }
        }
    }
}
