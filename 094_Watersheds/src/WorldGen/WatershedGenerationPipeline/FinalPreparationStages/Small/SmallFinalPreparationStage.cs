/*
 * Completes small final preparation by loading the chunk alone. If LoadChunk reports Failure, this
 * throws, and OutOfBounds is returned. Any other outcome reports Completed without reading or
 * changing the loaded chunk.
 */
using System;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.FinalPreparationStages.Small;

public class SmallFinalPreparationStage : WatershedGenStage<SmallChunkMapCoordinate, SmallWatershedChunk>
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
        }

        return TryCompleteStageResult.Completed;
    }
}
