/*
 * Holds the coordinator's shared bookkeeping and the dependency logic the worker threads rely on.
 * Outside callers either queue work with PushIfReady or block with the Ensure methods. The Ensure
 * methods push a target unit and then process batches on the calling thread until storage shows
 * the chunk at that unit. Dependencies are resolved across two scales, where a large chunk covers
 * a 2x2 block of small chunks at half their coordinates, and across cardinal neighbors and
 * executor-supplied extended dependencies. Parked items are tracked per spatial region and
 * released through NotifyDependencyComplete. When items stay parked with nothing queued or
 * running, hang recovery replays completions, pushes missing units and breaks circular waits.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

using Watersheds.Profiling;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Terrain;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.SpatialRegions;

using static Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkUnitDefinitions;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkCoordinator;

/// <summary>
/// Coordinates parallel generation processing and queue management for watersheds.
/// Implements work-stealing to balance load across available processor cores.
/// Supports immediate dependency chaining - work units wait for their dependencies
/// and get pushed to workers as soon as dependencies complete.
/// Hybrid spatial region architecture - each coarse region has its own queue, other
/// spatially similar regions have their own worker limits and queues, spatially disparate
/// regions are way more likely to be pulled from for work.
/// </summary>
public partial class WorkCoordinator : IWorkCoordinatorContext, IDisposable
{
    /// <summary>
    /// Approximate queue size above which TryPushIfReadyUnderCap skips a push; PushIfReady itself
    /// has no limit.
    /// </summary>
    private const int PrefetchSoftCap = 4096;

    private WatershedGeneration watershedGeneration;
    private WatershedChunkStorage watershedChunkStorage;
    private ICoreServerAPI api;
    private readonly RegionManager regionManager;
    private readonly ExecutorFactory executorFactory;
    private bool disposed;
    /// <summary>
    /// Filled lazily by PushDelegate.
    /// </summary>
    private Action<WorkItem> _pushDelegate;

    public SmallWatershedChunk TryGetSmallChunk(int x, int z)
    {
        return watershedChunkStorage.GetSmall((x, z));
    }

    public LargeWatershedChunk TryGetLargeChunk(int x, int z)
    {
        return watershedChunkStorage.GetLarge((x, z));
    }


    /// <summary>
    /// Next unit a small chunk needs, which at some stages comes from its parent large chunk's
    /// progress instead of its own. A null chunk reads as -1 completed and a missing parent as 0.
    /// Callers classify the result with IsLargeScaleWorkUnit.
    /// </summary>
    private int GetEffectiveNextSmallChunkWorkUnit(SmallWatershedChunk smallChunk)
    {
        int localCompleted = smallChunk?.CompletedWorkUnit ?? -1;

        int firstSmallWork = WorkUnitDefinitions.SMALL_SLOPE_SAMPLE;
        if (localCompleted < firstSmallWork)
        {
            return firstSmallWork;
        }

        // Parent coordinates are half the small ones: small (9, 4) belongs to large (4, 2).
        int largeX = smallChunk.Coordinate.X / 2;
        int largeZ = smallChunk.Coordinate.Z / 2;

        LargeWatershedChunk largeChunk = TryGetLargeChunk(largeX, largeZ);
        int largeCompleted = largeChunk?.CompletedWorkUnit ?? 0;

        // Before main-stream validation: once the small chunk has finished its last pathing
        // iteration, it waits for the parent to run all of its validation restarts, so the
        // parent's next unit is returned instead.
        if (localCompleted < WorkUnitDefinitions.SMALL_MAIN_STREAM_VALIDATION_BASE)
        {
            int maxPathForThisGroup = WorkUnitDefinitions.SMALL_MAIN_STREAM_PATH_BASE
                                    + WorkUnitDefinitions.PathingIterations - 1;

            if (localCompleted >= maxPathForThisGroup)
            {
                int maxValidationForGroup = WorkUnitDefinitions.LARGE_MAIN_STREAM_VALIDATION_BASE
                                          + WorkUnitDefinitions.ValidationRestarts - 1;
                if (largeCompleted < maxValidationForGroup)
                {
                    return largeCompleted + 1;
                }
            }
            return localCompleted + 1;
        }

        // Between the tributary stream and final preparation, the same holds against the parent's
        // final preparation.
        if (localCompleted < WorkUnitDefinitions.SMALL_FINAL_PREPARATION)
        {
            if (localCompleted >= WorkUnitDefinitions.SMALL_TRIBUTARY_STREAM &&
                largeCompleted < WorkUnitDefinitions.LARGE_FINAL_PREPARATION)
            {
                return largeCompleted + 1;
            }
            return localCompleted + 1;
        }

        return localCompleted + 1;
    }

    /// <summary>
    /// Queues a unit unless it lies outside the map or has already been reached; it does not look
    /// at the queue, the in-flight set or parked items.
    /// </summary>
    public void PushIfReady(int chunkX, int chunkZ, int targetWorkUnit)
    {
        bool isLarge = WorkUnitDefinitions.IsLargeScaleWorkUnit(targetWorkUnit);

        if (isLarge)
        {
            // A large chunk is checked through the first and last of its small children. For
            // example, large (10, 4) is checked through small (20, 8) and (21, 9), so a large
            // chunk only partly inside the map is rejected.
            int sx = chunkX * 2;
            int sz = chunkZ * 2;
            if (!IsSmallChunkInBounds(sx, sz) || !IsSmallChunkInBounds(sx + 1, sz + 1))
            {
                return;
            }
        }
        else if (!IsSmallChunkInBounds(chunkX, chunkZ))
        {
            return;
        }

        WorkItem workItem = new(chunkX, chunkZ, targetWorkUnit);

        WatershedChunk existing = isLarge ? TryGetLargeChunk(chunkX, chunkZ) : TryGetSmallChunk(chunkX, chunkZ);
        if (existing != null && existing.CompletedWorkUnit >= targetWorkUnit)
        {
            return;
        }

        regionManager.Push(workItem);
    }

    public void TryPushIfReadyUnderCap(int chunkX, int chunkZ, int targetWorkUnit)
    {
        // Uses the approximate total, so the cap is soft and can be passed slightly under
        // concurrent pushes.
        if (regionManager.GetTotalApproximateCount() >= PrefetchSoftCap)
        {
            return;
        }

        PushIfReady(chunkX, chunkZ, targetWorkUnit);
    }

    public WatershedGeneration GetWatershedGeneration()
    {
        return watershedGeneration;
    }


    public SmallWatershedChunk EnsureSmallChunkAtWorkUnit(int x, int z, int targetWorkUnit)
    {
        return EnsureChunkAtWorkUnitInternal(
            x, z, targetWorkUnit,
            isLarge: false,
            TryGetSmallChunk,
            IsSmallChunkInBounds);
    }

    public LargeWatershedChunk EnsureLargeChunkAtWorkUnit(int x, int z, int targetWorkUnit)
    {
        return EnsureChunkAtWorkUnitInternal(
            x, z, targetWorkUnit,
            isLarge: true,
            TryGetLargeChunk,
            IsLargeChunkInBounds);
    }

    /// <summary>
    /// Maps a stage to its last work unit, so a stage counts as reached only when every unit in it
    /// is done.
    /// </summary>
    public SmallWatershedChunk EnsureSmallChunkAtStage(int x, int z, GenerationStage stage)
    {
        int targetWorkUnit = WorkUnitDefinitions.GetLastWorkUnitForStage(stage);
        return EnsureSmallChunkAtWorkUnit(x, z, targetWorkUnit);
    }

    public LargeWatershedChunk EnsureLargeChunkAtStage(int x, int z, GenerationStage stage)
    {
        int targetWorkUnit = WorkUnitDefinitions.GetLastWorkUnitForStage(stage);
        return EnsureLargeChunkAtWorkUnit(x, z, targetWorkUnit);
    }


    /// <summary>
    /// Blocks the caller until the chunk reaches targetWorkUnit, with the calling thread processing
    /// region batches itself rather than only waiting. Returns null on shutdown or an out-of-range
    /// coordinate. Otherwise it returns the chunk as read when it met the target.
    /// </summary>
    private TChunk EnsureChunkAtWorkUnitInternal<TChunk>(
        int x,
        int z,
        int targetWorkUnit,
        bool isLarge,
        Func<int, int, TChunk> tryGetChunk,
        Func<int, int, bool> isInBounds)
        where TChunk : WatershedChunk
    {
        if (_shutdownRequested)
        {
            return null;
        }

        if (!isInBounds(x, z))
        {
            return null;
        }

        TChunk chunk = tryGetChunk(x, z);
        if (chunk != null && chunk.CompletedWorkUnit >= targetWorkUnit)
        {
            return chunk;
        }

        // Shutdown is checked again after the storage read, so a caller arriving during Dispose
        // never registers a waiter or pushes work.
        if (_shutdownRequested)
        {
            return null;
        }

        EnsureWorkersStarted();

        (int, int, bool) compositeKey = (x, z, isLarge);
        // Callers for the same chunk and scale share one waiter. UpdateTarget runs even when the
        // waiter already existed, so a second caller's target is applied too. The reference count
        // keeps the waiter alive until the last caller leaves.
        ChunkCompletionWaiter waiter = _completionWaiters.GetOrAdd(compositeKey, _ => new(targetWorkUnit));
        waiter.UpdateTarget(targetWorkUnit);
        waiter.IncrementRef();
        try
        {
            WorkItem workItem = new(x, z, targetWorkUnit);
            // Pushed unconditionally, whether or not the same item is already queued or running.
            regionManager.Push(workItem);

            int spinCount = 0;

            while (true)
            {
                if (_shutdownRequested)
                {
                    chunk = null;
                    break;
                }

                chunk = tryGetChunk(x, z);
                if (chunk != null && chunk.CompletedWorkUnit >= targetWorkUnit)
                {
                    break;
                }

                // A set waiter only prompts a fresh storage read; the chunk itself decides when
                // the loop ends.
                if (waiter.IsSet)
                {
                    chunk = tryGetChunk(x, z);
                    if (chunk != null && chunk.CompletedWorkUnit >= targetWorkUnit)
                    {
                        break;
                    }
                }

                // The caller drains queued work itself, so progress continues even when every
                // worker has exited or is busy.
                bool didWork = TryProcessRegionBatch();

                if (didWork)
                {
                    spinCount = 0;
                    TrySignalCompletions();
                    // Capacity checks are throttled per thread to once every 500 ms.
                    TryEnsureWorkerCapacity();
                }
                else
                {
                    spinCount++;

                    // After six idle passes the caller blocks up to 8 ms on the waiter, then
                    // confirms the target is still somewhere in the system.
                    if (spinCount > 5)
                    {
                        waiter.Wait(8);
                        spinCount = 0;
                        EnsureWorkersStarted();

                        chunk = tryGetChunk(x, z);
                        if (chunk != null && chunk.CompletedWorkUnit >= targetWorkUnit)
                        {
                            break;
                        }

                        WorkItem targetItem = new(x, z, targetWorkUnit);
                        WorkItemKey targetKey = new(targetItem);
                        bool isInFlight = _inFlightItems.ContainsKey(targetKey);
                        bool isInQueue = regionManager.ContainsWorkItem(targetItem);
                        bool isWaitingForDeps = IsItemWaitingForDependencies(targetItem);

                        // Not queued, running or parked means nothing will produce the target, for
                        // example after the item was dropped once its retries ran out, so it is
                        // pushed again.
                        if (!isInFlight && !isInQueue && !isWaitingForDeps)
                        {
                            regionManager.Push(targetItem);
                            EnsureWorkersStarted();
                        }
                        else if (chunk != null && !isInFlight)
                        {
                            if (!regionManager.HasAnyWork() && !isInFlight && !isWaitingForDeps)
                            {
                                regionManager.Push(targetItem);
                                EnsureWorkersStarted();
                            }
                        }
                    }
                    else
                    {
                        Thread.SpinWait(3);
                    }
                }
            }
        }
        finally
        {
            // The last caller out removes and disposes the waiter; TryRemove lets only one thread
            // dispose it.
            if (waiter.DecrementRef())
            {
                if (_completionWaiters.TryRemove(compositeKey, out ChunkCompletionWaiter removedWaiter))
                {
                    removedWaiter.Dispose();
                }
            }
        }

        return chunk;
    }


    /// <summary>
    /// Parks waiter until each dependency completes. The waiting count is registered first, and
    /// each dependency's region records the waiter, so a completion arriving during registration
    /// can find it. Dependencies already complete are then counted off, but only where
    /// RemoveDependencyWaiter reports that it removed the registration.
    /// </summary>
    private void RegisterWithDependencies(WorkItem waiter, List<WorkItem> dependencies, SpatialRegion waiterRegion)
    {
        if (dependencies == null || dependencies.Count == 0) return;

        var waiterKey = new WorkItemKey(waiter);

        waiterRegion.RegisterWaitingItem(waiter, dependencies.Count);

        var registerWaitersStopwatch = ThreadStaticStopwatches.GetStarted(6);

        int registeredCount = 0;

        foreach (var dep in dependencies)
        {
            // Each registration lives in the region that owns the dependency's chunk, which may
            // differ from the waiter's region.
            var (depRegionX, depRegionZ) = SpatialRegion.GetRegionForWorkItem(dep);
            var depRegion = regionManager.GetOrCreateRegion(depRegionX, depRegionZ);

            depRegion.RegisterDependencyWaiter(dep.ChunkX, dep.ChunkZ, dep.TargetWorkUnit, waiterKey, waiterRegion);

            registeredCount++;
        }

        registerWaitersStopwatch.Stop();


        var checkCompletedStopwatch = ThreadStaticStopwatches.GetStarted(7);

        int alreadyCompletedCount = 0;

        foreach (var dep in dependencies)
        {
            var cacheKey = (dep.ChunkX, dep.ChunkZ, dep.IsLargeScale);
            bool isCompleted = false;

            // A cached value below the requirement falls through as not complete; the direct
            // storage check below catches a cache that lags.
            if (_chunkCompletionCache.TryGetValue(cacheKey, out int cachedWorkUnit))
            {
                isCompleted = cachedWorkUnit >= dep.TargetWorkUnit;
            }
            else
            {
                // Miss - check actual chunk and cache
                var chunk = GetChunk(dep.ChunkX, dep.ChunkZ, dep.IsLargeScale);
                if (chunk != null)
                {
                    cachedWorkUnit = chunk.CompletedWorkUnit;
                    // Seeded with TryAdd, so a higher value written by NotifyDependencyComplete in
                    // the meantime is not overwritten.
                    _chunkCompletionCache.TryAdd(cacheKey, cachedWorkUnit);
                    isCompleted = cachedWorkUnit >= dep.TargetWorkUnit;
                }
            }

            if (isCompleted)
            {
                alreadyCompletedCount++;

                var (depRegionX, depRegionZ) = SpatialRegion.GetRegionForWorkItem(dep);

                var depRegion = regionManager.TryGetRegion(depRegionX, depRegionZ);
                bool removed = depRegion?.RemoveDependencyWaiter(dep.ChunkX, dep.ChunkZ, dep.TargetWorkUnit, waiterKey)
                               ?? false;

                if (removed)
                {
                    // The push delegate is passed so the region can put the waiter back onto a
                    // queue.
                    waiterRegion.TryDecrementWaitingItem(waiterKey, PushDelegate);
                }
            }
        }

        checkCompletedStopwatch.Stop();

        // Final check: if still waiting (some deps were already complete), re-check
        // This catches any race conditions
        if (waiterRegion.IsWaitingForDependencies(waiterKey))
        {
            // Manually check again if any deps are now complete
            foreach (var dep in dependencies)
            {
                var chunk = GetChunk(dep.ChunkX, dep.ChunkZ, dep.IsLargeScale);
                if (chunk != null && chunk.CompletedWorkUnit >= dep.TargetWorkUnit)
                {
                    var (depRegionX, depRegionZ) = SpatialRegion.GetRegionForWorkItem(dep);
                    var depRegion = regionManager.TryGetRegion(depRegionX, depRegionZ);
                    if (depRegion?.RemoveDependencyWaiter(dep.ChunkX, dep.ChunkZ, dep.TargetWorkUnit, waiterKey) == true)
                    {
                        waiterRegion.TryDecrementWaitingItem(waiterKey, PushDelegate);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Records the completion and releases items parked on this chunk and unit. The cache keeps the
    /// maximum, so a late notification for unit 3 leaves a cached 5 unchanged.
    /// </summary>
    private void NotifyDependencyComplete(int chunkX, int chunkZ, bool isLarge, int completedWorkUnit)
    {
        var cacheKey = (chunkX, chunkZ, isLarge);
        _chunkCompletionCache.AddOrUpdate(
            cacheKey,
            completedWorkUnit,
            (key, existing) => Math.Max(existing, completedWorkUnit)
        );

        int regionX, regionZ;

        // The owning region depends on the chunk's scale; registration creates a dependency's
        // region, so a region that does not exist has no waiters to release.
        if (isLarge)
        {
            var (lrX, lrZ) = SpatialRegion.GetRegionForLargeChunk(chunkX, chunkZ);
            regionX = lrX;
            regionZ = lrZ;
        }
        else
        {
            var (srX, srZ) = SpatialRegion.GetRegionForSmallChunk(chunkX, chunkZ);
            regionX = srX;
            regionZ = srZ;
        }

        var owningRegion = regionManager.TryGetRegion(regionX, regionZ);
        if (owningRegion == null) return;

        owningRegion.NotifyDependencyComplete(chunkX, chunkZ, completedWorkUnit, PushDelegate);
    }


    /// <summary>
    /// An item counts as waiting only while its own region has it registered; a missing region
    /// means not waiting.
    /// </summary>
    private bool IsItemWaitingForDependencies(WorkItem item)
    {
        var (regionX, regionZ) = SpatialRegion.GetRegionForWorkItem(item);
        var region = regionManager.TryGetRegion(regionX, regionZ);
        if (region == null) return false;

        return region.IsWaitingForDependencies(new WorkItemKey(item));
    }


    private bool IsSmallChunkInBounds(int x, int z)
    {
        // Small chunks are 32x32, so map size / 32
        int maxSmallX = api.WorldManager.MapSizeX / 32;
        int maxSmallZ = api.WorldManager.MapSizeZ / 32;
        // Negative coordinates are out of range. With MapSizeX 1,024,000, small x runs from 0 to
        // 31,999 and large x from 0 to 15,999.
        return x >= 0 && x < maxSmallX && z >= 0 && z < maxSmallZ;
    }


    private bool IsLargeChunkInBounds(int x, int z)
    {
        // Large chunks are 64x64, so map size / 64
        int maxLargeX = api.WorldManager.MapSizeX / 64;
        int maxLargeZ = api.WorldManager.MapSizeZ / 64;
        return x >= 0 && x < maxLargeX && z >= 0 && z < maxLargeZ;
    }


    /// <summary>
    /// Polls storage for every registered waiter, so a waiter is signalled even when its completion
    /// came from a path that did not call TrySignalCompletion; waiters already set are skipped.
    /// </summary>
    private void TrySignalCompletions()
    {
        var sw = ThreadStaticStopwatches.GetStarted(4);
        foreach (KeyValuePair<(int X, int Z, bool IsLarge), ChunkCompletionWaiter> kvp in _completionWaiters)
        {
            (int chunkX, int chunkZ, bool isLarge) = kvp.Key;
            ChunkCompletionWaiter waiter = kvp.Value;

            if (waiter.IsSet)
            {
                continue;
            }

            WatershedChunk chunk = isLarge
                ? TryGetLargeChunk(chunkX, chunkZ)
                : TryGetSmallChunk(chunkX, chunkZ);

            if (chunk != null && chunk.CompletedWorkUnit >= waiter.TargetWorkUnit)
            {
                waiter.Signal();
            }
        }
        sw.Stop();
    }


    /// <summary>
    /// Signals only when a waiter exists and the completed unit reaches its target; a lower unit
    /// leaves it unset.
    /// </summary>
    private void TrySignalCompletion(int chunkX, int chunkZ, bool isLarge, int completedWorkUnit)
    {
        var key = (chunkX, chunkZ, isLarge);
        if (_completionWaiters.TryGetValue(key, out ChunkCompletionWaiter waiter))
        {
            if (completedWorkUnit >= waiter.TargetWorkUnit)
            {
                waiter.Signal();
            }
        }
    }

    /// <summary>
    /// Creates no threads; workers start when EnsureWorkersStarted first runs.
    /// </summary>
    public WorkCoordinator(WatershedGeneration watershedGeneration, WatershedChunkStorage chunkStorage,
        ICoreServerAPI api, int regionSize, GenTerraSampler terrainSampler)
    {
        this.watershedGeneration = watershedGeneration;
        watershedChunkStorage = chunkStorage;
        this.api = api;
        regionManager = new RegionManager();
        executorFactory = new ExecutorFactory(this.api, regionSize, terrainSampler);
        _workerThreads = new List<Thread>();
        _startupLock = new object();
        _workAvailableSignal = new AutoResetEvent(false);
        _completionWaiters = new ConcurrentDictionary<(int X, int Z, bool IsLarge), ChunkCompletionWaiter>();
        _usedWorkerIds = new ConcurrentDictionary<int, byte>();
        _retryCount = new ConcurrentDictionary<WorkItemKey, int>();
        _inFlightItems = new ConcurrentDictionary<WorkItemKey, byte>();
        _prepareWorkItemSeen = new ConcurrentDictionary<WorkItemKey, byte>();
        _chunkCompletionCache = new ConcurrentDictionary<(int X, int Z, bool IsLarge), int>();
    }

    /// <summary>
    /// Caches the method-group delegate so each notification does not allocate a new one.
    /// </summary>
    private Action<WorkItem> PushDelegate => _pushDelegate ??= regionManager.Push;

    /// <summary>
    /// Stop all worker threads and wait for them to finish.
    /// </summary>
    public void Dispose()
    {
        // A second call does nothing. Shutdown is flagged first so workers and blocking callers
        // stop taking work, and the work-added callback is cleared.
        if (disposed) return;

        _shutdownRequested = true;

        regionManager.SetWorkAddedCallback(null);

        if (_workerThreads.Count > 0)
        {
            // One Set per thread, each releasing at most one waiting worker; workers busy with a
            // batch see the shutdown flag on their next loop check.
            for (int i = 0; i < _workerThreads.Count; i++)
            {
                try
                {
                    _workAvailableSignal.Set();
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
            }

            foreach (var thread in _workerThreads)
            {
                if (thread == null || !thread.IsAlive)
                {
                    continue;
                }

                // Each join waits up to HangRecoveryCooldownMs (1000 ms). A thread still running
                // afterwards is only logged, and as a background thread it does not hold the
                // process open.
                bool exited = thread.Join(HangRecoveryCooldownMs);
                if (!exited)
                {
                    api.Logger.Warning($"[Watersheds] Worker thread {thread.Name} did not terminate gracefully");
                }
            }

            _workerThreads.Clear();
        }

        // Workers that call WaitOne after this catch ObjectDisposedException and leave their loop.
        _workAvailableSignal?.Dispose();

        foreach (ChunkCompletionWaiter waiter in _completionWaiters.Values)
        {
            waiter.Dispose();
        }

        _completionWaiters.Clear();

        // Waiting items are cleared region by region before the regions themselves are dropped.
        foreach (SpatialRegion region in regionManager.GetAllRegions())
        {
            region.ClearWaitingItems();
        }

        regionManager.Clear();

        _inFlightItems.Clear();

        disposed = true;
    }


    /// <summary>
    /// A cheaper form of the readiness test in PrepareWorkItem, used before the chunk's claim is
    /// taken. It returns null when nothing is missing. Otherwise it returns the items to wait on: a
    /// different unit already running on this chunk, the next sequential step, or missing cardinal
    /// neighbors. Unlike GetMissingNeighborDependencies it also maps a large item onto small
    /// neighbors, and it does not look at extended dependencies.
    /// </summary>
    private List<WorkItem> GetQuickDependencyCheck(WorkItem item, WatershedChunk chunk)
    {
        int currentInProgress = chunk.InProgressWorkUnit;
        // If another unit is running on this chunk, the item waits for that unit: target 9 with
        // unit 8 in progress waits on (x, z, 8).
        if (currentInProgress >= 0 && currentInProgress != item.TargetWorkUnit)
        {
            return new List<WorkItem> { new(item.ChunkX, item.ChunkZ, currentInProgress) };
        }

        int nextWorkUnit;
        bool nextIsLarge;

        if (!item.IsLargeScale)
        {
            var smallChunk = (SmallWatershedChunk)chunk;
            nextWorkUnit = GetEffectiveNextSmallChunkWorkUnit(smallChunk);
            nextIsLarge = WorkUnitDefinitions.IsLargeScaleWorkUnit(nextWorkUnit);
        }
        else
        {
            nextWorkUnit = chunk.CompletedWorkUnit + 1;
            nextIsLarge = true;
        }

        if (nextWorkUnit < item.TargetWorkUnit)
        {
            List<WorkItem> sequentialDeps = new();

            if (nextIsLarge && !item.IsLargeScale)
            {
                int largeX = item.ChunkX / 2;
                int largeZ = item.ChunkZ / 2;
                sequentialDeps.Add(new WorkItem(largeX, largeZ, nextWorkUnit));
            }
            else if (!nextIsLarge && item.IsLargeScale)
            {
                int baseSmallX = item.ChunkX * 2;
                int baseSmallZ = item.ChunkZ * 2;

                for (int dx = 0; dx <= 1; dx++)
                {
                    for (int dz = 0; dz <= 1; dz++)
                    {
                        int smallX = baseSmallX + dx;
                        int smallZ = baseSmallZ + dz;

                        SmallWatershedChunk smallChunk = TryGetSmallChunk(smallX, smallZ);
                        int smallNextWorkUnit = smallChunk == null
                            ? SMALL_SLOPE_SAMPLE
                            : GetEffectiveNextSmallChunkWorkUnit(smallChunk);

                        if (smallNextWorkUnit <= SMALL_FINAL_PREPARATION)
                        {
                            sequentialDeps.Add(new(smallX, smallZ, smallNextWorkUnit));
                        }
                    }
                }
            }
            else
            {
                sequentialDeps.Add(new(item.ChunkX, item.ChunkZ, nextWorkUnit));
            }

            return sequentialDeps.Count > 0 ? sequentialDeps : null;
        }

        IWorkUnitExecutor executor = executorFactory.GetExecutor(item.TargetWorkUnit);
        // A negative required unit means this unit does not depend on its neighbors.
        int requiredNeighborUnit = executor.GetRequiredNeighborWorkUnit(item.TargetWorkUnit);
        if (requiredNeighborUnit >= 0)
        {
            bool requiredUnitIsLargeScale = WorkUnitDefinitions.IsLargeScaleWorkUnit(requiredNeighborUnit);

            List<WorkItem> neighborDeps = null;
            ReadOnlySpan<(int dx, int dz)> cardinalOffsets = CardinalOffsets;

            foreach ((int dx, int dz) in cardinalOffsets)
            {
                int neighborX = item.ChunkX + dx;
                int neighborZ = item.ChunkZ + dz;

                WatershedChunk neighborChunk;
                int checkX, checkZ;

                if (requiredUnitIsLargeScale && !item.IsLargeScale)
                {
                    // A small item whose neighbors need a large-scale unit checks each neighbor's
                    // parent: the east neighbor (6, 8) of small (5, 8) maps to large (3, 4).
                    checkX = neighborX / 2;
                    checkZ = neighborZ / 2;
                    if (!IsLargeChunkInBounds(checkX, checkZ))
                    {
                        continue;
                    }

                    neighborChunk = TryGetLargeChunk(checkX, checkZ);
                }
                else if (!requiredUnitIsLargeScale && item.IsLargeScale)
                {
                    // A large item whose neighbors need a small-scale unit checks the small chunk
                    // just across each edge. For large (3, 5), east gives x = 6 + 1 + 1 = 8 and z
                    // = 10, so small (8, 10); west gives 6 + 0 - 1 = 5, so small (5, 10).
                    checkX = item.ChunkX * 2 + (dx > 0 ? 1 : 0) + dx;
                    checkZ = item.ChunkZ * 2 + (dz > 0 ? 1 : 0) + dz;
                    if (!IsSmallChunkInBounds(checkX, checkZ))
                    {
                        continue;
                    }

                    neighborChunk = TryGetSmallChunk(checkX, checkZ);
                }
                else
                {
                    checkX = neighborX;
                    checkZ = neighborZ;

                    if (item.IsLargeScale)
                    {
                        if (!IsLargeChunkInBounds(checkX, checkZ))
                        {
                            continue;
                        }

                        neighborChunk = TryGetLargeChunk(checkX, checkZ);
                    }
                    else
                    {
                        if (!IsSmallChunkInBounds(checkX, checkZ))
                        {
                            continue;
                        }

                        neighborChunk = TryGetSmallChunk(checkX, checkZ);
                    }
                }

                bool neighborAtRequired = neighborChunk != null &&
                                          neighborChunk.CompletedWorkUnit >= requiredNeighborUnit;

                if (!neighborAtRequired)
                {
                    neighborDeps ??= new List<WorkItem>();
                    neighborDeps.Add(new(checkX, checkZ, requiredNeighborUnit));
                }
            }

            if (neighborDeps is { Count: > 0 })
            {
                return neighborDeps;
            }
        }

        return null;
    }

    /// <summary>
    /// Lazy iterator, so the checks run as the caller enumerates. When the required unit is
    /// large-scale, a small item is mapped onto its neighbors' parents; otherwise the same-scale
    /// neighbor is checked. Neighbors outside the map are skipped.
    /// </summary>
    private IEnumerable<WorkItem> GetMissingNeighborDependencies(WorkItem item)
    {
        IWorkUnitExecutor executor = executorFactory.GetExecutor(item.TargetWorkUnit);
        int requiredNeighborUnit = executor.GetRequiredNeighborWorkUnit(item.TargetWorkUnit);

        if (requiredNeighborUnit < 0)
        {
            yield break;
        }

        bool requiredUnitIsLargeScale = WorkUnitDefinitions.IsLargeScaleWorkUnit(requiredNeighborUnit);

        (int dx, int dz)[] cardinalOffsets = CardinalOffsets;

        foreach ((int dx, int dz) in cardinalOffsets)
        {
            int neighborX = item.ChunkX + dx;
            int neighborZ = item.ChunkZ + dz;

            if (requiredUnitIsLargeScale && !item.IsLargeScale)
            {
                int largeX = neighborX / 2;
                int largeZ = neighborZ / 2;
                if (!IsLargeChunkInBounds(largeX, largeZ))
                {
                    continue;
                }

                LargeWatershedChunk largeChunk = TryGetLargeChunk(largeX, largeZ);
                if (largeChunk == null || largeChunk.CompletedWorkUnit < requiredNeighborUnit)
                {
                    yield return new WorkItem(largeX, largeZ, requiredNeighborUnit);
                }
            }
            else if (IsChunkInBounds(neighborX, neighborZ, item.IsLargeScale))
            {
                WatershedChunk neighborChunk = GetChunk(neighborX, neighborZ, item.IsLargeScale);
                bool neighborAtRequired = neighborChunk != null && neighborChunk.CompletedWorkUnit >= requiredNeighborUnit;

                if (!neighborAtRequired)
                {
                    yield return new WorkItem(neighborX, neighborZ, requiredNeighborUnit);
                }
            }
        }
    }

    /// <summary>
    /// Lazy iterator over the executor's extended dependencies that are in range and below their
    /// required unit, after any viability lowering. A cache hit is used without reading storage;
    /// TryPushUncoveredDependencies reads storage again before pushing.
    /// </summary>
    private IEnumerable<WorkItem> GetMissingExtendedDependencies(WorkItem item)
    {
        IWorkUnitExecutor executor = executorFactory.GetExecutor(item.TargetWorkUnit);
        foreach (ExtendedDependency dependency in executor.GetExtendedDependencies(item.ChunkX, item.ChunkZ, item.TargetWorkUnit))
        {
            if (IsChunkInBounds(dependency.ChunkX, dependency.ChunkZ, dependency.IsLargeScale))
            {
                int requiredWorkUnit = GateLoweredRequiredWorkUnit(dependency);

                var cacheKey = (dependency.ChunkX, dependency.ChunkZ, dependency.IsLargeScale);
                if (_chunkCompletionCache.TryGetValue(cacheKey, out int cachedWorkUnit))
                {
                    if (cachedWorkUnit < requiredWorkUnit)
                    {
                        yield return new WorkItem(dependency.ChunkX, dependency.ChunkZ, requiredWorkUnit);
                    }
                }
                else
                {
                    WatershedChunk depChunk = GetChunk(dependency.ChunkX, dependency.ChunkZ, dependency.IsLargeScale);
                    if (depChunk == null)
                    {
                        yield return new WorkItem(dependency.ChunkX, dependency.ChunkZ, requiredWorkUnit);
                    }
                    else
                    {
                        _chunkCompletionCache.TryAdd(cacheKey, depChunk.CompletedWorkUnit);

                        if (depChunk.CompletedWorkUnit < requiredWorkUnit)
                        {
                            yield return new WorkItem(dependency.ChunkX, dependency.ChunkZ, requiredWorkUnit);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Lowers an extended dependency's requirement for chunks cached as unable to hold a stream.
    /// The requirement is kept when the gate is disabled, when the unit is not prunable, or when
    /// viability is unknown (null) rather than false. Otherwise it drops to GateFloor if that is
    /// lower, so a required unit of 12 with a floor of 8 becomes 8.
    /// </summary>
    private int GateLoweredRequiredWorkUnit(ExtendedDependency dependency)
    {
        if (WatershedsMod.DISABLE_VIABILITY_GATE)
        {
            return dependency.RequiredWorkUnit;
        }

        if (!WorkUnitDefinitions.IsPrunableUpperWorkUnit(dependency.RequiredWorkUnit))
        {
            return dependency.RequiredWorkUnit;
        }

        ChunkScale scale = dependency.IsLargeScale ? ChunkScale.Large : ChunkScale.Small;

        bool? isViable = watershedChunkStorage.GetCachedIsStreamPossible((dependency.ChunkX, dependency.ChunkZ), scale);

        if (isViable == false)
        {
            int floor = WorkUnitDefinitions.GateFloor(dependency.IsLargeScale);
            if (floor < dependency.RequiredWorkUnit)
            {
                return floor;
            }
        }

        return dependency.RequiredWorkUnit;
    }

    private void PushToAppropriateRegion(WorkItem dependency)
    {
        regionManager.Push(dependency);
    }


    /// <summary>
    /// Pushes each dependency that is not already complete, running, queued or parked, so an
    /// already covered dependency is not queued again. Also returns the region of the first pushed
    /// dependency outside currentRegion, which lets the batch loop follow the new work.
    /// </summary>
    private (bool anyPushed, (int regionX, int regionZ)? firstNonCurrentRegion) TryPushUncoveredDependencies(
        List<WorkItem> dependencies, SpatialRegion currentRegion)
    {
        var sw = ThreadStaticStopwatches.GetStarted(4);
        bool anyPushed = false;
        (int, int)? firstNonCurrent = null;
        int inFlightCount = 0;
        int completedCount = 0;

        foreach (WorkItem dep in dependencies)
        {
            inFlightCount++;
            var depKey = new WorkItemKey(dep);

            WatershedChunk depChunk = GetChunk(dep.ChunkX, dep.ChunkZ, dep.IsLargeScale);
            if (depChunk != null && depChunk.CompletedWorkUnit >= dep.TargetWorkUnit)
            {
                completedCount++;
                continue;
            }

            if (_inFlightItems.ContainsKey(depKey))
            {
                completedCount++;
                continue;
            }

            if (regionManager.ContainsWorkItem(dep))
            {
                completedCount++;
                continue;
            }

            if (IsItemWaitingForDependencies(dep))
            {
                completedCount++;
                continue;
            }

            PushToAppropriateRegion(dep);
            anyPushed = true;

            if (firstNonCurrent == null)
            {
                var (pushedRegionX, pushedRegionZ) = SpatialRegion.GetRegionForWorkItem(dep);
                if (pushedRegionX != currentRegion.RegionX || pushedRegionZ != currentRegion.RegionZ)
                {
                    firstNonCurrent = (pushedRegionX, pushedRegionZ);
                }
            }
        }

        sw.Stop();

        return (anyPushed, firstNonCurrent);
    }


    private void RepushToBack(WorkItem item)
    {
        regionManager.PushToBack(item);
    }

    private bool IsChunkInBounds(int chunkX, int chunkZ, bool isLargeScale)
    {
        return isLargeScale ? IsLargeChunkInBounds(chunkX, chunkZ) : IsSmallChunkInBounds(chunkX, chunkZ);
    }

    public int GetApproximatePendingWorkCount()
    {
        return regionManager.GetTotalApproximateCount();
    }

    public bool HasPendingWork()
    {
        return regionManager.HasAnyWork();
    }

    /// <summary>
    /// Gets detailed summary of regions.
    /// </summary>
    public string GetRegionSummary()
    {
        // Regions whose approximate count is not positive are left out of both totals.
        IEnumerable<SpatialRegion> allRegions = regionManager.GetAllRegions();
        int totalCount = 0;
        int regionsWithWork = 0;

        foreach (SpatialRegion r in allRegions)
        {
            if (r.ApproximateCount > 0)
            {
                totalCount += r.ApproximateCount;
                regionsWithWork++;
            }
        }

        return $"Active regions: {regionsWithWork}, Total pending work: {totalCount}";
    }

    public void UpdateCacheSizesForProfiler()
    {
        int completionCacheSize = _chunkCompletionCache.Count;

        int regionsWithWork = 0;
        int totalRegions = 0;
        foreach (SpatialRegion r in regionManager.GetAllRegions())
        {
            totalRegions++;
            if (r.ApproximateCount > 0)
            {
                regionsWithWork++;
            }
        }
    }

    /// <summary>
    /// Gets detailed queue status for debugging stuck chunks.
    /// </summary>
    public string GetQueueStatusSummary()
    {
        // Counts are read one at a time from concurrent structures, so together they form a
        // snapshot that need not be mutually consistent.
        int regionQueueCount = regionManager.GetTotalApproximateCount();
        int inFlightCount = _inFlightItems.Count;
        int activeWorkers = Volatile.Read(ref _activeWorkerCount);
        int targetWorkers = Math.Max(1, WatershedsMod.MaxThreads - 1);

        int waitingForDepsCount = 0;
        int regionsWithWork = 0;
        int totalRegions = 0;
        int dependencyWaiterCount = 0;

        int totalPending = 0;

        foreach (SpatialRegion region in regionManager.GetAllRegions())
        {
            totalRegions++;
            int regionCount = region.ApproximateCount;
            int waitingCount = region.WaitingItemCount;
            int depWaiters = region.DependencyWaiterCount;

            totalPending += regionCount;
            waitingForDepsCount += waitingCount;
            dependencyWaiterCount += depWaiters;

            if (regionCount > 0 || waitingCount > 0)
            {
                regionsWithWork++;
            }
        }

        int completionCacheSize = _chunkCompletionCache.Count;
        int completionWaiterCount = _completionWaiters.Count;

        var sb = new StringBuilder();
        sb.AppendLine($"=== Work Unit Queue Status ===");
        sb.AppendLine();
        sb.AppendLine($"Queue Counts:");
        sb.AppendLine($"  In queue:              {regionQueueCount}");
        sb.AppendLine($"  In-flight:             {inFlightCount}");
        sb.AppendLine($"  Waiting for deps:      {waitingForDepsCount}");
        sb.AppendLine($"  Dependency waiters:    {dependencyWaiterCount}");
        sb.AppendLine();
        sb.AppendLine($"Workers:");
        sb.AppendLine($"  Active:                {activeWorkers}/{targetWorkers}");
        sb.AppendLine();
        sb.AppendLine($"Regions:");
        sb.AppendLine($"  Active:                {regionsWithWork}");
        sb.AppendLine($"  Total:                 {totalRegions}");
        sb.AppendLine();
        sb.AppendLine($"Caches:");
        sb.AppendLine($"  Completion cache:      {completionCacheSize}");
        sb.AppendLine($"  Completion waiters:    {completionWaiterCount}");
        sb.AppendLine();

        // Idle needs nothing queued, running or parked. Parked items alone are reported as a
        // possible hang, the same state that triggers CheckForHangCondition in the worker loop.
        if (regionQueueCount == 0 && inFlightCount == 0 && waitingForDepsCount == 0)
        {
            sb.AppendLine("Status: IDLE (no work pending)");
        }
        else if (regionQueueCount == 0 && inFlightCount == 0 && waitingForDepsCount > 0)
        {
            sb.AppendLine("Status: POTENTIAL HANG (waiting items but no work in queue or in-flight)");
        }
        else
        {
            sb.AppendLine("Status: PROCESSING");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Blocks a generation thread until the specified small chunk has been fully processed.
    /// </summary>
    public SmallWatershedChunk EnsureSmallChunkComplete(int chunkX, int chunkZ)
    {
        return EnsureSmallChunkAtWorkUnit(chunkX, chunkZ, SMALL_FINAL_PREPARATION);
    }

    /// <summary>
    /// Blocks a generation thread until the specified large chunk has been fully processed.
    /// </summary>
    public LargeWatershedChunk EnsureLargeChunkComplete(int chunkX, int chunkZ)
    {
        return EnsureLargeChunkAtWorkUnit(chunkX, chunkZ, LARGE_FINAL_PREPARATION);
    }



    /// <summary>
    /// Stops at the first region with parked items.
    /// </summary>
    private bool HasWaitingItems()
    {
        foreach (SpatialRegion region in regionManager.GetAllRegions())
        {
            if (region.WaitingItemCount > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs recovery at most once per HangRecoveryCooldownMs across all threads. After a run at T,
    /// calls before T + 1000 ms return. The compare-exchange lets only the thread that moves the
    /// timestamp forward continue, so of two arriving later only one proceeds. The first call
    /// always passes because the timestamp starts at 0.
    /// </summary>
    private void CheckForHangCondition()
    {
        long now = DateTime.UtcNow.Ticks;
        long lastRecovery = Interlocked.Read(ref _lastHangRecoveryTicks);
        long elapsedMs = (now - lastRecovery) / TimeSpan.TicksPerMillisecond;
        if (elapsedMs < HangRecoveryCooldownMs)
        {
            return;
        }

        if (Interlocked.CompareExchange(ref _lastHangRecoveryTicks, now, lastRecovery) != lastRecovery)
        {
            return;
        }

        // Checked again after winning the slot, because work may have arrived since the worker's
        // own check.
        if (!_inFlightItems.IsEmpty || regionManager.HasAnyWork())
        {
            return;
        }

        int waitingCount = 0;
        int waiterCount = 0;
        foreach (SpatialRegion r in regionManager.GetAllRegions())
        {
            waitingCount += r.WaitingItemCount;
            waiterCount += r.DependencyWaiterCount;
        }

        if (waitingCount == 0 && waiterCount == 0)
        {
            return;
        }

        int recoveredCount = RecoverMissingDependencies();
    }

    /// <summary>
    /// Scans all dependency waiters and pushes any missing dependencies.
    /// </summary>
    private int RecoverMissingDependencies()
    {
        // Walks every dependency that has registered waiters and makes sure something acts on it.
        // The count includes replayed notifications as well as pushes, plus the result of
        // circular-wait breaking.
        int pushedCount = 0;

        foreach (SpatialRegion region in regionManager.GetAllRegions())
        {
            IEnumerable<((int X, int Z, int TargetWorkUnit) Dependency, IEnumerable<(WorkItemKey Waiter, int ChunkX, int ChunkZ)> Waiters)> waiterDetails = region.GetDependencyWaiterDetails();

            foreach (((int X, int Z, int TargetWorkUnit) Dependency, IEnumerable<(WorkItemKey Waiter, int ChunkX, int ChunkZ)> Waiters) dependency in waiterDetails)
            {
                int checkX = dependency.Dependency.X;
                int checkZ = dependency.Dependency.Z;
                int targetWorkUnit = dependency.Dependency.TargetWorkUnit;
                bool isLargeScale = WorkUnitDefinitions.IsLargeScaleWorkUnit(targetWorkUnit);

                var depItem = new WorkItem(checkX, checkZ, targetWorkUnit);
                var depKey = new WorkItemKey(depItem);

                WatershedChunk chunk = GetChunk(checkX, checkZ, isLargeScale);

                // Already complete but its waiters are still parked, so the completion
                // notification is replayed.
                if (chunk != null && chunk.CompletedWorkUnit >= targetWorkUnit)
                {
                    NotifyDependencyComplete(checkX, checkZ, isLargeScale, targetWorkUnit);
                    pushedCount++;
                    continue;
                }

                if (regionManager.ContainsWorkItem(depItem))
                {
                    continue;
                }

                if (_inFlightItems.ContainsKey(depKey))
                {
                    continue;
                }

                // A dependency that is itself parked is left alone; its own dependencies decide
                // when it can run.
                if (IsItemWaitingForDependencies(depItem))
                {
                    int currentCompleted = chunk?.CompletedWorkUnit ?? -1;
                    int nextWorkUnit = currentCompleted + 1;

                    if (nextWorkUnit < targetWorkUnit)
                    {
                        bool depIsWaiting = IsItemWaitingForDependencies(new(checkX, checkZ, targetWorkUnit));
                        bool nextIsWaiting = IsItemWaitingForDependencies(new(checkX, checkZ, nextWorkUnit));
                    }
                    continue;
                }

                // A dependency outside the map can never run, so it is treated as complete to
                // release its waiters.
                if (!IsChunkInBounds(checkX, checkZ, isLargeScale))
                {
                    NotifyDependencyComplete(checkX, checkZ, isLargeScale, targetWorkUnit);
                    pushedCount++;
                    continue;
                }

                // A missing chunk is started at its slope sample for its scale rather than at the
                // dependency's unit.
                if (chunk == null)
                {
                    int initUnit = isLargeScale ? LARGE_SLOPE_SAMPLE : SMALL_SLOPE_SAMPLE;
                    var initItem = new WorkItem(checkX, checkZ, initUnit);

                    var initKey = new WorkItemKey(initItem);
                    if (!regionManager.ContainsWorkItem(initItem) &&
                        !_inFlightItems.ContainsKey(initKey) &&
                        !IsItemWaitingForDependencies(initItem))
                    {
                        regionManager.Push(initItem);
                        pushedCount++;
                    }


                    continue;
                }

                // Chunk exists but doesn't have the dependency - push next work unit
                int nextWU = chunk.CompletedWorkUnit + 1;
                var nextItem = new WorkItem(checkX, checkZ, nextWU);
                var nextKey = new WorkItemKey(nextItem);

                // Only the immediate next unit is pushed: a chunk at unit 4 with a waiter on unit
                // 7 gets unit 5, not 7.
                if (!regionManager.ContainsWorkItem(nextItem) &&
                    !_inFlightItems.ContainsKey(nextKey) &&
                    !IsItemWaitingForDependencies(nextItem))
                {
                    regionManager.Push(nextItem);
                    pushedCount++;
                }
            }
        }

        int brokenCycles = TryBreakCircularWaits();
        pushedCount += brokenCycles;

        return pushedCount;
    }


    /// <summary>
    /// Attempts to break circular wait scenarios.
    /// </summary>
    private int TryBreakCircularWaits()
    {
        // Builds two maps from every region: each parked item to the chunks and units it waits on,
        // and each chunk coordinate to the parked items there. A depth-first trace then starts
        // from every parked item. Waiter entries for items not in the waiting set are ignored.
        int brokenCount = 0;

        // Map: What work items is each waiting item waiting on?
        var waitingDependencies = new Dictionary<WorkItemKey, List<(int chunkX, int chunkZ, int requiredUnit)>>();

        // Map: What waiting item is waiting on each chunk at completion?
        var waitingByChunk = new Dictionary<(int chunkX, int chunkZ), List<WorkItemKey>>();

        // Collect, region by region, the waiting items and the dependencies they are waiting on
        foreach (SpatialRegion region in regionManager.GetAllRegions())
        {
            foreach ((WorkItemKey item, WaitingItemInfo info) in region.GetWaitingItems())
            {
                // The chunk map ignores scale; TraceDependencyChain filters blockers by scale.
                waitingDependencies[item] = new List<(int chunkX, int chunkZ, int requiredUnit)>();
                var chunkKey = (item.ChunkX, item.ChunkZ);
                if (!waitingByChunk.TryGetValue(chunkKey, out List<WorkItemKey> keys))
                {
                    keys = new List<WorkItemKey>();
                    waitingByChunk[chunkKey] = keys;
                }

                keys.Add(item);
            }

            IEnumerable<((int X, int Z, int TargetWorkUnit) Dependency, IEnumerable<(WorkItemKey Waiter, int ChunkX, int ChunkZ)> Waiters)> waiterDetails
                = region.GetDependencyWaiterDetails();

            foreach (((int X, int Z, int TargetWorkUnit) Dependency, IEnumerable<(WorkItemKey Waiter, int ChunkX, int ChunkZ)> Waiters) dependency in waiterDetails)
            {
                int checkX = dependency.Dependency.X;
                int checkZ = dependency.Dependency.Z;
                int targetWorkUnit = dependency.Dependency.TargetWorkUnit;
                foreach ((WorkItemKey Waiter, int ChunkX, int ChunkZ) waiter in dependency.Waiters)
                {
                    if (waitingDependencies.TryGetValue(waiter.Waiter, out List<(int chunkX, int chunkZ, int requiredUnit)> deps))
                    {
                        deps.Add((checkX, checkZ, targetWorkUnit));
                    }
                }
            }
        }

        // Now detect cycles: check if any waiting item is waiting on a work item
        // that is waiting on it (transitively)
        var visited = new HashSet<WorkItemKey>();
        var inCurrentPath = new HashSet<WorkItemKey>();

        // visited is shared across all roots, so each parked item is traced at most once per
        // recovery pass; the path set is cleared for every root.
        foreach (WorkItemKey waitingItem in waitingDependencies.Keys)
        {
            inCurrentPath.Clear();
            int broken = TraceDependencyChain(
                waitingItem,
                waitingDependencies,
                waitingByChunk,
                visited,
                inCurrentPath);
            brokenCount += broken;
        }

        return brokenCount;
    }

    /// <summary>
    /// Traces a dependency chain from a waiting item, looking for cycles.
    /// </summary>
    private int TraceDependencyChain(
        WorkItemKey item,
        Dictionary<WorkItemKey, List<(int chunkX, int chunkZ, int requiredUnit)>> waitingDependencies,
        Dictionary<(int chunkX, int chunkZ), List<WorkItemKey>> waitingByChunk,
        HashSet<WorkItemKey> visited,
        HashSet<WorkItemKey> itemsInCurrentPath)
    {
        // Depth-first search over parked items that returns after the first recovery on a chain,
        // so each call acts at most once. It either releases an item with nothing recorded to wait
        // on, replays a completed or out-of-map dependency, or releases an item that closes a
        // cycle.
        if (!visited.Add(item))
        {
            return 0;
        }

        itemsInCurrentPath.Add(item);

        // A parked item with no recorded dependencies has nothing to release it, so it is forced
        // out of waiting and queued.
        if (!waitingDependencies.TryGetValue(item, out List<(int chunkX, int chunkZ, int requiredUnit)> deps) || deps.Count == 0)
        {
            bool isLargeScale = WorkUnitDefinitions.IsLargeScaleWorkUnit(item.TargetWorkUnit);
            WatershedChunk chunk = GetChunk(item.ChunkX, item.ChunkZ, isLargeScale);
            int currentCompleted = chunk?.CompletedWorkUnit ?? -1;

            WorkItem workItem = new WorkItem(item.ChunkX, item.ChunkZ, item.TargetWorkUnit);
            ForceRemoveFromWaiting(workItem);
            regionManager.Push(workItem);

            itemsInCurrentPath.Remove(item);
            return 1;
        }

        foreach ((int chunkX, int chunkZ, int requiredUnit) dep in deps)
        {
            bool isLarge = WorkUnitDefinitions.IsLargeScaleWorkUnit(dep.requiredUnit);

            // An out-of-map or already reached dependency only needs its notification replayed.
            if (!IsChunkInBounds(dep.chunkX, dep.chunkZ, isLarge))
            {
                NotifyDependencyComplete(dep.chunkX, dep.chunkZ, isLarge, dep.requiredUnit);
                itemsInCurrentPath.Remove(item);
                return 1;
            }

            WatershedChunk depChunk = GetChunk(dep.chunkX, dep.chunkZ, isLarge);
            if (depChunk != null && depChunk.CompletedWorkUnit >= dep.requiredUnit)
            {
                NotifyDependencyComplete(dep.chunkX, dep.chunkZ, isLarge, dep.requiredUnit);
                itemsInCurrentPath.Remove(item);
                return 1;
            }

            (int, int) depChunkKey = (dep.chunkX, dep.chunkZ);
            // Blockers are the parked items on the dependency's chunk at the same scale as the
            // required unit; their units are not compared.
            if (waitingByChunk.TryGetValue(depChunkKey, out List<WorkItemKey> blockers))
            {
                foreach (WorkItemKey blocker in blockers)
                {
                    if (WorkUnitDefinitions.IsLargeScaleWorkUnit(blocker.TargetWorkUnit) != isLarge)
                    {
                        continue;
                    }

                    // A blocker already on the current path closes a cycle. If A waits on B's
                    // chunk and B waits on A's chunk, tracing A reaches B and then finds A on the
                    // path, so A is released and queued.
                    if (itemsInCurrentPath.Contains(blocker))
                    {
                        WorkItem workItem = new(blocker.ChunkX, blocker.ChunkZ, blocker.TargetWorkUnit);
                        ForceRemoveFromWaiting(workItem);
                        regionManager.Push(workItem);

                        itemsInCurrentPath.Remove(item);
                        return 1;
                    }

                    if (visited.Contains(blocker))
                    {
                        continue;
                    }

                    int recovered = TraceDependencyChain(blocker, waitingDependencies, waitingByChunk, visited, itemsInCurrentPath);
                    if (recovered > 0)
                    {
                        itemsInCurrentPath.Remove(item);
                        return recovered;
                    }
                }
            }
        }

        itemsInCurrentPath.Remove(item);
        return 0;
    }

    /// <summary>
    /// Forcibly removes a work item from waiting state.
    /// </summary>
    private void ForceRemoveFromWaiting(WorkItem item)
    {
        // Clears the item's waiting entry in its own region and its waiter registration in every
        // region, so a later completion does not count it down again. If the item's region does
        // not exist, nothing is removed.
        var (regionX, regionZ) = SpatialRegion.GetRegionForWorkItem(item);
        var region = regionManager.TryGetRegion(regionX, regionZ);

        if (region == null) return;

        var key = new WorkItemKey(item);

        region.ForceRemoveWaitingItem(key);

        foreach (SpatialRegion r in regionManager.GetAllRegions())
        {
            r.RemoveWaiterFromAllDependencies(key);
        }
    }

    private static readonly (int dx, int dz)[] CardinalOffsets =
    [
        (0, -1), // North
        (1, 0), // East
        (0, 1), // South
        (-1, 0) // West
    ];
}
