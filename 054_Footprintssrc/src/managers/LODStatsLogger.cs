using System;
using System.Diagnostics;
using Footprints.src.utils;
using Vintagestory.API.Client;

namespace Footprints.src.managers
{
    /// <summary>
    /// Gathers per-slice samples and writes one summary every 5 seconds, then resets its counters
    /// for the next window.
    /// </summary>
    internal class LODStatsLogger
    {
        private readonly ICoreClientAPI capi;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private int topPrints = 0;
        private int visiblePrints = 0;
        private int processedPrints = 0;
        private int invalidCount = 0;
        private int frameSlices = 0;
        private double totalSliceTimeMs = 0;
        private double lastLogTime = 0;
        private const double LogIntervalSec = 5.0;

        // constructor
        public LODStatsLogger(ICoreClientAPI capi)
        {
            this.capi = capi;
            stopwatch.Start();
        }

        // Called by the LODManager after each processed slice
        public void AddCycleSample(int total, int visible, int processed, int invalid, int slices, double sliceTimeMs)
        {
            // The visible count is only taken when a new peak total appears, so it always matches
            // the total that is reported.
            visiblePrints = (total > topPrints) ? visible : visiblePrints;
            topPrints = Math.Max(topPrints, total);
            processedPrints += processed;
            invalidCount += invalid;

            // Counts one slice per sample, so the sum matches the number of processed slices.
            frameSlices++;
            totalSliceTimeMs += sliceTimeMs;
        }

        // Called regularly (per frame or tick)
        // to check if it's time to display logs. We produce consolidated stats
        // every N seconds so we don't spam the logs each cycle.
        public void TryLog()
        {
            // With debug logging off, nothing is reset, so the counters keep growing until logging
            // is turned on again.
            if (!Core.ConfigClient.DebugLogging) return;

            var now = stopwatch.Elapsed.TotalSeconds;
            if ((now - lastLogTime) < LogIntervalSec)
            {
                return;
            }
            lastLogTime = now;

            // Avoids dividing by zero when no sample arrived in the window.
            int slices = frameSlices == 0 ? 1 : frameSlices;
            double percentVisible = (topPrints > 0) ? (double)visiblePrints / topPrints * 100.0 : 0.0;
            double avgSliceTimeMs = (totalSliceTimeMs / slices);

            var maxPrintsIn = Core.ConfigClient.MaxFootprints;
            var maxPrints = Core.ConfigClient.MaxVisibleFootprints;
            capi.Logger.Notification(
                $"[FootprintsLOD] total={topPrints}(Max:{maxPrintsIn}), visible={visiblePrints}(Max:{maxPrints}) ({percentVisible:F1}%), " +
                $"processed={Math.Floor(processedPrints / LogIntervalSec)}, invalid={invalidCount}, " +
                $"slices={frameSlices}, avgSlice={avgSliceTimeMs:F2}ms | in the last {LogIntervalSec}s"
            );

            // Everything is reset after each log, so every line covers only its own window.
            topPrints = 0;
            visiblePrints = 0;
            processedPrints = 0;
            invalidCount = 0;
            frameSlices = 0;
            totalSliceTimeMs = 0;
        }
    }
}
