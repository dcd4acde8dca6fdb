using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Linq;
using Vintagestory.API.Server;
using Watersheds.WorldGen.WatershedChunks;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.SpatialRegions;

/// <summary>
/// A 24x24 chunk region in space with its own independent work queue.
/// 
/// Thread safety: Fully thread-safe for concurrent operations:
/// - TryPush: protected by dictionary lock
/// - TryPop: protected by dictionary lock, atomically claims a work unit
/// - TryPeek: read-only
/// - Multiple threads can process the same region simultaneously
/// - Workers can peek any non-blocked work unit, not just specific levels
/// 
/// Each region keeps one queue per work unit.
/// Workers pull work from regions without needing to scan the entire world.
/// 
/// RACE CONDITION PROTECTION:
/// 1. TryPush uses a per-work-unit dictionary and linked list to track queued items.
///    Pushing a duplicate work item (same ChunkX, ChunkZ, WorkUnit) will be ignored.
///    This prevents work loss when neighbor chunks update regions during active processing.
/// 2. TryPush either (A) adds a new work item to the queue, or (B) moves the existing work item to the front of the queue.
/// </summary>
public class SpatialRegion
{
    public const int REGION_SIZE = 24;
    public readonly int RegionX;
    public readonly int RegionZ;

    /// <summary>
    /// Each array below has one slot per work unit, so every TargetWorkUnit must lie in
    /// 0..TOTAL_WORK_UNITS_COUNT-1 or indexing throws.
    /// </summary>
    private readonly LinkedList<WorkItem>[] _workLists; // Index by TargetWorkUnit
    /// <summary>
    /// A list and its tracker are always changed together under the same lock; a node in the list
    /// without a tracker entry could never be found for reordering or duplicate detection.
    /// </summary>
    private readonly Dictionary<WorkItem, LinkedListNode<WorkItem>>[] _nodeTrackers; // Index by TargetWorkUnit, for faster lookup if an identical work item is pushed twice
    private readonly object[] _listLocks; // Per-list locks (accessed through Monitor.Enter/Exit)
    /// <summary>
    /// Changed with Interlocked outside the list locks, so it can briefly differ from the true
    /// number of queued items.
    /// </summary>
    private int _approximateCount;
    private int _activeThreadCount; // Count of threads currently working in this region (only using Volatile read/write/CompareExchange)

    public int ActiveThreadCount => Volatile.Read(ref _activeThreadCount);
    public int ApproximateCount => Volatile.Read(ref _approximateCount);
    /// <summary>
    /// TryClaimThreadSlot enforces this cap with a compare-and-swap loop, so the count never rises
    /// above it through that path.
    /// </summary>
    public const int MaxThreadsPerRegion = 3; // Max threads that can simultaneously work in this region

    /// <summary>
    /// Returns EARLIEST_UNKNOWN (int.MaxValue) when the region is empty, never -1, so callers
    /// comparing work units treat an empty region as later than any real one.
    /// </summary>
    public int EarliestWorkUnit
    {
        get
        {
            // Check cached value first
            int cached = Volatile.Read(ref _earliestWorkUnit);
            // The cache may still name a list that has since been emptied; that is tolerated here,
            // and TryPeek and TryPop verify the list under its lock.
            if (cached != EARLIEST_UNKNOWN)
                return cached;

            // Cache invalidated or never calculated - use sequential search
            int earliestIndex = GetOrFindEarliestWorkUnit();
            if (earliestIndex < 0)
                return EARLIEST_UNKNOWN;

            return earliestIndex;
        }
    }

    /// <summary>
    /// Constructor for creating a new spatial region at specific coordinates
    /// </summary>
    public SpatialRegion(int regionX, int regionZ)
    {
        RegionX = regionX;
        RegionZ = regionZ;

        int totalWorkUnits = WorkUnitDefinitions.TOTAL_WORK_UNITS_COUNT; // Number of work units
        _workLists = new LinkedList<WorkItem>[totalWorkUnits];
        _nodeTrackers = new Dictionary<WorkItem, LinkedListNode<WorkItem>>[totalWorkUnits];
        _listLocks = new object[totalWorkUnits];

        for (int i = 0; i < totalWorkUnits; i++)
        {
            _workLists[i] = new LinkedList<WorkItem>();
            _nodeTrackers[i] = new Dictionary<WorkItem, LinkedListNode<WorkItem>>();
            _listLocks[i] = new object();
        }
    }

