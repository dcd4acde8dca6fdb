using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages.Large;

/// <summary>
/// Executes LargeDrainPressureStage for a single large chunk ONLY.
/// Depends on large slope sample completion for the area around this chunk.
/// </summary>
public class LargeDrainPressureExecutor : IWorkUnitExecutor
{
    private readonly LargeDrainPressureStage stage = new();

    /// <summary>
    /// The cast requires a large chunk, and only Failed throws.
    /// </summary>
    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var coordinate = ((LargeWatershedChunk)chunk).Coordinate;
        var watershedGeneration = coordinator.GetWatershedGeneration();

        var result = stage.TryCompleteStage(coordinate, watershedGeneration);

        if (result == TryCompleteStageResult.Failed)
        {
            throw new InvalidOperationException($"LargeDrainPressure failed for chunk at {coordinate.X}, {coordinate.Z}");
        }
    }

    /// <summary>
    /// The four direct neighbours must have finished large slope sampling before the drain search
    /// reads them.
    /// </summary>
    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        // Direct neighbor: slope sample must be complete (needed for neighbor data)
        return WorkUnitDefinitions.LARGE_SLOPE_SAMPLE;
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        // Extended radius for drain search
        int radius = WorkUnitDefinitions.DrainSearchRadius;

        // This yields (2r+1)² − 5 large cells, which must cover the configured drain search
        // radius.
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                if (dx == 0 && dz == 0) continue; // skip self
                if (Math.Abs(dx) + Math.Abs(dz) == 1) continue; // skip direct neighbors

                // All extended dependencies are LARGE_SLOPE_SAMPLE
                yield return new ExtendedDependency(
                    chunkX + dx,
                    chunkZ + dz,
                    WorkUnitDefinitions.LARGE_SLOPE_SAMPLE);
            }
        }
    }
}
