/*
 * Runs the background worker threads that drain the spatial region queues and move watershed
 * chunks forward one work unit at a time. Each worker loops in WorkerLoop and pulls batches
 * through TryProcessRegionBatch. That method pops items from a region it holds, marks each in
 * flight and routes it through ProcessWorkItem. An item whose chunk, earlier units, neighbors or
 * extended dependencies are not ready is parked with RegisterWithDependencies. A ready item is
 * claimed on its chunk, executed, then announced through NotifyDependencyComplete and
 * TrySignalCompletion. Worker counts, in-flight keys, retry counts and the completion cache are
 * shared by all threads through concurrent collections and Interlocked counters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Vintagestory.API.Server;
using Watersheds.Profiling;
using Watersheds.WorldGen.WatershedChunks;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.SpatialRegions;

using static Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkUnitDefinitions;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.WorkCoordinator;

// Worker thread lifecycle, work processing, region claiming. Runs on background threads,
// surfaces exceptions as retries/hang detection rather than design-by-contract assertions.
public partial class WorkCoordinator
{
    #region Fields

    private readonly List<Thread> _workerThreads;
    private volatile bool _shutdownRequested;
    private volatile bool _workersStarted;
    private readonly object _startupLock;
    private readonly AutoResetEvent _workAvailableSignal;
    /// <summary>
    /// One waiter per chunk coordinate and scale, shared by every blocking caller of
    /// EnsureChunkAtWorkUnitInternal for that chunk and removed when its reference count drops to
    /// zero.
    /// </summary>
    private readonly ConcurrentDictionary<(int X, int Z, bool IsLarge), ChunkCompletionWaiter> _completionWaiters;
    /// <summary>
    /// Raised and lowered by each worker thread itself on entering and leaving WorkerLoop, so it
    /// counts running loops rather than created threads.
    /// </summary>
    private int _activeWorkerCount;
    /// <summary>
    /// Set of worker ids currently taken; the byte value is ignored and the dictionary serves as a
    /// concurrent set.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _usedWorkerIds;
    /// <summary>
    /// Failure count per work item, cleared on success or once the item has failed more than
    /// MaxRetries times.
    /// </summary>
    private readonly ConcurrentDictionary<WorkItemKey, int> _retryCount;
    private const int MaxRetries = 3;
    /// <summary>
    /// Keys of items some thread is processing right now. A second pop of the same key is pushed to
    /// the back instead of run twice. Dependency pushes, blocking callers and hang recovery treat a
    /// key found here as already covered.
    /// </summary>
    private readonly ConcurrentDictionary<WorkItemKey, byte> _inFlightItems;
    /// <summary>
    /// Items handled per region before the thread looks elsewhere; also used as the sleep in
    /// milliseconds while the server is suspended.
    /// </summary>
    private const int MaxBatchSize = 50;
    private readonly ConcurrentDictionary<WorkItemKey, byte> _prepareWorkItemSeen;
    /// <summary>
    /// Highest completed work unit known per chunk and scale, raised by NotifyDependencyComplete
    /// and seeded from storage on a miss. It can lag behind the chunk, so a low cached value only
    /// means the dependency might still be missing.
    /// </summary>
    private readonly ConcurrentDictionary<(int X, int Z, bool IsLarge), int> _chunkCompletionCache;

    // Throttle for capacity check - avoids frequent dynamic worker checks
    [ThreadStatic]
    private static long _lastCapacityCheckTicks;

    private const long CapacityCheckIntervalTicks = 5000000; // 500ms in ticks (500ms = 5,000,000 ticks)

    private const int MaxDetailedExamples = 5;

    #endregion


    #region Worker Management


    // Throttle hang recovery - only run at most once per second
    private long _lastHangRecoveryTicks;
    /// <summary>
    /// Also used as the per-thread join timeout in Dispose.
    /// </summary>
    private const int HangRecoveryCooldownMs = 1000;

    // Worker idle exit threshold - how long a worker must be idle before exiting (5 seconds)
    private const int WorkerIdleExitThresholdMs = 5000;

    /// <summary>
    /// Leaves two cores for the rest of the server: 8 cores gives 6 workers, and 2 or fewer cores
    /// still gives 1.
    /// </summary>
    private static int TargetWorkerCount => Math.Max(1, Environment.ProcessorCount - 2);

    /// <summary>
    /// Tops the pool back up to TargetWorkerCount after idle workers have exited; the active count
    /// it reads includes only threads that have already entered WorkerLoop.
    /// </summary>
    private void StartAdditionalWorkersIfNeeded()
    {
        int targetWorkers = TargetWorkerCount;
        int currentWorkers = Volatile.Read(ref _activeWorkerCount);

        int workersToStart = targetWorkers - currentWorkers;
        if (workersToStart <= 0) return;

        for (int i = 0; i < workersToStart; i++)
        {
            // Each thread gets the lowest free id, captured by the lambda so the same thread
            // returns it when its loop ends.
            int workerId = GetNextWorkerId();
            // Background threads do not keep the process alive, and below-normal priority lowers
            // their scheduling weight relative to normal threads.
            Thread thread = new Thread(() => WorkerLoop(workerId))
            {
                Name = $"WatershedWorker-{workerId}",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            // Threads that have exited stay in this list; Dispose skips those no longer alive.
            _workerThreads.Add(thread);
            thread.Start();
        }
    }

    /// <summary>
    /// Probes upward from 1 for the first id not in the set: with 1, 2 and 3 taken and 2 later
    /// returned, the next worker gets 2. TryAdd makes each claim atomic, so two threads probing at
    /// once never receive the same id.
    /// </summary>
    private int GetNextWorkerId()
    {
        int id = 1;
        while (true)
        {
            if (_usedWorkerIds.TryAdd(id, 0))
            {
                return id;
            }

            id++;
        }
    }

    private void ReturnWorkerId(int workerId)
    {
        _usedWorkerIds.TryRemove(workerId, out byte _);
    }

    private void EnsureWorkersStarted() => StartAdditionalWorkersIfNeeded();

    /// <summary>
    /// Rate-limits EnsureWorkersStarted to once per 500 ms. The timestamp is thread-static, so each
    /// calling thread has its own window, and the first call on any thread always passes.
    /// </summary>
    private void TryEnsureWorkerCapacity()
    {
        long nowTicks = DateTime.UtcNow.Ticks;
        if (nowTicks - _lastCapacityCheckTicks >= CapacityCheckIntervalTicks)
        {
            _lastCapacityCheckTicks = nowTicks;
            EnsureWorkersStarted();
        }
    }

    /// <summary>
    /// Starts a full TargetWorkerCount set of threads without looking at how many are already
    /// running.
    /// </summary>
    private void StartWorkers()
    {
        int workerCount = TargetWorkerCount;
        for (int i = 0; i < workerCount; i++)
        {
            int workerId = GetNextWorkerId();
            Thread thread = new Thread(() => WorkerLoop(workerId))
            {
                Name = $"WatershedWorker-{workerId}",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            _workerThreads.Add(thread);
            thread.Start();
        }
    }

    // Workers absorb exceptions to avoid destabilizing the server; failures are handled
    // either by retrying or by logging a warning. Exits after idle threshold.
    private void WorkerLoop(int workerId)
    {
        // Counted at entry and uncounted in the finally, together with returning the id, so every
        // exit path keeps the count and id set accurate, including the early returns on a disposed
        // signal.
        Interlocked.Increment(ref _activeWorkerCount);
        try
        {
            int spinCount = 0;
            int yieldCount = 0;
            Stopwatch idleStopwatch = null;

            // When nothing is processed the worker backs off in stages: up to 100 rounds of a
            // short SpinWait, then 10 one-millisecond sleeps, then a blocking wait on the signal.
            // The counters reset after each wait, so every idle cycle repeats the spin and sleep
            // phases.
            while (!_shutdownRequested)
            {
                // Check if server is suspended (paused, hibernating, saving, etc.)
                // If suspended, sleep longer and skip work processing to reduce CPU usage
                if (IsServerSuspended())
                {
                    // Sleeps MaxBatchSize (50) milliseconds per check instead of taking work.
                    Thread.Sleep(MaxBatchSize);
                    continue;
                }

                bool didWork = false;
                try
                {
                    // An exception escaping a batch is logged and the loop continues after a 10 ms
                    // pause; items whose processing throws have already been repushed inside
                    // TryProcessRegionBatch.
                    didWork = TryProcessRegionBatch();
                }
                catch (Exception ex)
                {
                    api.Logger.Error($"[Watersheds] Worker error (continuing): {ex.Message}\n{ex.StackTrace}");
                    Thread.Sleep(10);
                }

                if (didWork)
                {
                    spinCount = 0;
                    yieldCount = 0;
                    idleStopwatch = null;
                    // Finished work may satisfy a blocked caller, so waiters are checked after
                    // every productive batch.
                    TrySignalCompletions();
                }
                else
                {
                    spinCount++;
                    Stopwatch sw = ThreadStaticStopwatches.GetStarted(0);
                    if (spinCount < 100)
                    {
                        Thread.SpinWait(10);
                    }
                    else if (yieldCount < 10)
                    {
                        yieldCount++;
                        Thread.Sleep(1);
                    }
                    else
                    {
                        // Check if there's legitimately any work that could arrive soon:
                        // - regionManager has items (including waiting ones that might be unblocked)
                        // - items are actively being processed (in-flight)
                        // - items are waiting for dependencies (will be unblocked when deps complete)
                        bool hasRegionWork = regionManager.HasAnyWork();
                        bool hasInFlightWork = !_inFlightItems.IsEmpty;
                        bool hasWaitingItems = HasWaitingItems();

                        // Queued, in-flight or parked work means a dependency may finish soon. The
                        // worker therefore clears its idle timer and waits only 100 ms for a
                        // signal instead of moving toward exit.
                        if (hasRegionWork || hasInFlightWork || hasWaitingItems)
                        {
                            idleStopwatch = null;

                            // Only parked items remain, with nothing queued or running that could
                            // release them; this is the state CheckForHangCondition tries to
                            // recover from.
                            if (!hasRegionWork && !hasInFlightWork && hasWaitingItems)
                            {
                                CheckForHangCondition();
                            }

                            try
                            {
                                _workAvailableSignal.WaitOne(100);
                            }
                            catch (ObjectDisposedException)
                            {
                                // Dispose has released the event, so the worker leaves; the
                                // finally still decrements the count and frees the id.
                                return;
                            }

                            spinCount = 0;
                            yieldCount = 0;
                            continue;
                        }

                        // The idle timer starts on the first fully idle pass and is cleared
                        // whenever work is done or any work is seen. A worker therefore exits only
                        // after 5000 ms with no work of any kind.
                        if (idleStopwatch == null)
                        {
                            idleStopwatch = Stopwatch.StartNew();
                        }

                        if (idleStopwatch.ElapsedMilliseconds >= WorkerIdleExitThresholdMs)
                        {
                            sw.Stop();
                            break;
                        }

                        try
                        {
                            // Waits up to 250 ms or until SignalWorkAvailable sets the event; an
                            // AutoResetEvent releases one waiting thread per Set.
                            _workAvailableSignal.WaitOne(250);
                        }
                        catch (ObjectDisposedException)
                        {
                            return;
                        }

                        spinCount = 0;
                        yieldCount = 0;
                    }

                    sw.Stop();
                }
            }
        }
        finally
        {
            Interlocked.Decrement(ref _activeWorkerCount);
            ReturnWorkerId(workerId);
        }
    }

    // Called when new work is pushed to the queue.
    private void SignalWorkAvailable()
    {
        // Skipped after shutdown so Set is not called on an event Dispose is about to release; the
        // catch covers a Dispose that lands in between.
        if (_shutdownRequested)
        {
            return;
        }

        try
        {
            _workAvailableSignal.Set();
        }
        catch (ObjectDisposedException)
        {
            // Signal might be called during shutdown. Just ignore.
        }
    }

    /// <summary>
    /// Checks if the server is currently suspended (paused, hibernating, saving, etc.).
    /// </summary>
    private bool IsServerSuspended()
    {
        EnumServerRunPhase runPhase = api.Server.CurrentRunPhase;
        // Only RunGame and GameReady let workers take work; every other run phase counts as
        // suspended.
        return runPhase != EnumServerRunPhase.RunGame && runPhase != EnumServerRunPhase.GameReady;
    }

    /// <summary>
    /// Processes up to <see cref="MaxBatchSize"/> items from a single region before rotating.
    /// This ensures that one large chunk with many dependencies doesn't monopolize a thread.
    /// </summary>
    public bool TryProcessRegionBatch()
    {
        // Returns true only when at least one item counted as processed. Parking an item on its
        // dependencies counts, while items skipped as duplicates or as already parked do not.
        Stopwatch swAll = ThreadStaticStopwatches.GetStarted(0);
        
        SpatialRegion region = FindRegionWithWork();
        if (region == null)
        {
            swAll.Stop();
            return false;
        }

        // Each region this method holds has its thread slot released once: when switching to a
        // region that received pushed dependencies, when the current region runs dry, or in the
        // finally for the last one held.
        int processedCount = 0;
        try
        {
            // Process up to MaxBatchSize items from this region.
            while (processedCount < MaxBatchSize)
            {
                if (region.TryPop(out WorkItem item))
                {
                    var key = new WorkItemKey(item);

                    // Another thread is already running this exact item, so it goes to the back of
                    // the queue rather than running twice at once.
                    if (!_inFlightItems.TryAdd(key, 0))
                    {
                        RepushToBack(item);
                        continue;
                    }

                    bool shouldRepush = false;
                    try
                    {
                        // This fixes a race where a task is re-added to the queue after registration but
                        // before dependencies are fully set up.
                        if (IsItemWaitingForDependencies(item))
                        {
                            // The item is already registered as waiting in its region, so this
                            // popped copy is dropped and the item stays parked.
                            _inFlightItems.TryRemove(key, out var _);
                            continue;
                        }

                        (bool itemProcessed, (int regionX, int regionZ)? newRegion) = ProcessWorkItem(item, region);
                        if (itemProcessed)
                        {
                            processedCount++;
                        }

                        // If dependencies pushed work into a non-current region, switch to it
                        if (newRegion.HasValue)
                        {
                            (int regionX, int regionZ) = newRegion.Value;
                            // Moves to the region that received the dependencies when a thread
                            // slot there can be claimed, keeping this thread on related chunks;
                            // otherwise the thread stays where it is.
                            SpatialRegion pushedRegion = regionManager.GetOrCreateRegion(regionX, regionZ);
                            if (pushedRegion.TryClaimThreadSlot())
                            {
                                region.ReleaseThreadSlot();
                                region = pushedRegion;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure escaping ProcessWorkItem puts the item back at the end of the
                        // queue; this path does not count toward MaxRetries.
                        shouldRepush = true;
                    }
                    finally
                    {
                        // The in-flight mark is dropped before the repush so a thread that pops
                        // the repushed copy straight away can run it.
                        _inFlightItems.TryRemove(key, out var _);
                        if (shouldRepush)
                        {
                            RepushToBack(item);
                        }
                    }
                }
                else
                {
                    // The current region is empty: release it and look for another; the loop ends
                    // when no region has work.
                    region.ReleaseThreadSlot();
                    region = FindRegionWithWork();
                    if (region != null)
                    {
                        continue;
                    }

                    break;
                }
            }
        }
        finally
        {
            region?.ReleaseThreadSlot();
        }

        swAll.Stop();
        return processedCount > 0;
    }

    /// <summary>
    /// Finds a region with work to process.
    /// </summary>
    private SpatialRegion FindRegionWithWork()
    {
        Stopwatch sw = ThreadStaticStopwatches.GetStarted(1);
        SpatialRegion result = regionManager.FindActiveRegionWithWorkDistributed();
        sw.Stop();
        return result;
    }

    /// <summary>
    /// Processes a work item or pushes dependencies if not ready.
    /// </summary>
    private (bool itemProcessed, (int regionX, int regionZ)? regionToSwitchTo) ProcessWorkItem(
        WorkItem item,
        SpatialRegion sourceRegion)
    {
        // Slope-sample units create the chunk, so they take a separate path that does not need an
        // existing chunk.
        bool isChunkCreating = item.TargetWorkUnit == SMALL_SLOPE_SAMPLE || 
                               item.TargetWorkUnit == LARGE_SLOPE_SAMPLE;

        if (!isChunkCreating)
        {
            return ProcessNormalWorkItem(item, sourceRegion);
        }

        return ProcessChunkCreatingWorkItem(item, sourceRegion);
    }

    /// <summary>
    /// Runs one non-creating unit on an existing chunk. Checks run from cheapest to most expensive:
    /// missing chunk, already done, quick dependency check, claim, then full preparation. The
    /// executor is called only when all of them pass. Every outcome returns itemProcessed true, so
    /// parked, repushed and dropped items all count toward the batch.
    /// </summary>
    private (bool itemProcessed, (int regionX, int regionZ)? regionToSwitchTo)
        ProcessNormalWorkItem(WorkItem item, SpatialRegion sourceRegion)
    {
        WatershedChunk chunk = GetChunk(item.ChunkX, item.ChunkZ, item.IsLargeScale);

        // No chunk yet: the item is parked on its chunk's slope-sample unit, which is pushed
        // unless it is already complete, queued, running or parked.
        if (chunk == null)
        {
            var initWorkUnit = item.IsLargeScale ? LARGE_SLOPE_SAMPLE : SMALL_SLOPE_SAMPLE;
            WorkItem initItem = new(item.ChunkX, item.ChunkZ, initWorkUnit);
            List<WorkItem> deps = new() { initItem };

            (bool anyPushed, (int newRegionX, int newRegionZ)? newRegion) =
                TryPushUncoveredDependencies(deps, sourceRegion);
            RegisterWithDependencies(item, deps, sourceRegion);
            return (true, newRegion);
        }

        // The unit was already reached, possibly by an earlier run that advanced several units;
        // the notification is replayed so anything parked on it is released.
        if (chunk.CompletedWorkUnit >= item.TargetWorkUnit)
        {
            NotifyDependencyComplete(item.ChunkX, item.ChunkZ, item.IsLargeScale, item.TargetWorkUnit);
            return (true, null);
        }

        // A cheap check using only this chunk, its parent or children and its four neighbors, made
        // before taking the chunk's claim.
        List<WorkItem> quickDeps = GetQuickDependencyCheck(item, chunk);
        if (quickDeps is { Count: > 0 })
        {
            (bool anyPushed, (int newRegionX, int newRegionZ)? newRegion) =
                TryPushUncoveredDependencies(quickDeps, sourceRegion);
            RegisterWithDependencies(item, quickDeps, sourceRegion);
            return (true, newRegion);
        }

        // Only one thread can hold a chunk's work-unit claim. If another thread holds it for this
        // very unit, the item is dropped because that run will complete it. If a different unit
        // holds the claim, the item is retried from the back of the queue.
        if (!chunk.TryClaimWorkUnit(item.TargetWorkUnit))
        {
            int inProgress = chunk.InProgressWorkUnit;
            if (inProgress == item.TargetWorkUnit)
            {
                return (true, null);
            }

            RepushToBack(item);
            return (true, null);
        }

        try
        {
            // Checked again after claiming, because another thread may have finished the unit
            // between the first check and the claim.
            if (chunk.CompletedWorkUnit >= item.TargetWorkUnit)
            {
                chunk.ReleaseWorkUnit(item.TargetWorkUnit);
                NotifyDependencyComplete(item.ChunkX, item.ChunkZ, item.IsLargeScale, item.TargetWorkUnit);
                return (true, null);
            }

            Stopwatch swPrepare = ThreadStaticStopwatches.GetStarted(2);
            // PrepareWorkItem reloads the chunk and adds the neighbor and extended dependencies
            // that the quick check does not cover.
            PrepareWorkItem(item, out chunk, out bool processThisLater, out List<WorkItem> pushedDependencies);
            swPrepare.Stop();

            // A deferred item releases the claim so other units on this chunk are not blocked.
            // With no dependencies returned the item is dropped; this covers a unit that
            // preparation found already complete.
            if (processThisLater)
            {
                if (pushedDependencies is { Count: > 0 })
                {
                    (bool anyPushed, (int newRegionX, int newRegionZ)? newRegion) =
                        TryPushUncoveredDependencies(pushedDependencies, sourceRegion);
                    chunk.ReleaseWorkUnit(item.TargetWorkUnit);
                    RegisterWithDependencies(item, pushedDependencies, sourceRegion);
                    return (true, newRegion);
                }

                chunk.ReleaseWorkUnit(item.TargetWorkUnit);
                return (true, null);
            }

            Stopwatch swExecute = ThreadStaticStopwatches.GetStarted(3);
            DateTime startTime = DateTime.UtcNow;

            try
            {
                IWorkUnitExecutor executor = executorFactory.GetExecutor(item.TargetWorkUnit);
                // The executor works on the chunk in place and receives the coordinator as its
                // context.
                executor.Execute(chunk, item.TargetWorkUnit, this);

                swExecute.Stop();
                chunk.Profile.AddProfile(item.TargetWorkUnit, swExecute.Elapsed, startTime, failed: false);

                // The executor may publish completion itself, possibly past the target. If the
                // chunk is still below the target, completion is published here so the chunk does
                // not stay below a unit that ran without error.
                int actualCompletedWorkUnit = chunk.CompletedWorkUnit;
                if (actualCompletedWorkUnit < item.TargetWorkUnit)
                {
                    chunk.PublishCompletion(item.TargetWorkUnit, watershedChunkStorage);
                    actualCompletedWorkUnit = item.TargetWorkUnit;
                }

                // Every unit from the target up to the one actually reached is announced, since
                // items may be parked on any of them: target 7 with the chunk at 9 notifies 7, 8
                // and 9.
                for (int wu = item.TargetWorkUnit; wu <= actualCompletedWorkUnit; wu++)
                {
                    NotifyDependencyComplete(item.ChunkX, item.ChunkZ, item.IsLargeScale, wu);
                }

                // The claim is released only after the notifications, so no other unit starts on
                // this chunk while its waiters are being released.
                chunk.ReleaseWorkUnit(item.TargetWorkUnit);

                WorkItemKey retryKey = new(item);
                // A success clears earlier failures, so a later run of the same item starts with
                // its full retries.
                _retryCount.TryRemove(retryKey, out var _);

                for (int wu = item.TargetWorkUnit; wu <= actualCompletedWorkUnit; wu++)
                {
                    TrySignalCompletion(item.ChunkX, item.ChunkZ, item.IsLargeScale, wu);
                }
                return (true, null);
            }
            catch (Exception)
            {
                swExecute.Stop();
                chunk.Profile.AddProfile(item.TargetWorkUnit, swExecute.Elapsed, startTime, failed: true);

                chunk.ReleaseWorkUnit(item.TargetWorkUnit);

                WorkItemKey retryKey = new(item);
                // AddOrUpdate returns the new count: failures one to three repush the item, and
                // the fourth removes the count and drops the item.
                int retryCount = _retryCount.AddOrUpdate(retryKey, 1, (key, count) => count + 1);

                if (retryCount <= MaxRetries)
                {
                    RepushToBack(item);
                }
                else
                {
                    _retryCount.TryRemove(retryKey, out var _);
                }
                return (true, null);
            }
        }
        catch
        {
            // Anything thrown outside the inner handler still releases the claim before reaching
            // TryProcessRegionBatch, which repushes the item.
            chunk.ReleaseWorkUnit(item.TargetWorkUnit);
            throw;
        }
    }

    /// <summary>
    /// Handles slope-sample items, whose work creates the chunk. PrepareWorkItem does the creation.
    /// Afterwards the unit is announced as complete, parked on the returned extended dependencies,
    /// or dropped when it was deferred with nothing to wait on.
    /// </summary>
    private (bool itemProcessed, (int regionX, int regionZ)? regionToSwitchTo)
        ProcessChunkCreatingWorkItem(WorkItem item, SpatialRegion sourceRegion)
    {
        Stopwatch swPrepare = ThreadStaticStopwatches.GetStarted(2);
        PrepareWorkItem(item, out WatershedChunk chunk, out bool processThisLater, out List<WorkItem> pushedDependencies);
        swPrepare.Stop();

        if (processThisLater)
        {
            // A chunk that already reached this unit, for example one created by another item,
            // only needs its waiters released.
            if (chunk != null && chunk.CompletedWorkUnit >= item.TargetWorkUnit)
            {
                NotifyDependencyComplete(item.ChunkX, item.ChunkZ, item.IsLargeScale, item.TargetWorkUnit);
                return (true, null);
            }

            if (pushedDependencies is { Count: > 0 })
            {
                (bool anyPushed, (int newRegionX, int newRegionZ)? newRegion) =
                    TryPushUncoveredDependencies(pushedDependencies, sourceRegion);
                RegisterWithDependencies(item, pushedDependencies, sourceRegion);
                return (true, newRegion);
            }

            return (true, null);
        }

        // Reached when the chunk was just created or when preparation of an existing chunk found
        // nothing to wait on; in both cases the unit is announced as complete.
        NotifyDependencyComplete(item.ChunkX, item.ChunkZ, item.IsLargeScale, item.TargetWorkUnit);
        return (true, null);
    }

    /// <summary>
    /// Prepares a work item for execution or registration.
    /// </summary>
    private void PrepareWorkItem(WorkItem item, out WatershedChunk chunk, out bool processThisLater, out List<WorkItem> pushedDependencies)
    {
        // Decides whether the item can run now and always reloads the chunk into the out
        // parameter. processThisLater true means the item must not execute. pushedDependencies
        // then lists what to wait on, or stays null when the unit is already complete or creation
        // produced neither a chunk nor missing dependencies. A slope sample on a missing chunk is
        // created here.
        WorkItemKey prepareKey = new(item);
        _prepareWorkItemSeen.TryAdd(prepareKey, (byte)0);

        List<WorkItem> sequentialDeps = new();
        pushedDependencies = null;
        processThisLater = false;

        Stopwatch getChunkStopwatch = ThreadStaticStopwatches.GetStarted(4);
        chunk = GetChunk(item.ChunkX, item.ChunkZ, item.IsLargeScale);
        getChunkStopwatch.Stop();

        bool chunkNeedsCreation = chunk == null;
        if (chunkNeedsCreation)
        {
            bool isSlopeSampleTask = item.TargetWorkUnit == SMALL_SLOPE_SAMPLE ||
                                      item.TargetWorkUnit == LARGE_SLOPE_SAMPLE;

            if (isSlopeSampleTask)
            {
                Stopwatch createChunkStopwatch = ThreadStaticStopwatches.GetStarted(5);
                // Creation checks extended dependencies first; a null chunk with a list means
                // those must finish, and the caller parks the item on them.
                chunk = TryCreateSlopeSampledWatershedChunk(item, out List<WorkItem> extDeps);
                createChunkStopwatch.Stop();
                if (chunk == null)
                {
                    processThisLater = true;
                    if (extDeps is { Count: > 0 })
                    {
                        pushedDependencies = extDeps;
                    }
                }
                else
                {
                    processThisLater = false;
                }

                return;
            }

            // Any other unit on a missing chunk must wait for that chunk's slope sample at the
            // matching scale.
            int initWorkUnit = item.IsLargeScale ? LARGE_SLOPE_SAMPLE : SMALL_SLOPE_SAMPLE;
            WorkItem initItem = new(item.ChunkX, item.ChunkZ, initWorkUnit);
            pushedDependencies = new() { initItem };
            processThisLater = true;

            return;
        }

        // Small chunks unlock their own next unit; large chunks unlock only when
        // all four constituent small chunks reach SMALL_FINAL_PREPARATION.
        Stopwatch nextWorkUnitStopwatch = ThreadStaticStopwatches.GetStarted(5);

        int nextWorkUnit;
        bool nextIsLarge;

        if (!item.IsLargeScale)
        {
            SmallWatershedChunk smallChunk = (SmallWatershedChunk)chunk;
            nextWorkUnit = GetEffectiveNextSmallChunkWorkUnit(smallChunk);
            nextIsLarge = WorkUnitDefinitions.IsLargeScaleWorkUnit(nextWorkUnit);
        }
        else
        {
            // Large chunks advance strictly one unit at a time.
            nextWorkUnit = chunk.CompletedWorkUnit + 1;
            nextIsLarge = true;
        }

        // The chunk is behind the target, so only the very next step is required, not the whole
        // range, and it is routed by scale.
        if (nextWorkUnit < item.TargetWorkUnit)
        {
            if (nextIsLarge && !item.IsLargeScale)
            {
                // A small chunk whose next step is large-scale waits on its parent: small (7, 12)
                // maps to large (3, 6).
                int largeX = item.ChunkX / 2;
                int largeZ = item.ChunkZ / 2;
                sequentialDeps.Add(new WorkItem(largeX, largeZ, nextWorkUnit));
            }
            else if (!nextIsLarge && item.IsLargeScale)
            {
                // A large chunk whose next step is small-scale waits on its four children: large
                // (3, 4) covers small (6, 8), (6, 9), (7, 8) and (7, 9). Missing children start at
                // their slope sample, and children whose next unit lies past
                // SMALL_FINAL_PREPARATION are not waited on.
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
                sequentialDeps.Add(new WorkItem(item.ChunkX, item.ChunkZ, nextWorkUnit));
            }

            nextWorkUnitStopwatch.Stop();
        }
        else if (chunk == null || nextWorkUnit == item.TargetWorkUnit)
        {
            nextWorkUnitStopwatch.Stop();

            Stopwatch neighborDepsStopwatch = ThreadStaticStopwatches.GetStarted(6);
            foreach (WorkItem dependency in GetMissingNeighborDependencies(item))
            {
                sequentialDeps.Add(dependency);
            }
            neighborDepsStopwatch.Stop();

            Stopwatch extendedDepsStopwatch = ThreadStaticStopwatches.GetStarted(7);
            foreach (WorkItem dependency in GetMissingExtendedDependencies(item))
            {
                sequentialDeps.Add(dependency);
            }

            extendedDepsStopwatch.Stop();
        }
        else
        {
            nextWorkUnitStopwatch.Stop();
        }

        // A completed unit is deferred with no dependencies, so the caller drops or announces it
        // instead of running it again.
        if (chunk is not null && chunk.CompletedWorkUnit >= item.TargetWorkUnit)
        {
            processThisLater = true;
            return;
        }

        if (sequentialDeps.Count > 0)
        {
            pushedDependencies = sequentialDeps;
            processThisLater = true;
            return;
        }
    }

    /// <summary>
    /// Creates a chunk that does not exist yet by running the slope-sample executor. Missing
    /// extended dependencies are checked first and returned without running anything. Otherwise the
    /// executor gets a null chunk plus the coordinates, the new chunk is read back from storage,
    /// and waiters are notified and signalled. A null return with no dependencies means storage
    /// held no chunk after the run.
    /// </summary>
    private WatershedChunk TryCreateSlopeSampledWatershedChunk(
        WorkItem item,
        out List<WorkItem> extendedDependencies)
    {
        extendedDependencies = null;

        IWorkUnitExecutor executor = executorFactory.GetExecutor(item.TargetWorkUnit);

        List<WorkItem> resolvedExtendedDependencies = GetMissingExtendedDependencies(item).ToList();

        if (resolvedExtendedDependencies.Count > 0)
        {
            extendedDependencies = resolvedExtendedDependencies;
            return null;
        }

        Stopwatch swExecute = ThreadStaticStopwatches.GetStarted(3);
        DateTime startTime = DateTime.UtcNow;

        try
        {
            executor.Execute(null, item.TargetWorkUnit, this, item.ChunkX, item.ChunkZ, item.IsLargeScale);
            WatershedChunk newChunk = GetChunk(item.ChunkX, item.ChunkZ, item.IsLargeScale);

            swExecute.Stop();
            newChunk?.Profile.AddProfile(item.TargetWorkUnit, swExecute.Elapsed, startTime, failed: false);

            NotifyDependencyComplete(item.ChunkX, item.ChunkZ, item.IsLargeScale, item.TargetWorkUnit);
            TrySignalCompletion(item.ChunkX, item.ChunkZ, item.IsLargeScale, item.TargetWorkUnit);

            return newChunk;
        }
        catch
        {
            swExecute.Stop();
            // The failure is recorded on whatever chunk storage now holds, if any, and the
            // exception continues to the caller.
            WatershedChunk failedChunk = GetChunk(item.ChunkX, item.ChunkZ, item.IsLargeScale);
            failedChunk?.Profile.AddProfile(item.TargetWorkUnit, swExecute.Elapsed, startTime, failed: true);

            throw;
        }
    }

    /// <summary>
    /// Picks the storage lookup by scale; callers treat null as a chunk not yet created.
    /// </summary>
    private WatershedChunk GetChunk(int chunkX, int chunkZ, bool isLargeScale)
    {
        return isLargeScale
            ? TryGetLargeChunk(chunkX, chunkZ)
            : TryGetSmallChunk(chunkX, chunkZ);
    }

    #endregion
}