    public override string ToString()
    {
        return $"SpatialRegion[{RegionX},{RegionZ}] (Count={ApproximateCount}, Earliest={EarliestWorkUnit})";
    }

    /// <summary>
    /// Only lowered by pushes and reset to the sentinel once a list empties, so a cached value is a
    /// hint and never proof that the list has work.
    /// </summary>
    private int _earliestWorkUnit = EARLIEST_UNKNOWN; // Caches index of earliest non-empty list for faster iteration
    private const int EARLIEST_UNKNOWN = int.MaxValue; // Sentinel value meaning earliest workunit number is unknown, it needs to be recalculated by scanning workunits in order

    #region Thread Slot Management

    /// <summary>
    /// Attempt to claim a thread slot for this region.
    /// Returns true if a slot was claimed (caller must call ReleaseThreadSlot when done).
    /// Returns false if region already has MaxThreadsPerRegion active threads.
    /// </summary>
    public bool TryClaimThreadSlot()
    {
        // Fast pre-check avoids unnecessary CAS attempts when clearly at capacity
        int current = Volatile.Read(ref _activeThreadCount);
        // If another thread wins the race, the loop retries with the value it saw, and gives up
        // once that value reaches the cap.
        while (current < MaxThreadsPerRegion)
        {
            int witness = Interlocked.CompareExchange(
                ref _activeThreadCount,
                current + 1,
                current);

            if (witness == current)
                return true; // Successfully claimed

            current = witness; // Another thread changed it, retry with updated value
        }
        return false; // At capacity
    }

    /// <summary>
    /// Release a thread slot. Must be called after TryClaimThreadSlot returns true.
    /// </summary>
    public void ReleaseThreadSlot()
    {
        // A release without a matching claim would drive the count below zero; the
        // compare-and-swap below puts it back to 0 only if nothing else changed it first.
        int result = Interlocked.Decrement(ref _activeThreadCount);

        // Safety check - should never go negative
        if (result < 0)
            Interlocked.CompareExchange(ref _activeThreadCount, 0, result);
    }

    #endregion

    #region Region Assignment Operations

    /// <summary>
    /// Determine which small-resolution region a small-resolution chunk belongs to.
    /// A coordinate is (chunkX, chunkZ) and corresponds to the bottom corner of the chunk.
    /// A chunk has size (256, 256, 32).
    /// </summary>
    public static (int regionX, int regionZ) GetRegionForSmallChunk(int smallChunkX, int smallChunkZ)
    {
        // Integer division rounds toward zero, so negative chunk coordinates -23..23 all land in
        // region 0 on that axis, making region 0 wider than the others.
        int regionX = smallChunkX / REGION_SIZE;
        int regionZ = smallChunkZ / REGION_SIZE;
        return (regionX, regionZ);
    }

    /// <summary>
    /// Determine which small-resolution region a large-resolution chunk belongs to.
    /// A coordinate is (chunkX, chunkZ) and corresponds to the bottom corner of the chunk.
    /// A large-resolution chunk has size (512, 512, 256), which is (2, 2, 8) the size of a small-resolution chunk.
    /// </summary>
    public static (int regionX, int regionZ) GetRegionForLargeChunk(int largeChunkX, int largeChunkZ)
    {
        // Convert large chunk coords to small chunk coords, then to region
        int smallChunkX = largeChunkX * 2;
        // One large chunk covers 2x2 small chunks, so large chunk 12 becomes small chunk 24, which
        // is region 1.
        int smallChunkZ = largeChunkZ * 2;
        return GetRegionForSmallChunk(smallChunkX, smallChunkZ);
    }

    /// <summary>
    /// Determine which region a work item belongs to based on its chunk coordinates and scale.
    /// </summary>
    public static (int regionX, int regionZ) GetRegionForWorkItem(WorkItem item)
    {
        if (item.IsLargeScale)
            return GetRegionForLargeChunk(item.ChunkX, item.ChunkZ);
        else
            return GetRegionForSmallChunk(item.ChunkX, item.ChunkZ);
    }

    #endregion

