/*
 * Collects timing and counter statistics for work-coordinator operations in static arrays indexed
 * by the WorkCoordinatorOperation value, then formats them into a multi-section text report. The
 * recording methods (RecordTiming, IncrementCount, AddCount, UpdateCacheSizes) update the shared
 * counters with Interlocked and Volatile calls rather than locks, so concurrent worker threads
 * each add their own increments. Those methods carry Conditional("DEBUG"), so calls from code
 * built without DEBUG are removed and the counters stay at zero. GetSnapshot and
 * GetStutterSnapshot copy the arrays into tuples, and GetReport and GetBottleneckDiagnosticsReport
 * turn those tuples into averages, ratios and flagged findings. Reset zeroes every per-operation
 * counter and records the GC baseline behind the "since reset" numbers, so it belongs at the start
 * of a profiling run.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Watersheds.Profiling;

public static class GlobalWorkCoordinatorProfiler
{
    /// <summary>
    /// Every per-operation array is sized from the number of enum values, and each method casts the
    /// operation straight to an int index. The enum values must therefore run from 0 to
    /// OperationCount-1 with no gaps. A value outside that range throws IndexOutOfRangeException on
    /// the first array access.
    /// </summary>
    private static readonly int OperationCount = Enum.GetValues<WorkCoordinatorOperation>().Length;

    // GC collection counts captured at the last reset
    private static int _startGen0Collections;
    /// <summary>
    /// Only Reset writes these baselines. Before the first Reset they stay 0, so GetGCCollections
    /// then reports the total number of collections since the process started.
    /// </summary>
    private static int _startGen1Collections;
    private static int _startGen2Collections;

    // Stutter thresholds (in ticks)
    private static readonly long ThresholdFrame = TimeSpan.FromMilliseconds(16).Ticks;  // 1 frame at 60fps
    /// <summary>
    /// The thresholds are compared with &gt;=, so a duration of exactly 50 ms counts as a stutter.
    /// A tick is 100 ns, so 16 ms is 160,000 ticks, 50 ms is 500,000 and 100 ms is 1,000,000.
    /// </summary>
    private static readonly long ThresholdStutter = TimeSpan.FromMilliseconds(50).Ticks;  // noticeable stutter
    private static readonly long ThresholdMajor = TimeSpan.FromMilliseconds(100).Ticks;  // major stutter

    // Thread-safe counters
    private static readonly long[] AccumulatedTicks = new long[OperationCount];
    /// <summary>
    /// AccumulatedTicks holds summed durations in ticks. RecordTiming, IncrementCount and AddCount
    /// all write OperationCounts, so an operation recorded through more than one of them ends up
    /// with a single combined count.
    /// </summary>
    private static readonly long[] OperationCounts = new long[OperationCount];

    // Stutter tracking per operation
    private static readonly long[] MaxTicks = new long[OperationCount];
    /// <summary>
    /// These three counters are cumulative, not exclusive bands. A 120 ms duration increments all
    /// three, while a 60 ms one increments only the 16 ms and 50 ms counters. That is why the 16ms+
    /// figure in the report is always at least the 50ms+ figure.
    /// </summary>
    private static readonly long[] ExceededFrameCount = new long[OperationCount];
    private static readonly long[] ExceededStutterCount = new long[OperationCount];
    private static readonly long[] ExceededMajorCount = new long[OperationCount];

    // Cache size tracking (volatile reads)
    private static long _completionCacheSize;
    /// <summary>
    /// Unlike the per-operation arrays, these hold the latest value written rather than a running
    /// total. Reset does not touch them, so they keep the last reported sizes across resets.
    /// </summary>
    private static long _activeRegionCount;
    private static long _totalRegionCount;

    /// <summary>
    /// Record timing and optionally count for an operation.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void RecordTiming(WorkCoordinatorOperation operation, TimeSpan duration)
    {
        var index = (int)operation;
        // A negative duration is added to the total as it is. It never raises MaxTicks or any
        // threshold counter, because every one of those checks needs a value above the stored
        // maximum or at or above a positive threshold.
        var ticks = duration.Ticks;

        // The total and the count are updated by two separate atomic operations. A concurrent
        // snapshot can therefore see the new count before the new total, or the other way round,
        // although each value is exact on its own.
        Interlocked.Add(ref AccumulatedTicks[index], ticks);
        Interlocked.Increment(ref OperationCounts[index]);

        // Track max duration (lock-free CAS loop)
        var currentMax = Volatile.Read(ref MaxTicks[index]);
        // The loop only writes while this duration is larger than the stored maximum.
        // CompareExchange stores ticks only if the slot still holds currentMax. If another thread
        // raised the slot first, its returned value becomes the new comparison, and the loop ends
        // once the stored maximum is at least ticks. For example, this thread has 30 ms and reads
        // 10 ms, but another thread stores 40 ms first: the exchange returns 40 ms, the condition
        // fails, and 40 ms stays.
        while (ticks > currentMax)
        {
            var actualMax = Interlocked.CompareExchange(ref MaxTicks[index], ticks, currentMax);
            if (actualMax == currentMax) break;
            currentMax = actualMax;
        }

        // Track threshold crossings
        if (ticks >= ThresholdFrame)
        {
            Interlocked.Increment(ref ExceededFrameCount[index]);
        }
        // Each threshold check is independent rather than an else-if, which is what makes the
        // three counters cumulative.
        if (ticks >= ThresholdStutter)
        {
            Interlocked.Increment(ref ExceededStutterCount[index]);
        }
        if (ticks >= ThresholdMajor)
        {
            Interlocked.Increment(ref ExceededMajorCount[index]);
        }
    }

    /// <summary>
    /// Convenience overload for Stopwatch-based timing.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void RecordTiming(WorkCoordinatorOperation operation, Stopwatch stopwatch)
    {
        // This overload exists for API compatibility but does nothing
    }

    /// <summary>
    /// Update the current cache sizes for display in diagnostics.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void UpdateCacheSizes(int completionCacheSize, int activeRegionCount, int totalRegionCount)
    {
        // These are three separate volatile writes. A concurrent GetCacheSizes call can therefore
        // return a mix of old and new values across the three fields. The int arguments are
        // widened to long for storage.
        Volatile.Write(ref _completionCacheSize, completionCacheSize);
        Volatile.Write(ref _activeRegionCount, activeRegionCount);
        Volatile.Write(ref _totalRegionCount, totalRegionCount);
    }

    /// <summary>
    /// Returns the values from the latest UpdateCacheSizes call, or zeros if none has run. This
    /// method has no Conditional attribute, so it exists in every build even when the updates are
    /// compiled out.
    /// </summary>
    public static (long CompletionCacheSize, long ActiveRegions, long TotalRegions) GetCacheSizes()
    {
        return (
            Volatile.Read(ref _completionCacheSize),
            Volatile.Read(ref _activeRegionCount),
            Volatile.Read(ref _totalRegionCount)
        );
    }

    /// <summary>
    /// Increment count only (for operations without timing).
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void IncrementCount(WorkCoordinatorOperation operation)
    {
        var index = (int)operation;
        // Only the count moves; the total time and the stutter counters for this operation stay as
        // they are. If the same operation is also timed, these extra counts enter the divisor of
        // its average in the report.
        Interlocked.Increment(ref OperationCounts[index]);
    }

    /// <summary>
    /// Add count for operations that met a certain condition (optimization tracking).
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void AddCount(WorkCoordinatorOperation operation, int value)
    {
        var index = (int)operation;
        // The value is added unchanged. For example, AddCount(op, 5) after two IncrementCount
        // calls leaves a count of 7, and a negative value lowers the count.
        Interlocked.Add(ref OperationCounts[index], value);
    }

    /// <summary>
    /// Get a snapshot of timing data in a pull-friendly format.
    /// Returns tuples of (operation, totalMilliseconds, count).
    /// </summary>
    public static (WorkCoordinatorOperation Operation, double TotalMilliseconds, long Count)[] GetSnapshot()
    {
        // The result has one entry per enum position, so callers index it with (int)operation
        // exactly as the internal arrays are indexed.
        var result = new (WorkCoordinatorOperation, double, long)[OperationCount];
        for (int i = 0; i < OperationCount; i++)
        {
            var ticks = Volatile.Read(ref AccumulatedTicks[i]);
            var count = Volatile.Read(ref OperationCounts[i]);
            // TimeSpan.FromTicks turns the summed ticks into fractional milliseconds. For example,
            // 12,345,678 ticks becomes 1234.5678 ms.
            result[i] = ((WorkCoordinatorOperation)i, TimeSpan.FromTicks(ticks).TotalMilliseconds, count);
        }
        return result;
    }

    /// <summary>
    /// Get stutter statistics for all operations.
    /// Returns (Operation, MaxMs, Count16ms, Count50ms, Count100ms)
    /// </summary>
    public static (WorkCoordinatorOperation Operation, double MaxMs, long Count16ms, long Count50ms, long Count100ms)[] GetStutterSnapshot()
    {
        // Same per-position layout as GetSnapshot. MaxMs is 0 and all three counts are 0 for any
        // operation not timed since the last Reset.
        var result = new (WorkCoordinatorOperation, double, long, long, long)[OperationCount];
        for (int i = 0; i < OperationCount; i++)
        {
            var maxTicks = Volatile.Read(ref MaxTicks[i]);
            var count16 = Volatile.Read(ref ExceededFrameCount[i]);
            var count50 = Volatile.Read(ref ExceededStutterCount[i]);
            var count100 = Volatile.Read(ref ExceededMajorCount[i]);
            result[i] = ((WorkCoordinatorOperation)i, TimeSpan.FromTicks(maxTicks).TotalMilliseconds, count16, count50, count100);
        }
        return result;
    }

    /// <summary>
    /// Zeroes the per-operation arrays and rebases the GC counters; the cache-size fields are left
    /// unchanged. It has no Conditional attribute, so it runs in every build.
    /// </summary>
    public static void Reset()
    {
        // Snapshot GC collection counts at profiling start
        _startGen0Collections = GC.CollectionCount(0);
        _startGen1Collections = GC.CollectionCount(1);
        _startGen2Collections = GC.CollectionCount(2);

        for (int i = 0; i < OperationCount; i++)
        {
            // Interlocked.Exchange writes each 64-bit slot atomically. A concurrent increment on
            // another thread is never torn, but it may land just before or just after this slot is
            // cleared.
            Interlocked.Exchange(ref AccumulatedTicks[i], 0);
            Interlocked.Exchange(ref OperationCounts[i], 0);
            Interlocked.Exchange(ref MaxTicks[i], 0);
            Interlocked.Exchange(ref ExceededFrameCount[i], 0);
            Interlocked.Exchange(ref ExceededStutterCount[i], 0);
            Interlocked.Exchange(ref ExceededMajorCount[i], 0);
        }
    }

    /// <summary>
    /// Gets the number of GC collections that occurred since profiling started (for "during" stutter diagnostics).
    /// </summary>
    public static (int Gen0, int Gen1, int Gen2) GetGCCollections()
    {
        // Each figure is the current collection count for that generation minus the baseline
        // stored by Reset.
        var gen0 = GC.CollectionCount(0) - _startGen0Collections;
        var gen1 = GC.CollectionCount(1) - _startGen1Collections;
        var gen2 = GC.CollectionCount(2) - _startGen2Collections;
        return (gen0, gen1, gen2);
    }

    /// <summary>
    /// Takes one GetSnapshot copy and reuses it for its own sections and for the diagnostics
    /// sections. The stutter arrays, GC counts and cache sizes are read separately inside
    /// GetBottleneckDiagnosticsReport.
    /// </summary>
    public static string GetReport()
    {
        var snapshot = GetSnapshot();

        // Build a readable report
        var sb = new StringBuilder();
        sb.AppendLine();
        sb.AppendLine("Work Coordinator Overhead Summary:");
        sb.AppendLine("===================================");
        sb.AppendLine();

        // These sums include only entries from timingOps that have a nonzero count, and they feed
        // the closing "Total Coordinator Overhead" and "Total Timed Operations" lines.
        double totalTimedMs = 0;
        long totalTimedCount = 0;

        // Timing operations
        var timingOps = new[]
        {
            WorkCoordinatorOperation.PrepareWorkItem,
            WorkCoordinatorOperation.FindAndClaimRegion,
            WorkCoordinatorOperation.NeighborDependencyResolution,
            WorkCoordinatorOperation.ExtendedDependencyResolution,
            WorkCoordinatorOperation.WorkerIdle,
            WorkCoordinatorOperation.ProcessOneWorkItemOverhead,
            WorkCoordinatorOperation.SignalCompletions
        };

        sb.AppendLine("TIMING OPERATIONS:");
        sb.AppendLine("------------------");
        foreach (var op in timingOps)
        {
            var (_, milliseconds, count) = snapshot[(int)op];
            // Skipping zero counts hides operations never recorded and keeps avgMs from dividing
            // by zero. For example, 250 ms over 1,000 calls prints Average: 0.250ms.
            if (count == 0) continue;

            totalTimedMs += milliseconds;
            totalTimedCount += count;
            double avgMs = milliseconds / count;

            sb.AppendLine($"{op}:");
            // Dividing by 1000 gives seconds, so 1234.5 ms prints as 1.23s next to the millisecond
            // total.
            sb.AppendLine($"  Total: {milliseconds:F2}ms ({milliseconds / 1000:F2}s)");
            sb.AppendLine($"  Count: {count:N0}");
            sb.AppendLine($"  Average: {avgMs:F3}ms");
            sb.AppendLine();
        }

        // Count-only operations
        var countOps = new[]
        {
            WorkCoordinatorOperation.SkippedAlreadyComplete,
            WorkCoordinatorOperation.ProcessingClaimFailed,
            WorkCoordinatorOperation.ProcessingClaimFailedDifferentWorkUnit,
            WorkCoordinatorOperation.RegionClaimAttempts,
            WorkCoordinatorOperation.RegionClaimSuccesses,
            WorkCoordinatorOperation.RepushChunkNotExists,
            WorkCoordinatorOperation.RepushDifferentWorkUnitInProgress,
            WorkCoordinatorOperation.RepushDependenciesNotMet,
            WorkCoordinatorOperation.RepushAfterFailure,
            WorkCoordinatorOperation.RepushSlopeSampleDependencies,
            WorkCoordinatorOperation.DroppedDepsCovered,
            WorkCoordinatorOperation.RepushedNewDepsPushed,
            WorkCoordinatorOperation.RegionSwitchFollowDependency,
            WorkCoordinatorOperation.RegionSwitchEscapeBlocked
        };

        sb.AppendLine("COUNT OPERATIONS:");
        sb.AppendLine("-----------------");
        foreach (var op in countOps)
        {
            var (_, _, count) = snapshot[(int)op];
            // Count-only operations print a single line each, and only when nonzero. The N0 format
            // adds group separators, so 12345 prints as 12,345 in an English culture.
            if (count == 0) continue;

            sb.AppendLine($"{op}: {count:N0}");
        }

        // Calculate some useful metrics
        var totalClaimAttempts = snapshot[(int)WorkCoordinatorOperation.RegionClaimAttempts].Count;
        var totalClaimSuccesses = snapshot[(int)WorkCoordinatorOperation.RegionClaimSuccesses].Count;
        // The line is omitted when there were no attempts, which avoids dividing by zero. For
        // example, 40 successes in 50 attempts prints 80.0%.
        if (totalClaimAttempts > 0)
        {
            var successRate = (double)totalClaimSuccesses / totalClaimAttempts * 100;
            sb.AppendLine($"Region Claim Success Rate: {successRate:F1}%");
        }

        sb.AppendLine();
        sb.AppendLine("===================================");
        sb.AppendLine($"Total Coordinator Overhead: {totalTimedMs:F2}ms ({totalTimedMs / 1000:F2}s)");
        sb.AppendLine($"Total Timed Operations: {totalTimedCount:N0}");
        sb.AppendLine();

        // Add detailed bottleneck diagnostics
        sb.AppendLine(GetBottleneckDiagnosticsReport(snapshot));

        return sb.ToString();
    }

    /// <summary>
    /// Builds the diagnostic sections from the given snapshot plus fresh reads of the stutter
    /// arrays, GC counts and cache sizes. Each section checks its denominator before dividing and
    /// appends a flagged line when a ratio crosses a fixed threshold.
    /// </summary>
    private static string GetBottleneckDiagnosticsReport((WorkCoordinatorOperation Operation, double TotalMilliseconds, long Count)[] snapshot)
    {
        var sb = new StringBuilder();
        sb.AppendLine("=== BOTTLENECK DIAGNOSTICS ===");
        sb.AppendLine();

        // Root Cause #1: Speculative Work Grabbing
        sb.AppendLine("ROOT CAUSE #1: Speculative Work Grabbing");
        sb.AppendLine("----------------------------------------");
        var successCount = snapshot[(int)WorkCoordinatorOperation.WorkItemProcessedSuccess].Count;
        var failedCount = snapshot[(int)WorkCoordinatorOperation.WorkItemGrabbedButFailed].Count;
        var totalGrabbed = successCount + failedCount;
        // The total is successes plus failures. For example, 700 successes and 300 failures give
        // 30.0%, which does not raise the flag because the check is strictly greater than 30.
        if (totalGrabbed > 0)
        {
            var failureRate = (double)failedCount / totalGrabbed * 100;
            sb.AppendLine($"  Work items grabbed total: {totalGrabbed:N0}");
            sb.AppendLine($"  Successfully processed:   {successCount:N0}");
            sb.AppendLine($"  Failed (repushed):        {failedCount:N0}");
            sb.AppendLine($"  FAILURE RATE:             {failureRate:F1}%");
            if (failureRate > 30)
                sb.AppendLine("  *** HIGH FAILURE RATE - HYPOTHESIS CONFIRMED ***");
        }
        else
        {
            sb.AppendLine("  No data yet");
        }
        sb.AppendLine();

        // Root Cause #2 & #3: Region Finding & EarliestWorkUnit
        sb.AppendLine("ROOT CAUSE #2 & #3: Region Finding & EarliestWorkUnit");
        sb.AppendLine("------------------------------------------------------");
        var regionsScanned = snapshot[(int)WorkCoordinatorOperation.RegionScanCount].Count;
        var cacheHits = snapshot[(int)WorkCoordinatorOperation.EarliestWorkUnitCacheHit].Count;
        var cacheMisses = snapshot[(int)WorkCoordinatorOperation.EarliestWorkUnitCacheMiss].Count;
        var workListsScanned = snapshot[(int)WorkCoordinatorOperation.EarliestWorkUnitListsScanned].Count;
        var lockAcquisitions = snapshot[(int)WorkCoordinatorOperation.EarliestWorkUnitLocksAcquired].Count;
        // The call count comes from the FindAndClaimRegion entry, so the average-per-call line
        // appears only when that operation has been recorded.
        var findRegionCalls = snapshot[(int)WorkCoordinatorOperation.FindAndClaimRegion].Count;

        sb.AppendLine($"  FindActiveRegionWithWork calls: {findRegionCalls:N0}");
        if (findRegionCalls > 0)
        {
            sb.AppendLine($"  Total regions scanned:          {regionsScanned:N0}");
            // Example: 4,500 regions scanned over 1,500 calls prints 3.0.
            sb.AppendLine($"  Avg regions per call:           {(double)regionsScanned / findRegionCalls:F1}");
        }

        var totalEarliestLookups = cacheHits + cacheMisses;
        if (totalEarliestLookups > 0)
        {
            // Example: 30 hits and 70 misses give 30.0%. That is below 50, so the flag line is
            // appended.
            var cacheHitRate = (double)cacheHits / totalEarliestLookups * 100;
            sb.AppendLine($"  EarliestWorkUnit cache hits:    {cacheHits:N0}");
            sb.AppendLine($"  EarliestWorkUnit cache misses:  {cacheMisses:N0}");
            sb.AppendLine($"  Cache hit rate:                 {cacheHitRate:F1}%");
            if (cacheMisses > 0)
            {
                sb.AppendLine($"  Total work lists scanned:       {workListsScanned:N0}");
                // This average uses only cache misses as its divisor. For example, 280 lists over
                // 70 misses prints 4.0.
                sb.AppendLine($"  Avg lists per cache miss:       {(double)workListsScanned / cacheMisses:F1}");
            }
            sb.AppendLine($"  Total locks acquired:           {lockAcquisitions:N0}");
            if (cacheHitRate < 50)
                sb.AppendLine("  *** LOW CACHE HIT RATE - HYPOTHESIS CONFIRMED ***");
        }
        else
        {
            sb.AppendLine("  No EarliestWorkUnit data yet");
        }
        sb.AppendLine();

        // Root Cause #4: RegisterWithDependencies
        sb.AppendLine("ROOT CAUSE #4: RegisterWithDependencies");
        sb.AppendLine("----------------------------------------");
        var firstPassMs = snapshot[(int)WorkCoordinatorOperation.RegisterDepsFirstPass].TotalMilliseconds;
        var secondPassMs = snapshot[(int)WorkCoordinatorOperation.RegisterDepsSecondPass].TotalMilliseconds;
        var firstPassCount = snapshot[(int)WorkCoordinatorOperation.RegisterDepsFirstPass].Count;
        var secondPassCount = snapshot[(int)WorkCoordinatorOperation.RegisterDepsSecondPass].Count;
        var depsRegistered = snapshot[(int)WorkCoordinatorOperation.RegisterDepsFirstPassCount].Count;
        var alreadyCompleteInSecondPass = snapshot[(int)WorkCoordinatorOperation.RegisterDepsSecondPassAlreadyComplete].Count;

        // The total is the sum of both timed passes. The pass lines print even when their counts
        // are zero, showing 0.00ms and 0 calls.
        var totalRegisterDepsMs = firstPassMs + secondPassMs;
        sb.AppendLine($"  Total RegisterWithDependencies time: {totalRegisterDepsMs:F2}ms ({totalRegisterDepsMs / 1000:F2}s)");
        sb.AppendLine($"  First pass (register waiters):       {firstPassMs:F2}ms ({firstPassCount:N0} calls)");
        sb.AppendLine($"  Second pass (check complete):        {secondPassMs:F2}ms ({secondPassCount:N0} calls)");
        if (depsRegistered > 0)
        {
            sb.AppendLine($"  Dependencies registered:             {depsRegistered:N0}");
            // Average dependencies per registration divides the registered count by the number of
            // first-pass calls. For example, 1,200 dependencies over 400 calls prints 3.0.
            if (firstPassCount > 0)
                sb.AppendLine($"  Avg deps per registration:           {(double)depsRegistered / firstPassCount:F1}");
        }
        // Any nonzero count prints the flag; no ratio is involved.
        if (alreadyCompleteInSecondPass > 0)
        {
            sb.AppendLine($"  Already complete in 2nd pass:        {alreadyCompleteInSecondPass:N0}");
            sb.AppendLine("  *** REDUNDANT WORK IN 2ND PASS - HYPOTHESIS CONFIRMED ***");
        }
        sb.AppendLine();

        // Root Cause #5: PrepareWorkItem Repeated Calls
        sb.AppendLine("ROOT CAUSE #5: PrepareWorkItem Repeated Calls");
        sb.AppendLine("----------------------------------------------");
        var uniqueWorkItems = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemUniqueItems].Count;
        var totalPrepareCalls = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemTotalCalls].Count;
        var perItemChunkLookups = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemChunkLookups].Count;
        var prepareWorkItemMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItem].TotalMilliseconds;

        sb.AppendLine($"  PrepareWorkItem total time:  {prepareWorkItemMs:F2}ms ({prepareWorkItemMs / 1000:F2}s)");
        sb.AppendLine($"  Total calls:                 {totalPrepareCalls:N0}");
        sb.AppendLine($"  Unique work items:           {uniqueWorkItems:N0}");
        if (uniqueWorkItems > 0 && totalPrepareCalls > 0)
        {
            // Example: 3,000 calls for 1,500 unique items gives 2.00x, which is above 1.5 and
            // flagged.
            var repeatRatio = (double)totalPrepareCalls / uniqueWorkItems;
            sb.AppendLine($"  Repeat ratio (calls/unique): {repeatRatio:F2}x");
            if (repeatRatio > 1.5)
                sb.AppendLine("  *** HIGH REPEAT RATIO - HYPOTHESIS CONFIRMED ***");
        }
        sb.AppendLine($"  Chunk lookups:               {perItemChunkLookups:N0}");
        if (totalPrepareCalls > 0)
            sb.AppendLine($"  Avg lookups per call:        {(double)perItemChunkLookups / totalPrepareCalls:F1}");
        sb.AppendLine();

        // Root Cause #6: TryPushUncoveredDependencies
        sb.AppendLine("ROOT CAUSE #6: TryPushUncoveredDependencies");
        sb.AppendLine("--------------------------------------------");
        var tryPushMs = snapshot[(int)WorkCoordinatorOperation.TryPushUncoveredDeps].TotalMilliseconds;
        var tryPushCount = snapshot[(int)WorkCoordinatorOperation.TryPushUncoveredDeps].Count;
        var uncoveredChecked = snapshot[(int)WorkCoordinatorOperation.TryPushUncoveredDepsChecked].Count;
        var uncoveredAlreadyCovered = snapshot[(int)WorkCoordinatorOperation.TryPushUncoveredDepsAlreadyCovered].Count;

        sb.AppendLine($"  TryPushUncoveredDeps time:   {tryPushMs:F2}ms ({tryPushMs / 1000:F2}s)");
        sb.AppendLine($"  Calls:                       {tryPushCount:N0}");
        sb.AppendLine($"  Dependencies checked:        {uncoveredChecked:N0}");
        sb.AppendLine($"  Already covered (wasted):    {uncoveredAlreadyCovered:N0}");
        if (uncoveredChecked > 0)
        {
            // Example: 600 already-covered out of 1,000 checked gives 60.0%, which is above 50 and
            // flagged.
            var wastedPercent = (double)uncoveredAlreadyCovered / uncoveredChecked * 100;
            sb.AppendLine($"  Wasted check rate:           {wastedPercent:F1}%");
            if (wastedPercent > 50)
                sb.AppendLine("  *** HIGH WASTED CHECK RATE - HYPOTHESIS CONFIRMED ***");
        }
        sb.AppendLine();

        // OPTIMIZATION MONITORING SECTION
        sb.AppendLine("=== OPTIMIZATION RESULTS ===");
        sb.AppendLine();

        // Priority 1 - Pre-Check Optimization
        sb.AppendLine("Pre-Check Optimization (Priority 1)");
        sb.AppendLine("------------------------------------");
        var precheckCatches = snapshot[(int)WorkCoordinatorOperation.PreCheckClaimConflict].Count;
        var precheckMisses = snapshot[(int)WorkCoordinatorOperation.PreCheckPassedButFailed].Count;
        var totalConflicts = snapshot[(int)WorkCoordinatorOperation.WorkItemGrabbedButFailed].Count;

        sb.AppendLine($"  Items caught by pre-check:    {precheckCatches:N0}");
        sb.AppendLine($"  Items missed by pre-check:    {precheckMisses:N0}");
        // The catch rate divides pre-check catches by the WorkItemGrabbedButFailed count also used
        // in root cause #1. Above 80 prints the effective line, below 50 prints the suggestion,
        // and from 50 to 80 inclusive prints nothing extra.
        if (totalConflicts > 0)
        {
            var catchRate = (double)precheckCatches / totalConflicts * 100;
            sb.AppendLine($"  Pre-check catch rate:         {catchRate:F1}%");
            if (catchRate > 80)
            {
                sb.AppendLine($"  *** OPTIMIZATION EFFECTIVE ***");
            }
            else if (catchRate < 50)
            {
                sb.AppendLine($"  (pre-check could be improved to catch more cases)");
            }
        }
        sb.AppendLine();

        // Priority 3 - Completion Cache Optimization
        sb.AppendLine("Completion Cache Optimization (Priority 3)");
        sb.AppendLine("-------------------------------------------");
        var cacheOptHits = snapshot[(int)WorkCoordinatorOperation.CompletionCacheHit].Count;
        var cacheMissesStat = snapshot[(int)WorkCoordinatorOperation.CompletionCacheMiss].Count;
        var totalCacheOps = cacheOptHits + cacheMissesStat;

        sb.AppendLine($"  Cache hits (avoided GetChunk): {cacheOptHits:N0}");
        sb.AppendLine($"  Cache misses (needed GetChunk): {cacheMissesStat:N0}");
        if (totalCacheOps > 0)
        {
            // Example: 900 hits and 100 misses give 90.0%, which is above 80, so the line naming
            // the 900 avoided calls is printed.
            var hitRate = (double)cacheOptHits / totalCacheOps * 100;
            sb.AppendLine($"  Cache hit rate:                {hitRate:F1}%");
            if (hitRate > 80)
            {
                sb.AppendLine($"  *** OPTIMIZATION EFFECTIVE - Avoided {cacheOptHits:N0} expensive GetChunk calls ***");
            }
        }
        sb.AppendLine();

        // Priority 4 - Region Finding Optimization
        sb.AppendLine("Region Index Optimization (Priority 4)");
        sb.AppendLine("---------------------------------------");
        var regionsScannedStat = snapshot[(int)WorkCoordinatorOperation.RegionScanCount].Count;
        var forgottenRegionCleanups = snapshot[(int)WorkCoordinatorOperation.RegionsCleanedUp].Count;
        var findCalls = snapshot[(int)WorkCoordinatorOperation.FindAndClaimRegion].Count;

        sb.AppendLine($"  FindRegion calls:              {findCalls:N0}");
        sb.AppendLine($"  Total regions scanned:         {regionsScannedStat:N0}");
        sb.AppendLine($"  Empty regions cleaned up:      {forgottenRegionCleanups:N0}");
        if (findCalls > 0)
        {
            // Example: 20 regions scanned over 4 calls gives 5.0, which is under 10 and marked
            // effective.
            var avgScanned = (double)regionsScannedStat / findCalls;
            sb.AppendLine($"  Avg regions per call:          {avgScanned:F1}");
            if (avgScanned < 10)
            {
                sb.AppendLine($"  *** OPTIMIZATION EFFECTIVE - Low scan overhead ***");
            }
        }
        sb.AppendLine();

        // Priority 5 - Claim Conflict Detection
        sb.AppendLine("Claim Conflict Detection (Priority 5)");
        sb.AppendLine("--------------------------------------");
        var precheckCatchesStat = snapshot[(int)WorkCoordinatorOperation.PreCheckSkipped].Count;
        var claimConflictsStat = snapshot[(int)WorkCoordinatorOperation.ProcessingClaimFailed].Count;
        // The denominator here is PreCheckSkipped plus ProcessingClaimFailed, unlike the Priority
        // 1 section, which divides by WorkItemGrabbedButFailed.
        var totalConflictsStat = precheckCatchesStat + claimConflictsStat;

        sb.AppendLine($"  Caught by pre-check:           {precheckCatchesStat:N0}");
        sb.AppendLine($"  Missed (failed at claim):      {claimConflictsStat:N0}");
        if (totalConflictsStat > 0)
        {
            var catchRateStat = (double)precheckCatchesStat / totalConflictsStat * 100;
            sb.AppendLine($"  Pre-check catch rate:          {catchRateStat:F1}%");

            if (catchRateStat > 80)
            {
                sb.AppendLine($"  *** OPTIMIZATION EFFECTIVE - Avoiding expensive claim attempts ***");
            }
        }
        sb.AppendLine();

        // Priority 6 - Extended Dependency Caching
        sb.AppendLine("Extended Deps Cache Optimization (Priority 6)");
        sb.AppendLine("----------------------------------------------");
        var extDepsCacheHits = snapshot[(int)WorkCoordinatorOperation.ExtendedDepsCacheHit].Count;
        var extDepsCacheMisses = snapshot[(int)WorkCoordinatorOperation.ExtendedDepsCacheMiss].Count;
        var totalExtCacheOps = extDepsCacheHits + extDepsCacheMisses;

        sb.AppendLine($"  Cache hits (avoided GetChunk): {extDepsCacheHits:N0}");
        sb.AppendLine($"  Cache misses (needed GetChunk): {extDepsCacheMisses:N0}");
        if (totalExtCacheOps > 0)
        {
            // Same rule as the completion cache section above: above 80 percent prints the line
            // naming the number of avoided calls.
            var hitRate = (double)extDepsCacheHits / totalExtCacheOps * 100;
            sb.AppendLine($"  Cache hit rate:                {hitRate:F1}%");
            if (hitRate > 80)
            {
                sb.AppendLine($"  *** OPTIMIZATION EFFECTIVE - Avoided {extDepsCacheHits:N0} expensive GetChunk calls in ExtendedDeps ***");
            }
        }
        sb.AppendLine();

        // PREPAREWORKITEM BREAKDOWN SECTION
        sb.AppendLine("=== PREPAREWORKITEM BREAKDOWN ===");
        sb.AppendLine();

        var prepareWorkItemTotalMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItem].TotalMilliseconds;
        sb.AppendLine("PrepareWorkItem Time Breakdown (Overhead Only)");
        sb.AppendLine("----------------------------------------------");

        var getChunkMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemGetChunk].TotalMilliseconds;
        var getChunkCalls = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemGetChunk].Count;
        var workUnitLogicMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemWorkUnitLogic].TotalMilliseconds;
        var workUnitLogicCalls = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemWorkUnitLogic].Count;
        var neighborDepsMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemNeighborDeps].TotalMilliseconds;
        var neighborDepsCalls = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemNeighborDeps].Count;
        var extendedDepsMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemExtendedDeps].TotalMilliseconds;
        var extendedDepsCalls = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemExtendedDeps].Count;
        var slopeSampleMs = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemSlopeSampleCreate].TotalMilliseconds;
        var slopeSampleCalls = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemSlopeSampleCreate].Count;

        // These are called after PrepareWorkItem returns, so they're not included in PrepareWorkItem's time
        var registerDepsMs = snapshot[(int)WorkCoordinatorOperation.RegisterDepsFirstPass].TotalMilliseconds +
                             snapshot[(int)WorkCoordinatorOperation.RegisterDepsSecondPass].TotalMilliseconds;
        // These two totals sit outside the PrepareWorkItem breakdown arithmetic and are only
        // listed after it.
        var tryPushDepsMs = snapshot[(int)WorkCoordinatorOperation.TryPushUncoveredDeps].TotalMilliseconds;

        // Overhead is the PrepareWorkItem total minus the slope-sample time, and accounted is the
        // sum of the four sub-timings. For example, a 500 ms total with 200 ms of slope sampling
        // leaves 300 ms of overhead. With 250 ms accounted, 50 ms is unaccounted and 83.3% is
        // accounted. If the sub-timings add up to more than the overhead, unaccounted goes
        // negative and the percentage exceeds 100.
        var accountedMs = getChunkMs + workUnitLogicMs + neighborDepsMs + extendedDepsMs;
        var overheadMs = prepareWorkItemTotalMs - slopeSampleMs;

        sb.AppendLine($"  Total PrepareWorkItem:         {prepareWorkItemTotalMs:F2}ms ({prepareWorkItemTotalMs / 1000:F2}s)");
        sb.AppendLine($"  - SlopeSampleCreate (work):    {slopeSampleMs:F2}ms ({slopeSampleCalls:N0} calls) [NOT OVERHEAD]");
        sb.AppendLine($"  = Overhead only:               {overheadMs:F2}ms ({overheadMs / 1000:F2}s)");
        sb.AppendLine();
        sb.AppendLine("  Overhead breakdown:");
        // Each average is guarded by a ternary, so zero calls print 0.000ms instead of dividing by
        // zero.
        sb.AppendLine($"    GetChunk:                    {getChunkMs:F2}ms ({getChunkCalls:N0} calls, avg {(getChunkCalls > 0 ? getChunkMs / getChunkCalls : 0):F3}ms)");
        sb.AppendLine($"    WorkUnitLogic:               {workUnitLogicMs:F2}ms ({workUnitLogicCalls:N0} calls, avg {(workUnitLogicCalls > 0 ? workUnitLogicMs / workUnitLogicCalls : 0):F3}ms)");
        sb.AppendLine($"    NeighborDeps:                {neighborDepsMs:F2}ms ({neighborDepsCalls:N0} calls, avg {(neighborDepsCalls > 0 ? neighborDepsMs / neighborDepsCalls : 0):F3}ms)");
        sb.AppendLine($"    ExtendedDeps:                {extendedDepsMs:F2}ms ({extendedDepsCalls:N0} calls, avg {(extendedDepsCalls > 0 ? extendedDepsMs / extendedDepsCalls : 0):F3}ms)");
        sb.AppendLine();

        var unaccountedMs = overheadMs - accountedMs;
        sb.AppendLine($"  Accounted overhead:            {accountedMs:F2}ms ({accountedMs / 1000:F2}s)");
        sb.AppendLine($"  Unaccounted overhead:          {unaccountedMs:F2}ms ({unaccountedMs / 1000:F2}s)");
        // The percentage is skipped when overhead is zero or negative, which avoids dividing by
        // zero and a meaningless ratio.
        if (overheadMs > 0)
        {
            sb.AppendLine($"  Accounted percentage:          {accountedMs / overheadMs * 100:F1}%");
        }
        sb.AppendLine();
        sb.AppendLine("(Note: RegisterWithDependencies and TryPushUncoveredDeps happen AFTER PrepareWorkItem returns)");
        sb.AppendLine($"  RegisterWithDependencies:      {registerDepsMs:F2}ms");
        sb.AppendLine($"  TryPushUncoveredDeps:          {tryPushDepsMs:F2}ms");
        sb.AppendLine();

        // STUTTER DIAGNOSTICS SECTION
        sb.AppendLine("=== STUTTER DIAGNOSTICS ===");
        sb.AppendLine();

        // GC Collections - shows if stutters correlate with garbage collection
        var (gen0, gen1, gen2) = GetGCCollections();
        sb.AppendLine("GC Collections (since profiler reset):");
        sb.AppendLine($"  Gen 0 (fast, small objects):   {gen0:N0}");
        sb.AppendLine($"  Gen 1 (medium):                {gen1:N0}");
        sb.AppendLine($"  Gen 2 (slow, full GC):         {gen2:N0}");
        // The else-if gives the Gen 2 message priority; the Gen 1 message appears only with no Gen
        // 2 collections and more than 10 Gen 1 collections.
        if (gen2 > 0)
        {
            sb.AppendLine("  *** GEN 2 COLLECTIONS - LIKELY CAUSE OF MAJOR STUTTERS ***");
        }
        else if (gen1 > 10)
        {
            sb.AppendLine("  *** HIGH GEN 1 COLLECTIONS - ALLOCATION PRESSURE ***");
        }

        sb.AppendLine();
        sb.AppendLine("Operations exceeding frame thresholds (potential stutter sources):");
        sb.AppendLine("  16ms+ = 1 frame drop at 60fps");
        sb.AppendLine("  50ms+ = noticeable stutter");
        sb.AppendLine("  100ms+ = major stutter");
        sb.AppendLine();

        // A fresh read, separate from the snapshot passed in, so it can include recordings made
        // after GetReport took its copy.
        var stutterSnapshot = GetStutterSnapshot();
        var anyStutters = false;

        // Check all major operations for stutter indicators
        var stutterOps = new[]
        {
            WorkCoordinatorOperation.PrepareWorkItem,
            WorkCoordinatorOperation.FindAndClaimRegion,
            WorkCoordinatorOperation.WorkerIdle,
            WorkCoordinatorOperation.ProcessOneWorkItemOverhead,
            WorkCoordinatorOperation.SignalCompletions,
            WorkCoordinatorOperation.RegisterDepsFirstPass,
            WorkCoordinatorOperation.RegisterDepsSecondPass,
            WorkCoordinatorOperation.TryPushUncoveredDeps,
            WorkCoordinatorOperation.PrepareWorkItemGetChunk,
            WorkCoordinatorOperation.PrepareWorkItemWorkUnitLogic,
            WorkCoordinatorOperation.PrepareWorkItemNeighborDeps,
            WorkCoordinatorOperation.PrepareWorkItemExtendedDeps,
            WorkCoordinatorOperation.PrepareWorkItemSlopeSampleCreate
        };

        foreach (var op in stutterOps)
        {
            var (_, maxMs, count16, count50, count100) = stutterSnapshot[(int)op];
            // An operation is listed if it has any 16 ms+ occurrence or a maximum above 10 ms. So
            // a maximum of 12 ms with every count at zero is still listed. For the severity tag,
            // 100 ms+ takes precedence over 50 ms+, and an operation with only 16 ms+ occurrences
            // gets no tag.
            if (count16 > 0 || maxMs > 10)
            {
                anyStutters = true;
                sb.AppendLine($"{op}:");
                sb.AppendLine($"  Max time:    {maxMs:F2}ms");
                sb.AppendLine($"  16ms+:       {count16:N0}");
                sb.AppendLine($"  50ms+:       {count50:N0}");
                sb.AppendLine($"  100ms+:      {count100:N0}");
                if (count100 > 0)
                {
                    sb.AppendLine("  *** MAJOR STUTTERS DETECTED ***");
                }
                else if (count50 > 0)
                {
                    sb.AppendLine("  *** STUTTERS DETECTED ***");
                }
                sb.AppendLine();
            }
        }

        // Printed only when no entry in stutterOps passed the listing test above.
        if (!anyStutters)
        {
            sb.AppendLine("  No significant stutters detected in profiled operations.");
        }

        sb.AppendLine();

        // Report cache sizes (not stutter causes - caches are persistent)
        sb.AppendLine("Cache Sizes:");
        // Values from the latest UpdateCacheSizes call, which Reset does not clear.
        var (cacheSize, activeReg, totalReg) = GetCacheSizes();
        sb.AppendLine($"  Completion cache entries:      {cacheSize:N0}");
        sb.AppendLine($"  Active regions:                {activeReg:N0}");
        sb.AppendLine($"  Total regions:                 {totalReg:N0}");
        sb.AppendLine();

        // REGION MAP CACHE DIAGNOSTICS
        sb.AppendLine("=== REGION MAP CACHE DIAGNOSTICS ===");
        sb.AppendLine();
        sb.AppendLine("Cache Performance:");
        var mapCacheHits = snapshot[(int)WorkCoordinatorOperation.RegionMapMasterHit].Count;
        var cacheMiss = snapshot[(int)WorkCoordinatorOperation.RegionMapCacheMiss].Count;
        var cacheTotal = mapCacheHits + cacheMiss;
        // Without any hits or misses the percentage lines are skipped, but the per-type miss
        // counts below still print, possibly as zeros.
        if (cacheTotal > 0)
        {
            sb.AppendLine($"  Cache hits:                    {mapCacheHits:N0} ({100.0 * mapCacheHits / cacheTotal:F1}%)");
            sb.AppendLine($"  Cache misses (full gen):       {cacheMiss:N0} ({100.0 * cacheMiss / cacheTotal:F1}%)");
        }

        sb.AppendLine();
        sb.AppendLine("Cache Miss by Map Type:");
        var missLandform = snapshot[(int)WorkCoordinatorOperation.RegionMapMiss_Landform].Count;
        var missUpheaval = snapshot[(int)WorkCoordinatorOperation.RegionMapMiss_Upheaval].Count;
        var missOcean = snapshot[(int)WorkCoordinatorOperation.RegionMapMiss_Ocean].Count;
        var missCoastal = snapshot[(int)WorkCoordinatorOperation.RegionMapMiss_Coastal].Count;
        var missClimate = snapshot[(int)WorkCoordinatorOperation.RegionMapMiss_Climate].Count;
        sb.AppendLine($"  Landform:  {missLandform:N0}");
        sb.AppendLine($"  Upheaval:  {missUpheaval:N0}");
        sb.AppendLine($"  Ocean:     {missOcean:N0}");
        sb.AppendLine($"  Coastal:   {missCoastal:N0}");
        sb.AppendLine($"  Climate:   {missClimate:N0}");

        sb.AppendLine();
        sb.AppendLine("Region Map Timing:");
        var lockWaitMs = snapshot[(int)WorkCoordinatorOperation.RegionMapLockWait].TotalMilliseconds;
        var lockWaitCount = snapshot[(int)WorkCoordinatorOperation.RegionMapLockWait].Count;
        var genMs = snapshot[(int)WorkCoordinatorOperation.RegionMapGeneration].TotalMilliseconds;
        var genCount = snapshot[(int)WorkCoordinatorOperation.RegionMapGeneration].Count;
        var ctxMs = snapshot[(int)WorkCoordinatorOperation.TerrainContextCreation].TotalMilliseconds;

        sb.AppendLine($"  Lock wait time:    {lockWaitMs:F2}ms ({lockWaitMs / 1000:F2}s) over {lockWaitCount:N0} waits");
        // The average line appears only when at least one wait was recorded. For example, 400 ms
        // over 80 waits prints 5.000ms.
        if (lockWaitCount > 0)
            sb.AppendLine($"    Avg wait:        {lockWaitMs / lockWaitCount:F3}ms");
        sb.AppendLine($"  Generation time:   {genMs:F2}ms ({genMs / 1000:F2}s) over {genCount:N0} generations");
        // Same guard for generations. For example, 900 ms over 30 generations prints 30.000ms.
        if (genCount > 0)
            sb.AppendLine($"    Avg generation:  {genMs / genCount:F3}ms");

        sb.AppendLine();
        sb.AppendLine("Terrain Context Creation:");
        var ctxCacheHits = snapshot[(int)WorkCoordinatorOperation.TerrainContextCreation].Count;
        var cacheMissesForCtx = snapshot[(int)WorkCoordinatorOperation.TerrainContextCreation].Count;
        var ctxLookups = cacheMissesForCtx + ctxCacheHits;
        sb.AppendLine($"  Cache hits:        {ctxCacheHits:N0} ({(ctxLookups > 0 ? 100.0 * ctxCacheHits / ctxLookups : 0):F1}%)");
        sb.AppendLine($"  Cache misses:      {cacheMissesForCtx:N0} (actual creations)");
        sb.AppendLine($"  Total time:        {ctxMs:F2}ms ({ctxMs / 1000:F2}s)");
        if (cacheMissesForCtx > 0)
        {
            sb.AppendLine($"  Avg per creation:  {ctxMs / cacheMissesForCtx:F3}ms");
        }

        var batchesProcessed = snapshot[(int)WorkCoordinatorOperation.TerrainContextCreationsPerBatch].Count;
        if (batchesProcessed > 0)
        {
            var slopeSampleCount = snapshot[(int)WorkCoordinatorOperation.PrepareWorkItemSlopeSampleCreate].Count;
            if (slopeSampleCount > 0)
            {
                sb.AppendLine($"  Avg per batch:     {(double)cacheMissesForCtx / slopeSampleCount:F1}");
            }
        }

        sb.AppendLine();

        // EXPENSIVE GENERATION TIMING
        var coastalGenMs = snapshot[(int)WorkCoordinatorOperation.RegionMapGen_Coastal].TotalMilliseconds;
        var coastalCount = snapshot[(int)WorkCoordinatorOperation.RegionMapGen_Coastal].Count;
        var landformGenMs = snapshot[(int)WorkCoordinatorOperation.RegionMapGen_Landform].TotalMilliseconds;
        var landformCount = snapshot[(int)WorkCoordinatorOperation.RegionMapGen_Landform].Count;

        // The whole subsection, heading included, is omitted unless at least one of the two types
        // has a recorded generation.
        if (coastalCount > 0 || landformCount > 0)
        {
            sb.AppendLine("Expensive Map Generation (per type):");
            if (coastalCount > 0)
            {
                sb.AppendLine($"  Coastal (blur 31): {coastalGenMs:F2}ms total, {coastalCount:N0} gens, {coastalGenMs / coastalCount:F2}ms avg");
            }
            if (landformCount > 0)
            {
                sb.AppendLine($"  Landform:          {landformGenMs:F2}ms total, {landformCount:N0} gens, {landformGenMs / landformCount:F2}ms avg");
            }
            sb.AppendLine();
        }

        // Summary stats for quick diagnosis
        if (lockWaitMs > 1000 || (lockWaitCount > 0 && lockWaitMs / lockWaitCount > 5))
        {
            // Contention is flagged when total wait exceeds one second or the average wait exceeds
            // 5 ms. For example, 200 waits totalling 1,200 ms trip the first test, and 10 waits
            // totalling 60 ms trip the second.
            sb.AppendLine("*** HIGH LOCK CONTENTION - HYPOTHESIS CONFIRMED ***");
        }
        // Because cacheMiss is positive, cacheTotal is positive too, so this division is defined.
        // For example, 15 misses in 100 lookups is 15% and flagged.
        if (cacheMiss > 0 && 100.0 * cacheMiss / cacheTotal > 10)
        {
            sb.AppendLine("*** HIGH CACHE MISS RATE - HYPOTHESIS CONFIRMED ***");
        }
        if (cacheMissesForCtx > 0 && ctxMs / cacheMissesForCtx > 10)
        {
            sb.AppendLine("*** SLOW CONTEXT CREATION - HYPOTHESIS CONFIRMED ***");
        }

        sb.AppendLine();

        // STREAM MAP GENERATION
        sb.AppendLine("=== STREAM MAP GENERATION ===");
        sb.AppendLine();

        var streamMapSmallMs = snapshot[(int)WorkCoordinatorOperation.SmallStreamMapGeneration].TotalMilliseconds;
        var streamMapSmallCount = snapshot[(int)WorkCoordinatorOperation.SmallStreamMapGenerationCount].Count;
        var streamMapLargeMs = snapshot[(int)WorkCoordinatorOperation.LargeStreamMapGeneration].TotalMilliseconds;
        var streamMapLargeCount = snapshot[(int)WorkCoordinatorOperation.LargeStreamMapGenerationCount].Count;

        var streamMapSmallOnDemandMs = snapshot[(int)WorkCoordinatorOperation.SmallStreamMapOnDemandGeneration].TotalMilliseconds;
        var streamMapSmallOnDemandCount = snapshot[(int)WorkCoordinatorOperation.SmallStreamMapOnDemandCount].Count;
        var streamMapLargeOnDemandMs = snapshot[(int)WorkCoordinatorOperation.LargeStreamMapOnDemandGeneration].TotalMilliseconds;
        var streamMapLargeOnDemandCount = snapshot[(int)WorkCoordinatorOperation.LargeStreamMapOnDemandCount].Count;

        // The timing totals come from the four generation entries, but the map counts come from
        // four separate count entries, not from those timing entries' own counts.
        var totalStreamMapMs = streamMapSmallMs + streamMapLargeMs + streamMapSmallOnDemandMs + streamMapLargeOnDemandMs;
        var totalStreamMapCount = streamMapSmallCount + streamMapLargeCount + streamMapSmallOnDemandCount + streamMapLargeOnDemandCount;

        sb.AppendLine($"Total Stream Map Generation: {totalStreamMapMs:F2}ms ({totalStreamMapMs / 1000:F2}s), {totalStreamMapCount:N0} maps");
        sb.AppendLine();

        // The pre-generated block appears only when at least one small or large pre-generated map
        // was counted, and each size line checks its own count before computing an average.
        if (streamMapSmallCount > 0 || streamMapLargeCount > 0)
        {
            sb.AppendLine("Pre-generated (in TributaryStreamStage):");
            if (streamMapSmallCount > 0)
            {
                sb.AppendLine($"  Small (32x32): {streamMapSmallMs:F2}ms ({streamMapSmallMs / 1000:F2}s), {streamMapSmallCount:N0} maps, {streamMapSmallMs / streamMapSmallCount:F2}ms avg");
            }
            if (streamMapLargeCount > 0)
            {
                sb.AppendLine($"  Large (64x64): {streamMapLargeMs:F2}ms ({streamMapLargeMs / 1000:F2}s), {streamMapLargeCount:N0} maps, {streamMapLargeMs / streamMapLargeCount:F2}ms avg");
            }
            sb.AppendLine();
        }

        if (streamMapSmallOnDemandCount > 0 || streamMapLargeOnDemandCount > 0)
        {
            sb.AppendLine("On-demand (cache miss during terrain gen):");
            if (streamMapSmallOnDemandCount > 0)
            {
                sb.AppendLine($"  Small (32x32): {streamMapSmallOnDemandMs:F2}ms ({streamMapSmallOnDemandMs / 1000:F2}s), {streamMapSmallOnDemandCount:N0} maps, {streamMapSmallOnDemandMs / streamMapSmallOnDemandCount:F2}ms avg");
            }
            if (streamMapLargeOnDemandCount > 0)
            {
                sb.AppendLine($"  Large (64x64): {streamMapLargeOnDemandMs:F2}ms ({streamMapLargeOnDemandMs / 1000:F2}s), {streamMapLargeOnDemandCount:N0} maps, {streamMapLargeOnDemandMs / streamMapLargeOnDemandCount:F2}ms avg");
            }

            // Heavy warning if large amounts are being generated on-demand
            if (streamMapSmallOnDemandCount > 0 && streamMapSmallCount > 0)
            {
                // The on-demand share is computed only when both on-demand and pre-generated
                // counts are positive, so with no pre-generated maps no warning appears. For
                // example, 30 on-demand and 170 pre-generated give 15.0% and warn, while 20 and
                // 180 give exactly 10.0% and do not, since the test is strictly greater.
                var smallOnDemandRatio = (double)streamMapSmallOnDemandCount / (streamMapSmallCount + streamMapSmallOnDemandCount) * 100;
                if (smallOnDemandRatio > 10)
                {
                    sb.AppendLine($"  *** {smallOnDemandRatio:F1}% of small stream maps generated on-demand (expected <10%) ***");
                }
            }
            if (streamMapLargeOnDemandCount > 0 && streamMapLargeCount > 0)
            {
                var largeOnDemandRatio = (double)streamMapLargeOnDemandCount / (streamMapLargeCount + streamMapLargeOnDemandCount) * 100;
                if (largeOnDemandRatio > 10)
                {
                    sb.AppendLine($"  *** {largeOnDemandRatio:F1}% of large stream maps generated on-demand (expected <10%) ***");
                }
            }
        }
        sb.AppendLine();

        // IDLE REASON DIAGNOSTICS
        sb.AppendLine("=== IDLE REASON DIAGNOSTICS ===");
        sb.AppendLine();

        var noActiveRegions = snapshot[(int)WorkCoordinatorOperation.FindRegionNoActiveRegions].Count;
        var slotsFull = snapshot[(int)WorkCoordinatorOperation.FindRegionAllSlotsFull].Count;
        var noWork = snapshot[(int)WorkCoordinatorOperation.FindRegionReturnedNull].Count;
        var allEmpty = snapshot[(int)WorkCoordinatorOperation.FindRegionAllRegionsEmpty].Count;

        sb.AppendLine("FindRegionWithWork returned null breakdown:");
        sb.AppendLine($"  Total null returns:         {noWork:N0}");
        // The percentages use the null-return count as their denominator, so they are printed only
        // when it is positive.
        if (noWork > 0)
        {
            sb.AppendLine($"  No active regions:          {noActiveRegions:N0} ({100.0 * noActiveRegions / noWork:F1}%)");
            sb.AppendLine($"  All regions empty:          {allEmpty:N0} ({100.0 * allEmpty / noWork:F1}%)");
            sb.AppendLine($"  All slots full (3/region):  {slotsFull:N0} ({100.0 * slotsFull / noWork:F1}%)");

            // The remainder is null returns not covered by the three named reasons, printed only
            // when positive. For example, 100 null returns with 20, 30 and 40 counted leaves 10.
            var otherReasons = noWork - (noActiveRegions + allEmpty + slotsFull);
            if (otherReasons > 0)
            {
                sb.AppendLine($"  Other/race conditions:      {otherReasons:N0} ({100.0 * otherReasons / noWork:F1}%)");
            }

            // Multiplying by 0.5 makes this a double comparison, so 51 of 100 passes and 50 of 100
            // does not.
            if (slotsFull > noWork * 0.5)
            {
                sb.AppendLine("  *** SLOTS FULL IS PRIMARY BOTTLENECK - Consider increasing MaxThreadsPerRegion ***");
            }
        }
        sb.AppendLine();

        // Worker-level idle diagnostics
        var workerWaitingItemsExist = snapshot[(int)WorkCoordinatorOperation.IdleReasonHasWaiting].Count;
        var workerWorkInProcess = snapshot[(int)WorkCoordinatorOperation.IdleReasonHasInFlight].Count;
        var workerNoWorkExists = snapshot[(int)WorkCoordinatorOperation.IdleReasonWorkExistsButBlocked].Count;
        var workerNoWorkBlocked = snapshot[(int)WorkCoordinatorOperation.IdleReasonNoWorkAnywhere].Count;
        // The total is the sum of the four idle counters, so their printed percentages add up to
        // about 100 apart from rounding. Each of the three warnings below needs more than half of
        // that total, so at most one of them can ever print.
        var workerTotalIdles = workerWaitingItemsExist + workerWorkInProcess + workerNoWorkExists + workerNoWorkBlocked;

        sb.AppendLine("Worker idle reason breakdown:");
        sb.AppendLine($"  Total idle events:                {workerTotalIdles:N0}");
        if (workerTotalIdles > 0)
        {
            sb.AppendLine($"  Work exists but blocked:          {workerNoWorkBlocked:N0} ({100.0 * workerNoWorkBlocked / workerTotalIdles:F1}%)");
            sb.AppendLine($"  Items in-flight (processing):     {workerWorkInProcess:N0} ({100.0 * workerWorkInProcess / workerTotalIdles:F1}%)");
            sb.AppendLine($"  Items waiting (dependencies):     {workerWaitingItemsExist:N0} ({100.0 * workerWaitingItemsExist / workerTotalIdles:F1}%)");
            sb.AppendLine($"  No work anywhere:                 {workerNoWorkExists:N0} ({100.0 * workerNoWorkExists / workerTotalIdles:F1}%)");

            // Analysis
            if (workerNoWorkBlocked > workerTotalIdles * 0.5)
            {
                sb.AppendLine("  *** WORK EXISTS BUT BLOCKED - Threads can't claim slots (all slots full) ***");
            }
            if (workerWaitingItemsExist > workerTotalIdles * 0.5)
            {
                sb.AppendLine("  *** DEPENDENCIES BLOCKING - Items waiting but nothing running to unblock them ***");
            }
            if (workerWorkInProcess > workerTotalIdles * 0.5)
            {
                sb.AppendLine("  *** IN-FLIGHT BLOCKING - Long-running items blocking progress ***");
            }
        }

        // Each section adds its own blank lines, and GetReport appends the returned text after its
        // summary.
        return sb.ToString();
    }
}
