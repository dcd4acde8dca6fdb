/*
 * Plain containers hold timing measurements in milliseconds, nested as a tree: ProfilingData holds
 * blend-layer detail, main-stream detail and a list of per-tributary records, and each stream
 * record holds curve-generation (with optional meandering) and layer-computation detail. Callers
 * fill in the values; these classes only store them. GetProfilingReport walks the tree and writes
 * an indented multi-line text, skipping any section whose detail object is null or whose list is
 * empty. Subtotals such as curve and layer time are summed from leaf fields when the report is
 * built, while section times come from their own properties, so the two need not agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Profiling data for BlendLayers operation
/// </summary>
public class BlendLayersProfilingData
{
    /// <summary>
    /// The report prints the three sampling and selection timings below this one, indented as parts
    /// of the blending loop.
    /// </summary>
    public double ParallelBlendingLoopTimeMs { get; set; }
    public double MainStreamSamplingTimeMs { get; set; }
    public double TributarySamplingTimeMs { get; set; }
    public double MaxSelectionTimeMs { get; set; }
    public double LayerCreationTimeMs { get; set; }
}

/// <summary>
/// Profiling data for meandering algorithm
/// </summary>
public class MeanderingProfilingData
{
    public double SineGenerationTimeMs { get; set; }
    public double BitangentDisplacementTimeMs { get; set; }
    public double OxbowCutoffTimeMs { get; set; }
    public double SmoothingTimeMs { get; set; }
    /// <summary>
    /// Holds one entry per meandering iteration. The report numbers them from 1 and uses their sum
    /// as the meandering time; an empty list hides the whole meandering block.
    /// </summary>
    public List<double> IterationTimesMs { get; set; } = new();
}

/// <summary>
/// Profiling data for curve generation
/// </summary>
public class CurveGenerationProfilingData
{
    public double BezierComputationTimeMs { get; set; }
    public double NoiseVariationTimeMs { get; set; }
    /// <summary>
    /// When null, curve-generation totals add 0 for meandering and no meandering lines are printed.
    /// </summary>
    public MeanderingProfilingData? Meandering { get; set; }
}

/// <summary>
/// Profiling data for layer computation
/// </summary>
public class LayerComputationProfilingData
{
    public double BedLayerTimeMs { get; set; }
    public double BankLayerTimeMs { get; set; }
    public double ValleyLayerTimeMs { get; set; }
    public double StreamMouthLayerTimeMs { get; set; }
}

/// <summary>
/// Overall profiling data for stream processing
/// </summary>
public class StreamProfilingData
{
    public double ChunkPointsTimeMs { get; set; }
    /// <summary>
    /// Null hides the curve lines in the report; DistanceCalculationTimeMs and
    /// TerrainSamplingTimeMs are printed for the main stream but are not part of any subtotal.
    /// </summary>
    public CurveGenerationProfilingData? CurveGeneration { get; set; }
    public double DistanceCalculationTimeMs { get; set; }
    public LayerComputationProfilingData? LayerComputation { get; set; }
    public double TerrainSamplingTimeMs { get; set; }
}

/// <summary>
/// Overall profiling data for a tributary
/// </summary>
public class TributaryProfilingData
{
    /// <summary>
    /// Zero-based; the report shows it one higher, so index 0 appears as "Tributary #1".
    /// </summary>
    public int TributaryIndex { get; set; }
    public StreamProfilingData? StreamProfiling { get; set; }
    public double TotalTimeMs { get; set; }
}

/// <summary>
/// Complete profiling data for stream map generation
/// </summary>
public class ProfilingData
{
    public double TotalGenerationTimeMs { get; set; }
    public double BlendLayersTimeMs { get; set; }
    public double MainStreamProcessingTimeMs { get; set; }
    public double TributaryProcessingTimeMs { get; set; }
    public double LockstepMeanderingTimeMs { get; set; }
    public BlendLayersProfilingData? BlendLayersDetail { get; set; }
    public StreamProfilingData? MainStreamDetail { get; set; }
    /// <summary>
    /// Starts as an empty list, but the setter is public, so the report also checks for null before
    /// reading it.
    /// </summary>
    public List<TributaryProfilingData> TributaryDetails { get; set; } = new();
    public int MainStreamChunksCount { get; set; }
    public int TributaryCount { get; set; }
    /// <summary>
    /// Only the X and Z components are printed in the report header.
    /// </summary>
    public SmallChunkMapCoordinate DrainCoordinate { get; set; }
    /// <summary>
    /// Printed with millisecond precision in the header.
    /// </summary>
    public DateTime GenerationStartTime { get; set; }
    public DateTime GenerationEndTime { get; set; }

    /// <summary>
    /// Get a formatted profiling report
    /// </summary>
    public string GetProfilingReport()
    {
        var report = new StringBuilder();

        report.AppendLine("StreamMap Profiling Report:");
        // The header is always written, even when every detail object is null.
        report.AppendLine(
            $"  Drain Coordinate: ({DrainCoordinate.X}, {DrainCoordinate.Z})"
        );
        report.AppendLine($"  Main Stream Chunks: {MainStreamChunksCount}");
        report.AppendLine($"  Tributaries: {TributaryCount}");
        report.AppendLine($"  Total Generation Time: {TotalGenerationTimeMs:F2}ms");
        report.AppendLine($"  Generated at: {GenerationStartTime:yyyy-MM-dd HH:mm:ss.fff}");
        report.AppendLine();

        // Blend Layers
        if (BlendLayersDetail != null)
        {
            // The share is this section's time over TotalGenerationTimeMs times 100, e.g. 30 ms of
            // 120 ms prints "25.0%". Double division does not throw, so a zero total still
            // produces a line.
            report.AppendLine(
                $"  BlendLayers: {BlendLayersTimeMs:F2}ms ({BlendLayersTimeMs / TotalGenerationTimeMs * 100:F1}%)"
            );
            report.AppendLine(
                $"    Parallel blending loop: {BlendLayersDetail.ParallelBlendingLoopTimeMs:F2}ms"
            );
            report.AppendLine(
                $"      Main stream sampling: {BlendLayersDetail.MainStreamSamplingTimeMs:F2}ms"
            );
            report.AppendLine(
                $"      Tributary sampling: {BlendLayersDetail.TributarySamplingTimeMs:F2}ms"
            );
            report.AppendLine(
                $"      Max selection: {BlendLayersDetail.MaxSelectionTimeMs:F2}ms"
            );
            report.AppendLine(
                $"    Layer creation: {BlendLayersDetail.LayerCreationTimeMs:F2}ms"
            );
            report.AppendLine();
        }

        // Main Stream Processing
        if (MainStreamDetail != null)
        {
            // Uses MainStreamProcessingTimeMs for both the time and the share; the detail lines
            // below are not summed to produce it.
            report.AppendLine(
                $"  Main Stream Processing: {MainStreamProcessingTimeMs:F2}ms ({MainStreamProcessingTimeMs / TotalGenerationTimeMs * 100:F1}%)"
            );
            report.AppendLine($"    Chunk points: {MainStreamDetail.ChunkPointsTimeMs:F2}ms");

            if (MainStreamDetail.CurveGeneration != null)
            {
                // Bezier plus noise plus the summed meandering iterations, e.g. 2.0 + 0.5 + (1.2 +
                // 0.8) prints "4.50ms". The four meandering method fields are left out because
                // they break down the same iteration time.
                var curveTotal =
                    MainStreamDetail.CurveGeneration.BezierComputationTimeMs
                    + MainStreamDetail.CurveGeneration.NoiseVariationTimeMs
                    + (
                        MainStreamDetail.CurveGeneration.Meandering?.IterationTimesMs.Sum(t => t)
                        ?? 0
                    );
                report.AppendLine($"    Curve generation: {curveTotal:F2}ms");
                report.AppendLine(
                    $"      Base Bezier: {MainStreamDetail.CurveGeneration.BezierComputationTimeMs:F2}ms"
                );
                report.AppendLine(
                    $"      Noise variation: {MainStreamDetail.CurveGeneration.NoiseVariationTimeMs:F2}ms"
                );
                // Both checks are needed: a present meandering object with no recorded iterations
                // prints nothing here, although it still adds 0 to the curve total above.
                if (
                    MainStreamDetail.CurveGeneration.Meandering != null
                    && MainStreamDetail.CurveGeneration.Meandering.IterationTimesMs.Count > 0
                )
                {
                    var meanderTotal =
                        MainStreamDetail.CurveGeneration.Meandering.IterationTimesMs.Sum(t => t);
                    report.AppendLine($"      Meandering: {meanderTotal:F2}ms");
                    // One line per iteration, in list order, labelled from 1.
                    for (
                        int i = 0;
                        i
                        < MainStreamDetail.CurveGeneration.Meandering.IterationTimesMs.Count;
                        i++
                    )
                    {
                        report.AppendLine(
                            $"        Iteration {i + 1}: {MainStreamDetail.CurveGeneration.Meandering.IterationTimesMs[i]:F2}ms"
                        );
                    }
                    // These method times are printed as their stored values; the label states they
                    // are sums over all iterations, so they are compared with the meandering
                    // total, not with a single iteration.
                    report.AppendLine("        --- Method breakdown (summed across iterations): ---");
                    report.AppendLine(
                        $"        Sine generation: {MainStreamDetail.CurveGeneration.Meandering.SineGenerationTimeMs:F2}ms"
                    );
                    report.AppendLine(
                        $"        Bitangent displacement: {MainStreamDetail.CurveGeneration.Meandering.BitangentDisplacementTimeMs:F2}ms"
                    );
                    report.AppendLine(
                        $"        Oxbow cutoff: {MainStreamDetail.CurveGeneration.Meandering.OxbowCutoffTimeMs:F2}ms"
                    );
                    report.AppendLine(
                        $"        Smoothing: {MainStreamDetail.CurveGeneration.Meandering.SmoothingTimeMs:F2}ms"
                    );
                }
            }

            // Printed unconditionally within the main-stream block, without a null check, because
            // it is a plain double.
            report.AppendLine(
                $"    Distances: {MainStreamDetail.DistanceCalculationTimeMs:F2}ms"
            );

            if (MainStreamDetail.LayerComputation != null)
            {
                // Sum of the four layer timings; e.g. bed 1, bank 2, valley 3, mouth 0.5 prints
                // "6.50ms".
                var layerTotal =
                    MainStreamDetail.LayerComputation.BedLayerTimeMs
                    + MainStreamDetail.LayerComputation.BankLayerTimeMs
                    + MainStreamDetail.LayerComputation.ValleyLayerTimeMs
                    + MainStreamDetail.LayerComputation.StreamMouthLayerTimeMs;
                report.AppendLine($"    Layer computation: {layerTotal:F2}ms");
                report.AppendLine(
                    $"      Bed layer: {MainStreamDetail.LayerComputation.BedLayerTimeMs:F2}ms"
                );
                report.AppendLine(
                    $"      Bank layer: {MainStreamDetail.LayerComputation.BankLayerTimeMs:F2}ms"
                );
                report.AppendLine(
                    $"      Valley layer: {MainStreamDetail.LayerComputation.ValleyLayerTimeMs:F2}ms"
                );
                report.AppendLine(
                    $"      Stream mouth: {MainStreamDetail.LayerComputation.StreamMouthLayerTimeMs:F2}ms"
                );
            }

            // Printed after the layer lines regardless of whether LayerComputation is null.
            report.AppendLine(
                $"    Terrain sampling: {MainStreamDetail.TerrainSamplingTimeMs:F2}ms"
            );
            report.AppendLine();
        }

        // Tributaries
        if (TributaryDetails != null && TributaryDetails.Count > 0)
        {
            // This block runs only when the list has at least one entry, which also keeps the
            // Average call below from receiving an empty sequence.
            report.AppendLine(
                $"  Tributary Processing: {TributaryProcessingTimeMs:F2}ms ({TributaryProcessingTimeMs / TotalGenerationTimeMs * 100:F1}%)"
            );
            foreach (var tributary in TributaryDetails)
            {
                // TotalTimeMs is printed per tributary as stored; it is not compared with the
                // curve and layer lines that follow.
                report.AppendLine(
                    $"    Tributary #{tributary.TributaryIndex + 1}: {tributary.TotalTimeMs:F2}ms"
                );
                // The null-conditional access skips the curve lines when either StreamProfiling or
                // its CurveGeneration is null.
                if (tributary.StreamProfiling?.CurveGeneration != null)
                {
                    // Same formula as the main-stream curve total: Bezier plus noise plus the sum
                    // of meandering iterations, with 0 when meandering is null.
                    var curveTotal =
                        tributary.StreamProfiling.CurveGeneration.BezierComputationTimeMs
                        + tributary.StreamProfiling.CurveGeneration.NoiseVariationTimeMs
                        + (
                            tributary.StreamProfiling.CurveGeneration.Meandering?.IterationTimesMs.Sum(
                                t => t
                            ) ?? 0
                        );
                    report.AppendLine($"      Curve generation: {curveTotal:F2}ms");
                    report.AppendLine(
                        $"        Bezier: {tributary.StreamProfiling.CurveGeneration.BezierComputationTimeMs:F2}ms"
                    );
                    report.AppendLine(
                        $"        Noise: {tributary.StreamProfiling.CurveGeneration.NoiseVariationTimeMs:F2}ms"
                    );
                    // Mirrors the main-stream check, with deeper indentation so these lines nest
                    // under the tributary heading.
                    if (
                        tributary.StreamProfiling.CurveGeneration.Meandering != null
                        && tributary.StreamProfiling.CurveGeneration.Meandering.IterationTimesMs.Count
                            > 0
                    )
                    {
                        var meanderTotal =
                            tributary.StreamProfiling.CurveGeneration.Meandering.IterationTimesMs.Sum(
                                t => t
                            );
                        report.AppendLine($"        Meandering: {meanderTotal:F2}ms");
                        for (
                            int i = 0;
                            i
                            < tributary.StreamProfiling.CurveGeneration.Meandering.IterationTimesMs.Count;
                            i++
                        )
                        {
                            report.AppendLine(
                                $"          Iteration {i + 1}: {tributary.StreamProfiling.CurveGeneration.Meandering.IterationTimesMs[i]:F2}ms"
                            );
                        }
                        report.AppendLine("          --- Method breakdown (summed): ---");
                        report.AppendLine(
                            $"          Sine generation: {tributary.StreamProfiling.CurveGeneration.Meandering.SineGenerationTimeMs:F2}ms"
                        );
                        report.AppendLine(
                            $"          Bitangent displacement: {tributary.StreamProfiling.CurveGeneration.Meandering.BitangentDisplacementTimeMs:F2}ms"
                        );
                        report.AppendLine(
                            $"          Oxbow cutoff: {tributary.StreamProfiling.CurveGeneration.Meandering.OxbowCutoffTimeMs:F2}ms"
                        );
                        report.AppendLine(
                            $"          Smoothing: {tributary.StreamProfiling.CurveGeneration.Meandering.SmoothingTimeMs:F2}ms"
                        );
                    }
                }
                // Tributaries get only the layer subtotal, not the per-layer breakdown shown for
                // the main stream.
                if (tributary.StreamProfiling?.LayerComputation != null)
                {
                    var layerTotal =
                        tributary.StreamProfiling.LayerComputation.BedLayerTimeMs
                        + tributary.StreamProfiling.LayerComputation.BankLayerTimeMs
                        + tributary.StreamProfiling.LayerComputation.ValleyLayerTimeMs
                        + tributary.StreamProfiling.LayerComputation.StreamMouthLayerTimeMs;
                    report.AppendLine($"      Layers: {layerTotal:F2}ms");
                }
            }
            // Mean of TotalTimeMs over all tributary records, e.g. 10, 20 and 30 ms print
            // "20.00ms"; the list is known to be non-empty here.
            double avgTributaryTime = TributaryDetails.Average(t => t.TotalTimeMs);
            report.AppendLine($"    Average per tributary: {avgTributaryTime:F2}ms");
        }

        // Every line ends with the newline written by AppendLine, so the returned text ends with a
        // line break.
        return report.ToString();
    }
}
