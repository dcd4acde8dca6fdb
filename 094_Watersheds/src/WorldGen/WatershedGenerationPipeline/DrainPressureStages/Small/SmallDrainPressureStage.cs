/*
 * Runs the drain pressure stage for one small chunk. If LoadChunk reports Failure, this throws,
 * and OutOfBounds is returned unchanged. Any other result passes the chunk to
 * DrainPressure.Execute without a stopwatch, and that method's result, including its own
 * OutOfBounds, becomes the stage result.
 */
using System;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages.Small;

public class SmallDrainPressureStage : WatershedGenStage<SmallChunkMapCoordinate, SmallWatershedChunk>
{
    public override TryCompleteStageResult TryCompleteStage(SmallChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
    {
        var findOrGenerateChunkResult = LoadChunk(chunkCoordinate, watershedGeneration, out var watershedChunkAbstract);

        switch (findOrGenerateChunkResult)
        {
            case FindOrGenerateChunkResult.Failure:
                throw new Exception("Failed to retrieve chunk");
            case FindOrGenerateChunkResult.OutOfBounds:
                return TryCompleteStageResult.OutOfBounds;
            default:
                var pressureSimulationResult = DrainPressure.Execute(watershedChunkAbstract, chunkCoordinate, watershedGeneration, null);
                return pressureSimulationResult;
        }
    }
}
