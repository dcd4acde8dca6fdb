/*
 * Runs the small-chunk version of the tributary pass. Every stream drain coordinate listed as
 * influencing the chunk has its tributaries traced by the shared tribGen. A SmallStreamMap is then
 * built from the stream's main-stream coordinates and current tributary list, cached in memory
 * and, if a stream map database is set, stored by a background task. The tributary step must
 * precede the map, which captures TributaryStreams as it is at construction.
 */
using System;
using System.Threading.Tasks;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.TributaryStages.Small;

/// <summary>
/// Entry point for small tributary stream generation.
/// See <see cref="SmallTributaryStreamGeneration"/> for details.
/// </summary>
public class SmallTributaryStreamStage : WatershedGenStage<SmallChunkMapCoordinate, SmallWatershedChunk>
{
    /// <summary>
    /// Kept for the stage's lifetime, so its state carries across every chunk this instance
    /// processes.
    /// </summary>
    private readonly SmallTributaryStreamGeneration tribGen = new();

    public override TryCompleteStageResult TryCompleteStage(SmallChunkMapCoordinate chunkCoordinate, WatershedGeneration watershedGeneration)
    {
        FindOrGenerateChunkResult result = LoadChunk(chunkCoordinate, watershedGeneration, out WatershedChunk? chunk);

        // Only Failure and OutOfBounds leave here; any other result continues with the loaded
        // chunk.
        switch (result)
        {
            case FindOrGenerateChunkResult.Failure:
                throw new Exception("Failed to retrieve chunk");

            case FindOrGenerateChunkResult.OutOfBounds:
                return TryCompleteStageResult.OutOfBounds;
        }


        // These drain coordinates serve as keys for the drain chunk lookup and for the stream map
        // cache.
        var streams = chunk.StreamsInfluencingThisChunk.Value;
        foreach (var stream in streams)
        {
            // Skips streams tribGen reports as done, so a drain shared by several chunks is not
            // traced again.
            if (tribGen.HaveStreamsTributariesBeenProcessed(stream))
                continue;

            var drainChunk = watershedGeneration.chunkStorage.GetSmall((stream.X, stream.Z));
            // Without a stored drain chunk, the stream gets neither tributaries nor a map.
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
    /// Eagerly generates a <see cref="SmallStreamMap"/> for a drain chunk and stores it in the
    /// cache and the on-disk database so it is warm when generation reaches an approach boundary.
    /// Does nothing if the map is already cached.
    /// </summary>
    private static bool PreGenerateStreamMap(
        SmallWatershedChunk drainChunk,
        SmallChunkMapCoordinate streamDrainCoordinate,
        WatershedGeneration watershedGeneration)
    {
        var streamSystem = drainChunk.MainStreamPathingData?.DrainChunkStream;
        // Returns false, building nothing, when the drain chunk has no stream or its validation
        // status is not Valid.
        if (streamSystem is null || streamSystem.Validation.Status != StreamSystem<SmallChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid)
            return false;

        // Already cached — nothing to do.
        var existing = watershedGeneration.chunkStorage.TryGetCachedStreamMap((streamDrainCoordinate.X, streamDrainCoordinate.Z));
        if (existing is not null)
            return false;

        int blocksPerPixel = WatershedsConfigAccess.SMALL_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL;
        MainStreamMap<SmallChunkMapCoordinate> mainStreamMap = new(
            streamSystem.DrainCoordinate,
            streamSystem.MainStreamChunkCoordinatesContainer.ToConcurrentHashSet(),
            profilingData: null,
            blocksPerPixel);

        SmallStreamMap streamMap = new(
            streamSystem.DrainCoordinate,
            mainStreamMap,
            streamSystem.TributaryStreams,
            streamSystem.MainStreamChunkCoordinatesContainer?.Count,
            streamSystem.TributaryStreams?.Count);

        // Caching precedes the disk write, so the map is available from memory while serialization
        // is still in progress.
        watershedGeneration.chunkStorage.SetCachedStreamMap((streamDrainCoordinate.X, streamDrainCoordinate.Z), streamMap);

        // Persist to disk asynchronously if a DB is configured.
        var db = watershedGeneration.chunkStorage.StreamMapDatabase;
        if (db is not null)
        {
            (int X, int Z) coord = (streamDrainCoordinate.X, streamDrainCoordinate.Z);
            // The discarded task lets the stage return without waiting for serialization or the
            // database write.
            _ = Task.Run(() =>
            {
                try
                {
                    var bytes = StreamMapDiskConverter.SerializeSmall(streamMap);
                    db.StoreSmall(coord, bytes);
                }
                catch (Exception ex)
                {
                    // Errors from logging are swallowed as well, so nothing escapes the background
                    // task; the cached copy is unaffected.
                    try
                    {
                        WatershedsMod.Instance?.api?.Logger?.Warning("[Watersheds] (pregen) Failed to write the small stream map at ({0}, {1}) to the stream map db. It'l be regenerated instead of read from the DB if its needed when not in memory.{2}", coord.X, coord.Z, ex.Message);
                    }
                    catch { }
                }
            });
        }

        // True only when a new map was built and cached here.
        return true;
    }
}
