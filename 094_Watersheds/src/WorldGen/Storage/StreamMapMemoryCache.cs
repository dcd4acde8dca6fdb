/*
 * Keeps small stream maps in memory keyed by chunk coordinate, filling a miss from the stream map
 * database or by generating the map from watershed chunk data. Requests for the same chunk that
 * overlap share one pending entry: the caller that claims it does the work on its own thread, and
 * the others receive the same task. A newly generated map is written to disk on a best-effort
 * basis, then resolved and cached. Every failure path resolves the task to null instead of
 * faulting it, and null results are never cached.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.WatershedChunks;
using static Watersheds.WorldGen.StreamSystems.StreamSystem<Watersheds.WorldGen.Coordinates.SmallChunkMapCoordinate>;

namespace Watersheds.WorldGen.Storage;

public class StreamMapMemoryCache : MemoryCache
{
    /// <summary>
    /// Holds one entry for each chunk being loaded. The entry is removed in the finally block after
    /// the task is settled and the map is cached, so a later miss starts a new load.
    /// </summary>
    private readonly ConcurrentDictionary<(int, int), StreamMapGenerationInfo> pendingGenerations;
    private WatershedChunkStorage chunkStorage;

    private class StreamMapGenerationInfo
    {
        /// <summary>
        /// Starts at 0 and becomes 1 when claimed; CompareExchange lets exactly one caller win even
        /// if several callers received the same info.
        /// </summary>
        private int generationStarted;
        public TaskCompletionSource<SmallStreamMap> CompletionSource { get; }
        public ConcurrentQueue<Action<SmallStreamMap>> CompletionCallbacks { get; }

        public StreamMapGenerationInfo()
        {
            // Continuations of awaiters are queued rather than run inline inside TrySetResult, so
            // the generating thread goes on to cache the map and remove the pending entry without
            // waiting on them.
            CompletionSource = new TaskCompletionSource<SmallStreamMap>(TaskCreationOptions.RunContinuationsAsynchronously);
            CompletionCallbacks = new ConcurrentQueue<Action<SmallStreamMap>>();
        }

        public bool TryClaimGeneration()
        {
            return Interlocked.CompareExchange(ref generationStarted, value: 1, comparand: 0) == 0;
        }
    }

    public StreamMapMemoryCache(IOptions<MemoryCacheOptions> optionsAccessor, WatershedChunkStorage chunkStorage) : base(optionsAccessor)
    {
        this.chunkStorage = chunkStorage;
        this.pendingGenerations = new ConcurrentDictionary<(int, int), StreamMapGenerationInfo>();
    }

    /// <summary>
    /// On a hit, the result is an already completed task. On a miss, the caller that claims the
    /// entry runs GenerateStreamMap synchronously before returning, so its task is already
    /// complete; callers that lose the claim get a task that completes when the winner finishes.
    /// </summary>
    public Task<SmallStreamMap> GetFromCacheOrChunkStorageAsync((int chunkX, int chunkZ) chunkCoordinate, CancellationToken cancellationToken = default)
    {
        if (this.TryGetValue(chunkCoordinate, out SmallStreamMap streamMap))
        {
            return Task.FromResult(streamMap);
        }

        // Under contention the factory may run more than once, but only one info object is stored
        // and returned to every caller.
        var genInfo = pendingGenerations.GetOrAdd(chunkCoordinate, _ => new StreamMapGenerationInfo());

        if (genInfo.TryClaimGeneration())
        {
            GenerateStreamMap(chunkCoordinate, genInfo);
        }

        return genInfo.CompletionSource.Task;
    }

    private void GenerateStreamMap((int chunkX, int chunkZ) chunkCoordinate, StreamMapGenerationInfo genInfo)
    {
        try
        {
            var diskMap = TryLoadFromDisk(chunkCoordinate);
            if (diskMap != null)
            {
                // The result is set before caching, so callers get the map even if caching fails.
                genInfo.CompletionSource.TrySetResult(diskMap);
                CacheStreamMap(chunkCoordinate, diskMap);
                return;
            }

            var smallWatershedChunk = chunkStorage.GetSmall(chunkCoordinate);
            if (smallWatershedChunk == null)
            {
                // A null result is not cached, so the next request for this chunk tries the
                // database and chunk storage again.
                genInfo.CompletionSource.TrySetResult(null);
                return;
            }

            var drainChunkStream = smallWatershedChunk.MainStreamPathingData?.DrainChunkStream;
            if (drainChunkStream == null)
            {
                genInfo.CompletionSource.TrySetResult(null);
                return;
            }

            // Generation needs a valid drain stream with at least two main-stream chunk
            // coordinates; anything else resolves to null.
            if (drainChunkStream.Validation.Status != ValidToGenerate.OverrideType.Valid || (drainChunkStream.MainStreamChunkCoordinatesContainer?.Count ?? 0) < 2)
            {
                genInfo.CompletionSource.TrySetResult(null);
                return;
            }

            int blockColumnsPerPixel = WatershedsConfigAccess.SMALL_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL;

            // Generate with influence maps - pass tributary streams if available
            var mainStream = new MainStreamMap<SmallChunkMapCoordinate>(drainChunkStream.DrainCoordinate, drainChunkStream.MainStreamChunkCoordinatesContainer.ToConcurrentHashSet(), profilingData: null, blockColumnsPerPixel);

            var streamMap = new SmallStreamMap(drainChunkStream.DrainCoordinate, mainStream, drainChunkStream.TributaryStreams, drainChunkStream.MainStreamChunkCoordinatesContainer?.Count, drainChunkStream.TributaryStreams?.Count);

            // The map is persisted before waiting callers are released, and a failed write only
            // logs.
            TryPersistToDisk(chunkCoordinate, streamMap);

            genInfo.CompletionSource.TrySetResult(streamMap);
            CacheStreamMap(chunkCoordinate, streamMap);
        }
        catch (Exception ex)
        {
            try
            {
                // Logging has its own try so that a logging failure cannot skip the TrySetResult
                // below.
                WatershedsMod.Instance?.api?.Logger?.Warning(
                    "[Watersheds] Failed to build small-scale stream map for chunk ({0}, {1}); falling back to no influence. {2}",
                    chunkCoordinate.chunkX, chunkCoordinate.chunkZ, ex);
            }
            catch { }

            genInfo.CompletionSource.TrySetResult(null);
        }
        finally
        {
            // Because removal comes after the cache Set, a request arriving in between still finds
            // this entry, fails to claim it and receives the completed task.
            pendingGenerations.TryRemove(chunkCoordinate, out _);
        }
    }

    /// <summary>
    /// Loads already running still complete their own tasks. Compact(1.0) removes every cache
    /// entry, which runs the eviction callback and disposes each map.
    /// </summary>
    public void ClearCache()
    {
        pendingGenerations.Clear();
        Compact(1.0);
    }

    /// <summary>
    /// Returns the persisted small stream map for this chunk, or null if it isn't on disk (or couldn't be read/deserialized —
    /// in which case it'll just be regenerated and re-persisted).
    /// </summary>
    private SmallStreamMap? TryLoadFromDisk((int chunkX, int chunkZ) chunkCoordinate)
    {
        var database = chunkStorage.StreamMapDatabase;
        // With no database configured, every miss falls through to generation.
        if (database == null) { return null; }
        try
        {
            var bytes = database.RetrieveSmall(chunkCoordinate);
            if (bytes == null) { return null; }
            return StreamMapDiskConverter.DeserializeSmall(bytes);
        }
        catch (Exception ex)
        {
            try
            {
                WatershedsMod.Instance?.api?.Logger?.Warning(
                    "[Watersheds] Failed to get the small stream map at ({0}, {1}) from the stream map db. Regenerating it instead. {2}",
                    chunkCoordinate.chunkX, chunkCoordinate.chunkZ, ex.Message);
            }
            catch { }
            return null;
        }
    }

    /// <summary>
    /// Best-effort write of a just-generated stream map to disk. Never throws — failure only means this chunk stays an in-memory/regenerated hit.
    /// </summary>
    private void TryPersistToDisk((int chunkX, int chunkZ) chunkCoordinate, SmallStreamMap streamMap)
    {
        var database = chunkStorage.StreamMapDatabase;
        if (database == null || streamMap == null) { return; }
        try
        {
            var bytes = StreamMapDiskConverter.SerializeSmall(streamMap);
            database.StoreSmall(chunkCoordinate, bytes);
        }
        catch (Exception ex)
        {
            try
            {
                WatershedsMod.Instance?.api?.Logger?.Warning(
                    "[Watersheds] Failed to write the small stream map at ({0}, {1}) to the stream map db. It'l be regenerated instead of read from the DB if its needed when not in memory. {2}",
                    chunkCoordinate.chunkX, chunkCoordinate.chunkZ, ex.Message);
            }
            catch { }
        }
    }

    private void CacheStreamMap((int chunkX, int chunkZ) chunkCoordinate, SmallStreamMap streamMap)
    {
        try
        {
            var cacheOptions = new MemoryCacheEntryOptions
            {
                Size = 1,
            };
            // Maps are disposed when they are evicted, replaced or compacted away, so a caller
            // still holding a map can end up with a disposed one.
            cacheOptions.RegisterPostEvictionCallback((key, value, reason, state) =>
            {
                (value as IDisposable)?.Dispose();
            });

            // Caching errors are swallowed; the map has already been delivered through the task.
            this.Set(chunkCoordinate, streamMap, cacheOptions);
        }
        catch (Exception)
        {
        }
    }
}
