/*
 * Static factories that build the per-chunk stage records for slope sampling, drain pressure and
 * water flow. The record types keep their parameterless constructors internal and mark most
 * members required, so building them here with object initializers sets every required value at
 * creation. After that, the init-only members stay fixed.
 */
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.WatershedGenerationPipeline.DrainPressureStages;
using static Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages.WaterFlowCommon;

namespace Watersheds.WorldGen.WatershedGenerationPipeline;

public static class ImmutableUnitCreator
{
    // Returns slope sample data
    public static SlopeSampleData CreateSlopeSampleData(
        MapCoordinate lowestSampledPoint,
        FlowStage slopeSampleFlowStage,
        bool isTerrainTooRough,
        int heightRange,
        int[] sampleHeights,
        MapCoordinate[] sampleWorldCoordinates)
    {
        // The two arrays are stored by reference, not copied, so a caller that later changes them
        // also changes this record.
        return new SlopeSampleData
        {
            LowestSampledPointOnChunk = lowestSampledPoint,
            SlopeSampleFlowStage = slopeSampleFlowStage,
            IsTerrainTooRoughForStreams = isTerrainTooRough,
            HeightRange = heightRange,
            SampleHeights = sampleHeights,
            SampleWorldCoordinates = sampleWorldCoordinates
        };
    }

    // Returns drain pressure data
    public static DrainPressureData CreateDrainPressureData(
        FlowStage drainPressureFlowStage,
        ClosestDrainChunk? closestDrainChunk,
        int chunkDistanceSearched)
    {
        return new DrainPressureData
        {
            DrainchunkPressureFlowStage = drainPressureFlowStage,
            ClosestDrainChunk = closestDrainChunk,
            ChunkDistanceSearchedForNearbyDrain = chunkDistanceSearched
        };
    }

    // Returns empty water flow data
    public static WaterFlowData CreateWaterFlowData()
    {
        // Starts with no flow stages; the flag only selects the public constructor, which sets
        // Version to 5.
        return new WaterFlowData(initialize: true);
    }
}
