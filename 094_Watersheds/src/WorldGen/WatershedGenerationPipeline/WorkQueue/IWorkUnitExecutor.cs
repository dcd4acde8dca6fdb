using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
/// Strategy interface for executing watershed generation stages.
/// Each implementation contains the actual logic for a specific stage.
/// </summary>
public interface IWorkUnitExecutor
{
    /// <summary>
    /// Executes the stage for the given chunk. Called from work coordinator thread.
    /// </summary>
    /// <param name="chunk">The chunk to process</param>
    /// <param name="workUnit">The work unit identifier</param>
    /// <param name="coordinator">The work coordinator instance</param>
    void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator);

    /// <summary>
    /// Returns the dependency work unit required for this executor's default behavior.
    /// This is used to ensure that hedges and other systems are aware of the dependency.
    /// </summary>
    int GetRequiredNeighborWorkUnit(int targetWorkUnit);

    /// <summary>
    /// Returns the default extended dependencies for this stage.
    /// These are extended dependencies that need to be registered when the chunk is created.
    /// Stages can override this to declare dependencies beyond cardinal neighbors (e.g., buffer zones for pathing).
    /// By default, stages require their dependencies to be at the same OR HIGHER WorkUnit -1
    /// </summary>
    /// <param name="chunkX">X coordinate of the chunk</param>
    /// <param name="chunkZ">Z coordinate of the chunk</param>
    /// <param name="targetWorkUnit">For this specific work unit</param>
    IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit);

    /// <summary>
    /// Executes the stage for the given chunk, creating the chunk if it doesn't exist.
    /// Not supported by default; the chunk must exist before execution.
    /// </summary>
    public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator, int chunkX, int chunkZ, bool isLargeScale)
    {
        // Default interface body, reachable only through an IWorkUnitExecutor reference. Any
        // executor that does not supply its own version throws here for every argument, including
        // a null chunk. Callers must therefore create the chunk before execution, or route the
        // call to an executor that implements this overload with chunk creation.
        throw new InvalidOperationException($"Work unit {workUnit} does not support creating new chunks. Chunk must exist before execution.");
    }
}
