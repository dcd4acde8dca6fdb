/*
 * Advances the main stream of a small-scale drain chunk by one pathing iteration and supplies the
 * scale-specific hooks that the generic MainStreamPathingStage base calls.
 * IterateStreamStartingOnThisChunk filters out chunks that may not start a stream, with stricter
 * terrain checks than the large scale. On iteration 0 it creates the stream system, and on later
 * iterations it hands the step to the base class's PathMainStream. CurrentPathingIterationIndex
 * makes repeated calls return early. The watershedGeneration field must be set before calling.
 */
using System.Diagnostics;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Watersheds.Config;
using Watersheds.Patches;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.PathingStages.Small;

public class SmallMainStreamPathingGeneration : MainStreamPathingStage<SmallChunkMapCoordinate, SmallWatershedChunk, MainStreamPathingData<SmallChunkMapCoordinate>, StreamSystem<SmallChunkMapCoordinate>, StreamChunkSection<SmallChunkMapCoordinate>>
{
    /// <summary>
    /// Every return statement yields true, so the result never signals a skip or a failure.
    /// </summary>
    public bool IterateStreamStartingOnThisChunk(int x, int z, int targetIterationIndex, SmallWatershedChunk watershedChunk)
    {
        bool isRiverDrain = watershedChunk.Type == ChunkType.RIVER_DRAIN;

        if (!watershedChunk.Type.IsDrainType())
            return true;

        SmallChunkMapCoordinate drainCoordinate = new SmallChunkMapCoordinate(x, z);

        // A MAX_STREAM_LENGTH of 10 gives a margin of 30, checked against the map size divided by
        // 32.
        var edgeMargin = WatershedsConfigAccess.MAX_STREAM_LENGTH * 3;

        var mapSizeX = watershedGeneration!.api.WorldManager.MapSizeX / (32);
        var mapSizeZ = watershedGeneration!.api.WorldManager.MapSizeZ / (32);

        // don't allow streams to originate near the edge of the map
        if (x <= edgeMargin || x >= mapSizeX - edgeMargin
            || z <= edgeMargin || z >= mapSizeZ - edgeMargin)
            return true;
        
        // River drains must pass two RiversCompatibility checks. The river width at this chunk,
        // queried with the coordinates unchanged, must reach MIN_RIVER_WIDTH_FOR_STREAM_DRAIN, and
        // MaxStreamLengthForRiverDrainChunk must be at least 2.
        if (isRiverDrain)
        {
            // **RiversMod Compatibility**
            var riverWidth = RiversCompatibility.GetRiverWidthAtChunk(x, z);

            if (riverWidth < WatershedsConfigAccess.MIN_RIVER_WIDTH_FOR_STREAM_DRAIN)
            {
                return true;
            }

            // **RiversMod Compatibility** Check if any part of the river is unsuited for stream generation
            if (RiversCompatibility.MaxStreamLengthForRiverDrainChunk(x, z) < 2)
            {
                return true;
            }
        }

        // Ordinary drains must pass three tests: the base class's cached drain-area test, the
        // rough-terrain flag, and the height limit below. River drains skip all three and get
        // pathing data created here if none exists.
        if (!isRiverDrain)
        {
            if (!GetOrCacheDrainAreaLargeEnough(drainCoordinate))
                return true;
            if (watershedChunk.SlopeSampleData!.IsTerrainTooRoughForStreams) return true;


            // The slope sample's height must be at most SeaLevel - 3; with a sea level of 110, a
            // height of 107 passes and 108 is rejected.
            int topCornerOfOrigin = watershedChunk.SlopeSampleData.SlopeSampleFlowStage.Slope.Height;
            if (topCornerOfOrigin > WatershedsMod.SeaLevel - 3)
                return true;
        }
        else
        {
            if (watershedChunk.MainStreamPathingData == null)
            {
                MainStreamPathingData<SmallChunkMapCoordinate> pathData = CreatePathingData();
                // The property is read back below instead of using pathData, so the instance that
                // ends up stored on the chunk is the one used.
                SetPathingData(watershedChunk, pathData);
            }
        }

        // A stored index at or above the target means the step already ran; for example, an index
        // of 3 with a target of 2 returns at once.
        var data = watershedChunk.MainStreamPathingData!;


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
                // one section for the drain chunk. Only LAND chunks read their water-flow
                // magnitude, and every other type keeps 0.
                double lastFlowStageMagnitude = 0;
                if (watershedChunk.Type == ChunkType.LAND)
                    lastFlowStageMagnitude = watershedChunk.WaterFlowData!.CurrentLastFlowStage.Magnitude;
                
                StreamChunkSection<SmallChunkMapCoordinate> chunkSection = new StreamChunkSection<SmallChunkMapCoordinate>
                    (
                        drainCoordinate,
                        watershedChunk.SlopeSampleData!.HeightRange,
                        lastFlowStageMagnitude,
                        null
                    );

                data.DrainChunkStream = new StreamSystem<SmallChunkMapCoordinate>(chunkSection);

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
            maxStreamLength = RiversCompatibility.MaxStreamLengthForRiverDrainChunk(x, z);
        }