    /// <summary>
    /// Waiting item management for stalled tasks (work items that have been popped but are waiting on dependencies).
    /// Remove items once they're no longer waiting on anything.
    /// </summary>
    private readonly ConcurrentDictionary<WorkItemKey, WaitingItemInfo> _waitingItems = new();
    /// <summary>
    /// Key is (dependency chunk X, chunk Z, work unit); a waiter may be stored here in a different
    /// region from the one that holds its _waitingItems entry.
    /// </summary>
    private readonly ConcurrentDictionary<(int, int, int), ConcurrentDictionary<WorkItemKey, SpatialRegion>> _dependencyWaiters = new(); // Inner dictionary is used as a set of waiters, each mapped to the region holding its waiting item

    /// <summary>
    /// Check if a work item has previously popped and is now waiting on its dependencies
    /// </summary>
    public bool IsWaitingForDependencies(WorkItemKey key)
    {
        return _waitingItems.ContainsKey(key);
    }

    /// <summary>
    /// Register a work item as needing to wait for dependencies to complete.
    /// This should be called when an item cannot proceed immediately.
    /// </summary>
    /// <param name="item">The work item that needs to wait</param>
    /// <param name="dependencyCount">Number of dependencies this item is waiting on</param>
    /// <returns>WaitingItemInfo if successfully registered, null if already registered (race condition)</returns>
    public WaitingItemInfo RegisterWaitingItem(WorkItem item, int dependencyCount)
    {
        // Ignores any key already present, so a second registration never resets the remaining
        // count of the first.
        var key = new WorkItemKey(item);
        var info = new WaitingItemInfo(item, dependencyCount);

        // Try to add - if already exists (race condition), return null
        if (_waitingItems.TryAdd(key, info))
            return info;
        else
            return null;
    }

    /// <summary>
    /// Register that a work item is waiting on a specific dependency within this spatial region.
    /// </summary>
    /// <param name="waiterKey">Key of the work item waiting</param>
    /// <param name="waiterRegion">Region holding the waiting work item</param>
    public void RegisterDependencyWaiter(int dependencyChunkX, int dependencyChunkZ, int dependencyWorkUnit, WorkItemKey waiterKey, SpatialRegion waiterRegion)
    {
        var key = (dependencyChunkX, dependencyChunkZ, dependencyWorkUnit);
        // One dictionary is created per dependency and is never removed here, even after it
        // empties, so its key keeps appearing in the summaries with a count of zero.
        var waitingSet = _dependencyWaiters.GetOrAdd(key, CreateWaiterDictionary);
        waitingSet.TryAdd(waiterKey, waiterRegion);
    }

    /// <summary>
    /// Factory lambda for creating waiter dictionaries. Static to avoid closure allocation.
    /// </summary>
    private static readonly Func<(int, int, int), ConcurrentDictionary<WorkItemKey, SpatialRegion>> CreateWaiterDictionary =
        static _ => new ConcurrentDictionary<WorkItemKey, SpatialRegion>(concurrencyLevel: 1, capacity: 4);

