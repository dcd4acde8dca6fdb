/*
 * Takes every stream drain coordinate recorded as influencing one large chunk and has the shared
 * tribGen trace that stream's tributaries from its drain chunk. It then builds a LargeStreamMap
 * from the main-stream coordinates and tributary list, caches it in memory and, when a stream map
 * database exists, writes it from a background task. Tracing comes first because the map takes the
 * stream's TributaryStreams list as it stands at that moment.
 */
using System;
using System.Threading.Tasks;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Large;

/// <summary>
/// Entry point for large tributary stream generation.
/// See <see cref="LargeTributaryStreamGeneration"/> for details.
/// </summary>
public class LargeTributaryStreamStage : WatershedGenStage<LargeChunkMapCoordinate, LargeWatershedChunk>
{
    /// <summary>
    /// Shared by every chunk this stage instance handles.
    /// </summary>
    private readonly LargeTributaryStreamGeneration tribGen = new();

    public override TryCompleteStageResult TryCompleteStage(LargeChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
    {
        FindOrGenerateChunkResult result = LoadChunk(chunkCoordinate, watershedGeneration, out WatershedChunk? chunk);

        // Failure throws and OutOfBounds ends the stage early; every other result falls through
        // with the chunk treated as loaded.
        switch (result)
        {
            case FindOrGenerateChunkResult.Failure:
                throw new Exception("Failed to retrieve chunk");

            case FindOrGenerateChunkResult.OutOfBounds:
                return TryCompleteStageResult.OutOfBounds;
        }
        
        var largeChunk = (LargeWatershedChunk)chunk;

        // Each entry is a drain coordinate, the key for both the drain chunk lookup and the stream
        // map cache below.
        var streams = largeChunk.LargeStreamsInfluencingThisChunk.Value;
        foreach (var stream in streams)
        {
            // Streams that tribGen reports as already processed are skipped, so a drain reached
            // from many chunks is not retraced.
            if (tribGen.HaveStreamsTributariesBeenProcessed(stream))
                continue;

            var drainChunk = watershedGeneration.chunkStorage.GetLarge((stream.X, stream.Z));
            // A drain chunk missing from storage skips the stream, leaving it with no tributaries
            // and no map.
            if (drainChunk is null)
                continue;

            tribGen.ProcessTributariesForStreamAtDrainChunk(drainChunk, watershedGeneration);

            // Eagerly generate and cache the stream map so it is warm when processing
            // starts at approach boundary chunks.
            bool cached = PreGenerateStreamMap(drainChunk, stream, watershedGeneration);


        }

        return TryCompleteStageResult.Completed;
    }

    /// <summary>
    /// Eagerly generates a <see cref="LargeStreamMap"/> for a drain chunk and stores it in the
    /// cache and the on-disk database so it is warm when generation reaches an approach boundary.
    /// Does nothing if the map is already cached.
    /// </summary>
    private static bool PreGenerateStreamMap(
        LargeWatershedChunk drainChunk,
        LargeChunkMapCoordinate streamDrainCoordinate,
        WatershedGeneration watershedGeneration)
    {
        var streamSystem = drainChunk.LargeMainStreamPathingData?.DrainChunkStream;
        // No map is built unless the drain chunk carries a stream whose validation status is
        // Valid.
        if (streamSystem is null || streamSystem.Validation.Status != StreamSystem<LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
            return false;

        // Already cached — nothing to do.
        var existing = watershedGeneration.chunkStorage.TryGetCachedLargeStreamMap((streamDrainCoordinate.X, streamDrainCoordinate.Z));
        if (existing is not null)
            return false;

        int blocksPerPixel = WatershedsConfigAccess.LARGE_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL;
        MainStreamMap<LargeChunkMapCoordinate> mainStreamMap = new(
            streamSystem.DrainCoordinate,
            streamSystem.MainStreamChunkCoordinatesContainer.ToConcurrentHashSet(),
            profilingData: null,
            blocksPerPixel);

        LargeStreamMap streamMap = new(
            streamSystem.DrainCoordinate,
            mainStreamMap,
            streamSystem.TributaryStreams,
            streamSystem.MainStreamChunkCoordinatesContainer?.Count,
            streamSystem.TributaryStreams?.Count);

        // The map is cached before any disk write starts, so later lookups find it in memory even
        // while the write is running.
        watershedGeneration.chunkStorage.SetCachedLargeStreamMap((streamDrainCoordinate.X, streamDrainCoordinate.Z), streamMap);

        // Persist to disk asynchronously if a DB is configured.
        var db = watershedGeneration.chunkStorage.StreamMapDatabase;
        if (db is not null)
        {
            (int X, int Z) coord = (streamDrainCoordinate.X, streamDrainCoordinate.Z);
            // The task is discarded rather than awaited, so the stage finishes without waiting on
            // serialization or the database.
            _ = Task.Run(() =>
            {
                try
                {
                    var bytes = StreamMapDiskConverter.SerializeLarge(streamMap);
                    db.StoreLarge(coord, bytes);
                }
                catch (Exception ex)
                {
                    // A failing logger is swallowed too, keeping the background task from
                    // faulting; the map stays cached in memory either way.
                    try
                    {
                        WatershedsMod.Instance?.api?.Logger?.Warning("[Watersheds] (Pregen) Failed to write the large stream map at ({0}, {1}) to the stream map db. It'l be regenerated instead of read from the DB if its needed when not in memory.{2}", coord.X, coord.Z, ex.Message);
                    }
                    catch { }
                }
            });
        }

        return true;
    }
}
