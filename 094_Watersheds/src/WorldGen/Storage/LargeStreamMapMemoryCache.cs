using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Vintagestory.API.Common;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.Storage;

/// <summary>
/// Cache for <see cref="LargeStreamMap"/> objects at large 512-block chunk coordinates.
/// Persists to the large slice of the same <see cref="StreamMapDatabase"/> that holds
/// the block-scale stream maps, sharing the connection, schema, indexes, and pruning
/// pass with the block cache.
/// </summary>
public class LargeStreamMapMemoryCache(IOptions<MemoryCacheOptions> optionsAccessor, WatershedChunkStorage chunkStorage) : MemoryCache(optionsAccessor)
{
    /// <summary>
    /// Concurrent dictionary tracking chunks currently undergoing large stream map generation to prevent duplicate work.
    /// </summary>
    private readonly ConcurrentDictionary<(int x, int z), StreamMapGenerationInfo> pendingGenerations = new();

    /// <summary>
    /// Retrieves a large stream map from memory cache, disk database, or generates a new one on demand.
    /// </summary>
    /// <param name="chunkCoordinate">Large Chunk (512 block) containing the stream map.</param>
    /// <returns>The block stream map <see cref="LargeStreamMap"/></returns>
    public Task<LargeStreamMap?> GetFromCacheOrChunkStorageAsync((int x, int z) chunkCoordinate, CancellationToken cancellationToken = default)
    {
        // This fast path needs no allocation. A miss falls through to shared generation.
        if (this.TryGetValue(chunkCoordinate, out LargeStreamMap? stream))
        {
            return Task.FromResult<LargeStreamMap?>(stream);
        }

        // All callers for the same coordinate share one info object, and therefore one task.
        StreamMapGenerationInfo genInfo = pendingGenerations.GetOrAdd(chunkCoordinate, static (_) => new StreamMapGenerationInfo());

        // Only the first caller to claim the entry generates. The others await the same task.
        if (genInfo.TryClaimGeneration())
        {
            // This runs on the calling thread and blocks it. Other callers for this coordinate get
            // the pending task.
            GenerateStreamMap(chunkCoordinate, genInfo);
        }

        return genInfo.CompletionSource.Task;
    }

    private void GenerateStreamMap((int x, int z) chunkCoordinate, StreamMapGenerationInfo genInfo)
    {
        try
        {
            LargeStreamMap? streamMap = TryLoadFromDisk(chunkCoordinate);
            if (streamMap != null)
            {
                // The result is published before it is cached, so waiters are not held back by
                // cache insertion.
                genInfo.CompletionSource.TrySetResult(streamMap);
                CacheStreamMap(chunkCoordinate, streamMap);
                return;
            }

            LargeWatershedChunk? watershedData = chunkStorage.GetLarge(chunkCoordinate);
            if (watershedData == null)
            {
                genInfo.CompletionSource.TrySetResult(null);
                return;
            }

            var streamSystem = watershedData.LargeMainStreamPathingData?.DrainChunkStream;
            if (streamSystem == null)
            {
                genInfo.CompletionSource.TrySetResult(null);
                return;
            }

            // Only build a map for chunks whose drain stream actually validated as a
            // confirmed ocean drain path. Unvalidated candidates carry real geometry but
            // fail the downstream gate at queue time, so paying the cost of building the
            // map (and PCA/DPCA for them) in the cache loop is wasted work.
            if (streamSystem.Validation.Status != Watersheds.WorldGen.StreamSystems.StreamSystem<Watersheds.WorldGen.Coordinates.LargeChunkMapCoordinate>.ValidToGenerate.OverrideType.Valid
                || (streamSystem.MainStreamChunkCoordinatesContainer?.Count ?? 0) < 2)
            {
                // A null result means no influence. Null is not cached, so a later request
                // rebuilds it.
                genInfo.CompletionSource.TrySetResult(null);
                return;
            }

            // Reuse the large-map resolution for the grid so each pixel spans the same
            // world area as an underlying-chunk cell.
            int resolution = WatershedsConfigAccess.LARGE_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL;

            MainStreamMap<LargeChunkMapCoordinate> mainStreamMap = new(
                streamSystem.DrainCoordinate,
                streamSystem.MainStreamChunkCoordinatesContainer.ToConcurrentHashSet(),
                null,
                resolution,
                false
            );

            LargeStreamMap result = LargeStreamMap.FromStreamSystem(streamSystem, mainStreamMap, streamSystem.TributaryStreams);

            // The map is persisted before it is published. A failure while persisting is only
            // logged, so the result is still returned.
            TryPersistToDisk(chunkCoordinate, result);

            genInfo.CompletionSource.TrySetResult(result);
            CacheStreamMap(chunkCoordinate, result);
        }
        catch (Exception e)
        {
            try
            {
                WatershedsMod.Instance?.api?.Logger?.Warning(
                    "[Watersheds] Failed to build large-scale stream map for chunk ({0}, {1}); falling back to no influence. {2}",
                    chunkCoordinate.x, chunkCoordinate.z, e);
            }
            catch
            {
                // Logging unavailable (mod not loaded / API shutdown); swallowing keeps
                // the fallback path clean.
            }

            // Any failure completes the task with null, so awaiting callers never see an
            // exception.
            genInfo.CompletionSource.TrySetResult(null);
        }
        finally
        {
            // The pending entry is removed once the outcome is settled, so the next miss starts a
            // fresh generation. This can race with the cached entry not yet being visible.
            pendingGenerations.TryRemove(chunkCoordinate, out _);
        }
    }

