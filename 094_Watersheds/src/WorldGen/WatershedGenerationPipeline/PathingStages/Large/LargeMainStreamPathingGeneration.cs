/*
 * Advances the main stream of a large-scale drain chunk by one pathing iteration and supplies the
 * scale-specific hooks that the generic MainStreamPathingStage base calls.
 * IterateStreamStartingOnThisChunk first filters out chunks that may not start a stream. On
 * iteration 0 it creates the stream system, and on later iterations it hands the step to the base
 * class's PathMainStream. CurrentPathingIterationIndex in the chunk's pathing data makes repeated
 * calls return early. The watershedGeneration field must be set before calling, because the world
 * map size is read through it.
 */
using System.Diagnostics;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Large;

public class LargeMainStreamPathingGeneration : MainStreamPathingStage<LargeChunkMapCoordinate, LargeWatershedChunk, MainStreamPathingData<LargeChunkMapCoordinate>, StreamSystem<LargeChunkMapCoordinate>, StreamChunkSection<LargeChunkMapCoordinate>>
{
    /// <summary>
    /// Every return statement yields true, so the result never signals a skip or a failure.
    /// </summary>
    public bool IterateStreamStartingOnThisChunk(int x, int z, int targetIterationIndex, LargeWatershedChunk watershedChunk)
    {
        bool isRiverDrain = watershedChunk.Type == ChunkType.RIVER_DRAIN;

        if (!watershedChunk.IsDrain())
            return true;

        LargeChunkMapCoordinate drainCoordinate = new LargeChunkMapCoordinate(x, z);
        // Integer arithmetic: a MAX_STREAM_LENGTH of 10 gives a margin of 15, and 9 gives 13.
        var edgeMargin = WatershedsConfigAccess.MAX_STREAM_LENGTH * 3 / 2;

        var mapSizeX = watershedGeneration!.api.WorldManager.MapSizeX / (64);
        var mapSizeZ = watershedGeneration!.api.WorldManager.MapSizeZ / (64);

        // don't allow streams to originate near the edge of the map
        if (x <= edgeMargin || x >= mapSizeX - edgeMargin
            || z <= edgeMargin || z >= mapSizeZ - edgeMargin)
            return true;

        // River drains must pass two RiversCompatibility checks. The river width, queried with x
        // and z doubled, must reach MIN_RIVER_WIDTH_FOR_STREAM_DRAIN, and the allowed stream
        // length for this large chunk must be at least 2.
        if (isRiverDrain)
        {
            // **RiversMod Compatibility**
            var riverWidth = RiversCompatibility.GetRiverWidthAtChunk(x * 2, z * 2);

            if (riverWidth < WatershedsConfigAccess.MIN_RIVER_WIDTH_FOR_STREAM_DRAIN)
            {
                return true;
            }

            // **RiversMod Compatibility** Check if any part of the river is unsuited for stream generation
            if (RiversCompatibility.MaxStreamLengthForRiverDrainLargeChunk(x, z) < 2)
            {
                return true;
            }
        }

        // Ordinary drains must pass the base class's cached drain-area test. River drains skip
        // that test and instead get pathing data created here if the chunk has none yet.
        if (!isRiverDrain)
        {
            if (!GetOrCacheDrainAreaLargeEnough(drainCoordinate))
                return true;
        }
        else
        {
            if (watershedChunk.LargeMainStreamPathingData == null)
            {
                MainStreamPathingData<LargeChunkMapCoordinate> pathData = CreatePathingData();
                // The property is read back below instead of using pathData, so the instance that
                // ends up stored on the chunk is the one used.
                SetPathingData(watershedChunk, pathData);
            }
        }

        // A stored index at or above the target means the step already ran; for example, an index
        // of 3 with a target of 2 returns at once.
        var data = watershedChunk.LargeMainStreamPathingData!;


        // Already generated in the previous iteration
        if (data.CurrentPathingIterationIndex >= targetIterationIndex)
            return true;

        // Not already generated in a previous iteration
        if (targetIterationIndex == 0)
        {
            // Create and set the stream object
            if (data.CurrentPathingIterationIndex == -1)
            {
                // Iteration 0 builds the stream only while the index is still -1, seeding it with
                // one section for the drain chunk. The flow magnitude falls back to 0 without
                // water-flow data, and the height range falls back to 0 without slope data.
                double lastFlowStageMagnitude = 0;
                if (watershedChunk.WaterFlowData != null)
                    lastFlowStageMagnitude = watershedChunk.WaterFlowData.CurrentLastFlowStage.Magnitude;

                StreamChunkSection<LargeChunkMapCoordinate> chunkSection = new StreamChunkSection<LargeChunkMapCoordinate>
                    (
                        drainCoordinate,
                        watershedChunk.SlopeSampleData?.HeightRange ?? 0,
                        lastFlowStageMagnitude,
                        null
                    );

                data.DrainChunkStream = new StreamSystem<LargeChunkMapCoordinate>(chunkSection);

                // The drain chunk is also the first entry of the potential final main stream path.
                data.PotentialFinalMainStreamPath.Value.TryAdd(drainCoordinate);
            }

            data.CurrentPathingIterationIndex = 0;
            return true;
        }

        var streamSystem = data.DrainChunkStream;
        // Later iterations act only when a stream exists and its drain is this very chunk.
        if (streamSystem == null || streamSystem.DrainCoordinate.X != x || streamSystem.DrainCoordinate.Z != z)
        {
            // Stream does not exist; there is nothing left to do.
            return true;
        }

        // River drains take their limit from RiversCompatibility rather than MAX_STREAM_LENGTH.
        // With a limit of 8, target 9 is skipped and the index stays where it was.
        int maxStreamLength = isRiverDrain ? 0 : WatershedsConfigAccess.MAX_STREAM_LENGTH; 

        // **RiversMod Compatibility**
        // attempt to replace the stream length for a river with a more useful heuristic
        if (isRiverDrain)
        {
            maxStreamLength = RiversCompatibility.MaxStreamLengthForRiverDrainLargeChunk(x, z);
        }

        if (targetIterationIndex > maxStreamLength)
            return true;

        PathMainStream(watershedChunk.LargeMainStreamPathingData, targetIterationIndex);
        // The index is recorded only after PathMainStream returns, so the early-return check
        // counts a step as done only once it has been pathed.
        watershedChunk.LargeMainStreamPathingData.CurrentPathingIterationIndex = targetIterationIndex;

        return true;
    }

