/*
 * Measures garbage-collector pressure using process-wide runtime counters. Reset sets a baseline,
 * and GetOverallStats reports totals and rates measured from it. Each TakeSnapshot call records
 * the allocations and collections since the previous call into a 60-entry ring buffer, then starts
 * a new period. GetReport combines the overall stats, the ten newest snapshots and the
 * per-operation and cache-eviction counters, which the Record methods update with Interlocked
 * calls. Until Reset runs, the baseline fields are zero, so the baseline timestamp is the Unix
 * epoch and durations and rates come out meaningless.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading;
using Vintagestory.API.Datastructures;


namespace Watersheds.Profiling
{
    /// <summary>
    /// Tracks GC pressure and allocation patterns with minimal overhead.
    /// Focus: allocation pressure is often worse than CPU time for smoothness.
    /// 
    /// Key metrics:
    /// - Gen0/1/2 collection counts and frequency
    /// - Total bytes allocated per time period
    /// - Allocation rate (MB/s)
    /// </summary>
    public static class GCAllocationProfiler
    {
        /// <summary>
        /// Ring buffer of period snapshots; its length must equal MaxSnapshots, because the index
        /// arithmetic wraps at that constant.
        /// </summary>
        private static readonly GCSnapshot[] _snapshots = new GCSnapshot[60];
        private static readonly object _snapshotLock = new();
        private const int MaxSnapshots = 60;
        /// <summary>
        /// _snapshotIndex is the next slot to write, and _snapshotCount stops growing at 60; both
        /// are only changed under _snapshotLock.
        /// </summary>
        private static int _snapshotIndex;
        private static int _snapshotCount;

        /// <summary>
        /// Baseline values are written only by Reset and read by GetOverallStats, with no lock.
        /// </summary>
        private static long _baselineAllocatedBytes;
        private static int _baselineGen0, _baselineGen1, _baselineGen2;
        private static long _baselineTimestampMs;

        /// <summary>
        /// The period start is moved forward by every TakeSnapshot, so each snapshot covers only
        /// the interval since the previous one.
        /// </summary>
        private static long _periodStartAllocatedBytes;
        private static int _periodStartGen0, _periodStartGen1, _periodStartGen2;
        private static long _periodStartTimestampMs;

        /// <summary>
        /// There are 20 operation slots; ids from 20 upward are still handed out but get no name
        /// and record nothing.
        /// </summary>
        private const int MaxOperations = 20;
        private static readonly string[] _operationNames = new string[MaxOperations];
        private static readonly long[] _operationAllocations = new long[MaxOperations];
        private static readonly long[] _operationCounts = new long[MaxOperations];
        private static int _registeredOperations;

        private static long _streamMapEvictions;
        private static long _chunkCacheEvictions;
        private static long _completionCacheEvictions;
        private static long _extendedDepsCacheEvictions;

        public static void Reset()
        {
            long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Passing precise: true asks the runtime for an exact allocated-byte total rather than
            // a cheaper approximation.
            long currentAlloc = GC.GetTotalAllocatedBytes(precise: true);

            _baselineAllocatedBytes = currentAlloc;
            _baselineGen0 = GC.CollectionCount(0);
            _baselineGen1 = GC.CollectionCount(1);
            _baselineGen2 = GC.CollectionCount(2);
            _baselineTimestampMs = nowMs;

            _periodStartAllocatedBytes = currentAlloc;
            _periodStartGen0 = GC.CollectionCount(0);
            _periodStartGen1 = GC.CollectionCount(1);
            _periodStartGen2 = GC.CollectionCount(2);
            _periodStartTimestampMs = nowMs;

            // Only the ring-buffer counters are reset under the lock; stored snapshots stay in the
            // array but become unreachable once the count is zero.
            lock (_snapshotLock)
            {
                _snapshotIndex = 0;
                _snapshotCount = 0;
            }

            // Names and _registeredOperations are left alone, so ids handed out earlier keep
            // pointing at the same slots after a reset.
            for (int i = 0; i < MaxOperations; i++)
            {
                Interlocked.Exchange(ref _operationAllocations[i], 0L);
                Interlocked.Exchange(ref _operationCounts[i], 0L);
            }

            Interlocked.Exchange(ref _streamMapEvictions, 0L);
            Interlocked.Exchange(ref _chunkCacheEvictions, 0L);
            Interlocked.Exchange(ref _completionCacheEvictions, 0L);
            Interlocked.Exchange(ref _extendedDepsCacheEvictions, 0L);
        }

        public static void TakeSnapshot()
        {
            long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long currentAlloc = GC.GetTotalAllocatedBytes(precise: true);
            int gen0 = GC.CollectionCount(0);
            int gen1 = GC.CollectionCount(1);
            int gen2 = GC.CollectionCount(2);
            // Passing false means reading the heap size does not force a collection first.
            long heapSize = GC.GetTotalMemory(false);

            // Deltas use the previous period start; for example, 300 MB allocated against 250 MB
            // at period start gives AllocatedSincePeriodStart = 50 MB.
            var snapshot = new GCSnapshot
            {
                TimestampMs = nowMs,
                TotalAllocatedBytes = currentAlloc,
                HeapSizeBytes = heapSize,
                Gen0Collections = gen0,
                Gen1Collections = gen1,
                Gen2Collections = gen2,
                AllocatedSincePeriodStart = currentAlloc - _periodStartAllocatedBytes,
                Gen0SincePeriodStart = gen0 - _periodStartGen0,
                Gen1SincePeriodStart = gen1 - _periodStartGen1,
                Gen2SincePeriodStart = gen2 - _periodStartGen2,
                PeriodDurationMs = nowMs - _periodStartTimestampMs
            };

            lock (_snapshotLock)
            {
                // Once 60 snapshots are stored, the index has wrapped to 0 and each new write
                // overwrites the oldest entry.
                _snapshots[_snapshotIndex] = snapshot;
                _snapshotIndex = (_snapshotIndex + 1) % MaxSnapshots;
                if (_snapshotCount < MaxSnapshots)
                    _snapshotCount++;
            }

            // The period start fields are updated outside the lock, so this method expects one
            // caller at a time.
            _periodStartAllocatedBytes = currentAlloc;
            _periodStartGen0 = gen0;
            _periodStartGen1 = gen1;
            _periodStartGen2 = gen2;
            _periodStartTimestampMs = nowMs;
        }

        public static int RegisterOperation(string name)
        {
            // Interlocked.Increment minus one gives each caller a distinct id (0, 1, 2, …) even
            // under concurrent registration.
            int id = Interlocked.Increment(ref _registeredOperations) - 1;
            if (id < MaxOperations)
            {
                _operationNames[id] = name;
            }
            return id;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled out of callers
        /// built without DEBUG, and the counters then stay at zero.
        /// </summary>
        [Conditional("DEBUG")]
        public static void RecordOperationAllocation(int operationId, long bytes)
        {
            // Negative ids and ids beyond the slot range are ignored rather than throwing.
            if (operationId >= 0 && operationId < MaxOperations)
            {
                Interlocked.Add(ref _operationAllocations[operationId], bytes);
                Interlocked.Increment(ref _operationCounts[operationId]);
            }
        }

        [Conditional("DEBUG")]
        public static void RecordEviction(CacheType cacheType)
        {
            // Cache types without a case here are ignored.
            switch (cacheType)
            {
                case CacheType.StreamMap:
                    Interlocked.Increment(ref _streamMapEvictions);
                    break;
                case CacheType.ChunkMemory:
                    Interlocked.Increment(ref _chunkCacheEvictions);
                    break;
                case CacheType.CompletionCache:
                    Interlocked.Increment(ref _completionCacheEvictions);
                    break;
                case CacheType.ExtendedDepsCache:
                    Interlocked.Increment(ref _extendedDepsCacheEvictions);
                    break;
            }
        }

        public static GCOverallStats GetOverallStats()
        {
            long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long currentAlloc = GC.GetTotalAllocatedBytes(precise: true);
            int gen0 = GC.CollectionCount(0);
            int gen1 = GC.CollectionCount(1);
            int gen2 = GC.CollectionCount(2);

            // The rate is bytes since the baseline converted to MiB and divided by seconds, for
            // example 450 MiB over 90 s gives 5 MB/s; when the duration is zero, the rate is
            // reported as 0.
            long durationMs = nowMs - _baselineTimestampMs;
            double durationSec = durationMs / 1000.0;

            return new GCOverallStats
            {
                TotalAllocatedBytes = currentAlloc - _baselineAllocatedBytes,
                TotalGen0Collections = gen0 - _baselineGen0,
                TotalGen1Collections = gen1 - _baselineGen1,
                TotalGen2Collections = gen2 - _baselineGen2,
                DurationSeconds = durationSec,
                AllocationRateMBPerSecond = durationSec > 0
                    ? (currentAlloc - _baselineAllocatedBytes) / (1024.0 * 1024.0) / durationSec
                    : 0,
                CurrentHeapSizeMB = GC.GetTotalMemory(false) / (1024.0 * 1024.0),
                StreamMapEvictions = Volatile.Read(ref _streamMapEvictions),
                ChunkCacheEvictions = Volatile.Read(ref _chunkCacheEvictions),
                CompletionCacheEvictions = Volatile.Read(ref _completionCacheEvictions),
                ExtendedDepsCacheEvictions = Volatile.Read(ref _extendedDepsCacheEvictions)
            };
        }

        /// <summary>
        /// The count is clamped to the number stored, and the result is ordered newest first.
        /// </summary>
        public static GCSnapshot[] GetRecentSnapshots(int count = 10)
        {
            lock (_snapshotLock)
            {
                count = Math.Min(count, _snapshotCount);
                var result = new GCSnapshot[count];
                for (int i = 0; i < count; i++)
                {
                    // The index steps back from the last write and wraps; with _snapshotIndex = 0,
                    // i = 0 reads slot (0 - 1 + 60) % 60 = 59.
                    int idx = (_snapshotIndex - 1 - i + MaxSnapshots) % MaxSnapshots;
                    result[i] = _snapshots[idx];
                }
                return result;
            }
        }

        public static string GetReport()
        {
            var overall = GetOverallStats();
            var recent = GetRecentSnapshots(10);

            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine("=== GC ALLOCATION PROFILER ===");
            sb.AppendLine();
            sb.AppendLine($"Duration: {overall.DurationSeconds:F1}s");
            sb.AppendLine($"Current Heap: {overall.CurrentHeapSizeMB:F1} MB");
            sb.AppendLine();
            sb.AppendLine("ALLOCATION SUMMARY:");
            sb.AppendLine($"  Total Allocated: {overall.TotalAllocatedBytes / (1024.0 * 1024.0):F1} MB");
            sb.AppendLine($"  Allocation Rate: {overall.AllocationRateMBPerSecond:F2} MB/s");
            sb.AppendLine();
            sb.AppendLine("GC COLLECTIONS:");
            sb.AppendLine($"  Gen 0: {overall.TotalGen0Collections} ({overall.TotalGen0Collections / overall.DurationSeconds:F2}/s)");
            sb.AppendLine($"  Gen 1: {overall.TotalGen1Collections} ({overall.TotalGen1Collections / overall.DurationSeconds:F2}/s)");
            sb.AppendLine($"  Gen 2: {overall.TotalGen2Collections} ({overall.TotalGen2Collections / overall.DurationSeconds:F2}/s)");
            sb.AppendLine();
            sb.AppendLine("CACHE EVICTIONS:");
            sb.AppendLine($"  StreamMap: {overall.StreamMapEvictions:N0}");
            sb.AppendLine($"  ChunkMemory: {overall.ChunkCacheEvictions:N0}");
            sb.AppendLine($"  CompletionCache: {overall.CompletionCacheEvictions:N0}");
            sb.AppendLine($"  ExtendedDepsCache: {overall.ExtendedDepsCacheEvictions:N0}");

            if (recent.Length > 0)
            {
                sb.AppendLine();
                sb.AppendLine("RECENT SNAPSHOTS (newest first):");
                for (int i = 0; i < recent.Length; i++)
                {
                    var s = recent[i];
                    // A snapshot with a zero-length period, such as two taken in the same
                    // millisecond, is left out so that no zero period is printed.
                    if (s.PeriodDurationMs > 0)
                    {
                        double periodSec = s.PeriodDurationMs / 1000.0;
                        double mbAllocated = s.AllocatedSincePeriodStart / (1024.0 * 1024.0);
                        sb.AppendLine($"  [{i}] {periodSec:F1}s: {mbAllocated:F1}MB allocated, " +
                                     $"GC: {s.Gen0SincePeriodStart}/{s.Gen1SincePeriodStart}/{s.Gen2SincePeriodStart}, " +
                                     $"Heap: {s.HeapSizeBytes / (1024.0 * 1024.0):F1}MB");
                    }
                }
            }

            sb.AppendLine();
            sb.AppendLine("PER-OPERATION ALLOCATIONS:");
            // Math.Min is needed because the registration counter can exceed the 20 slots.
            for (int i = 0; i < Math.Min(_registeredOperations, MaxOperations); i++)
            {
                long totalBytes = Volatile.Read(ref _operationAllocations[i]);
                long count = Volatile.Read(ref _operationCounts[i]);
                if (count > 0)
                {
                    // A slot whose name is null, because it was registered with null or read
                    // before its name was stored, is shown as Operation{i}.
                    string name = _operationNames[i] ?? $"Operation{i}";
                    // The average is kilobytes per recorded call; for example, 2 MiB over 512
                    // calls gives 2048 / 512 = 4 KB.
                    double avgKB = (totalBytes / 1024.0) / count;
                    sb.AppendLine($"  {name}: {totalBytes / (1024.0 * 1024.0):F2}MB total, {count:N0} ops, {avgKB:F2}KB avg");
                }
            }

            return sb.ToString();
        }
    }
}
