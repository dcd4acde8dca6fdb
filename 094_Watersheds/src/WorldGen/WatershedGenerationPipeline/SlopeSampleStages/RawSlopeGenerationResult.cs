using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.SlopeSampleStages
{
    /// <summary>
    /// Represents the slope and irregularity result of a chunk ID.
    /// </summary>
    /// <param name="ChunkSlope">The planar chunk slope which represents the chunk's average height differential</param>
    public readonly record struct RawSlopeGenerationResult(Slope ChunkSlope, int HeightRange, float RoughnessRMSE, bool IsTerrainRough, MapCoordinate LowestSampledPoint, int[] SampleHeights, MapCoordinate[] SampleWorldCoordinates);
}
