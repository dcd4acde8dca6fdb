using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Watersheds.Profiling;

/// <summary>
/// Counts global-terrain height-column samples by ATTRIBUTION reason: how many primitive
/// height-column evaluations the pipeline pass consumes versus how many the reachability-gate
/// frontier drives, plus gate, cone-filter and apron counters.
///
/// The reason is carried thread-locally through the compute (ThreadStatic), and each thread owns
/// its own sample-count array.
///
/// The recording hooks are [Conditional("DEBUG")], so they are present in Debug and stripped in
/// Release.
/// </summary>
public static class GlobalTerrainSampleProfiler
{
    /// <summary>
    /// Must equal the number of SampleReason members; a reason with a larger value would index past
    /// the per-thread array.
    /// </summary>
    private const int ReasonCount = 2;
    /// <summary>
    /// Must equal the number of FrontierClassification members, since members index
    /// FrontierClassifications directly.
    /// </summary>
    private const int FrontierClassificationCount = 5;
    /// <summary>
    /// Must equal the number of ConeFilterOutcome members, since members index ConeFilterOutcomes
    /// directly.
    /// </summary>
    private const int ConeFilterOutcomeCount = 3;
    /// <summary>
    /// Arrays are never removed from the bag, so counts from threads that have exited still appear
    /// in the snapshot and Reset still zeroes them.
    /// </summary>
    private static readonly ConcurrentBag<long[]> AllThreadSampleCounts = new();

    public enum SampleReason
    {
        Pipeline = 0,
        GateFrontierFlood = 1
    }

    /// <summary>Gate frontier cell classification tiers, with FullSample being the explicit
    /// full-sample fallback (everything else is free).
    /// </summary>
    public enum FrontierClassification
    {
        OutOfBounds = 0,
        OceanMap = 1,
        River = 2,
        CacheHit = 3,
        FullSample = 4
    }

    /// <summary>Cone-filter outcome on a prunable extended dep.</summary>
    public enum ConeFilterOutcome
    {
        Lowered = 0,
        KeptInS = 1,
        KeptFailOpenUnknown = 2
    }

    private static readonly long[] FrontierClassifications = new long[FrontierClassificationCount];

    /// <summary>
    /// ThreadStatic fields must not have initialisers, because the initialiser would run only for
    /// the first thread; each thread starts with null and reason Pipeline (0).
    /// </summary>
    [ThreadStatic]
    private static long[] _threadSampleCounts;
    /// <summary>
    /// Defaults to Pipeline on every new thread, so samples taken before any SetReason call count
    /// as pipeline work.
    /// </summary>
    [ThreadStatic]
    private static SampleReason _currentReason;
    private static long _generatedChunkCount;

    /// <summary>
    /// Record one TerrainSample height-column evaluation, attributed to the current thread's reason.
    /// Per-thread array cells (no cross-thread interference) own each thread's counts. Summing these
    /// cells gives the global count.
    /// </summary>
    [Conditional("DEBUG")]
    public static void RecordHeightSample()
    {
        // Each thread allocates its array lazily on its first sample and registers it once in the
        // shared bag, so the hot path after that is a plain non-atomic increment with no lock.
        var counts = _threadSampleCounts;
        if (counts == null)
        {
            counts = new long[ReasonCount];
            _threadSampleCounts = counts;
            AllThreadSampleCounts.Add(counts);
        }
        // Only the owning thread writes these cells, so a non-atomic increment cannot lose counts;
        // readers on other threads may briefly see a slightly stale value.
        counts[(int)_currentReason]++;
    }

    private static long _smallStreamPossible;
    private static long _smallPruned;
    private static long _largeStreamPossible;
    private static long _largePruned;

    /// <summary>Apron precompute counters: fresh computes vs cache hits. Each exchanged to 0 by
    /// <see cref="Reset"/>.</summary>
    private static long _apronComputed;
    private static long _apronCacheHits;
    /// <summary>Apron consumer counters. <see cref="_apronCellKept"/> / <see cref="_apronCellPruned"/>
    /// count the apron cells consulted under a mask (kept = reachable, pruned = behind a wall).
    /// <see cref="_apronConsumeFailOpen"/> counts apron reads whose mask was NOT found for the apron
    /// key, so those cells kept the unpruned structural diamond.
    /// </summary>
    private static long _apronCellKept;

    /// <summary>Per-cone-filter-outcome counters. Each exchanged to 0 by <see cref="Reset"/>.</summary>
    private static readonly long[] ConeFilterOutcomes = new long[ConeFilterOutcomeCount];

    private static long _apronCellPruned;
    private static long _apronConsumeFailOpen;

