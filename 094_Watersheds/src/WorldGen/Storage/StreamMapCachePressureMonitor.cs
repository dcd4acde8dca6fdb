using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using Microsoft.Extensions.Caching.Memory;
using Vintagestory.API.Common;

namespace Watersheds.WorldGen.Storage;

/// <summary>
/// Reclaims the stream-map <see cref="MemoryCache"/> entries under heap pressure.
/// </summary>
/// <remarks>
/// <para>
/// The large cache holds kilobytes of geometry per entry, but
/// <c>MemoryCacheOptions.SizeLimit</c> counts entries, not bytes - so the count ceiling
/// (~128 entries per cache) routinely lets worst-case gigabytes survive while telling no
/// one. Both caches are constructed without <c>TrackStatistics</c>, so resident size
/// cannot even be measured; and timer-driven trims are ignored once the heap is already
/// under real pressure, which is exactly when memory must come back. This monitor closes
/// that gap by acting on a signal the GC computes for free: the post-Gen2 heap-load
/// percentage.
/// </para>
/// <para>
/// A finalizable object runs its finalizer after each Gen2 ("full") collection - .NET 5's
/// <c>MemoryMonitor</c> uses the same mechanism. Under genuine memory pressure Gen2s run
/// back to back, so cleanup fires at the heap's true reclaim rate, and in an idle no-GC
/// window they stop - being idle means the monitor stops too. <see cref="Start"/> must be
/// called after every <see cref="Microsoft.Extensions.Caching.Memory.MemoryCache"/> this
/// monitor will consult exists: referencing them in the finalizer closure is what keeps
/// both alive for the remove-on-exit lifetime.
/// </para>
/// </remarks>
public sealed class StreamMapCachePressureMonitor : IDisposable
{
    // Heap-load percentage thresholds (post-Gen2 heap size as a fraction of
    // GCMemoryInfo.HighMemoryLoadThresholdBytes - the budget the GC itself derived from
    // the container/machine limit). Matched to mid-game chunk cost: ~2.5 MB/chunk for
    // biome tiles, voting buffers, stream-map points at mean resolution, colliders.
    private const double LightThreshold = 0.75;
    /// <summary>
    /// The thresholds are checked from the heaviest down, so the highest band that is reached
    /// decides the trim.
    /// </summary>
    private const double MediumThreshold = 0.85;
    private const double HeavyThreshold = 0.95;

    private const double LightCompactPercent = 0.25;
    private const double MediumCompactPercent = 0.50;
    private const double HeavyCompactPercent = 1.0;

    private readonly MemoryCache smallMemoryCache;
    private readonly MemoryCache largeMemoryCache; 
    // The number of entries [small/large]CacheMaps are guaranteed to have less than anyways.
    private readonly int minimumEntries;
    /// <summary>
    /// This is volatile because Dispose and the finalizer thread read it on different threads.
    /// </summary>
    private volatile bool stopped;

    public StreamMapCachePressureMonitor(MemoryCache smallStreamMapCache,
        MemoryCache largeStreamMapCache,
        int minimumEntries,
        ILogger? logger = null)
    {
        smallMemoryCache = smallStreamMapCache;
        largeMemoryCache = largeStreamMapCache;
        this.minimumEntries = Math.Max(0, minimumEntries);
    }

    /// <summary>
    /// Arms the Gen2 callback. Must run after both caches exist (see the class remarks).
    /// </summary>
    public void Start()
    {
        // The registration is never stored. Only the finalizer queue keeps the callback object
        // alive.
        Gen2GcCallback.Register(OnGen2Collected);
    }

    public void Dispose()
    {
        // Stopping takes effect after the next Gen2, when the callback returns false.
        stopped = true;
    }

    private bool OnGen2Collected()
    {
        if (stopped)
        {
            // Returning false seals the callback out; nothing in this class queues Gen2s,
            // so a stopped monitor costs no further collections.
            return false;
        }

        double heapLoad;
        try
        {
            GCMemoryInfo info = GC.GetGCMemoryInfo();
            long limit = info.HighMemoryLoadThresholdBytes;
            if (limit <= 0)
            {
                // No GC-derived budget on this host (pure managed 32-bit has no VM limit
                // API to consult): skip. Below ~512 MB total the thresholds would sit
                // under idle heap size and compact continuously.
                return true;
            }
            // For example, a load of 0.9 falls in the medium band and compacts 50%.
            heapLoad = info.HeapSizeBytes / (double)limit;
        }
        catch
        {
            return true;
        }

        double compactPercent;
        if (heapLoad >= HeavyThreshold)
        {
            compactPercent = HeavyCompactPercent;
        }
        else if (heapLoad >= MediumThreshold)
        {
            compactPercent = MediumCompactPercent;
        }
        else if (heapLoad >= LightThreshold)
        {
            compactPercent = LightCompactPercent;
        }
        else
        {
            return true;
        }

        try
        {
            // Small cache is where the runaway cost lives (4560 * 16 tiles = 72k entries
            // in one bounded cache); trim it aggressively. The large cache mostly holds
            // brief entries already bounded to the largeCooldown window, but a heavy-class
            // trim sheds those too when memory is critical.
            int smallEvicted = CompactWithFloor(smallMemoryCache, compactPercent);
            int largeEvicted = CompactWithFloor(largeMemoryCache, compactPercent);
        }
        catch
        {
            // Swallowed: Compact can race cache disposal during shutdown, and a finalizer
            // must never throw.
        }
        return true;
    }

    private int CompactWithFloor(MemoryCache? cache, double requestedPercent)
    {
        if (cache == null)
        {
            return 0;
        }

        int count = cache.Count;
        // minimumEntries is a floor. The trim never tries to take a cache below it.
        int evictable = count - minimumEntries;
        if (evictable <= 0)
        {
            return 0;
        }

        double floorPercent = evictable / (double)count;
        // For example, with 100 entries, a floor of 40 and a heavy request of 1.0, the percentage
        // is clamped to 0.6.
        double effective = Math.Min(requestedPercent, floorPercent);
        if (effective <= 0)
        {
            return 0;
        }

        int before = count;
        cache.Compact(effective);
        int after = cache.Count;
        // This is clamped at zero because other threads can add entries during Compact.
        return Math.Max(0, before - after);
    }

    /// <summary>
    /// A finalizable object that re-arms itself after each callback - the .NET 5
    /// <c>MemoryMonitor</c> pattern. The reference graph closes over the owning
    /// monitor (and through it both caches) for that object's whole lifetime.
    /// </summary>
    private sealed class Gen2GcCallback : CriticalFinalizerObject
    {
        private readonly Func<bool> callback;
        private Gen2GcCallback(Func<bool> callback) => this.callback = callback;

        ~Gen2GcCallback()
        {
            // The object is not re-registered during shutdown, so the chain ends.
            if (Environment.HasShutdownStarted)
            {
                // Mid-shutdown the caches may already be gone; releasing costs nothing
                // then, since the CLR is tearing the process down.
                return;
            }

            bool rearm;
            try
            {
                rearm = callback();
            }
            catch
            {
                // A throwing finalizer tears down the whole runtime, so any failure that
                // escapes the callback is contained here and the callback stays armed.
                rearm = true;
            }

            if (rearm)
            {
                // Re-register so the finalizer runs again after the next collection,
                // keeping callbacks chained while pressure persists.
                GC.ReRegisterForFinalize(this);
            }
        }

        /// <summary>
        /// The new instance is dropped at once. It becomes finalizable garbage that the next full
        /// collection finalizes.
        /// </summary>
        public static void Register(Func<bool> callback) => new Gen2GcCallback(callback);
    }
}