    protected override (FindOrGenerateChunkResult, LargeWatershedChunk?) FindOrGenerateChunk(WatershedGeneration gen, GenerationStage stage, LargeChunkMapCoordinate coordinate, Stopwatch sw)
    {
        // Only looks the chunk up in storage and never generates one; a default (missing) chunk is
        // reported as Failure.
        var largeChunk = gen.chunkStorage.GetLarge((coordinate.X, coordinate.Z));
        FindOrGenerateChunkResult findOrGenerateChunkResult = largeChunk == default ? FindOrGenerateChunkResult.Failure : FindOrGenerateChunkResult.Found;
        return (findOrGenerateChunkResult, largeChunk);
    }

    protected override ChunkScale GetChunkScale() => ChunkScale.Large;

    protected override MainStreamPathingData<LargeChunkMapCoordinate>? GetPathingData(LargeWatershedChunk chunk) => chunk.LargeMainStreamPathingData;
    protected override MainStreamPathingData<LargeChunkMapCoordinate> CreatePathingData() => new MainStreamPathingData<LargeChunkMapCoordinate>();
    /// <summary>
    /// Writes the chunk's backing field through SetOnceWithLockHelper.TrySetOnce instead of
    /// assigning it directly.
    /// </summary>
    protected override void SetPathingData(LargeWatershedChunk chunk, MainStreamPathingData<LargeChunkMapCoordinate> data)
        => SetOnceWithLockHelper.TrySetOnce(chunk, ref chunk.largeMainStreamPathingData, data);

    protected override LargeChunkMapCoordinate GetChunkCoordinate(LargeWatershedChunk chunk) => chunk.Coordinate;
    protected override StreamSystem<LargeChunkMapCoordinate>? GetStreamSystem(MainStreamPathingData<LargeChunkMapCoordinate> data) => data.DrainChunkStream;
    protected override LargeChunkMapCoordinate GetTopOfMainStream(StreamSystem<LargeChunkMapCoordinate> streamSystem) => streamSystem.TopOfMainStreamCoordinate;
    protected override LargeChunkMapCoordinate GetDrainCoordinate(StreamSystem<LargeChunkMapCoordinate> streamSystem) => streamSystem.DrainCoordinate;
    protected override bool MainStreamContains(StreamSystem<LargeChunkMapCoordinate> streamSystem, LargeChunkMapCoordinate coordinate) => streamSystem.MainStreamChunkCoordinatesContainer.Contains(coordinate);
    protected override StreamChunkSection<LargeChunkMapCoordinate> CreateStreamSection(LargeChunkMapCoordinate coordinate, float heightRange, double flow) => new StreamChunkSection<LargeChunkMapCoordinate>(coordinate, heightRange, flow, null);
    protected override bool AddMainStreamChunkCoordinate(StreamSystem<LargeChunkMapCoordinate> streamSystem, StreamChunkSection<LargeChunkMapCoordinate> section) => streamSystem.AddMainStreamChunkCoord(section);

    protected override bool TryAddStream(MainStreamPathingData<LargeChunkMapCoordinate> data, int iteration, LargeChunkMapCoordinate drainCoordinate) => data.TryAddStream(iteration, drainCoordinate);
    protected override bool TryAddToFinalPath(MainStreamPathingData<LargeChunkMapCoordinate> data, LargeChunkMapCoordinate drainCoordinate) => data.PotentialFinalMainStreamPath!.Value.TryAdd(drainCoordinate);


    protected override GenerationStage GetWaterFlowStage() => GenerationStage.LargeWaterFlow;
    protected override GenerationStage GetSlopeSampleStage() => GenerationStage.LargeSlopeSample;

    /// <summary>
    /// These prefixes differ from the small-scale ones, so the two scales' keys stay apart.
    /// </summary>
    public override string GetStreamPathingKeyPrefix() => "LargeStreamPathing_";
    protected override string GetStreamPathingDataInitKeyPrefix() => "LargeStreamPathingDataInit";

    protected override void SetIsDrainAreaLargeEnough(MainStreamPathingData<LargeChunkMapCoordinate> data, bool value) => data.IsDrainAreaLargeEnoughForStream = value;
}