    [Conditional("DEBUG")]
    public static void SetReason(SampleReason reason) => _currentReason = reason;

    [Conditional("DEBUG")]
    public static void ClearReason() => _currentReason = SampleReason.Pipeline;

    /// <summary>
    /// Each counter is read on its own with no lock, so totals taken while generation runs may be
    /// slightly out of step with one another.
    /// </summary>
    public static (long reasonPipeline, long reasonGateFrontierFlood, long generatedChunks, long[] frontier) GetSnapshot()
    {
        long reasonPipeline = 0;
        long reasonGateFrontierFlood = 0;
        foreach (var counts in AllThreadSampleCounts)
        {
            // Volatile.Read stops the compiler from reusing a cached value of a cell that another
            // thread keeps changing.
            reasonPipeline += Volatile.Read(in counts[(int)SampleReason.Pipeline]);
            reasonGateFrontierFlood += Volatile.Read(in counts[(int)SampleReason.GateFrontierFlood]);
        }

        // Returns a copy, so callers can keep the array after Reset without it changing.
        var frontier = new long[FrontierClassificationCount];
        for (int i = 0; i < FrontierClassificationCount; i++)
            frontier[i] = Volatile.Read(in FrontierClassifications[i]);
        return (reasonPipeline, reasonGateFrontierFlood, Volatile.Read(in _generatedChunkCount), frontier);
    }

    /// <summary>(small-in-S, small-pruned, large-in-S, large-pruned, cone-filter outcomes).</summary>
    public static (long smallStreamPossible, long smallPruned,
        long largeStreamPossible, long largePruned, long[] coneFilterOutcomes) GetGateSnapshot()
    {
        var cone = new long[ConeFilterOutcomeCount];
        for (int i = 0; i < ConeFilterOutcomeCount; i++)
            cone[i] = Volatile.Read(in ConeFilterOutcomes[i]);
        return (
            Volatile.Read(in _smallStreamPossible), Volatile.Read(in _smallPruned),
            Volatile.Read(in _largeStreamPossible), Volatile.Read(in _largePruned), cone);
    }

    /// <summary>(computed, cache hits).</summary>
    public static (long computed, long cacheHits) GetApronSnapshot() => (
        Volatile.Read(in _apronComputed), Volatile.Read(in _apronCacheHits));

    /// <summary>(apron cells kept [reachable], apron cells pruned [behind a wall], apron reads
    /// whose mask was NOT found for the apron key).</summary>
    public static (long cellKept, long cellPruned, long consumeFailOpen) GetApronConsumeSnapshot() => (
        Volatile.Read(in _apronCellKept), Volatile.Read(in _apronCellPruned), Volatile.Read(in _apronConsumeFailOpen));

    /// <summary>Count one generated chunk; the chunk count is the divisor for mean samples/chunk.</summary>
    [Conditional("DEBUG")]
    public static void RecordGeneratedChunk()
    {
        Interlocked.Increment(ref _generatedChunkCount);
    }

    /// <summary>
    /// Per-tier counter for how the gate classified a frontier cell.
    /// </summary>
    [Conditional("DEBUG")]
    public static void RecordFrontierClassification(FrontierClassification classification)
    {
        // Several threads classify frontier cells at once, so the shared cells need atomic
        // increments, unlike the per-thread sample arrays.
        Interlocked.Increment(ref FrontierClassifications[(int)classification]);
    }

    /// <summary>Per-verdict counter, split by small and large scale.</summary>
    [Conditional("DEBUG")]
    public static void RecordReachabilityVerdict(bool isStreamPossible, bool isLargeScale)
    {
        // Each verdict lands in exactly one of the four counters, so small and large totals can be
        // read as separate populations.
        if (isLargeScale)
        {
            if (isStreamPossible)
                Interlocked.Increment(ref _largeStreamPossible);
            else
                Interlocked.Increment(ref _largePruned);
            return;
        }

        if (isStreamPossible)
            Interlocked.Increment(ref _smallStreamPossible);
        else
            Interlocked.Increment(ref _smallPruned);
    }

    /// <summary>Per-cone-filter-outcome counter.</summary>
    [Conditional("DEBUG")]
    public static void RecordConeFilter(ConeFilterOutcome outcome)
    {
        Interlocked.Increment(ref ConeFilterOutcomes[(int)outcome]);
    }

    /// <summary>Count apron "did compute" vs "already cached" outcomes.</summary>
    [Conditional("DEBUG")]
    public static void RecordApronComputeOutcome(bool computed)
    {
        if (computed)
            Interlocked.Increment(ref _apronComputed);
        else
            Interlocked.Increment(ref _apronCacheHits);
    }