    /// <summary>
    /// Completely clears the in-memory cache and drops all pending background generations.
    /// </summary>
    public void ClearCache()
    {
        // In-flight generations continue and may re-cache their results after the clear.
        pendingGenerations.Clear();
        // Compacting at 1.0 removes every entry, which triggers disposal through the eviction
        // callback.
        Compact(1.0);
    }

    private LargeStreamMap? TryLoadFromDisk((int x, int z) chunkCoordinate)
    {
        StreamMapDatabase? database = chunkStorage.StreamMapDatabase;
        if (database == null)
        {
            return null;
        }

        try
        {
            byte[]? bytes = database.RetrieveLarge(chunkCoordinate);

            if (bytes == null)
            {
                return null;
            }

            // Corrupt bytes throw here and are handled like a miss, which leads to regeneration.
            return StreamMapDiskConverter.DeserializeLarge(bytes);
        }
        catch (Exception e)
        {
            try
            {
                WatershedsMod.Instance?.api?.Logger?.Warning(
                    "[Watersheds] Failed to get the large stream map at ({0}, {1}) from the stream map db. Regenerating it instead. {2}",
                    chunkCoordinate.x, chunkCoordinate.z, e.Message);
            }
            catch
            {
                // Logging unavailable (mod not loaded / API shutdown); swallowing keeps
                // the regeneration fallback path clean.
            }

            return null;
        }
    }

    private void TryPersistToDisk((int x, int z) chunkCoordinate, LargeStreamMap streamMap)
    {
        StreamMapDatabase? database = chunkStorage.StreamMapDatabase;
        if (database == null)
        {
            return;
        }
        if (streamMap == null)
        {
            return;
        }

        try
        {
            byte[] bytes = StreamMapDiskConverter.SerializeLarge(streamMap);
            database.StoreLarge(chunkCoordinate, bytes);
        }
        catch (Exception e)
        {
            try
            {
                WatershedsMod.Instance?.api?.Logger?.Warning(
                    "[Watersheds] Failed to write the large stream map at ({0}, {1}) to the stream map db. It'l be regenerated instead of read from the DB if its needed when not in memory.{2}",
                    chunkCoordinate.x, chunkCoordinate.z, e.Message);
            }
            catch { }
        }
    }

    private void CacheStreamMap((int x, int z) chunkCoordinate, LargeStreamMap streamMap)
    {
        try
        {
            MemoryCacheEntryOptions options = new()
            {
                Size = 1L // Each baked stream map holds its generation snapshot, resampled point tables, and per-vertex sidecar arrays — well past 10 KB per cached chunk.
            };

            // Evicted maps that implement IDisposable are disposed, so callers must not use a map
            // after it leaves the cache.
            options.RegisterPostEvictionCallback((key, value, reason, state) =>
            {
                if (value is IDisposable disposableValue)
                {
                    disposableValue.Dispose();
                }
            });

            this.Set(chunkCoordinate, streamMap, options);
        }
        catch (Exception)
        {
            // Swallowed so a single cache eviction failure (e.g. a transient
            // cancellation during cache trim) does not crash the chunk
            // generation thread that triggered the eviction.
        }
    }

    /// <summary>
    /// Tracks generation state for a large stream map chunk, ensuring only one background
    /// worker processes a given chunk and exposing its result via a TaskCompletionSource.
    /// </summary>
    private class StreamMapGenerationInfo
    {
        public TaskCompletionSource<LargeStreamMap?> CompletionSource { get; }
        private int generationStarted;

        public StreamMapGenerationInfo()
        {
            // Continuations run asynchronously, so awaiters do not run inline on the thread that
            // generates the map.
            CompletionSource = new TaskCompletionSource<LargeStreamMap?>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public bool TryClaimGeneration()
        {
            // Only the caller that moves the flag from 0 to 1 wins. Every later call returns
            // false.
            return Interlocked.CompareExchange(ref generationStarted, 1, 0) == 0;
        }
    }
}