        if (targetIterationIndex > maxStreamLength)
            return true;

        PathMainStream(watershedChunk.MainStreamPathingData, targetIterationIndex);
        // The index is recorded only after PathMainStream returns, so the early-return check
        // counts a step as done only once it has been pathed.
        watershedChunk.MainStreamPathingData.CurrentPathingIterationIndex = targetIterationIndex;

        return true;
    }

    protected override (FindOrGenerateChunkResult, SmallWatershedChunk?) FindOrGenerateChunk(WatershedGeneration gen, GenerationStage stage, SmallChunkMapCoordinate coordinate, Stopwatch sw)
    {
        // Only looks the chunk up in storage and never generates one; a default (missing) chunk is
        // reported as Failure.
        var smallChunk = gen.chunkStorage.GetSmall((coordinate.X, coordinate.Z));
        FindOrGenerateChunkResult findOrGenerateChunkResult = smallChunk == default ? FindOrGenerateChunkResult.Failure : FindOrGenerateChunkResult.Found;
        return (findOrGenerateChunkResult, smallChunk);
    }

    protected override ChunkScale GetChunkScale() => ChunkScale.Small;

    protected override MainStreamPathingData<SmallChunkMapCoordinate>? GetPathingData(SmallWatershedChunk chunk) => chunk.MainStreamPathingData;
    protected override MainStreamPathingData<SmallChunkMapCoordinate> CreatePathingData() => new MainStreamPathingData<SmallChunkMapCoordinate>();
    /// <summary>
    /// Writes the chunk's backing field through SetOnceWithLockHelper.TrySetOnce instead of
    /// assigning it directly.
    /// </summary>
    protected override void SetPathingData(SmallWatershedChunk chunk, MainStreamPathingData<SmallChunkMapCoordinate> data)
        => SetOnceWithLockHelper.TrySetOnce(chunk, ref chunk.mainStreamPathingData, data);

    protected override SmallChunkMapCoordinate GetChunkCoordinate(SmallWatershedChunk chunk) => chunk.Coordinate;
    protected override StreamSystem<SmallChunkMapCoordinate>? GetStreamSystem(MainStreamPathingData<SmallChunkMapCoordinate> data) => data.DrainChunkStream;
    protected override SmallChunkMapCoordinate GetTopOfMainStream(StreamSystem<SmallChunkMapCoordinate> streamSystem) => streamSystem.TopOfMainStreamCoordinate;
    protected override SmallChunkMapCoordinate GetDrainCoordinate(StreamSystem<SmallChunkMapCoordinate> streamSystem) => streamSystem.DrainCoordinate;
    protected override bool MainStreamContains(StreamSystem<SmallChunkMapCoordinate> streamSystem, SmallChunkMapCoordinate coordinate) => streamSystem.MainStreamChunkCoordinatesContainer.Contains(coordinate);
    protected override StreamChunkSection<SmallChunkMapCoordinate> CreateStreamSection(SmallChunkMapCoordinate coordinate, float heightRange, double flow) => new StreamChunkSection<SmallChunkMapCoordinate>(coordinate, heightRange, flow, null);
    protected override bool AddMainStreamChunkCoordinate(StreamSystem<SmallChunkMapCoordinate> streamSystem, StreamChunkSection<SmallChunkMapCoordinate> section) => streamSystem.AddMainStreamChunkCoord(section);

    protected override bool TryAddStream(MainStreamPathingData<SmallChunkMapCoordinate> data, int iteration, SmallChunkMapCoordinate drainCoordinate) => data.TryAddStream(iteration, drainCoordinate);
    protected override bool TryAddToFinalPath(MainStreamPathingData<SmallChunkMapCoordinate> data, SmallChunkMapCoordinate drainCoordinate) => data.PotentialFinalMainStreamPath!.Value.TryAdd(drainCoordinate);


    protected override GenerationStage GetWaterFlowStage() => GenerationStage.SmallWaterFlow;
    protected override GenerationStage GetSlopeSampleStage() => GenerationStage.SmallSlopeSample;

    /// <summary>
    /// These prefixes differ from the large-scale ones, so the two scales' keys stay apart.
    /// </summary>
    public override string GetStreamPathingKeyPrefix() => "StreamPathing_";
    protected override string GetStreamPathingDataInitKeyPrefix() => "StreamPathingDataInit";

    protected override void SetIsDrainAreaLargeEnough(MainStreamPathingData<SmallChunkMapCoordinate> data, bool value) => data.IsDrainAreaLargeEnoughForStream = value;
}
