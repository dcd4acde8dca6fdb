/*
 * Runs the large-chunk slope-sampling stage as a work-queue unit. Either Execute overload reduces
 * its input to a large-chunk map coordinate and passes it to ExecuteInternal. ExecuteInternal
 * builds a new LargeSlopeSampleStage from the stored sampler and seed and runs it against the
 * coordinator's watershed generation. Only a Failed result becomes an exception, and every other
 * result returns quietly. The unit reports no neighbour or extended dependencies, so the queue can
 * schedule it by itself.
 */
using System;
using System.Collections.Generic;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Large
{
    /// <summary>
    /// Executor for LargeSlopeSample work unit.
    /// Handles terrain height sampling and slope calculation for large chunks.
    /// </summary>
    public class LargeSlopeSampleExecutor : IWorkUnitExecutor
    {
        /// <summary>
        /// Both fields are used only to build a fresh stage on each execution; the executor keeps
        /// no other state between calls.
        /// </summary>
        private readonly GenTerraSampler terrainSampler;
        private readonly int worldSeed;

        public LargeSlopeSampleExecutor(GenTerraSampler terrainSampler, int worldSeed)
        {
            this.terrainSampler = terrainSampler;
            this.worldSeed = worldSeed;
        }

        public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
        {
            // The cast throws InvalidCastException if the queue passes a chunk that is not a
            // LargeWatershedChunk.
            var largeChunk = (LargeWatershedChunk)chunk;
            var coordinate = largeChunk.Coordinate;

            ExecuteInternal(coordinate, coordinator);
        }

        public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator, int chunkX, int chunkZ, bool isLargeScale)
        {
            // This overload ignores chunk, workUnit and isLargeScale and takes the position from
            // chunkX and chunkZ alone.
            var coordinate = new Coordinates.LargeChunkMapCoordinate(chunkX, chunkZ);
            ExecuteInternal(coordinate, coordinator);
        }

        private void ExecuteInternal(Coordinates.LargeChunkMapCoordinate coordinate, IWorkCoordinatorContext coordinator)
        {
            var watershedGeneration = coordinator.GetWatershedGeneration();

            // Create and execute the stage
            var stage = new LargeSlopeSampleStage(terrainSampler, worldSeed);
            var result = stage.TryCompleteStage(coordinate, watershedGeneration);

            // Results such as OutOfBounds or Completed pass through without error, so a finished
            // or off-map coordinate ends the unit quietly.
            if (result == TryCompleteStageResult.Failed)
            {
                throw new InvalidOperationException($"LargeSlopeSample failed for chunk at {coordinate.X}, {coordinate.Z}");
            }
        }

        public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
        {
            // LargeSlopeSample has no dependencies on other work units
            return -1;
        }

        public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
        {
            // No extended dependencies for LargeSlopeSample
            yield break;
        }
    }
}
