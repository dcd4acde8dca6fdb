/*
 * Runs the small-scale slope sampling step for one small chunk as a work-queue executor. Both
 * Execute overloads resolve a small chunk coordinate and pass it to a shared routine. That routine
 * builds a stage from the stored API, region size and terrain sampler, runs it against the
 * coordinator's watershed generation, and turns a failed result into an exception. For scheduling,
 * each small chunk waits on the large slope sample of the large chunk covering it.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Server;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages.Small
{
    public class SmallSlopeSampleExecutor : IWorkUnitExecutor
    {
        private readonly ICoreServerAPI api;
        private readonly int regionSize;
        private readonly GenTerraSampler terrainSampler;

        public SmallSlopeSampleExecutor(ICoreServerAPI api, int regionSize, GenTerraSampler terrainSampler)
        {
            this.api = api;
            this.regionSize = regionSize;
            this.terrainSampler = terrainSampler;
        }

        public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator)
        {
            // The cast throws if the chunk is not a SmallWatershedChunk.
            SmallChunkMapCoordinate coordinate = ((SmallWatershedChunk)chunk).Coordinate;
            ExecuteInternal(coordinate, coordinator);
        }

        public void Execute(WatershedChunk chunk, int workUnit, IWorkCoordinatorContext coordinator, int chunkX, int chunkZ, bool isLargeScale)
        {
            // Only chunkX and chunkZ are used; the chunk, work unit and scale flag are ignored.
            SmallChunkMapCoordinate coordinate = new SmallChunkMapCoordinate(chunkX, chunkZ);
            ExecuteInternal(coordinate, coordinator);
        }

        private void ExecuteInternal(SmallChunkMapCoordinate coordinate, IWorkCoordinatorContext coordinator)
        {
            WatershedGeneration watershedGeneration = coordinator.GetWatershedGeneration();
            
            // A new stage is built on each call, so no stage state carries over between chunks.
            SmallSlopeSampleStage stage = new SmallSlopeSampleStage(api, regionSize, terrainSampler);
            
            TryCompleteStageResult result = stage.TryCompleteStage(coordinate, watershedGeneration);
            // Any result other than Failed returns normally.
            if (result == TryCompleteStageResult.Failed)
            {
                throw new InvalidOperationException($"SmallSlopeSample failed for chunk at {coordinate.X}, {coordinate.Z}");
            }
        }

        public int GetRequiredNeighborWorkUnit(int targetWorkUnit)
        {
            return -1; // No fixed neighbor requirement, handled by extended dependencies
        }

        /// <summary>
        /// This work unit requires the large slope sample of the large chunk
        /// containing the small chunk at (x, z), i.e. (x/2, z/2).
        /// </summary>
        public IEnumerable<ExtendedDependency> GetExtendedDependencies(int chunkX, int chunkZ, int targetWorkUnit)
        {
            // Calculate the large chunk coordinate
            int largeChunkX = chunkX / 2;
            // Integer division pairs small chunks, for example 6 and 7 both map to large chunk 3.
            int largeChunkZ = chunkZ / 2;
            
            yield return new ExtendedDependency(largeChunkX, largeChunkZ, WorkUnitDefinitions.LARGE_SLOPE_SAMPLE);
        }
    }
}
