/*
 * Builds a large chunk's water-flow stages up to the last configured iteration. TryCompleteStage
 * stores the generation in a field. TryIterateFlowStage and ProcessFlowIteration then recurse down
 * to the highest index already present and build each missing stage as the calls unwind. Each
 * stage comes from the chunk's own previous stage plus its four neighbours' inflow at the previous
 * index, and a drain chunk returns at once with no stages added. CalculateFlowStageIteration reads
 * the stored generation field, so TryCompleteStage must run before the private methods.
 */
using System;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.Large
{
    public class LargeWaterFlowStages : WatershedGenStage<LargeChunkMapCoordinate, LargeWatershedChunk>
    {
        private WatershedGeneration watershedGeneration;

        public override TryCompleteStageResult TryCompleteStage(LargeChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
        {
            this.watershedGeneration = watershedGeneration;

            var chunk = watershedGeneration.chunkStorage.GetLarge(chunkCoordinate);
            if (chunk == null) return TryCompleteStageResult.OutOfBounds;

            // With FLOW_STAGE_ITERATIONS_PER_CHUNK = 3 the goal is 2 + 3 - 1 = 4, so stages 2, 3
            // and 4 are the flow iterations on top of the two stages held beforehand.
            var finalIterationIndex = 2 /* DrainPressure(0) + Slope(1) */ + WatershedsConfigAccess.FLOW_STAGE_ITERATIONS_PER_CHUNK - 1;

            var result = TryIterateFlowStage(chunk.Coordinate, finalIterationIndex, chunk);

            // IsDrain counts as completed, and any other result, Failure included, throws instead
            // of returning Failed.
            return result switch
            {
                WaterFlowCommon.IterateFlowResult.OutOfBounds => TryCompleteStageResult.OutOfBounds,
                WaterFlowCommon.IterateFlowResult.FlowIterated or WaterFlowCommon.IterateFlowResult.IsDrain => TryCompleteStageResult.Completed,
                _ => throw new InvalidOperationException($"Failed to iterate water flow for large chunk at X:{chunk.Coordinate.X}, Z:{chunk.Coordinate.Z}")
            };
        }

        private WaterFlowCommon.IterateFlowResult TryIterateFlowStage(LargeChunkMapCoordinate chunkCoordinate, int flowStageIndexGoal, LargeWatershedChunk watershedChunk)
        {
            if (watershedChunk == null)
                throw new ArgumentNullException(nameof(watershedChunk), "Chunk must be provided by the executor");

            if (watershedChunk.IsDrain())
                return WaterFlowCommon.IterateFlowResult.IsDrain;

            // HasIterationCompleted compares against the chunk's current iteration index, so
            // reaching the goal or any later index ends the recursion here.
            if (WaterFlowCommon.HasIterationCompleted(watershedChunk, flowStageIndexGoal))
                return WaterFlowCommon.IterateFlowResult.FlowIterated;

            return ProcessFlowIteration(flowStageIndexGoal, watershedChunk);
        }

        private WaterFlowCommon.IterateFlowResult ProcessFlowIteration(int flowStageIndexGoal, LargeWatershedChunk watershedChunk)
        {
            // Process previous iteration if needed
            var previousIterationFromGoal = flowStageIndexGoal - 1;
            var chunkCoordinate = watershedChunk.Coordinate;

            // Suppose stages up to 1 exist and the goal is 4. The calls go to 3, then 2, and the
            // call for 1 returns FlowIterated at once, after which stages 2, 3 and 4 are built as
            // the calls unwind. At goal 0 the previous index is -1, so no recursion happens.
            if (previousIterationFromGoal >= 0)
            {
                var previousIterationResult = TryIterateFlowStage(watershedChunk.Coordinate, previousIterationFromGoal, watershedChunk);
                if (previousIterationResult == WaterFlowCommon.IterateFlowResult.Failure)
                {
                    throw new InvalidOperationException($"Failed to process previous iteration {previousIterationFromGoal} for large chunk at X:{chunkCoordinate.X}, Z:{chunkCoordinate.Z}");
                }
            }

            // Refresh chunk state after potential iteration
            PrepareChunkIteration(watershedChunk, previousIterationFromGoal, out var previousFlowStage);

            // The recursive call may already have stored this index, and in that case the stored
            // stage is kept rather than recomputed.
            if (watershedChunk.WaterFlowData.HasFlowStage(flowStageIndexGoal))
                return WaterFlowCommon.IterateFlowResult.FlowIterated;

            var newFlowStage = CalculateFlowStageIteration(flowStageIndexGoal, chunkCoordinate, previousFlowStage);

            // Store the result using public methods
            watershedChunk.WaterFlowData.AddFlowStage(flowStageIndexGoal, newFlowStage);

            return WaterFlowCommon.IterateFlowResult.FlowIterated;
        }

        private static void PrepareChunkIteration(LargeWatershedChunk watershedChunk, int previousIterationFromGoal, out WaterFlowCommon.FlowStage previousFlowStage)
        {
            // At goal 0 there is no earlier flow stage, so the drain-pressure stage seeds the
            // first iteration; otherwise the stored stage at the previous index is used.
            if (previousIterationFromGoal >= 0)
            {
                watershedChunk.WaterFlowData.TryGetFlowStage(previousIterationFromGoal, out previousFlowStage);
            }
            else
            {
                previousFlowStage = watershedChunk.DrainPressureData.DrainchunkPressureFlowStage;
            }
        }

        private WaterFlowCommon.FlowStage CalculateFlowStageIteration(int flowStageIndex, LargeChunkMapCoordinate chunkCoordinate, WaterFlowCommon.FlowStage previousFlowStage)
        {
            // Load neighboring chunks
            var neighbors = WaterFlowCommon.LoadLargeNeighbors(chunkCoordinate, watershedGeneration.chunkStorage);

            // As in the small path, neighbours are read at the previous index, not at the index
            // being built.
            var cardinalInflow = WaterFlowCalculator.CalculateCardinalInflow(neighbors, flowStageIndex - 1);

            // Create new flow stage
            return WaterFlowCalculator.CreateNewFlowStage(previousFlowStage, flowStageIndex, cardinalInflow);
        }
    }
}
