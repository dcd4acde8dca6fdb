/*
 * Base class for one watershed generation step that runs per chunk coordinate. Subclasses
 * implement TryCompleteStage, and LoadChunk fetches the already stored chunk by the coordinate's
 * scale.
 */
using System;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

public abstract class WatershedGenStage<TCoordinate, TChunk>
    where TCoordinate : struct, IChunkCoordinate
    where TChunk : WatershedChunk
{
    public abstract TryCompleteStageResult TryCompleteStage(TCoordinate chunkCoordinate, 
        WatershedGeneration watershedGeneration);
    
    protected FindOrGenerateChunkResult LoadChunk(TCoordinate chunkCoordinate, 
        WatershedGeneration watershedGeneration, out WatershedChunk? watershedChunk)
    {
        var x = chunkCoordinate.X;
        var z = chunkCoordinate.Z;
        var scale = chunkCoordinate.Scale;
        // Storage is only looked up here and nothing is generated, so any missing chunk is
        // reported as OutOfBounds, with a null out value.
        switch (scale)
        {
            case ChunkScale.Small:
                var smallWavChunk = watershedGeneration.chunkStorage.GetSmall((x, z));
                watershedChunk = smallWavChunk;
                return smallWavChunk == null ? FindOrGenerateChunkResult.OutOfBounds : FindOrGenerateChunkResult.Found;
            
            case ChunkScale.Large:
                var largeWavChunk = watershedGeneration.chunkStorage.GetLarge((x, z));
                watershedChunk = largeWavChunk;
                return largeWavChunk == null ? FindOrGenerateChunkResult.OutOfBounds : FindOrGenerateChunkResult.Found;
            default:
                // Any scale other than Small or Large throws instead of returning a result, so a
                // new scale needs its own case here.
                throw new NotImplementedException($"Unimplemented chunk scale: {scale}");
        }
    }
}
