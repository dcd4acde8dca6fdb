/*
 * Keeps watershed chunk data for the world generator in three layers: unbounded maps of canonical
 * in-memory instances, bounded LRU caches, and SQLite-backed databases for chunks, stream
 * influence and stream maps. Chunk reads try the canonical map, then the memory cache, then the
 * database, under a per-coordinate lock with a second check, so concurrent loads of one chunk end
 * up sharing a single instance. Small canonicals are written back and dropped when the game
 * unloads their column. Large canonicals are written back and dropped by a periodic tick sweep
 * once the large LRU cache no longer holds them. Influence changes write through to the database
 * at once, while the other caches are plain keyed lookups split by scale.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Vintagestory.API.Util;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage.ProtoBufContainers;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.WatershedChunks;
using ProtoBuf;
using Microsoft.Extensions.Caching.Memory;
using System.Threading.Tasks;

namespace Watersheds.WorldGen.Storage;

public class WatershedChunkStorage : IDisposable
{
    /// <summary>
    /// ProtoBuf schema version. Used by Serialize() to make deserializing changes easier.
    /// <para>v1: int streamLength with -1 = pending, -2 = finalized.</para>
    /// <para>v2: byte streamStatus enum, dropped PendingStreamMapFillInDirection.</para>
    /// <para>v3: added WidthSkeletonPath and its matching tree-pathing data with chirality flag.</para>
    /// <para>v4: added LargeWidthSkeletonData, LargeStreamSkeletonData, LargeWidthSkeletonPathingData.</para>
    /// <para>v5: large skeleton data moved off LargeWatershedChunk into LargeWorldGenJobStore; field numbers renumbered.</para>
    /// </summary>
    public const int PROTOBUF_SCHEMA_VERSION = 5;

    /// <summary>
    /// Holds both scales of chunk records as serialized blobs keyed by chunk coordinate: small
    /// chunks go through StoreChunkData and RetrieveChunkData, large ones through the Large
    /// variants. Dispose disposes it and sets it to null.
    /// </summary>
    WatershedChunkDatabase? chunkDatabase;
    /// <summary>
    /// Stores only the small-scale influence sets; large-scale influence lives inside each large
    /// chunk's own record in the chunk database. The constructor opens it on its own file rather
    /// than receiving it as a parameter.
    /// </summary>
    StreamInfluenceDatabase? streamInfluenceDatabase;
    /// <summary>
    /// Null if the stream-map database failed to open in the constructor, and null again after
    /// Dispose, so callers must check before using it.
    /// </summary>
    public StreamMapDatabase? StreamMapDatabase => this.streamMapDatabase;
    // Stream-map database lives on its own SQLite file (StreamMaps.sqlite).
    StreamMapDatabase? streamMapDatabase;

    /// <summary>
    /// Server API used to hook the column unload event, register and unregister the tick listener,
    /// and log.
    /// </summary>
    readonly ICoreServerAPI api;

    // Bounded memory-cache dictionaries.
    BoundedLruDictionary<(int, int), SmallWatershedChunk>? smallChunkMemoryCache;
    /// <summary>
    /// Large chunks share the small chunk size limit. The sweep reads a key missing from this cache
    /// as the signal to write back and drop the matching large canonical.
    /// </summary>
    BoundedLruDictionary<(int, int), LargeWatershedChunk>? largeChunkMemoryCache;
    /// <summary>
    /// Chunk types cached per coordinate. A miss in GetCachedChunkType drives generation of the
    /// chunk, while TryGetCachedChunkType only reports the miss.
    /// </summary>
    BoundedLruDictionary<(int, int), ChunkType>? smallChunkTypeCache;
    BoundedLruDictionary<(int, int), ChunkType>? largeChunkTypeCache;
    /// <summary>
    /// Neighbour sets are stored as object, so one cache can hold whatever neighbour type the
    /// caller uses. GetCachedNeighbours casts them back with as.
    /// </summary>
    BoundedLruDictionary<(int, int), object>? smallChunkNeighbourCache;
    BoundedLruDictionary<(int, int), object>? largeChunkNeighbourCache;
    /// <summary>
    /// Cached booleans. The getters return bool?, so null means not cached rather than false.
    /// </summary>
    BoundedLruDictionary<(int, int), bool>? smallDrainAreaLargeEnoughChunkCache;
    BoundedLruDictionary<(int, int), bool>? largeDrainAreaLargeEnoughChunkCache;
    BoundedLruDictionary<(int, int), bool>? smallIsStreamPossibleChunkCache;
    BoundedLruDictionary<(int, int), bool>? largeIsStreamPossibleChunkCache;
    /// <summary>
    /// Reachable-apron masks, one byte per apron cell.
    /// </summary>
    BoundedLruDictionary<(int, int), byte[]>? smallReachableApronCache;
    BoundedLruDictionary<(int, int), byte[]>? largeReachableApronCache;
    /// <summary>
    /// Small-scale influence containers loaded from streamInfluenceDatabase. This includes empty
    /// containers for coordinates that have no stored row.
    /// </summary>
    BoundedLruDictionary<(int, int), ProtoBufContainers.StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>>? smallStreamInfluenceCache;
    BoundedLruDictionary<(int, int), ProtoBufContainers.StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>>? largeStreamInfluenceCache;
    /// <summary>
    /// Wrappers around memory caches keyed by drain chunk coordinate. On a miss they can also load
    /// through GetFromCacheOrChunkStorageAsync.
    /// </summary>
    StreamMapMemoryCache? streamMapCache;
    LargeStreamMapMemoryCache? largeStreamMapCache;
    /// <summary>
    /// Built and started in the constructor with both stream-map caches, and disposed early in
    /// Dispose.
    /// </summary>
    StreamMapCachePressureMonitor? streamMapCachePressureMonitor;
    /// <summary>
    /// Zero means no listener is registered. Dispose resets it to zero after unregistering, so a
    /// second Dispose skips the unregister call.
    /// </summary>
    long largeCanonicalSweepListenerId;

    // Per-chunk canonical instances. Lifecycle is driven by ChunkColumnUnloaded (flush to DB)
    // and by the tick-driven sweep over the large set.
    readonly ConcurrentDictionary<(int, int), SmallWatershedChunk> smallCanonicalInstances = new();
    /// <summary>
    /// The canonical maps have no size bound and are the first place each chunk Get looks. While a
    /// key is present here, every caller receives the same object, even after the bounded LRU cache
    /// has evicted it. They are emptied by the unload handler, the sweep, the SetSmallChunkToDB and
    /// SetLargeChunkToDB methods, and Dispose.
    /// </summary>
    readonly ConcurrentDictionary<(int, int), LargeWatershedChunk> largeCanonicalInstances = new();
    /// <summary>
    /// Lock objects are created on demand, one per coordinate, so loads of different chunks never
    /// wait on each other. They are dropped together with the canonical on unload or sweep, and
    /// GetOrAdd makes a fresh lock on the next access.
    /// </summary>
    readonly ConcurrentDictionary<(int, int), object> smallInstanceLocks = new();
    readonly ConcurrentDictionary<(int, int), object> largeInstanceLocks = new();
    /// <summary>
    /// Guard the read, change and write of influence sets per coordinate. The large ones guard the
    /// influence set stored on the large chunk itself.
    /// </summary>
    readonly ConcurrentDictionary<(int, int), object> smallStreamInfluenceLocks = new();
    readonly ConcurrentDictionary<(int, int), object> largeStreamInfluenceLocks = new();

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="watershedChunkDatabase">Database that stores the chunks</param>
    /// <param name="watershedGeneration">Watershed Generation object, has the API object as well as watershed properties</param>
    public WatershedChunkStorage(WatershedChunkDatabase watershedChunkDatabase, WatershedGeneration watershedGeneration)
    {
        this.api = watershedGeneration.api;
        this.chunkDatabase = watershedChunkDatabase;
        // The stream influence database opens on its own file. Unlike the stream-map database
        // below, this open is not inside a try, so an exception here propagates out of the
        // constructor.
        this.streamInfluenceDatabase = new StreamInfluenceDatabase(watershedGeneration.api, "StreamInfluenceDatabase.sqlite");

        // Initialize memory cache options.
        var memoryCacheOptionsSmall = new MemoryCacheOptions
        {
            SizeLimit = WatershedsConfigAccess.SMALL_STREAM_MAP_CACHE_SIZE_LIMIT,
            CompactionPercentage = 0.25
        };

        // The small and large stream-map caches get separate size limits. A CompactionPercentage
        // of 0.25 asks MemoryCache to remove a quarter of its entries each time it compacts.
        var memoryCacheOptionsLarge = new MemoryCacheOptions
        {
            SizeLimit = WatershedsConfigAccess.LARGE_STREAM_MAP_CACHE_SIZE_LIMIT,
            CompactionPercentage = 0.25
        };



        //Initialise memory cache dictionaries
        smallChunkMemoryCache = new BoundedLruDictionary<(int, int), SmallWatershedChunk>(
            WatershedsConfigAccess.CHUNK_MEMORY_CACHE_SIZE_LIMIT, 32, (_, _) => { });
        // The two chunk caches take an extra argument of 32 and an empty two-argument callback.
        // The other caches take only a size limit.
        largeChunkMemoryCache = new BoundedLruDictionary<(int, int), LargeWatershedChunk>(
            WatershedsConfigAccess.CHUNK_MEMORY_CACHE_SIZE_LIMIT, 32, (_, _) => { });
        smallChunkTypeCache = new BoundedLruDictionary<(int, int), ChunkType>(
            WatershedsConfigAccess.CHUNK_TYPE_CACHE_SIZE_LIMIT);
        largeChunkTypeCache = new BoundedLruDictionary<(int, int), ChunkType>(
            WatershedsConfigAccess.CHUNK_TYPE_CACHE_SIZE_LIMIT);
        smallChunkNeighbourCache = new BoundedLruDictionary<(int, int), object>(
            WatershedsConfigAccess.CHUNK_NEIGHBOUR_CACHE_SIZE_LIMIT);
        largeChunkNeighbourCache = new BoundedLruDictionary<(int, int), object>(
            WatershedsConfigAccess.CHUNK_NEIGHBOUR_CACHE_SIZE_LIMIT);
        smallDrainAreaLargeEnoughChunkCache = new BoundedLruDictionary<(int, int), bool>(
            WatershedsConfigAccess.DRAIN_AREA_CACHE_SIZE_LIMIT);
        largeDrainAreaLargeEnoughChunkCache = new BoundedLruDictionary<(int, int), bool>(
            WatershedsConfigAccess.DRAIN_AREA_CACHE_SIZE_LIMIT);
        // The stream-possible and reachable-apron caches reuse the drain-area size limit, and the
        // influence caches below reuse the chunk-type limit.
        smallIsStreamPossibleChunkCache = new BoundedLruDictionary<(int, int), bool>(
            WatershedsConfigAccess.DRAIN_AREA_CACHE_SIZE_LIMIT);
        largeIsStreamPossibleChunkCache = new BoundedLruDictionary<(int, int), bool>(
            WatershedsConfigAccess.DRAIN_AREA_CACHE_SIZE_LIMIT);
        smallReachableApronCache = new BoundedLruDictionary<(int, int), byte[]>(
            WatershedsConfigAccess.DRAIN_AREA_CACHE_SIZE_LIMIT);
        largeReachableApronCache = new BoundedLruDictionary<(int, int), byte[]>(
            WatershedsConfigAccess.DRAIN_AREA_CACHE_SIZE_LIMIT);
        smallStreamInfluenceCache = new BoundedLruDictionary<(int, int), ProtoBufContainers.StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>>(
            WatershedsConfigAccess.CHUNK_TYPE_CACHE_SIZE_LIMIT);
        largeStreamInfluenceCache = new BoundedLruDictionary<(int, int), ProtoBufContainers.StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>>(
            WatershedsConfigAccess.CHUNK_TYPE_CACHE_SIZE_LIMIT);

        // If the open fails, streamMapDatabase stays null for the whole session and the warning
        // logs the exception message. The stream-map memory caches below are still built either
        // way.
        try
        {
            this.streamMapDatabase = new StreamMapDatabase(api, "StreamMaps.sqlite");
        }
        catch (Exception e)
        {
            api?.Logger?.Warning("WatershedsMod: failed to open StreamMaps.db ({0}). We wont store stream maps in the database this session.", e.Message);
            this.streamMapDatabase = null;
        }
        // Both caches receive this storage instance, and the pressure monitor below watches both
        // of them.
        this.streamMapCache = new StreamMapMemoryCache(memoryCacheOptionsSmall, this);
        this.largeStreamMapCache = new LargeStreamMapMemoryCache(memoryCacheOptionsLarge, this);
        

        // The monitor gets both stream-map caches and the server logger. Start is called once
        // here, and Dispose disposes the monitor.
        this.streamMapCachePressureMonitor = new StreamMapCachePressureMonitor(
            this.streamMapCache,
            this.largeStreamMapCache,
            12,
            logger: api?.Logger
        );
        this.streamMapCachePressureMonitor.Start();

        // Wire ChunkColumnUnloaded so that OnChunkColumnUnloaded can flush canonicals.
        api.Event.ChunkColumnUnloaded += this.OnChunkColumnUnloaded;

        // Register a tick listener that sweeps large canonicals whose large-cache slot has
        // expired. Runs every 300 s, first run after 60 s.
        this.largeCanonicalSweepListenerId = api.Event.RegisterGameTickListener(
            this.SweepLargeCanonical,
            300000,
            60000);
    }

    /// <summary>
    /// Per-column unload handler. Flushes the small canonical to the chunk DB (serialize-before-remove
    /// holds) and removes the canonical so the next game session can re-deserialize from disk.
    /// Large canonicals are NOT touched here: neighbouring small columns still need the large chunk
    /// for apron reads. The tick-driven sweep handles large-canonical lifecycle.
    /// </summary>
    void OnChunkColumnUnloaded(Vec3i chunkCoordinate)
    {
        // Only X and Z of the column coordinate form the key, matching the (x, z) tuples used by
        // every small map. Y plays no part.
        var key = (chunkCoordinate.X, chunkCoordinate.Z);
        // The canonical is serialized before it is removed, so changes made to it since load reach
        // the database before the in-memory copy goes away. Exceptions are swallowed, so a failed
        // write never stops the cleanup below.
        if (this.smallCanonicalInstances.TryGetValue(key, out var canonical))
        {
            try { this.SetSmallChunkToDB(key, canonical); } catch { /* best-effort; DB primitives self-guard */ }
        }
        // SetSmallChunkToDB already removes the canonical after a successful write. This TryRemove
        // covers the case where the write threw, and is a no-op otherwise.
        this.smallCanonicalInstances.TryRemove(key, out _);
        // Dropping the LRU entry as well means the next GetSmall for this column misses both
        // memory layers and deserializes from the database, instead of reviving the old object
        // from the cache.
        this.smallChunkMemoryCache?.Remove(key);
        // With the locks gone, the next access to this coordinate creates fresh lock objects
        // through GetOrAdd.
        this.smallInstanceLocks.TryRemove(key, out _);
        this.smallStreamInfluenceLocks.TryRemove(key, out _);
    }

    /// <summary>
    /// Tick-driven sweep that evicts large canonicals whose large-cache slot has expired.
    /// Same serialize-before-remove pattern as the small path, driven off a game tick
    /// listener on the server thread. ChunkColumnUnloaded cannot fire
    /// for large chunks since no world slot exists at large-chunk indices.
    /// </summary>
    void SweepLargeCanonical(float dt)
    {
        // The cache reference is read once. It is null after Dispose, and then the sweep does
        // nothing.
        var cache = this.largeChunkMemoryCache;
        if (cache == null) return;

        // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop is
        // allowed. Keys added during the sweep wait for the next run.
        foreach (var key in largeCanonicalInstances.Keys)
        {
            // A large canonical stays alive as long as its key is still in the bounded large
            // cache. Once the cache no longer holds the key, the canonical is written back and
            // dropped.
            if (!cache.ContainsKey(key))
            {
                // The re-check covers another thread removing the entry between the key snapshot
                // and this point.
                if (this.largeCanonicalInstances.TryGetValue(key, out var canonical))
                {
                    // Write errors are swallowed, so the canonical and its locks are removed even
                    // when the write failed.
                    try { this.SetLargeChunkToDB(key, canonical); } catch { /* best-effort; DB primitives self-guard */ }
                }
                this.largeCanonicalInstances.TryRemove(key, out _);
                largeInstanceLocks.TryRemove(key, out _);
                largeStreamInfluenceLocks.TryRemove(key, out _);
            }
        }
    }

    /// <summary>
    /// Gets a small chunk instance from memory or DB
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <returns></returns>
    public SmallWatershedChunk? GetSmall((int, int) chunkCoordinate)
    {
        // Lock-free fast path: once a chunk is canonical, reading it takes no lock.
        if (smallCanonicalInstances.TryGetValue(chunkCoordinate, out var smallChunkToGet))
            return smallChunkToGet;

        // Double-checked load: two threads that miss the fast path for the same coordinate queue
        // on this lock. The second thread finds the canonical published by the first on the
        // re-check below and returns that same instance.
        var instanceLock = smallInstanceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            if (smallCanonicalInstances.TryGetValue(chunkCoordinate, out smallChunkToGet))
                return smallChunkToGet;

            // The cache is null only after Dispose, and then the method returns null rather than
            // loading anything.
            var cache = smallChunkMemoryCache;
            if (cache == null)
                return null;

            // A chunk still in the LRU cache but no longer canonical, for example after
            // SetSmallChunkToDB, is promoted back to canonical as the same object.
            if (cache.TryGetValue(chunkCoordinate, out var cached))
            {
                smallCanonicalInstances[chunkCoordinate] = cached;
                return cached;
            }

            // A null result means no record is stored for this coordinate. The method then returns
            // null without creating a chunk.
            var serializedSmallWatershedChunk = chunkDatabase!.RetrieveChunkData(chunkCoordinate);
            if (serializedSmallWatershedChunk == null)
                return null;

            var deserializedSmallChunk = SerializerUtil.Deserialize<SmallWatershedChunk>(serializedSmallWatershedChunk);
            // The storage reference is attached before the instance is placed in the canonical map
            // and the cache, so no other thread can obtain it without one.
            deserializedSmallChunk.SetWatershedChunkStorage(this);
            smallCanonicalInstances[chunkCoordinate] = deserializedSmallChunk;
            cache.Set(chunkCoordinate, deserializedSmallChunk);
            return deserializedSmallChunk;
        }
    }

    /// <summary>
    /// Gets a large chunk object from memory or DB
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <returns></returns>
    public LargeWatershedChunk? GetLarge((int, int) chunkCoordinate)
    {
        // Same three-layer lookup as GetSmall, using the large canonical map, the large lock set,
        // the large cache and RetrieveLargeChunkData.
        if (largeCanonicalInstances.TryGetValue(chunkCoordinate, out var largeChunkToGet))
            return largeChunkToGet;

        var instanceLock = largeInstanceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            if (largeCanonicalInstances.TryGetValue(chunkCoordinate, out largeChunkToGet))
                return largeChunkToGet;

            var cache = largeChunkMemoryCache;
            if (cache == null)
                return null;

            // Promotes a cached large chunk back to canonical. The entry stays in the cache, so
            // the sweep leaves this canonical alone.
            if (cache.TryGetValue(chunkCoordinate, out var cached))
            {
                largeCanonicalInstances[chunkCoordinate] = cached;
                return cached;
            }

            var serializedLargeWatershedChunk = chunkDatabase!.RetrieveLargeChunkData(chunkCoordinate);
            if (serializedLargeWatershedChunk == null)
                return null;

            // The storage reference is attached before the instance becomes visible in the
            // canonical map and the cache.
            var deserializedLargeChunk = SerializerUtil.Deserialize<LargeWatershedChunk>(serializedLargeWatershedChunk);
            deserializedLargeChunk.SetWatershedChunkStorage(this);
            largeCanonicalInstances[chunkCoordinate] = deserializedLargeChunk;
            cache.Set(chunkCoordinate, deserializedLargeChunk);
            return deserializedLargeChunk;
        }
    }

    /// <summary>
    /// Publishes the given chunk, for example a freshly generated one, as both the canonical and
    /// the cache entry, replacing whatever was there. This method writes nothing to the database;
    /// that happens through SetSmallChunkToDB or the column unload flush.
    /// </summary>
    public void UpdateSmallChunkInCache((int, int) chunkCoordinate, SmallWatershedChunk watershedChunk)
    {
        watershedChunk.SetWatershedChunkStorage(this);
        smallCanonicalInstances[chunkCoordinate] = watershedChunk;
        smallChunkMemoryCache!.Set(chunkCoordinate, watershedChunk);
    }

    /// <summary>
    /// Serializes under the per-coordinate lock, so the write cannot interleave with GetSmall
    /// loading the same chunk. After the write, the canonical entry is removed but the LRU entry
    /// stays. A later GetSmall therefore promotes the same object from the cache, or reads the
    /// stored bytes back if the cache has evicted it.
    /// </summary>
    public void SetSmallChunkToDB((int, int) chunkCoordinate, SmallWatershedChunk watershedChunk)
    {
        var instanceLock = smallInstanceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var serializedWatershedChunk = SerializerUtil.Serialize(watershedChunk);
            this.chunkDatabase!.StoreChunkData(chunkCoordinate, serializedWatershedChunk);
        }
        smallCanonicalInstances.TryRemove(chunkCoordinate, out _);
    }

    /// <summary>
    /// Large counterpart of UpdateSmallChunkInCache. Putting the chunk into the large cache also
    /// keeps the sweep from dropping its canonical until the cache evicts the key.
    /// </summary>
    public void UpdateLargeChunkInCache((int, int) chunkCoordinate, LargeWatershedChunk watershedChunk)
    {
        watershedChunk.SetWatershedChunkStorage(this);
        largeCanonicalInstances[chunkCoordinate] = watershedChunk;
        largeChunkMemoryCache!.Set(chunkCoordinate, watershedChunk);
    }

    /// <summary>
    /// Large counterpart of SetSmallChunkToDB, also called by the sweep. It removes only the
    /// canonical entry, not the cache entry.
    /// </summary>
    public void SetLargeChunkToDB((int, int) chunkCoordinate, LargeWatershedChunk watershedChunk)
    {
        var instanceLock = largeInstanceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var serializedWatershedChunk = SerializerUtil.Serialize(watershedChunk);
            this.chunkDatabase!.StoreLargeChunkData(chunkCoordinate, serializedWatershedChunk);
        }
        largeCanonicalInstances.TryRemove(chunkCoordinate, out _);
    }

    /// <summary>
    /// Gets the cached chunk type of the chunk at the given coordinate at the given scale
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <param name="scale"></param>
    /// <param name="watershedGeneration">Chunk will be generated with given watershedGeneration provided that it is not already cached </param>
    /// <returns></returns>
    public WatershedChunks.ChunkType GetCachedChunkType((int, int) chunkCoordinate, ChunkScale scale, WatershedGeneration watershedGeneration)
    {
        // Any scale other than Small selects the large cache. An unknown scale reaches the throw
        // at the end only after the bounds check, which also treats it as large.
        var chunkTypeCache = scale == ChunkScale.Small ? this.smallChunkTypeCache! : this.largeChunkTypeCache!;
        if (chunkTypeCache.TryGetValue(chunkCoordinate, out var chunkType)) return chunkType;

        // Out-of-bounds answers are not cached, so every call for such a coordinate repeats the
        // bounds check.
        if (IsChunkOutOfBounds(chunkCoordinate, scale, watershedGeneration))
            return ChunkType.OUT_OF_BOUNDS;

        if (scale == ChunkScale.Small)
        {
            // watershedGeneration drives the chunk to the SmallSlopeSample stage. The chunk's Type
            // at that point is cached, so the next call for this coordinate is a plain lookup.
            SmallWatershedChunk chunk = watershedGeneration.EnsureSmallChunkAtStage(chunkCoordinate.Item1, chunkCoordinate.Item2, GenerationStage.SmallSlopeSample);
            chunkTypeCache.Set(chunkCoordinate, chunk.Type);
            return chunk.Type;
        }
        if (scale == ChunkScale.Large)
        {
            // Same as the small branch, but the chunk is driven to the LargeSlopeSample stage.
            LargeWatershedChunk chunk = watershedGeneration.EnsureLargeChunkAtStage(chunkCoordinate.Item1, chunkCoordinate.Item2, GenerationStage.LargeSlopeSample);
            chunkTypeCache.Set(chunkCoordinate, chunk.Type);
            return chunk.Type;
        }
        throw new Exception("Unimplemented scale given.");
    }

    /// <summary>
    /// Try to get chunk type from cache without generating. Returns false if not in cache.
    /// Used by worker threads that must not trigger large-chunk generation.
    /// </summary>
    public bool TryGetCachedChunkType((int, int) chunkCoordinate, ChunkScale scale, out ChunkType chunkType)
    {
        // There is no null-forgiving here, so after Dispose this simply reports a miss.
        var chunkTypeCache = scale == ChunkScale.Small ? this.smallChunkTypeCache : this.largeChunkTypeCache;
        if (chunkTypeCache != null && chunkTypeCache.TryGetValue(chunkCoordinate, out chunkType))
            return true;
        // On a miss the out value is PRE_GENERATION and the method returns false, so callers go by
        // the return value.
        chunkType = ChunkType.PRE_GENERATION;
        return false;
    }

    /// <summary>
    /// Sets the cached chunk type of the chunk at the given coordinate at the given scale
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <param name="chunkType"></param>
    /// <param name="scale"></param>
    public void SetCachedChunkType((int, int) chunkCoordinate, ChunkType chunkType, ChunkScale scale)
    {
        // Overwrites any earlier value for the coordinate, including a type cached by
        // GetCachedChunkType.
        var chunkTypeCache = scale == ChunkScale.Small ? this.smallChunkTypeCache! : this.largeChunkTypeCache!;
        chunkTypeCache.Set(chunkCoordinate, chunkType);
    }

    /// <summary>
    /// Gets chunk neighbours from memory cache if available, otherwise null
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public T? GetCachedNeighbours<T>((int, int) chunkCoordinate, ChunkScale scale) where T : class
    {
        // as T returns null when the stored object is not a T, so a type mismatch looks the same
        // as a cache miss.
        var chunkNeighbourCache = scale == ChunkScale.Small ? this.smallChunkNeighbourCache! : this.largeChunkNeighbourCache!;
        if (chunkNeighbourCache.TryGetValue(chunkCoordinate, out var cachedNeighbours))
            return cachedNeighbours as T;

        return null;
    }

    /// <summary>
    /// Sets chunkNeighbours at given chunkCoordinate to chunkNeighbours param
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <param name="chunkNeighbours"></param>
    /// <param name="scale"></param>
    public void SetCachedNeighbours<T>((int, int) chunkCoordinate, T chunkNeighbours, ChunkScale scale) where T : class
    {
        var chunkNeighbourCache = scale == ChunkScale.Small ? this.smallChunkNeighbourCache! : this.largeChunkNeighbourCache!;
        chunkNeighbourCache.Set(chunkCoordinate, chunkNeighbours);
    }

    /// <summary>
    /// Gets cached is drain area large enough value at the chunk coordinate given on the given scale. 
    /// Returns null if cached not found at that coordinate
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public bool? GetCachedIsDrainAreaLargeEnough((int, int) chunkCoordinate, ChunkScale scale)
    {
        var drainAreaLargeEnoughChunkCache = scale == ChunkScale.Small ? this.smallDrainAreaLargeEnoughChunkCache! : this.largeDrainAreaLargeEnoughChunkCache!;
        // The TryGetValue result decides between the cached bool and null, so a cached false is
        // returned as false, not as null.
        if (drainAreaLargeEnoughChunkCache.TryGetValue(chunkCoordinate, out bool drainAreaLargeEnough))
            return drainAreaLargeEnough;

        return null;
    }

    /// <summary>
    /// Sets cached is drain area large enough value to given value at the chunk coordinate given on the given scale
    /// </summary>
    /// <param name="chunkCoordinate"></param>
    /// <param name="isDrainAreaLargeEnough"></param>
    /// <param name="scale"></param>
    public void SetCachedIsDrainAreaLargeEnough((int, int) chunkCoordinate, bool isDrainAreaLargeEnough, ChunkScale scale)
    {
        var drainAreaLargeEnoughChunkCache = scale == ChunkScale.Small ? this.smallDrainAreaLargeEnoughChunkCache! : this.largeDrainAreaLargeEnoughChunkCache!;
        drainAreaLargeEnoughChunkCache.Set(chunkCoordinate, isDrainAreaLargeEnough);
    }

    /// <summary>
    /// The null-conditional checks mean that after Dispose this returns null and the setter below
    /// does nothing.
    /// </summary>
    public bool? GetCachedIsStreamPossible((int, int) chunkCoordinate, ChunkScale scale)
    {
        var cache = scale == ChunkScale.Small ? this.smallIsStreamPossibleChunkCache : this.largeIsStreamPossibleChunkCache;
        if (cache != null && cache.TryGetValue(chunkCoordinate, out var isStreamPossible))
            return isStreamPossible;
        return null;
    }

    public void SetCachedIsStreamPossible((int, int) chunkCoordinate, bool isStreamPossible, ChunkScale scale)
    {
        var cache = scale == ChunkScale.Small ? this.smallIsStreamPossibleChunkCache : this.largeIsStreamPossibleChunkCache;
        cache?.Set(chunkCoordinate, isStreamPossible);
    }

    /// <summary>
    /// Returns the cached binary reachable-apron mask for a chunk, or null if not cached.
    /// The mask is K*K bytes with 1 = reachable, 0 = indeterminate.
    /// </summary>
    public byte[]? GetCachedReachableApron((int, int) chunkCoordinate, ChunkScale scale)
    {
        // Null-tolerant like the stream-possible cache, so a null return means either not cached
        // or disposed.
        var cache = scale == ChunkScale.Small ? this.smallReachableApronCache : this.largeReachableApronCache;
        if (cache != null && cache.TryGetValue(chunkCoordinate, out var mask))
            return mask;
        return null;
    }

    public void SetCachedReachableApron((int, int) chunkCoordinate, byte[] mask, ChunkScale scale)
    {
        var cache = scale == ChunkScale.Small ? this.smallReachableApronCache : this.largeReachableApronCache;
        cache?.Set(chunkCoordinate, mask);
    }

    /// <summary>
    /// Checks that the given coordinate is within the bounds of the map for the given scale
    /// </summary>
    /// <param name="coordinate"></param>
    /// <param name="scale"></param>
    /// <param name="watershedGeneration"></param>
    /// <returns></returns>
    static bool IsChunkOutOfBounds((int, int) coordinate, ChunkScale scale, WatershedGeneration watershedGeneration)
    {
        // MapSizeX and MapSizeZ are in blocks. Integer division by 32 gives the count of whole
        // small chunks and drops any partial one.
        int mapSizeChunksX = watershedGeneration.api.WorldManager.MapSizeX / 32;
        int mapSizeChunksZ = watershedGeneration.api.WorldManager.MapSizeZ / 32;
        if (scale == ChunkScale.Small)
        {
            // Small coordinates are valid from 0 up to count minus 1. For a map 1024 blocks wide,
            // that is 0 to 31.
            return coordinate.Item1 < 0 || coordinate.Item1 >= mapSizeChunksX
                || coordinate.Item2 < 0 || coordinate.Item2 >= mapSizeChunksZ;
        }
        // Large x must have both small columns 2x and 2x+1 inside the map. With 32 small columns,
        // large x 15 (columns 30 and 31) is in, while 16 (columns 32 and 33) is out. With 33
        // columns, large 16 still fails because 33 >= 33, which leaves small column 32 without a
        // large chunk.
        return coordinate.Item1 * 2 < 0 || coordinate.Item1 * 2 + 1 >= mapSizeChunksX
            || coordinate.Item2 * 2 < 0 || coordinate.Item2 * 2 + 1 >= mapSizeChunksZ;
    }

    /// <summary>
    /// Cache-only lookup: a miss here triggers no load.
    /// </summary>
    private bool TryGetFromCacheOnly((int, int) coordinate, out SmallStreamMap streamMap)
    {
        return this.streamMapCache.TryGetValue(coordinate, out streamMap);
    }

    public bool TryGetLargeFromCacheOnly((int, int) coordinate, out LargeStreamMap streamMap)
    {
        return this.largeStreamMapCache.TryGetValue(coordinate, out streamMap);
    }

    /// <summary>
    /// Synchronous read: it tries the cache first, then asks the stream-map cache to load from
    /// chunk storage and blocks the calling thread until that task finishes. A null task gives
    /// null.
    /// </summary>
    public SmallStreamMap? TryGetCachedStreamMap((int, int) streamMapDrainChunkCoordinate)
    {
        if (TryGetFromCacheOnly(streamMapDrainChunkCoordinate, out var streamMap))
            return streamMap;

        var getStreamMapTask = this.streamMapCache.GetFromCacheOrChunkStorageAsync(streamMapDrainChunkCoordinate);
        if (getStreamMapTask != null)
            return getStreamMapTask.GetAwaiter().GetResult();

        return null;
    }

    /// <summary>
    /// Large counterpart of TryGetCachedStreamMap, blocking in the same way.
    /// </summary>
    public LargeStreamMap? TryGetCachedLargeStreamMap((int, int) streamMapDrainChunkCoordinate)
    {
        if (TryGetLargeFromCacheOnly(streamMapDrainChunkCoordinate, out var streamMap))
            return streamMap;

        var getStreamMapTask = this.largeStreamMapCache.GetFromCacheOrChunkStorageAsync(streamMapDrainChunkCoordinate);
        if (getStreamMapTask != null)
            return getStreamMapTask.GetAwaiter().GetResult();

        return null;
    }

    
    /// <summary>
    /// Asynchronous version that awaits the load instead of blocking. The is pattern turns a null
    /// load result into the final null return.
    /// </summary>
    public async Task<SmallStreamMap?> GetCachedStreamMapAsync((int, int) streamMapDrainChunkCoordinate)
    {
        // Fast path: direct lookup in the stream-map memory cache.
        if (TryGetFromCacheOnly(streamMapDrainChunkCoordinate, out var streamMap))
            return streamMap;

        var getStreamMapTask = this.streamMapCache.GetFromCacheOrChunkStorageAsync(streamMapDrainChunkCoordinate);
        if (getStreamMapTask != null)
            if (await getStreamMapTask is SmallStreamMap cachedStreamMap)
                return cachedStreamMap;

        return null;
    }

    /// <summary>
    /// Writes a small stream map directly into the stream-map memory cache.
    /// </summary>
    public void SetCachedStreamMap((int, int) chunkCoordinate, SmallStreamMap streamMap)
    {
        // A Size of 1 makes each map count as one unit toward the SizeLimit set in the
        // constructor's small cache options.
        this.streamMapCache.Set(chunkCoordinate, streamMap, new MemoryCacheEntryOptions
        {
            Size = 1
        });
    }

    /// <summary>
    /// Large counterpart of GetCachedStreamMapAsync, awaiting the large cache's load.
    /// </summary>
    public async Task<LargeStreamMap?> GetCachedLargeStreamMapAsync((int, int) streamMapDrainChunkCoordinate)
    {
        if (TryGetLargeFromCacheOnly(streamMapDrainChunkCoordinate, out var streamMap))
            return streamMap;

        var getStreamMapTask = this.largeStreamMapCache.GetFromCacheOrChunkStorageAsync(streamMapDrainChunkCoordinate);
        if (getStreamMapTask != null)
            if (await getStreamMapTask is LargeStreamMap cachedStreamMap)
                return cachedStreamMap;

        return null;
    }

    /// <summary>
    /// Writes a large stream map directly into the stream-map memory cache.
    /// Parallel to SetCachedStreamMap() but for the large scale.
    /// </summary>
    public void SetCachedLargeStreamMap((int, int) chunkCoordinate, LargeStreamMap streamMap)
    {
        // Each large map likewise counts as one unit toward the large cache's SizeLimit.
        this.largeStreamMapCache.Set(chunkCoordinate, streamMap, new MemoryCacheEntryOptions
        {
            Size = 1
        });
    }

    /// <summary>
    /// Gets main stream caused by drain chunk at given coordinate
    /// </summary>
    /// <param name="drainChunkCoordinate"></param>
    /// <returns></returns>
    public StreamSystem<SmallChunkMapCoordinate>? GetDrainChunksStream((int, int) drainChunkCoordinate)
    {
        // GetSmall may load the drain chunk from the database. A chunk missing from every layer
        // gives null.
        var drainChunk = GetSmall(drainChunkCoordinate);
        return drainChunk?.MainStreamPathingData.DrainChunkStream;
    }

    public StreamSystem<LargeChunkMapCoordinate>? GetLargeStreamSystem((int, int) drainChunkCoordinate)
    {
        // Either the large chunk or its LargeMainStreamPathingData can be null, and either gives a
        // null result.
        var drainChunk = GetLarge(drainChunkCoordinate);
        return drainChunk?.LargeMainStreamPathingData?.DrainChunkStream;
    }

    /// <summary>
    /// Unpacks the coordinate into the tuple key used by the large maps.
    /// </summary>
    public StreamSystem<LargeChunkMapCoordinate>? GetLargeStreamSystem(LargeChunkMapCoordinate drainChunkCoordinate)
        => GetLargeStreamSystem((drainChunkCoordinate.X, drainChunkCoordinate.Z));


    /// <summary>
    /// Double-checked like GetSmall, but the LRU cache is the only memory layer: there is no
    /// canonical map for influence, so an evicted container is read back from the database.
    /// </summary>
    public StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>? GetSmallStreamInfluence((int, int) chunkCoordinate)
    {
        var cache = smallStreamInfluenceCache!;
        if (cache.TryGetValue(chunkCoordinate, out var cached))
            return cached;

        var instanceLock = smallStreamInfluenceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            if (cache.TryGetValue(chunkCoordinate, out cached))
                return cached;

            // A missing row produces an empty container, which is cached. Coordinates with no
            // influence therefore do not query the database again until the entry is evicted.
            var serialized = streamInfluenceDatabase!.RetrieveStreamInfluence(chunkCoordinate);
            if (serialized == null)
            {
                var emptyData = new StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>();
                cache.Set(chunkCoordinate, emptyData);
                return emptyData;
            }

            var fetchedData = SerializerUtil.Deserialize<StreamsDrainCoordinatesContainer<SmallChunkMapCoordinate>>(serialized);
            cache.Set(chunkCoordinate, fetchedData);
            return fetchedData;
        }
    }

    /// <summary>
    /// Takes the per-coordinate influence lock, and GetSmallStreamInfluence takes the same lock
    /// again. Monitor locks are reentrant, so this nests without blocking, and the whole read, add
    /// and write runs as one step for this coordinate.
    /// </summary>
    public bool AddSmallStreamInfluence((int, int) chunkCoordinate, SmallChunkMapCoordinate streamDrainCoordinate)
    {
        var instanceLock = smallStreamInfluenceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var streamInfluence = GetSmallStreamInfluence(chunkCoordinate)!;
            // Only a true result from TryAdd writes anything. A false result leaves both the
            // database and the cache untouched.
            bool added = streamInfluence.Value.TryAdd(streamDrainCoordinate);
            if (added)
            {
                // Write-through: the whole container is reserialized and stored, then set again in
                // the cache under the same key.
                var serialized = SerializerUtil.Serialize(streamInfluence);
                streamInfluenceDatabase!.StoreStreamInfluence(chunkCoordinate, serialized);
                smallStreamInfluenceCache!.Set(chunkCoordinate, streamInfluence);
            }
            return added;
        }
    }

    /// <summary>
    /// Mirror of AddSmallStreamInfluence: same reentrant lock, and a database write only when
    /// Remove reports true.
    /// </summary>
    public bool RemoveSmallStreamInfluence((int, int) chunkCoordinate, SmallChunkMapCoordinate streamDrainCoordinate)
    {
        var instanceLock = smallStreamInfluenceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var streamInfluence = GetSmallStreamInfluence(chunkCoordinate)!;
            bool removed = streamInfluence.Value.Remove(streamDrainCoordinate);
            if (removed)
            {
                var serialized = SerializerUtil.Serialize(streamInfluence);
                streamInfluenceDatabase!.StoreStreamInfluence(chunkCoordinate, serialized);
                smallStreamInfluenceCache!.Set(chunkCoordinate, streamInfluence);
            }
            return removed;
        }
    }

    /// <summary>
    /// Large influence is not stored in streamInfluenceDatabase. It is a set on the large chunk, so
    /// each change rewrites the whole large chunk record. GetLarge inside takes largeInstanceLocks,
    /// which is a different lock from the one held here.
    /// </summary>
    public bool AddLargeStreamInfluence((int, int) chunkCoordinate, LargeChunkMapCoordinate streamDrainCoordinate)
    {
        var instanceLock = largeStreamInfluenceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var largeWatershedChunk = GetLarge(chunkCoordinate);
            // Returns false without creating anything when the large chunk is in neither memory
            // nor the database.
            if (largeWatershedChunk == null) return false;

            bool added = largeWatershedChunk.LargeStreamsInfluencingThisChunk.Value.TryAdd(streamDrainCoordinate);
            if (added)
            {
                var serializedLargeWatershedChunk = SerializerUtil.Serialize(largeWatershedChunk);
                chunkDatabase!.StoreLargeChunkData(chunkCoordinate, serializedLargeWatershedChunk);
                // Setting the large cache also keeps the key present for the sweep, so this
                // canonical stays alive.
                largeChunkMemoryCache!.Set(chunkCoordinate, largeWatershedChunk);
            }
            return added;
        }
    }

    /// <summary>
    /// Mirror of AddLargeStreamInfluence: the whole large chunk is rewritten only when Remove
    /// reports true.
    /// </summary>
    public bool RemoveLargeStreamInfluence((int, int) chunkCoordinate, LargeChunkMapCoordinate streamDrainCoordinate)
    {
        var instanceLock = largeStreamInfluenceLocks.GetOrAdd(chunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var largeWatershedChunk = GetLarge(chunkCoordinate);
            if (largeWatershedChunk == null) return false;

            bool removed = largeWatershedChunk.LargeStreamsInfluencingThisChunk.Value.Remove(streamDrainCoordinate);
            if (removed)
            {
                var serializedLargeWatershedChunk = SerializerUtil.Serialize(largeWatershedChunk);
                chunkDatabase!.StoreLargeChunkData(chunkCoordinate, serializedLargeWatershedChunk);
                largeChunkMemoryCache!.Set(chunkCoordinate, largeWatershedChunk);
            }
            return removed;
        }
    }

    /// <summary>
    /// Records a large stream drain in the small chunk's BufferedByLargeStreams set. It holds
    /// smallInstanceLocks, the same lock that GetSmall and SetSmallChunkToDB use, so the load
    /// inside nests reentrantly and no other load or flush of this coordinate can run meanwhile.
    /// </summary>
    public bool AddLargeStreamBufferToSmallChunk((int, int) smallChunkCoordinate, LargeChunkMapCoordinate largeStreamDrainCoordinate)
    {
        var instanceLock = smallInstanceLocks.GetOrAdd(smallChunkCoordinate, _ => new object());
        lock (instanceLock)
        {
            var chunk = GetSmall(smallChunkCoordinate);
            if (chunk == null) return false;

            bool added = chunk.BufferData.BufferedByLargeStreams.Value.TryAdd(largeStreamDrainCoordinate);
            if (added)
            {
                // A change rewrites the whole small chunk record, then sets the chunk in the small
                // cache again.
                var serialized = SerializerUtil.Serialize(chunk);
                chunkDatabase!.StoreChunkData(smallChunkCoordinate, serialized);
                smallChunkMemoryCache!.Set(smallChunkCoordinate, chunk);
            }
            return added;
        }
    }

    /// <summary>
    /// Clears streamMapCache
    /// </summary>
    public void ClearStreamMapCache()
    {
        // Only the stream-map and influence caches are cleared. Chunk caches, canonicals and
        // databases stay as they are. Small influence reloads from streamInfluenceDatabase on its
        // next read.
        this.streamMapCache?.ClearCache();
        this.largeStreamMapCache?.ClearCache();
        this.smallStreamInfluenceCache?.Clear();
        this.largeStreamInfluenceCache?.Clear();
        this.api.Logger.Notification("WatershedsMod: Stream map caches cleared");
    }

    /// <summary>
    /// Releases database connections and caches. Called on game exit.
    /// </summary>
    public void Dispose()
    {
        // The event handler and tick listener are unhooked first, so no unload flush or sweep runs
        // against caches that are cleared and nulled below.
        if (this.api?.Event != null)
        {
            this.api.Event.ChunkColumnUnloaded -= this.OnChunkColumnUnloaded;
            if (this.largeCanonicalSweepListenerId != 0)
            {
                this.api.Event.UnregisterGameTickListener(this.largeCanonicalSweepListenerId);
                this.largeCanonicalSweepListenerId = 0;
            }
        }

        // The monitor is disposed before the stream-map caches it watches.
        this.streamMapCachePressureMonitor?.Dispose();

        this.smallChunkMemoryCache?.Clear();
        this.largeChunkMemoryCache?.Clear();
        this.smallChunkTypeCache?.Clear();
        this.largeChunkTypeCache?.Clear();
        this.smallChunkNeighbourCache?.Clear();
        this.largeChunkNeighbourCache?.Clear();
        this.smallDrainAreaLargeEnoughChunkCache?.Clear();
        this.largeDrainAreaLargeEnoughChunkCache?.Clear();
        this.smallIsStreamPossibleChunkCache?.Clear();
        this.largeIsStreamPossibleChunkCache?.Clear();
        this.smallReachableApronCache?.Clear();
        this.largeReachableApronCache?.Clear();
        this.smallStreamInfluenceCache?.Clear();
        this.largeStreamInfluenceCache?.Clear();
        this.streamMapCache?.Dispose();
        this.largeStreamMapCache?.Dispose();

        this.smallCanonicalInstances?.Clear();
        this.largeCanonicalInstances?.Clear();
        this.smallInstanceLocks?.Clear();
        this.largeInstanceLocks?.Clear();
        this.smallStreamInfluenceLocks?.Clear();
        this.largeStreamInfluenceLocks?.Clear();

        // The databases are disposed and then every field is nulled. Later calls to the getters
        // that check for null then return null or false.
        this.chunkDatabase?.Dispose();
        this.streamMapDatabase?.Dispose();
        this.smallChunkMemoryCache = null;
        this.largeChunkMemoryCache = null;
        this.smallChunkTypeCache = null;
        this.largeChunkTypeCache = null;
        this.smallChunkNeighbourCache = null;
        this.largeChunkNeighbourCache = null;
        this.smallDrainAreaLargeEnoughChunkCache = null;
        this.largeDrainAreaLargeEnoughChunkCache = null;
        this.smallIsStreamPossibleChunkCache = null;
        this.largeIsStreamPossibleChunkCache = null;
        this.smallReachableApronCache = null;
        this.largeReachableApronCache = null;
        this.smallStreamInfluenceCache = null;
        this.largeStreamInfluenceCache = null;
        this.streamMapCache = null;
        this.largeStreamMapCache = null;
        this.chunkDatabase = null;
        this.streamInfluenceDatabase = null;
        this.streamMapDatabase = null;
    }
}
