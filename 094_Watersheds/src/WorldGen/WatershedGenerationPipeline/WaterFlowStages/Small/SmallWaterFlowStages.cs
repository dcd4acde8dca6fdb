/*
 * Computes one water-flow iteration per call for a small land chunk, unlike the large path, which
 * recurses through every missing stage. TryCompleteIteration skips missing, drain and non-land
 * chunks and maps the iteration to a stage index. ProcessSingleIteration then builds that stage
 * from the chunk's own previous stage and its neighbours' inflow at the previous index. The
 * previous stage must already be stored, so each chunk's iterations have to run in order.
 */
using System;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Small
{
    public class SmallWaterFlowStages : WatershedGenStage<SmallChunkMapCoordinate, SmallWatershedChunk>
    {
        private WatershedGeneration watershedGeneration;

        public override TryCompleteStageResult TryCompleteStage(SmallChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
        {
            // Callers must use TryCompleteIteration, since a small chunk's flow work is split into
            // one call per iteration.
            throw new InvalidOperationException("TryCompleteStage should not be called. Use TryCompleteIteration instead");
        }

        public TryCompleteStageResult TryCompleteIteration(SmallChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration, int iterationIndex)
        {
            this.watershedGeneration = watershedGeneration;

            var chunk = watershedGeneration.chunkStorage.GetSmall(chunkCoordinate);
            if (chunk == null) return TryCompleteStageResult.OutOfBounds;

            if (chunk.Type.IsDrainType()) return TryCompleteStageResult.Completed;
            if (chunk.Type != ChunkType.LAND) return TryCompleteStageResult.Completed;

            // Indices 0 and 1 hold the stages built before the flow iterations, so iteration 0 is
            // stored at index 2.
            var targetStageIndex = iterationIndex + 2;
            if (WaterFlowCommon.HasIterationCompleted(chunk, targetStageIndex))
                return TryCompleteStageResult.Completed;

            var result = ProcessSingleIteration(chunk, targetStageIndex);

            return result switch
            {
                WaterFlowCommon.IterateFlowResult.FlowIterated => TryCompleteStageResult.Completed,
                WaterFlowCommon.IterateFlowResult.OutOfBounds => TryCompleteStageResult.OutOfBounds,
                _ => TryCompleteStageResult.Failed
            };
        }

        private WaterFlowCommon.IterateFlowResult ProcessSingleIteration(SmallWatershedChunk watershedChunk, int flowStageIndex)
        {
            var coordinate = watershedChunk.Coordinate;
            var previousFlowStageIndex = flowStageIndex - 1;

            // Load cardinal neighbors
            var neighbors = WaterFlowCommon.LoadSmallNeighbors(coordinate, watershedGeneration.chunkStorage);

            // Get the last iteration's flow stage
            var hasPreviousOrSeeded = watershedChunk.WaterFlowData.TryGetFlowStage(previousFlowStageIndex, out var currentFlowStage);
            // Nothing fills gaps here. If the previous iteration, or index 1 for the first
            // iteration, has not been stored, the chunk cannot advance and this throws.
            if (!hasPreviousOrSeeded)
            {
                throw new InvalidOperationException($"Chunk at {coordinate.X},{coordinate.Z} does not have flow stage {previousFlowStageIndex}");
            }

            var cardinalInflow = WaterFlowCalculator.CalculateCardinalInflow(neighbors, previousFlowStageIndex);

            // Create new flow stage
            var newFlowStage = WaterFlowCalculator.CreateNewFlowStage(currentFlowStage, flowStageIndex, cardinalInflow);

            // Store the result
            if (!watershedChunk.WaterFlowData.HasFlowStage(flowStageIndex))
            {
                watershedChunk.WaterFlowData.AddFlowStage(flowStageIndex, newFlowStage);
            }

            return WaterFlowCommon.IterateFlowResult.FlowIterated;
        }
    }
}