    /// <summary>Per-apron-cell counter on the mask-aware consumer path, with the mask present.
    /// kept = the mask confirms reachability; pruned = a wall-rejected cell.</summary>
    [Conditional("DEBUG")]
    public static void RecordApronCell(bool pruned)
    {
        if (pruned)
            Interlocked.Increment(ref _apronCellPruned);
        else
            Interlocked.Increment(ref _apronCellKept);
    }

    /// <summary>The apron read's mask was NOT found for the apron key (fail OPEN to the unpruned
    /// structural diamond).</summary>
    [Conditional("DEBUG")]
    public static void RecordApronConsumeFailOpen() => Interlocked.Increment(ref _apronConsumeFailOpen);

    /// <summary>
    /// Combined report for all terrain-sampling reasons. Safe to call between runs.
    /// </summary>
    public static string GetReport()
    {
        var (reasonPipeline, reasonGateFrontierFlood, generatedChunks, frontier) = GetSnapshot();
        // The report gives mean samples per chunk, e.g. 1,200,000 samples over 400 chunks prints
        // 3000.0.
        long total = reasonPipeline + reasonGateFrontierFlood;

        var sb = new System.Text.StringBuilder();
        sb.AppendLine();
        sb.AppendLine("=== TERRAIN SAMPLING (height-column evaluations) ===");
        sb.AppendLine();
        sb.AppendLine($"  Total height-column samples:   {total:N0}");
        sb.AppendLine($"  Generated game chunks:         {generatedChunks:N0}");
        // This guard avoids dividing by zero after Reset or before any chunk is generated.
        if (generatedChunks > 0)
            sb.AppendLine($"  *** SAMPLES / CHUNK:           {(double)total/generatedChunks:F1} ***");
        else
            sb.AppendLine("  (no generated chunks recorded yet)");
        sb.AppendLine();
        sb.AppendLine("  Attribution:");
        sb.AppendLine($"    Pipeline (incl. apron):      {reasonPipeline:N0}");
        sb.AppendLine($"    Gate frontier flood:         {reasonGateFrontierFlood:N0}");
        if (total > 0)
            sb.AppendLine($"    Gate flood share:            {100.0*reasonGateFrontierFlood/total:F1}%");
        sb.AppendLine();
        long oob = frontier[(int)FrontierClassification.OutOfBounds];
        long oceanMap = frontier[(int)FrontierClassification.OceanMap];
        long river = frontier[(int)FrontierClassification.River];
        long cacheHit = frontier[(int)FrontierClassification.CacheHit];
        long full = frontier[(int)FrontierClassification.FullSample];
        long frontierClassTotal = oob + oceanMap + river + cacheHit + full;
        sb.AppendLine("  Gate frontier classification:");
        if (frontierClassTotal > 0)
        {
            sb.AppendLine($"    Out-of-bounds (free):        {oob:N0}");
            sb.AppendLine($"    Ocean map (free):            {oceanMap:N0}");
            sb.AppendLine($"    River (free):                {river:N0}");
            sb.AppendLine($"    Cache hit (free):            {cacheHit:N0}");
            sb.AppendLine($"    Full sample (paid):          {full:N0}");
            // Share of frontier cells resolved without a paid sample, e.g. 900 classifications
            // with 90 full samples gives 90.0%.
            double percnt = 100.0 * (frontierClassTotal - full) / frontierClassTotal;
            sb.AppendLine($"    % classified WITHOUT sample: {percnt:F1}%");
        }
        else
        {
            sb.AppendLine("    (no frontier classifications recorded yet — gate inactive)");
        }
        // The names sLarge and lLarge hold the small and large stream-possible counts, matching
        // the tuple order of GetGateSnapshot.
        var (sLarge, sPruned, lLarge, lPruned, cone) = GetGateSnapshot();
        sb.AppendLine();
        sb.AppendLine("  Reachability tiers (chunks classified by the gate):");
        long smallTotal = sLarge + sPruned, largeTotal = lLarge + lPruned;
        if (smallTotal > 0)
        {
            sb.AppendLine($"    Small in-S (full pipeline):  {sLarge:N0} ({100.0*sLarge/smallTotal:F1}%)");
            sb.AppendLine($"    Small pruned (to floor):     {sPruned:N0} ({100.0*sPruned/smallTotal:F1}%)");
        }
        if (largeTotal > 0)
        {
            sb.AppendLine($"    Large in-S (full pipeline):  {lLarge:N0} ({100.0*lLarge/largeTotal:F1}%)");
            sb.AppendLine($"    Large pruned (to floor):     {lPruned:N0} ({100.0*lPruned/largeTotal:F1}%)");
        }
        if (smallTotal == 0 && largeTotal == 0)
            sb.AppendLine("    (no reachability verdicts recorded yet — gate inactive)");

        long lowered = cone[(int)ConeFilterOutcome.Lowered];
        long keptInS = cone[(int)ConeFilterOutcome.KeptInS];
        long keptFailOpenUnknown = cone[(int)ConeFilterOutcome.KeptFailOpenUnknown];
        sb.AppendLine();
        sb.AppendLine("  Cone (breadth) filter on prunable extended deps:");
        long coneTotal = lowered + keptInS + keptFailOpenUnknown;
        if (coneTotal > 0)
        {
            sb.AppendLine($"    Lowered (pruning fired):     {lowered:N0} ({100.0*lowered/coneTotal:F1}%)");
            sb.AppendLine($"    Kept (dep in-S):             {keptInS:N0} ({100.0*keptInS/coneTotal:F1}%)");
            sb.AppendLine($"    Kept (unknown, failed open): {keptFailOpenUnknown:N0} ({100.0*keptFailOpenUnknown/coneTotal:F1}%)");
        }
        else
        {
            sb.AppendLine("    (no prunable extended deps evaluated yet)");
        }

        var (apronComputed, apronCacheHits) = GetApronSnapshot();
        sb.AppendLine();
        sb.AppendLine("  Barrier-aware apron precompute (step 2a):");
        long apronTotal = apronComputed + apronCacheHits;
        if (apronTotal > 0)
        {
            sb.AppendLine($"    Computed (fresh flood):      {apronComputed:N0} ({100.0*apronComputed/apronTotal:F1}%)");
            sb.AppendLine($"    Cache hit (amortised):       {apronCacheHits:N0} ({100.0*apronCacheHits/apronTotal:F1}%)");
        }
        else
        {
            sb.AppendLine("    (no apron precomputes recorded — DISABLE_BARRIER_APRON set or gate inactive)");
        }

        var (apronCellKept, apronCellPruned, apronConsumeFailOpen) = GetApronConsumeSnapshot();
        sb.AppendLine();
        sb.AppendLine("  Barrier-aware apron consumer (step 2b):");
        long consumeTotal = apronCellKept + apronCellPruned;
        // Fail-open reads are printed even when no cell was consulted under a mask, since they
        // show the mask lookup missing for every read.
        if (consumeTotal > 0 || apronConsumeFailOpen > 0)
        {
            if (consumeTotal > 0)
            {
                sb.AppendLine($"    Cells kept (reachable):      {apronCellKept:N0} ({100.0*apronCellKept/consumeTotal:F1}%)");
                sb.AppendLine($"    Cells pruned (behind wall):  {apronCellPruned:N0} ({100.0*apronCellPruned/consumeTotal:F1}%)");
            }
            sb.AppendLine($"    Fail-open (no mask, diamond): {apronConsumeFailOpen:N0}");
        }
        else
        {
            sb.AppendLine("    (no apron deps consumed yet)");
        }

        sb.AppendLine();
        sb.AppendLine("(Sample count is a perf metric, not a determinism oracle — it varies with");
        sb.AppendLine(" cache state and visit order; world output stays deterministic. Compare means.)");
        return sb.ToString();
    }

