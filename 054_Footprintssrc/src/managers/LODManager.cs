/*
 * Runs a background loop that marks each footprint visible or hidden by its distance to the
 * player, spreading the work over timed slices. StartFootprintProcessing stores the player and
 * renderer, computes the slice parameters and starts the loop on the thread pool with a new
 * cancellation token. StopFootprintProcessing cancels that token. Each cycle copies the renderer's
 * footprints and splits the copy into at most FrameSlices chunks. For each chunk it updates
 * Visible, reports a sample to statsLogger and waits. After the cycle it waits IntervalMs before
 * the next one.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Footprints.src.utils;
using ImGuiNET;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Footprints.src.managers
{
    // service which is responsible for slicing the footprint draw calls,
    // e.g. only render a potion of all FPs per frame to distribute lag,
    // based on player distance and configured cycle & slice time
    internal class LODManager
    {
        /// <summary>
        /// Receives one sample per processed slice from ProcessFootprintsInSlicesAsync.
        /// </summary>
        public LODStatsLogger statsLogger = new LODStatsLogger(Core.cApi);

        private CancellationTokenSource footprintCheckCts;
        private Task footprintCheckTask;

        private int IntervalMs;
        private int FrameSlices;

        EntityPlayer Player;
        FootprintRenderer Renderer;

        public void StartFootprintProcessing(EntityPlayer player, FootprintRenderer renderer)
        {
            Player = player;
            Renderer = renderer;
            UpdateBatchParameters();

            // Cancelling the earlier token first ends a previous loop at its next cancellation
            // check or delay, before a new one starts.
            footprintCheckCts?.Cancel();
            footprintCheckCts = new CancellationTokenSource();
            var token = footprintCheckCts.Token;
            footprintCheckTask = Task.Run(() => FootprintProcessorLoop(token));
        }

        public void StopFootprintProcessing()
        {
            footprintCheckCts?.Cancel();
            footprintCheckCts = null;
        }

        private void UpdateBatchParameters()
        {
            IntervalMs = 1000;
            var usableTime = IntervalMs * 0.8;
            // With IntervalMs 1000, 800 ms are spread over slices of about 50 ms: 800 / 50 = 16
            // slices, clamped to the range 1..20.
            FrameSlices = Math.Clamp((int)(usableTime / 50), 1, 20);
        }

        private async Task FootprintProcessorLoop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await ProcessFootprintsInSlicesAsync(token);
                }
                catch (Exception ex)
                {
                    Core.cApi.Logger.Error("FootprintProcessorLoop exception: {0}", ex);
                }

                // This pause between cycles is outside the try, so cancellation here throws
                // TaskCanceledException and ends the loop's task.
                await Task.Delay(IntervalMs, token);
            }
        }

        private async Task ProcessFootprintsInSlicesAsync(CancellationToken token)
        {
            // Nothing is updated while the game is paused or before a player and renderer are set.
            // The loop still waits IntervalMs before trying again.
            if (Renderer?.footprints == null || Player == null || Core.cApi.IsGamePaused)
            {
                return;
            }

            // Works on a list copy taken once per cycle, so footprints added or removed later are
            // seen only in the next cycle.
            var snapshot = Renderer.footprints.Values.ToList();

            if (snapshot.Count == 0)
            {
                return; // Early exit if no footprints to process
            }

            int totalFootprints = snapshot.Count;
            // Example: 100 footprints over 16 slices gives ceil(6.25) = 7 per slice. Slices 0 to
            // 13 cover 98 footprints and slice 14 the last 2. The loop then stops after 15 slices
            // because currentIndex has reached the total.
            int footprintsPerSlice = Math.Max(1, (int)Math.Ceiling((double)snapshot.Count / FrameSlices));
            // With the defaults this is 800 / 16 = 50 ms of waiting after each slice.
            double sliceDelayMs = IntervalMs * 0.8 / FrameSlices;

            int currentIndex = 0;
            int processedTotal = 0;
            int invalidTotal = 0;

            var world = Core.cApi.World;
            var playerPos = Player.Pos.XYZ;

            for (int slice = 0; slice < FrameSlices && currentIndex < totalFootprints; slice++)
            {
                if (token.IsCancellationRequested) break;

                int endIndex = Math.Min(currentIndex + footprintsPerSlice, totalFootprints);
                int processed = 0;
                int invalid = 0;

                var sw = System.Diagnostics.Stopwatch.StartNew();

                for (int i = currentIndex; i < endIndex; i++)
                {
                    var footprint = snapshot[i];
                    processed++;
                    var dist = playerPos.SquareDistanceTo(footprint.Position.X, footprint.Position.Y, footprint.Position.Z);
                    // Squared distances are compared, so no square root is needed. With
                    // RenderDistance 32, a footprint is visible when its squared distance is at
                    // most 1024.
                    footprint.Visible = dist <= Core.ConfigClient.RenderDistance * Core.ConfigClient.RenderDistance;
                }

                sw.Stop();

                processedTotal += processed;
                invalidTotal += invalid;

                // Add the cycle data
                statsLogger.AddCycleSample(totalFootprints, snapshot.Count(f => f.Visible), processed, invalid, FrameSlices, sw.Elapsed.TotalMilliseconds);

                // A cancellation during this wait throws out of this method and reaches the catch
                // in FootprintProcessorLoop.
                await Task.Delay((int)sliceDelayMs, token);
                currentIndex = endIndex;
            }
        }
    }
}
