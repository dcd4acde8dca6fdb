using System.Collections.Concurrent;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.SpatialRegions;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

/// <summary>
///     Manages all regions and provides work distribution across threads.
/// </summary>
public class RegionManager
{
    /// <summary>
    ///     All regions, keyed by (regionX, regionZ) in region coordinates.
    ///     Regions are created lazily when work is pushed to them.
    /// </summary>
    private readonly ConcurrentDictionary<(int regionX, int regionZ), SpatialRegion> _regions = new();

    /// <summary>
    ///     Regions that currently have uncompleted work, keyed by (regionX, regionZ).
    ///     Separated from the main region dictionary so worker threads can scan a small,
    ///     dense collection instead of iterating over potentially thousands of world regions.
    /// </summary>
    private readonly ConcurrentDictionary<(int regionX, int regionZ), SpatialRegion> _activeRegions = new();

    /// <summary>
    ///     Callback invoked each time work is successfully pushed to any region.
    /// </summary>
    private volatile Action? _onWorkAdded;

    /// <summary>
    ///     Set the callback to invoke when work is added to any region.
    /// </summary>
    public void SetWorkAddedCallback(Action callback)
    {
        _onWorkAdded = callback;
    }

    /// <summary>
    ///     Gets or creates a region for the given region coordinates.
    /// </summary>
    public SpatialRegion GetOrCreateRegion(int regionX, int regionZ)
    {
        // GetOrAdd may run the factory on more than one racing thread, but only one SpatialRegion
        // is stored and returned to all callers, so every push for a coordinate lands in the same
        // queue.
        return _regions.GetOrAdd((regionX, regionZ), key => new SpatialRegion(key.regionX, key.regionZ));
    }

    /// <summary>
    ///     Tries to get an existing region without creating a new one.
    /// </summary>
    public SpatialRegion? TryGetRegion(int regionX, int regionZ)
    {
        return _regions.TryGetValue((regionX, regionZ), out SpatialRegion? region) ? region : null;
    }

    /// <summary>
    ///     Pushes a work item to its appropriate region's front queue.
    /// </summary>
    public void Push(WorkItem item)
    {
        (int regionX, int regionZ) = SpatialRegion.GetRegionForWorkItem(item);
        SpatialRegion region = GetOrCreateRegion(regionX, regionZ);
        // A push the region rejects neither marks the region active nor wakes waiting workers.
        if (region.TryPush(item))
        {
            // Marking the region active after the push succeeds means a scanner that pruned it a
            // moment earlier sees it again; TryAdd is a no-op if it is already listed.
            _activeRegions.TryAdd((regionX, regionZ), region);
            try
            {
                // Read once from the volatile field, so a callback swapped in concurrently is
                // either fully used or not at all.
                _onWorkAdded?.Invoke();
            }
            catch (ObjectDisposedException _)
            {
                // Another thread's crash handler is concurrently tearing down the
                // condition. Benign — ignore.
            }
        }
    }

    /// <summary>
    ///     Pushes a work item to the back of its appropriate region's queue.
    ///     Used for re-queuing items that need to wait behind their conflicts.
    /// </summary>
    public void PushToBack(WorkItem item)
    {
        (int regionX, int regionZ) = SpatialRegion.GetRegionForWorkItem(item);
        SpatialRegion region = GetOrCreateRegion(regionX, regionZ);
        // Re-queued items do not raise the work-added callback, so waiting workers are not woken
        // by them.
        if (region.TryPushToBack(item))
        {
            _activeRegions.TryAdd((regionX, regionZ), region);
        }
    }

    /// <summary>
    ///     Gets all regions currently managed.
    /// </summary>
    public IEnumerable<SpatialRegion> GetAllRegions()
    {
        return _regions.Values;
    }

    /// <summary>
    ///     Gets total approximate work count across all regions.
    /// </summary>
    public int GetTotalApproximateCount()
    {
        var total = 0;
        // Sums every known region, not just the active ones, and each count may change during the
        // loop, so the total is only approximate.
        foreach (SpatialRegion region in _regions.Values)
        {
            total += region.ApproximateCount;
        }

        return total;
    }

