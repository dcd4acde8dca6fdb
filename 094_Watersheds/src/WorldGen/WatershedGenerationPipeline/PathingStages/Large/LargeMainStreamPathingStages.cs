/*
 * Drives large-scale main stream pathing for one chunk. It loads the chunk, turns a load Failure
 * into an exception, and passes OutOfBounds back to the caller. Any other result sends the chunk
 * to the one LargeMainStreamPathingGeneration instance kept for every call.
 */
using System;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Large;

public class LargeMainStreamPathingStages : WatershedGenStage<LargeChunkMapCoordinate, LargeWatershedChunk>
{
    private readonly LargeMainStreamPathingGeneration largeMainStreamPathingGeneration = new LargeMainStreamPathingGeneration();

    public override TryCompleteStageResult TryCompleteStage(LargeChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
    {
        // Jumps straight to the last iteration index; an iteration distance of 5 targets index 4.
        var targetIteration = WatershedsConfigAccess.MAIN_STREAM_PATH_ITERATION_DISTANCE - 1;
        return TryCompleteIteration(chunkCoordinate, watershedGeneration, targetIteration);
    }

    public TryCompleteStageResult TryCompleteIteration(LargeChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration, int iterationIndex)
    {
        FindOrGenerateChunkResult loadResult = LoadChunk(chunkCoordinate, watershedGeneration, out WatershedChunk? watershedChunk);
        switch (loadResult)
        {
            case FindOrGenerateChunkResult.Failure:
                throw new Exception("Failed to retrieve chunk");

            case FindOrGenerateChunkResult.OutOfBounds:
                return TryCompleteStageResult.OutOfBounds;

            case FindOrGenerateChunkResult.Found:
            default:
                // The shared generation object reads the world through this field, so the field is
                // set before each call. The returned bool is ignored, and any loaded chunk counts
                // as Completed.
                largeMainStreamPathingGeneration.watershedGeneration = watershedGeneration;

                largeMainStreamPathingGeneration.IterateStreamStartingOnThisChunk(chunkCoordinate.X, chunkCoordinate.Z, iterationIndex, (LargeWatershedChunk)watershedChunk!);

                return TryCompleteStageResult.Completed;
        }
    }
}
