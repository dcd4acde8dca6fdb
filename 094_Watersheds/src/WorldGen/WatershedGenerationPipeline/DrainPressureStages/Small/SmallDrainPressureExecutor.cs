using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages.Small;

/// <summary>
/// Executes SmallDrainPressureStage for a single small chunk ONLY.
/// Depends on slope sample completion for the area around this chunk.
/// </summary>
public class SmallDrainPressureExecutor : IWorkUnitExecutor
{
    private readonly SmallDrainPressureStage stage = new();

    /// <summary>
    /// The cast requires a small chunk. Only a Failed result throws, so OutOfBounds finishes
    /// quietly.
    /// </summary>
    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
    {
        var coordinate = ((SmallWatershedChunk)chunk).Coordinate;
        var watershedGeneration = coordinator.GetWatershedGeneration();

        var result = stage.TryCompleteStage(coordinate, watershedGeneration);

        if (result == TryCompleteStageResult.Failed)
        {
            throw new InvalidOperationException($"SmallDrainPressure failed for chunk at {coordinate.X}, {coordinate.Z}");
        }
    }

    /// <summary>
    /// The drain search reads neighbours' terrain samples, so every chunk within reach must have
    /// finished slope sampling.
    /// </summary>
    public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
    {
        // Direct neighbor: slope sample must be complete (needed for neighbor data)
        return WorkUnitDefinitions.SMALL_SLOPE_SAMPLE;
    }

    public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
    {
        // Extended radius for drain search
        int radius = WorkUnitDefinitions.DrainSearchRadius;

        // For radius r this yields (2r+1)² − 5 cells. The radius needs to cover the drain search
        // radius from config, or the search will find unloaded neighbours and see no drain.
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dz = -radius; dz <= radius; dz++)
            {
                if (dx == 0 && dz == 0) continue; // skip self
                if (Math.Abs(dx) + Math.Abs(dz) == 1) continue; // skip direct neighbors

                // All extended dependencies are SMALL_SLOPE_SAMPLE
                yield return new ExtendedDependency(
                    chunkX + dx,
                    chunkZ + dz,
                    WorkUnitDefinitions.SMALL_SLOPE_SAMPLE);
            }
        }
    }
}
