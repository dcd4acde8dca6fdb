/*
 * Gives each thread eight reusable stopwatch slots. GetStarted creates a slot's stopwatch on first
 * use but neither starts nor resets it. Stop and Resume are DEBUG-conditional, so calls to them
 * vanish from non-DEBUG builds.
 */
using System;
using System.Diagnostics;

namespace Watersheds.Profiling;

public static class ThreadStaticStopwatches
{
    const int MaxSlots = 8;

    [ThreadStatic]
    static Stopwatch[] _stopwatches;

    public static Stopwatch GetStarted(int slot)
    {
        _stopwatches ??= new Stopwatch[MaxSlots];
        _stopwatches[slot] ??= new Stopwatch();
        return _stopwatches[slot];
    }

    [Conditional("DEBUG")]
    public static void Stop(int slot)
    {
        _stopwatches?[slot]?.Stop();
    }

    [Conditional("DEBUG")]
    public static void Resume(int slot)
    {
        _stopwatches?[slot]?.Start();
    }
}
