/*
 * Records how long watershed work units take. Each WatershedChunkProfile collects one
 * WorkUnitProfile per execution and forwards the same duration to GlobalWorkUnitProfiler. The
 * global profiler keeps per-stage running totals and counts shared by all threads.
 * GetDetailedReport formats one chunk's executions grouped by work unit, and GetReport formats the
 * global per-stage totals.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.Profiling;

/// <summary>
/// An immutable record of one execution; the stage name and iteration are decoded from the work
/// unit number through WorkUnitDefinitions.ParseWorkUnit each time they are read.
/// </summary>
public class WorkUnitProfile
{
    public WorkUnitProfile(int workUnit, TimeSpan duration, DateTime startTime, bool failed = false)
    {
        WorkUnit = workUnit;
        Duration = duration;
        StartTime = startTime;
        Failed = failed;
    }

    public int WorkUnit { get; }
    public TimeSpan Duration { get; }
    public DateTime StartTime { get; }
    public bool Failed { get; }

    public string StageName => GetStageName(WorkUnit);
    public int Iteration => GetIteration(WorkUnit);
    public bool IsLargeScale => WorkUnitDefinitions.IsLargeScaleWorkUnit(WorkUnit);

    static string GetStageName(int workUnit)
    {
        WorkUnitStageType stageType = WorkUnitDefinitions.ParseWorkUnit(workUnit).Item1;
        return stageType.ToString();
    }

    static int GetIteration(int workUnit)
    {
        int iteration = WorkUnitDefinitions.ParseWorkUnit(workUnit).Item2;
        return iteration;
    }

    public override string ToString()
        => $"WU {WorkUnit} ({StageName} iter {Iteration}): {Duration.TotalMilliseconds:F2}ms{(Failed ? " [FAILED]" : "")}";
}

public class WatershedChunkProfile
{
    /// <summary>
    /// A concurrent bag, so worker threads can add without locking; it keeps no order, so reports
    /// sort by work unit and start time themselves.
    /// </summary>
    readonly ConcurrentBag<WorkUnitProfile> profiles = new ConcurrentBag<WorkUnitProfile>();

    public void AddProfile(int workUnit, TimeSpan duration, DateTime startTime, bool failed = false)
    {
        profiles.Add(new WorkUnitProfile(workUnit, duration, startTime, failed));
        // The global stage totals grow on every call, including re-executions and failed runs.
        GlobalWorkUnitProfiler.RecordExecution(workUnit, duration);
    }

    public string GetDetailedReport()
    {
        if (profiles.IsEmpty)
        {
            return "No profiling data available.";
        }

        // A single snapshot, so every figure below comes from the same set even if threads keep
        // adding.
        var orderedProfiles = profiles.ToList();

        // A lazy query over the snapshot; Count() further down evaluates it again to give the
        // number of distinct work units.
        var workUnitGroups = orderedProfiles.GroupBy(p => p.WorkUnit)
                                            .OrderBy(g => g.Key);

        var sb = new StringBuilder();
        sb.AppendLine("Work Unit Execution Profile:");
        sb.AppendLine("============================");

        foreach (var group in workUnitGroups)
        {
            int executionCount = group.Count();
            string executionMarker = executionCount > 1 ? $" ({executionCount} executions)" : "";

            sb.AppendLine($"\nWork Unit {group.Key}: {group.First().StageName}{executionMarker}");
            sb.AppendLine("------------------");

            var executionsInOrder = group.OrderBy(p => p.StartTime).ToList();
            int executionNum = 1;
            foreach (WorkUnitProfile profile in executionsInOrder)
            {
                // Numbered labels appear only when a work unit ran more than once; a single run is
                // just indented.
                string executionLabel = executionCount > 1 ? $"  Execution {executionNum}: " : "  ";
                string failedMarker = profile.Failed ? " [FAILED]" : "";

                sb.AppendLine($"{executionLabel}{profile.Duration.TotalMilliseconds:F2}ms{failedMarker}");
                executionNum++;
            }

            // Runs of 10ms and 20ms print Total: 30.00ms, Average: 15.00ms.
            if (executionCount > 1)
            {
                double totalTime = group.Sum(p => p.Duration.TotalMilliseconds);
                double avgTime = totalTime / executionCount;
                sb.AppendLine($"  Total: {totalTime:F2}ms, Average: {avgTime:F2}ms");
            }
        }

        var grandTotal = orderedProfiles.Sum(p => p.Duration.TotalMilliseconds);
        sb.AppendLine($"\nTotal Execution Time (including re-executions): {grandTotal:F2}ms");
        sb.AppendLine($"Total Work Units Executed: {orderedProfiles.Count}");
        sb.AppendLine($"Unique Work Units: {workUnitGroups.Count()}");

        int failedCount = orderedProfiles.Count(p => p.Failed);
        if (failedCount > 0)
        {
            sb.AppendLine($"Failed Executions: {failedCount}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Sums whatever the bag holds at the moment of the call, re-executions included.
    /// </summary>
    public double GetTotalTime() => profiles.Sum(p => p.Duration.TotalMilliseconds);
}

public static class GlobalWorkUnitProfiler
{
    /// <summary>
    /// The arrays are indexed by the stage's enum value, so the values must run from 0 to
    /// StageCount-1 without gaps.
    /// </summary>
    static readonly int StageCount = Enum.GetValues<WorkUnitStageType>().Length;
    static readonly long[] AccumulatedTicks = new long[StageCount];
    static readonly long[] ExecutionCounts = new long[StageCount];

    /// <summary>
    /// Adds the ticks and one execution with Interlocked, so concurrent threads don't lose updates;
    /// work units that parse as Invalid are ignored.
    /// </summary>
    public static void RecordExecution(int workUnit, TimeSpan duration)
    {
        WorkUnitStageType stageType = WorkUnitDefinitions.ParseWorkUnit(workUnit).Item1;
        if (stageType == WorkUnitStageType.Invalid)
        {
            return;
        }

        int index = (int)stageType;
        System.Threading.Interlocked.Add(ref AccumulatedTicks[index], duration.Ticks);
        System.Threading.Interlocked.Increment(ref ExecutionCounts[index]);
    }

    /// <summary>
    /// Takes time off a stage without changing its execution count, which lowers that stage's
    /// reported average.
    /// </summary>
    public static void SubtractFromExecution(WorkUnitStageType stageType, TimeSpan duration)
    {
        if (stageType == WorkUnitStageType.Invalid)
        {
            return;
        }

        int index = (int)stageType;
        System.Threading.Interlocked.Add(ref AccumulatedTicks[index], -duration.Ticks);
    }

    /// <summary>
    /// Each counter is read on its own, so under concurrent recording a stage's time and count may
    /// come from slightly different moments.
    /// </summary>
    public static (WorkUnitStageType StageType, double TotalMs, long ExecutionCount)[] GetSnapshot()
    {
        var snapshot = new (WorkUnitStageType, double, long)[StageCount];
        for (int i = 0; i < StageCount; i++)
        {
            long ticks = System.Threading.Volatile.Read(in AccumulatedTicks[i]);
            long count = System.Threading.Volatile.Read(in ExecutionCounts[i]);
            snapshot[i] = ((WorkUnitStageType)i, TimeSpan.FromTicks(ticks).TotalMilliseconds, count);
        }
        return snapshot;
    }

    /// <summary>
    /// Zeroes every stage's time and count; a recording that runs at the same time may land before
    /// or after the reset.
    /// </summary>
    public static void Reset()
    {
        for (int i = 0; i < StageCount; i++)
        {
            System.Threading.Interlocked.Exchange(ref AccumulatedTicks[i], 0);
            System.Threading.Interlocked.Exchange(ref ExecutionCounts[i], 0);
        }
    }

    /// <summary>
    /// Stages with no executions are left out of both the listing and the totals. The average is
    /// total time over count, so 3 runs totalling 45ms print 15.00ms.
    /// </summary>
    public static string GetReport()
    {
        var snapshot = GetSnapshot();
        var sb = new StringBuilder();
        sb.AppendLine("Global Work Unit Timing Summary:");
        sb.AppendLine("================================");
        sb.AppendLine();

        double grandTotal = 0;
        long totalExecutions = 0;

        foreach ((WorkUnitStageType stageType, double totalMs, long executionCount) in snapshot)
        {
            if (executionCount == 0) continue;

            grandTotal += totalMs;
            totalExecutions += executionCount;
            double average = totalMs / executionCount;

            sb.AppendLine($"{stageType}:");
            sb.AppendLine($"  Total: {totalMs:F2}ms ({totalMs / 1000.0:F2}s)");
            sb.AppendLine($"  Executions: {executionCount:N0}");
            sb.AppendLine($"  Average: {average:F2}ms");
            sb.AppendLine();
        }

        sb.AppendLine("================================");
        sb.AppendLine($"Grand Total: {grandTotal:F2}ms ({grandTotal / 1000.0:F2}s)");
        sb.AppendLine($"Total Executions: {totalExecutions:N0}");

        return sb.ToString();
    }
}