    /// <summary>
    /// Call this when a work unit completes to thereby notify dependent work items being held within this region
    /// </summary>
    /// <param name="chunkX">X coordinate of the completed work item's chunk</param>
    /// <param name="chunkZ">Z coordinate of the completed work item's chunk</param>
    /// <param name="completedWorkUnit">The completed work unit</param>
    /// <param name="pushAction">Action to execute when an item is ready to push</param>
    public void NotifyDependencyComplete(int chunkX, int chunkZ, int completedWorkUnit, Action<WorkItem> pushAction)
    {
        var key = (chunkX, chunkZ, completedWorkUnit);
        if (!_dependencyWaiters.TryGetValue(key, out var waiters))
            return; // No one waiting for this dependency

        // Process each waiting work item
        foreach (var kvp in waiters)
        {
            WorkItemKey waiterKey = kvp.Key;
            SpatialRegion waiterRegion = kvp.Value;

            // Taking the waiter out first means a waiter is counted only once per dependency, even
            // when several threads report the same completion.
            if (waiters.TryRemove(waiterKey, out _) &&
                waiterRegion._waitingItems.TryGetValue(waiterKey, out var waitingInfo))
            {
                int remaining = Interlocked.Decrement(ref waitingInfo.RemainingDependencies);
                // Only the thread whose decrement reaches exactly zero goes on; the TryRemove
                // below then lets a single caller push the item.
                if (remaining == 0) // Item is now ready to execute
                {
                    // Clean up the waiting item
                    if (waiterRegion._waitingItems.TryRemove(waiterKey, out _))
                    {
                        pushAction(waitingInfo.Item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Remove a work item from the list of waiters for a specific dependency.
    /// Used when a waiting task times out and is pushed back to its original spatial region.
    /// </summary>
    /// <returns>True if the waiter was found and removed, false otherwise</returns>
    public bool RemoveDependencyWaiter(int dependencyChunkX, int dependencyChunkZ, int dependencyWorkUnit, WorkItemKey waiterKey)
    {
        var key = (dependencyChunkX, dependencyChunkZ, dependencyWorkUnit);
        if (!_dependencyWaiters.TryGetValue(key, out var waiters))
            return false; // No waiters registered for this dependency

        // Removes the waiter only from this dependency's set; the waiting item's remaining count
        // stays unchanged.
        return waiters.TryRemove(waiterKey, out _);
    }

    /// <summary>
    /// Atomically decrement a waiting item's dependency count and push it if ready.
    /// Must be called on the SpatialRegion that owns the waiter's _waitingItems.
    /// </summary>
    public bool TryDecrementWaitingItem(WorkItemKey waiterKey, Action<WorkItem> pushAction)
    {
        // Returns false only when the item is no longer waiting. It returns true even when
        // dependencies are still outstanding and nothing was pushed.
        if (!_waitingItems.TryGetValue(waiterKey, out var waitingInfo))
            return false;

        int remaining = Interlocked.Decrement(ref waitingInfo.RemainingDependencies);
        if (remaining == 0 && _waitingItems.TryRemove(waiterKey, out _))
        {
            pushAction(waitingInfo.Item);
        }
        return true;
    }

    /// <summary>
    /// Clear all waiting items and dependency waiters from this region
    /// </summary>
    public void ClearWaitingItems()
    {
        // The queued work lists and thread slots are left untouched; only dependency tracking is
        // reset.
        _waitingItems.Clear();
        _dependencyWaiters.Clear();
    }

    /// <summary>
    /// Force remove a waiting item - used for cleanup when upstream chunks are missing
    /// </summary>
    public void ForceRemoveWaitingItem(WorkItemKey key)
    {
        _waitingItems.TryRemove(key, out _);
    }

    /// <summary>
    /// Remove a waiter from all dependency entries - used when timing out a waiting item
    /// </summary>
    public void RemoveWaiterFromAllDependencies(WorkItemKey waiterKey)
    {
        // Has to scan every dependency entry because there is no reverse index from a waiter to
        // its dependencies.
        foreach (var dependencyEntry in _dependencyWaiters)
        {
            dependencyEntry.Value.TryRemove(waiterKey, out _);
        }
    }

    /// <summary>
    /// Get count of waiting items in this region
    /// </summary>
    public int WaitingItemCount => _waitingItems.Count;

    /// <summary>
    /// Get count of distinct dependencies being waited on in this region
    /// </summary>
    public int DependencyWaiterCount
    {
        get
        {
            int count = 0;
            foreach (var entry in _dependencyWaiters)
            {
                // Emptied sets stay in the map, so only sets that still hold a waiter are counted.
                if (!entry.Value.IsEmpty)
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// Optional diagnostic logger for dependency diagnostics.
    /// </summary>
    public static Action<string> DiagnosticLog { get; set; }

    /// <summary>
    /// Get detailed information about waiting items for diagnostic purposes
    /// </summary>
    public IEnumerable<(WorkItemKey Key, WaitingItemInfo Info)> GetWaitingItems()
    {
        foreach (var kvp in _waitingItems)
        {
            yield return (kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Get information about what dependencies are being waited on and by how many items
    /// </summary>
    public IEnumerable<((int ChunkX, int ChunkZ, int WorkUnit) Dependency, int WaiterCount)> GetDependencyWaiterSummary()
    {
        foreach (var kvp in _dependencyWaiters)
        {
            yield return (kvp.Key, kvp.Value.Count);
        }
    }

    /// <summary>
    /// Get detailed information about what's waiting for specific dependencies
    /// </summary>
    public IEnumerable<((int ChunkX, int ChunkZ, int WorkUnit) Dependency, IEnumerable<(WorkItemKey Waiter, int WaiterRegionX, int WaiterRegionZ)> Waiters)> GetDependencyWaiterDetails()
    {
        foreach (var kvp in _dependencyWaiters)
        {
            if (!kvp.Value.IsEmpty)
            {
                // Copied into a list so each yielded waiter collection is a snapshot taken at this
                // moment, not a live view of the concurrent set.
                var waiters = new List<(WorkItemKey, int, int)>();
                foreach (var waiterEntry in kvp.Value)
                {
                    waiters.Add((waiterEntry.Key, waiterEntry.Value.RegionX, waiterEntry.Value.RegionZ));
                }

                if (waiters.Count > 0)
                {
                    yield return (kvp.Key, waiters);
                }
            }
        }
    }

    /// <summary>
    /// Try to push a work item to this region's queue.
    /// 
    /// RACE CONDITION PROTECTION:
    /// Pushing a duplicate (same ChunkX, ChunkZ, WorkUnit) will be ignored.
    /// This prevents work loss when neighbor chunks keep updating regions during processing.
    /// </summary>
    public bool TryPush(WorkItem item)
    {
        int workUnit = item.TargetWorkUnit;

        bool isNewWork;
        // Item equality decides what counts as a duplicate; a repeat push never enqueues a second
        // copy, it only moves the existing node.
        lock (_listLocks[workUnit])
        {
            if (_nodeTrackers[workUnit].TryGetValue(item, out var existingNode))
            {
                // Item already exists, move it to the front of the queue:
                _workLists[workUnit].Remove(existingNode);    // Remove from its current position in the linked list
                // Re-adding the existing node keeps its tracker entry valid, so the dictionary
                // needs no update.
                _workLists[workUnit].AddFirst(existingNode);  // Re-add at the front of the linked list
                isNewWork = false;
            }
            else
            {
                // Item is new, just add it
                var node = _workLists[workUnit].AddFirst(item);
                _nodeTrackers[workUnit][item] = node;
                isNewWork = true;
            }
        }

        if (isNewWork)
            Interlocked.Increment(ref _approximateCount);

        // Optimization: Update the earliest work unit pointer if this is a lower number than what's cached
        int currentEarliest = Volatile.Read(ref _earliestWorkUnit);
        // Lowers the cached earliest unit without a lock; the loop stops once another thread has
        // stored a value that is already lower or equal.
        while (workUnit < currentEarliest)
        {
            int witness = Interlocked.CompareExchange(ref _earliestWorkUnit, workUnit, currentEarliest);
            if (witness == currentEarliest) break;
            currentEarliest = witness;
        }

        // Always returns true, since a duplicate still counts as a successful push.
        return true;
    }

    /// <summary>
    /// Push an item to this region, placing it at the back of the queue.
    /// Unlike TryPush which places at front (high priority), this places at back (low priority).
    /// Used for distance mismatch cases where the item needs work from a different region first.
    /// </summary>
    public bool TryPushToBack(WorkItem item)
    {
        int workUnit = item.TargetWorkUnit;

        bool isNewWork;
        lock (_listLocks[workUnit])
        {
            if (_nodeTrackers[workUnit].TryGetValue(item, out var existingNode))
            {
                // Item already exists, move it to the back of the queue:
                _workLists[workUnit].Remove(existingNode);    // Remove from its current position
                // A duplicate is moved behind everything else in its list, even if it was pushed
                // earlier at the front.
                _workLists[workUnit].AddLast(existingNode);   // Re-add at the back
                isNewWork = false;
            }
            else
            {
                // Item is new, add it to the back (low priority)
                var node = _workLists[workUnit].AddLast(item);
                _nodeTrackers[workUnit][item] = node;
                isNewWork = true;
            }
        }

        if (isNewWork)
            Interlocked.Increment(ref _approximateCount);

        // Optimization: Update the earliest work unit pointer if this is a lower number than what's cached
        // This ensures workers checking EarliestWorkUnit won't skip over this region
        int currentEarliest = Volatile.Read(ref _earliestWorkUnit);
        // Pushing to the back still has to lower the cache, or a region whose only work is here
        // could stay marked unknown and be passed over.
        while (workUnit < currentEarliest)
        {
            int witness = Interlocked.CompareExchange(ref _earliestWorkUnit, workUnit, currentEarliest);
            if (witness == currentEarliest) break;
            currentEarliest = witness;
        }

        return true;
    }

    /// <summary>
    /// Try to peek at the highest priority work item available in this region's queue.
    /// Finds the first available non-empty work unit list, preferring lower work unit numbers.
    /// </summary>
    public bool TryPeek(out WorkItem item)
    {
        int earliestUnit = GetOrFindEarliestWorkUnit();
        if (earliestUnit < 0)
        {
            item = default;
            return false;
        }

        lock (_listLocks[earliestUnit])
        {
            var node = _workLists[earliestUnit].First;
            if (node == null)
            {
                item = default;
                // The list emptied after the cached index was read, so the cache is reset and the
                // next call does a full scan.
                Volatile.Write(ref _earliestWorkUnit, EARLIEST_UNKNOWN);
                return false;
            }

            item = node.Value;
            return true;
        }
    }

    /// <summary>
    /// Try to pop the highest priority work item from this region's queue.
    /// </summary>
    public bool TryPop(out WorkItem item)
    {
        int earliestUnit = GetOrFindEarliestWorkUnit();
        if (earliestUnit < 0)
        {
            item = default;
            return false;
        }

        bool wasEarliestNowEmpty;

        lock (_listLocks[earliestUnit])
        {
            var node = _workLists[earliestUnit].First;
            if (node == null)
            {
                item = default;
                Volatile.Write(ref _earliestWorkUnit, EARLIEST_UNKNOWN); // Force recomputation
                return false;
            }

            item = node.Value;
            // Removing from the list and the tracker under the same lock keeps the two collections
            // in agreement.
            _workLists[earliestUnit].RemoveFirst();
            _nodeTrackers[earliestUnit].Remove(item);
        }

        Interlocked.Decrement(ref _approximateCount);

        // Taking the lock again means a push that arrived in between can keep the list non-empty,
        // in which case the cache is left alone.
        lock (_listLocks[earliestUnit])
        {
            wasEarliestNowEmpty = _workLists[earliestUnit].Count == 0;
        }

        if (wasEarliestNowEmpty)
        {
            // Invalidate cache for recalculation on next pop
            Interlocked.CompareExchange(ref _earliestWorkUnit, EARLIEST_UNKNOWN, earliestUnit);
        }

        return true;
    }

    /// <summary>
    /// Find the earliest non-empty work unit for this region, using sequential search to do so if necessary
    /// </summary>
    private int GetOrFindEarliestWorkUnit()
    {
        int cached = Volatile.Read(ref _earliestWorkUnit);

        // Try cached value first
        if (cached >= 0 && cached < WorkUnitDefinitions.TOTAL_WORK_UNITS_COUNT)
        {
            bool hasWork;
            lock (_listLocks[cached])
            {
                hasWork = _workLists[cached].Count > 0;
            }
            if (hasWork)
                return cached;

            Volatile.Write(ref _earliestWorkUnit, EARLIEST_UNKNOWN);
        }

        // Fall back to a sequential search
        for (int i = 0; i < _workLists.Length; i++)
        {
            bool hasWork;
            lock (_listLocks[i])
            {
                hasWork = _workLists[i].Count > 0;
            }

            if (hasWork)
            {
                // Stores the result only if the cache still holds the value read on entry, so a
                // concurrent lower push is not overwritten.
                Interlocked.CompareExchange(ref _earliestWorkUnit, i, cached);
                return i;
            }
        }

        Interlocked.CompareExchange(ref _earliestWorkUnit, EARLIEST_UNKNOWN, cached);
        // -1 means every list was empty during the scan; public callers map this to false or to
        // the sentinel.
        return -1;
    }

    /// <summary>
    /// Check if a specific work item is currently in this region's queue
    /// </summary>
    public bool Contains(WorkItem item)
    {
        int workUnit = item.TargetWorkUnit;
        lock (_listLocks[workUnit])
        {
            return _nodeTrackers[workUnit].ContainsKey(item);
        }
    }
}