    /// <summary>
    ///     Checks if any regions have pending work.
    /// </summary>
    public bool HasAnyWork()
    {
        // Only active regions are scanned; a region holding work is always re-added to the active
        // set after its push succeeds.
        foreach (SpatialRegion region in _activeRegions.Values)
        {
            if (region.ApproximateCount > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     Checks if the given work item is present in any region's queue.
    ///     Uses the region coordinates in the item itself to direct the lookup,
    ///     so the caller does not need to know which region to search.
    /// </summary>
    public bool ContainsWorkItem(WorkItem item)
    {
        (int regionX, int regionZ) = SpatialRegion.GetRegionForWorkItem(item);
        SpatialRegion? region = TryGetRegion(regionX, regionZ);
        // A region that was never created cannot hold the item, so no region is created for a
        // lookup.
        if (region == null)
        {
            return false;
        }

        return region.Contains(item);
    }

    /// <summary>
    ///     Finds a region with pending work that has a free thread slot.
    ///     Uses work-stealing distribution to ensure all threads can find work:
    ///     each thread starts its scan at a rotating offset based on its managed
    ///     thread ID, so threads preferentially claim different regions before
    ///     converging on the same one.
    ///     Automatically prunes regions with zero approximate count to avoid rescanning.
    /// </summary>
    public SpatialRegion? FindActiveRegionWithWorkDistributed()
    {
        var scanned = 0;
        var pruned = 0;

        // Distribute starting points: each thread begins scanning at a different
        // offset, so they naturally prefer different regions before converging.
        var threadId = Environment.CurrentManagedThreadId;
        // Only four distinct offsets exist; with offset 2 the thread skips the first two regions
        // that have work before trying to claim one.
        var startOffset = threadId % 4;
        var offsetIndex = 0;

        // First pass: try regions starting at the distributed offset.
        foreach (SpatialRegion region in _activeRegions.Values)
        {
            scanned++;
            if (region.ApproximateCount > 0)
            {
                // Skipped regions with work are revisited by the second pass, so the offset
                // changes order of preference, not which regions are eligible.
                if (offsetIndex < startOffset)
                {
                    offsetIndex++;
                    continue;
                }

                if (region.TryClaimThreadSlot())
                {
                    return region;
                }

                // Claim failed because the region's thread slots are full; move on rather than
                // prune, since it still has work.
                continue;
            }

            // Region has no work - opportunistically prune it if it is still empty.
            var regionX = region.RegionX;
            var regionZ = region.RegionZ;
            // The count is checked again and the region re-added if work arrived between the check
            // and the removal, so a concurrent push is not lost from the active set.
            if (region.ApproximateCount == 0 &&
                _activeRegions.TryRemove((regionX, regionZ), out _))
            {
                if (region.ApproximateCount > 0)
                {
                    _activeRegions.TryAdd((regionX, regionZ), region);
                }
                else
                {
                    pruned++;
                }
            }
        }

        // Second pass: if offset started > 0, also check the regions we skipped
        // as a fallback (in case no regions past the offset have work).
        if (startOffset > 0)
        {
            foreach (SpatialRegion region in _activeRegions.Values)
            {
                scanned++;
                if (region.ApproximateCount > 0 && region.TryClaimThreadSlot())
                {
                    return region;
                }
            }
        }

        // If we found no work but there are regions with work, some is claimed.
        if (!_activeRegions.IsEmpty)
        {
            var hasWorkRegions = false;
            var hasAvailableSlots = false;
            foreach (SpatialRegion region in _activeRegions.Values)
            {
                if (region.ApproximateCount > 0)
                {
                    hasWorkRegions = true;
                    if (region.ActiveThreadCount < 3)
                    {
                        hasAvailableSlots = true;
                        break;
                    }
                }
            }
        }

        // Null means no region with work had a free slot; callers cannot tell that apart from
        // there being no work at all.
        return null;
    }

    /// <summary>
    ///     Removes all regions, discarding the work queued in them.
    ///     Used on abort/restart to discard work from a killed generation.
    /// </summary>
    public void Clear()
    {
        // Active regions are cleared first so a scanner never finds an active region that is no
        // longer in the main dictionary.
        _activeRegions.Clear();
        _regions.Clear();
    }
}