    /// <summary>
    /// Zero all counters so movement between runs is measured cleanly.
    /// </summary>
    public static void Reset()
    {
        // Zeroing runs while other threads may still record, so a sample racing with Reset can
        // survive it; call this between runs for a clean baseline.
        foreach (var counts in AllThreadSampleCounts)
        {
            for (int i = 0; i < counts.Length; i++)
                Interlocked.Exchange(ref counts[i], 0L);
        }
        Interlocked.Exchange(ref _generatedChunkCount, 0L);
        for (int i = 0; i < FrontierClassificationCount; i++)
            Interlocked.Exchange(ref FrontierClassifications[i], 0L);
        Interlocked.Exchange(ref _smallStreamPossible, 0L);
        Interlocked.Exchange(ref _smallPruned, 0L);
        Interlocked.Exchange(ref _largeStreamPossible, 0L);
        Interlocked.Exchange(ref _largePruned, 0L);
        for (int i = 0; i < ConeFilterOutcomeCount; i++)
            Interlocked.Exchange(ref ConeFilterOutcomes[i], 0L);
        Interlocked.Exchange(ref _apronComputed, 0L);
        Interlocked.Exchange(ref _apronCacheHits, 0L);
        Interlocked.Exchange(ref _apronCellKept, 0L);
        Interlocked.Exchange(ref _apronCellPruned, 0L);
        Interlocked.Exchange(ref _apronConsumeFailOpen, 0L);
    }
}
