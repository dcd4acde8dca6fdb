using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Numerics;
using Vintagestory.API.Common.Entities;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems.StreamMapping.Meandering;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

public class TributaryStreamMap<TCoordinate> : StreamMapBase<TCoordinate>
    where TCoordinate : IChunkCoordinate
{
    private readonly PixelMapCoordinate downstreamControlPointPixel;
    private readonly PixelMapCoordinate adjustedConnectionPointPixel;
    private readonly TCoordinate startCoordinateChunk;
    public float ConnectionPointWidthFactor { get; private set; } = 0.0f;

    public TributaryStreamMap(TributaryStream<TCoordinate> tributaryStream, MainStreamMap<TCoordinate> mainStreamMap, int maxStreamSizeInChunks, StreamProfilingData? profilingData = null, bool deferMeandering = false)
        : base(tributaryStream.GetStreamPathAsHashSet(), mainStreamMap.CoordinateTransformer, maxStreamSizeInChunks, mainStreamMap.DrainX, mainStreamMap.DrainZ, isTributary: true, deferMeandering)
    {
        // Snap connection point used for math downstream to a point on the main stream.
        PixelMapCoordinate connectionPointPixel = FindNearestMainStreamCenterPointPixel(tributaryStream.ConnectionPointChunk, mainStreamMap);

        // Initial width factor; recalculated if the mouth gets truncated.
        CalculateConnectionPointWidthFactor(connectionPointPixel, mainStreamMap);

        // Control point a fixed number of curve points downstream of the connection point on the main stream.
        downstreamControlPointPixel = CalculateDownstreamControlPoint(connectionPointPixel, mainStreamMap);
        // This starts as the snapped point. It is replaced only if the mouth gets truncated.
        adjustedConnectionPointPixel = connectionPointPixel;

        // This is stored before GenerateStreamMap runs, because GenerateChunkPoints orders the
        // path starting from this chunk.
        startCoordinateChunk = tributaryStream.ConnectionPointChunk;

        // Generate the base stream map before mouth clipping so that historical curves
        // (which depend on completed chunk section data) have everything they need.
        GenerateStreamMap(tributaryStream.ConnectionPointChunk, profilingData: profilingData);

        // Now detect if the tributary overlaps with the main stream.
        // If so, truncate the mouth and bridge the gap forward to the connection point.
        PixelMapCoordinate? truncatedTipOverlapPixel = DetectAndTruncateTributaryMainStreamOverlap(mainStreamMap);
        // Every dependent value is rebuilt after truncation in a fixed order: historical curves,
        // distances, connection point, control point, width factor, layers, and then the
        // terrain-height cache. Later steps read the results of earlier ones.
        if (truncatedTipOverlapPixel != null)
        {
            // Also truncate any historical curves that extend into/past the overlap.
            TruncateHistoricalCurves(mainStreamMap);

            // The distances must be recalculated before anything reads CurvePointDistancesToEnd
            // for the new, shorter curve.
            CurvePointDistancesToEnd = CalculateCurvePointDistances();

            // Use the truncated tip as the new adjusted connection point for downstream math.
            adjustedConnectionPointPixel = truncatedTipOverlapPixel.Value;
            downstreamControlPointPixel = CalculateDownstreamControlPoint(truncatedTipOverlapPixel.Value, mainStreamMap);
            CalculateConnectionPointWidthFactor(truncatedTipOverlapPixel.Value, mainStreamMap);

            // Recompute layers now that the curve and historical data are finalized.
            (Bed, Bank, Valley) = ComputeLayers(profilingData?.LayerComputation);

            // Rebuild the cache so wobble and projections reflect the truncated geometry.
            CurvePointRawTerrainHeights = GetSampledCurvePointTerrainHeights();
        }
    }

    public PixelMapCoordinate FindNearestMainStreamCenterPointPixel(TCoordinate chunkCoordinate, MainStreamMap<TCoordinate> mainStreamMap)
    {
        PixelMapCoordinate? connectionPointPixel = coordinateTransformer.WorldChunkToStreamMapCoordinate(chunkCoordinate);
        // If the chunk falls outside the stream map, this returns the default coordinate rather
        // than null, so callers receive a point even in that case.
        if (connectionPointPixel == null) return default;
        int curvePointIndex = mainStreamMap.FindNearestCurvePoint(connectionPointPixel.Value.X, connectionPointPixel.Value.Z).Item1;
        Vector2 nearestCurvePoint = mainStreamMap.CurvePoints[curvePointIndex];
        // The curve point is truncated to integer pixels, which can move the point up to one pixel
        // toward zero.
        PixelMapCoordinate adjustedConnectionPointPixel = new((int)nearestCurvePoint.X, (int)nearestCurvePoint.Y);
        return adjustedConnectionPointPixel;
    }

    // Computes a 0–1 width factor from where the connection point lies along the main stream.
    private void CalculateConnectionPointWidthFactor(PixelMapCoordinate connectionPointPixel, MainStreamMap<TCoordinate> mainStreamMap)
    {
        var (curvePointIndex, fraction) = mainStreamMap.FindNearestCurvePoint(connectionPointPixel.X, connectionPointPixel.Z);

        // Total length of the main stream map.
        if (mainStreamMap.CurvePointDistancesToEnd == null || mainStreamMap.CurvePointDistancesToEnd.Length == 0)
        {
            ConnectionPointWidthFactor = 1.0f;
            return;
        }
        float otherStreamLength = mainStreamMap.CurvePointDistancesToEnd[curvePointIndex];
        // The fractional position between curve points is added to the distance at the nearest
        // point. This assumes the spacing is roughly one unit per fraction.
        float otherStreamLengthAtConnectionPoint = otherStreamLength + fraction;
        // The last entry holds the full length of the main stream, measured from its final point
        // to its end.
        float trueLength = mainStreamMap.CurvePointDistancesToEnd[^1];

        if (trueLength > 0.0f)
        {
            // A connection near the main stream's end, where the distance to the end is small,
            // gives a factor near 1. A connection near the source gives a factor near 0. For
            // example, with a distance of 300 out of a total of 1000, the factor is 0.7.
            ConnectionPointWidthFactor = 1.0f - otherStreamLengthAtConnectionPoint / trueLength;
            ConnectionPointWidthFactor = Math.Clamp(ConnectionPointWidthFactor, 0.0f, 1.0f);
        }
        else
        {
            ConnectionPointWidthFactor = 1.0f;
        }
    }

    static PixelMapCoordinate CalculateDownstreamControlPoint(PixelMapCoordinate connectionPointPixel, MainStreamMap<TCoordinate> mainStreamMap)
    {
        // Offset downstream from the connection point along the main stream.
        var (curvePointIndex, _) = mainStreamMap.FindNearestCurvePoint(connectionPointPixel.X, connectionPointPixel.Z);
        int mapChunkBlockDimension = 32;
        // The offset is scaled by 32 and used as a count of curve points back toward the main
        // stream's index 0. For example, an offset of 1.5 gives 48 points.
        int maxStreamWidth = (int)(mapChunkBlockDimension * Watersheds.Config.WatershedsConfigAccess.TRIBUTARY_MERGE_DOWNSTREAM_OFFSET); // ResampledCurvePoints Index
        // A connection near the main stream's end clamps to point 0 instead of indexing below the
        // array.
        int controlPointIndex = Math.Max(0, curvePointIndex - maxStreamWidth);
        Vector2 controlPointWorld = mainStreamMap.CurvePoints[controlPointIndex];
        PixelMapCoordinate downstreamControlPointPixel = new PixelMapCoordinate((int)controlPointWorld.X, (int)controlPointWorld.Y);
        return downstreamControlPointPixel;
    }

    protected override StreamChunkSection<TCoordinate>[] GenerateChunkPoints(TCoordinate startCoordinate, WorldMapCoordinate? lowestPointWorldCoordinate = null)
    {
        // The ordered path starts at the connection chunk. Without that chunk, the anchor section
        // below could not be built.
        var orderedStreamPath = StreamPathUtility.OrderChunkSections(startCoordinateChunk, streamMapChunkSections);

        if (orderedStreamPath.Length == 0)
        {
            // Safety check: the ordered path must contain at least the connection chunk.
            throw new InvalidOperationException(
                $"Tributary path Connection chunk and StreamPath[0] are out of sync at: " +
                $"({startCoordinateChunk.X}, {startCoordinateChunk.Z}). " +
                $"streamMapChunkSections.Count: {streamMapChunkSections?.Count ?? 0}.");
        }

        List<StreamChunkSection<TCoordinate>> chunkSections = [];

        // Pass pixel-space downstream control point. Geometry lives in pixel space.
        var worldDownstreamControlPoint = coordinateTransformer.PixelToWorldCoordinate(downstreamControlPointPixel);
        if (worldDownstreamControlPoint != null)
        {
            TCoordinate downstreamControlChunkCoordinate = coordinateTransformer.WorldToMapChunkCoordinate(worldDownstreamControlPoint.Value);
            // The downstream control point on the main stream is placed first, with zero height
            // and flow. This lets the route curve into the main stream before reaching the
            // tributary's own start.
            chunkSections.Add(new StreamChunkSection<TCoordinate>(downstreamControlChunkCoordinate, 0, 0, downstreamControlPointPixel));
        }

        // Explicitly add the cached raw pixel as the exact start point of the tributary.
        PixelMapCoordinate? exactConnectionPointForRoute = adjustedConnectionPointPixel;
        if (exactConnectionPointForRoute != null)
        {
            // The anchor reuses the height and flow of the first chunk, but replaces the chunk
            // centre with the exact connection pixel.
            var anchorSection = new StreamChunkSection<TCoordinate>(
                orderedStreamPath[0].worldChunkCoordinate,
                orderedStreamPath[0].heightRange,
                orderedStreamPath[0].flow,
                exactConnectionPointForRoute
            );
            chunkSections.Add(anchorSection);
        }

        TCoordinate temporary = orderedStreamPath[0].worldChunkCoordinate;
        // Chunk size in blocks depends on the scale: 32 for small and 64 otherwise.
        int chunkSpan = (temporary.Scale == ChunkScale.Small ? 32 : 64);
        // Half a chunk, in pixels, is the maximum wobble from the centre of the chunk.
        int maxInteriorChunkWobble = (chunkSpan / 2) / coordinateTransformer.BlockColumnsPerPixel;

        // The first chunk is skipped because the anchor above already represents it.
        foreach (var streamMapChunkSection in orderedStreamPath.Skip(1))
        {
            PixelMapCoordinate? streamMapPixel = coordinateTransformer.WorldChunkToStreamMapCoordinate(streamMapChunkSection.worldChunkCoordinate);

            if (streamMapPixel != null)
            {
                // Wobble is applied to interior chunks only. Both the anchor point and the control
                // point stay exact.
                var adjustedStreamMapPixel = StreamPathUtility.ApplyChunkPointWobble(streamMapPixel.Value, streamMapChunkSection.worldChunkCoordinate, maxInteriorChunkWobble);
                var chunkSection = new StreamChunkSection<TCoordinate>(
                    streamMapChunkSection.worldChunkCoordinate,
                    streamMapChunkSection.heightRange,
                    streamMapChunkSection.flow,
                    adjustedStreamMapPixel
                );
                chunkSections.Add(chunkSection);
            }
        }
        return [.. chunkSections];
    }

    /// <summary>
    /// Detects if the tributary intersects or runs too close to the main stream.
    /// 
    /// This function detects overlap when:
    /// - Segment-to-segment intersections occur anywhere (both mouth and tip)
    /// - Proximity between segments is within the scaled proximity threshold
    /// 
    /// When overlap is detected, the tributary is truncated at that point, then a smoothed bridge
    /// is generated from there to a point downstream on the main stream.
    /// </summary>
    private PixelMapCoordinate? DetectAndTruncateTributaryMainStreamOverlap(MainStreamMap<TCoordinate> mainStreamMap)
    {
        if (CurvePoints == null || CurvePoints.Length < 2)
            return null;

        if (mainStreamMap.CurvePoints == null || mainStreamMap.CurvePoints.Length < 2)
            return null;

        // Overlap detection: scan from the last curve point down, skipping the first 32 points.
        int searchStartIndex = CurvePoints.Length - 1;
        // The 32 points nearest the source are never examined, so overlaps there are left in
        // place.
        int searchEndIndex = 32;
        float proximityThreshold = WatershedsConfigAccess.TRIBUTARY_MAINSTREAM_PROXIMITY_THRESHOLD;

        var (earliestCutoffPoint, earliestCutoffTributaryIndex) = FindEarlyTributaryMainStreamOverlap(mainStreamMap, searchStartIndex, searchEndIndex, proximityThreshold);

        // An index of 0 would leave nothing upstream to keep, so that result is treated as no
        // overlap.
        if (earliestCutoffPoint.HasValue && earliestCutoffTributaryIndex > 0)
        {
            var (truncatedTipOverlapWorldPoint, newCurvePoints) = TruncateAndBridgeOverlappedTributaryMouth(mainStreamMap, earliestCutoffPoint, earliestCutoffTributaryIndex);
            
            // Update the truncated tip curve point with synthesized curve
            CurvePoints = newCurvePoints;

            // Return the new adjusted connection point
            PixelMapCoordinate truncatedTipOverlapPixel = new((int)truncatedTipOverlapWorldPoint.X, (int)truncatedTipOverlapWorldPoint.Y);
            return truncatedTipOverlapPixel;
        }

        return null;
    }

    /// <summary>
    /// Truncates the tributary at an early overlap point and synthesizes a forward connection
    /// from a point downstream on the main stream to that overlap point, smoothing for natural flow.
    /// 
    /// The approach:
    /// 1. Start at the overlap-detected truncation point
    /// 2. Ignore any tributary points before it
    /// 3. Pick a main stream point a configured number of curve points downstream of the overlap
    /// 4. Synthesize a straight bridge from that point to the truncation point
    /// 5. Smooth and resample the combined path
    ///
    /// Parameters:
    /// - earliestCutoffPoint: the overlap point where truncation should occur (must have value)
    /// - earliestCutoffTributaryIndex: the index in the tributary where truncation should occur
    ///
    /// Returns: Tuple of (adjusted connection point on the main stream, new smoothed curve with truncated points)
    /// </summary>
    private (Vector2 newConnectionPoint, Vector2[] newCurvePoints) TruncateAndBridgeOverlappedTributaryMouth(
        MainStreamMap<TCoordinate> mainStreamMap,
        Vector2? earliestCutoffPoint,
        int earliestCutoffTributaryIndex)
    {
        return TruncateAndBridgeOverlappedTributaryMouth(CurvePoints, mainStreamMap, earliestCutoffPoint, earliestCutoffTributaryIndex);
    }

    private (Vector2 newConnectionPoint, Vector2[] newCurvePoints) TruncateAndBridgeOverlappedTributaryMouth(
        Vector2[] curvePoints,
        MainStreamMap<TCoordinate> mainStreamMap,
        Vector2? earliestCutoffPoint,
        int earliestCutoffTributaryIndex)
    {
        // 1. Find the point downstream of the overlap along the main stream
        var (nearestIndex, _) = mainStreamMap.FindNearestCurvePoint(earliestCutoffPoint!.Value.X, earliestCutoffPoint.Value.Y);
        // Here the offset is used directly as a curve-point count. CalculateDownstreamControlPoint
        // multiplies it by 32 instead. Index 0 is the downstream end of the main stream, so the
        // result is clamped there.
        int downstreamIndex = Math.Max(0, nearestIndex - (int)WatershedsConfigAccess.TRIBUTARY_MERGE_DOWNSTREAM_OFFSET);
        Vector2 adjustedConnectionPoint = mainStreamMap.CurvePoints[downstreamIndex];
        
        // 2. Calculate truncation offset
        int newTipIndex = curvePoints.Length - earliestCutoffTributaryIndex;

        Vector2 overlapPoint = curvePoints[earliestCutoffTributaryIndex];
        float distanceToDownstreamPoint = Vector2.Distance(overlapPoint, adjustedConnectionPoint);
        // The bridge gets one point per CURVE_POINT_SPACING of straight-line distance, and never
        // fewer than one. For example, a gap of 25 with a spacing of 4 gives 6 bridge points.
        int chunksToGenerate = Math.Max(1, (int)(distanceToDownstreamPoint / WatershedsConfigAccess.CURVE_POINT_SPACING));
        int totalCount = chunksToGenerate + newTipIndex;

        // 3. Pre-allocate buffers from ArrayPool
        int totalBufferSize = totalCount * 3;
        // Both buffers are rented at three times the spliced length because
        // ResamplePointsIntoBuffer can return more points than it was given. A Rent call may also
        // hand back a larger array, so only the first totalCount or finalCount slots are
        // meaningful.
        Vector2[] bufferA = System.Buffers.ArrayPool<Vector2>.Shared.Rent(totalBufferSize);
        Vector2[] bufferB = System.Buffers.ArrayPool<Vector2>.Shared.Rent(totalBufferSize);
        try
        {
            // 4. Build the Bridge (Directly into ArrayPool buffer)
            for (int i = 0; i < chunksToGenerate; i++)
            {
                // t runs from 0 up to just below 1, so the bridge starts on the main stream and
                // stops short of the overlap point. The copied tributary segment then supplies the
                // overlap point itself without a duplicate.
                float t = (float)i / chunksToGenerate;
                bufferA[i] = Vector2.Lerp(adjustedConnectionPoint, overlapPoint, t);
            }
            // 5. Copy truncated tributary points
            Array.Copy(curvePoints, earliestCutoffTributaryIndex, bufferA, chunksToGenerate, newTipIndex);

            // 6. Smooth and Resample
            int window = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_SMOOTHING_WINDOW_RADIUS
                : WatershedsConfigAccess.MEANDERING_SMOOTHING_WINDOW_RADIUS;

            float damping = braidedStreamEnabled
                ? WatershedsConfigAccess.BRAIDED_SMOOTHING_STRENGTH
                : WatershedsConfigAccess.MEANDERING_SMOOTHING_STRENGTH;
                
            // Smoothing reads from bufferA and writes to bufferB, and resampling then writes back
            // into bufferA. The final copy must therefore read from bufferA.
            MeanderingAlgorithm.SmoothPathInto(bufferA, totalCount, bufferB, window, damping);
            int finalCount = MeanderingMath.ResamplePointsIntoBuffer(bufferB, totalCount, bufferA, WatershedsConfigAccess.CURVE_POINT_SPACING);

            // 7. Allocate only the final exact-sized array for the permanent result
            Vector2[] newCurvePoints = new Vector2[finalCount];
            Array.Copy(bufferA, newCurvePoints, finalCount);

            return (adjustedConnectionPoint, newCurvePoints);
        }
        finally
        {
            // Always return pooled buffers
            System.Buffers.ArrayPool<Vector2>.Shared.Return(bufferA);
            System.Buffers.ArrayPool<Vector2>.Shared.Return(bufferB);
        }
    }

    /// <summary>
    /// Finds all potential tributary-mainstream intersections and returns the overlap point
    /// with the highest tributary index together with that index.
    /// 
    /// This method detects overlap when:
    /// - Segment-to-segment intersections occur anywhere (both mouth and tip)
    /// - Proximity between segments is within the scaled proximity threshold
    ///
    /// Parameters:
    /// - searchStartIndex: first tributary point index examined (from highest to lowest)
    /// - searchEndIndex: index at which the search stops (exclusive)
    /// - proximityThreshold: base tolerance before scaling to the local streambed width
    /// 
    /// Returns: Tuple of (overlap point location or null, overlap point index in tributary or -1)
    /// </summary>
    private (Vector2? earliestOverlapPoint, int earliestCutoffTributaryIndex) FindEarlyTributaryMainStreamOverlap(
        MainStreamMap<TCoordinate> mainStreamMap,
        int searchStartIndex,
        int searchEndIndex,
        float proximityThreshold)
    {
        return FindEarlyTributaryMainStreamOverlap(CurvePoints, mainStreamMap, searchStartIndex, searchEndIndex, proximityThreshold);
    }

    private (Vector2? earliestOverlapPoint, int earliestCutoffTributaryIndex) FindEarlyTributaryMainStreamOverlap(
        Vector2[] curvePoints,
        MainStreamMap<TCoordinate> mainStreamMap,
        int searchStartIndex,
        int searchEndIndex,
        float proximityThreshold)
    {
        Vector2? earliestOverlapPoint = null;
        int earliestOverlapTributaryIndex = -1;

        // The scan walks from the connection end of the curve back toward the source and stops
        // before searchEndIndex. Each step reads the point at tributaryIndex - 1, so
        // searchEndIndex must be at least 0.
        for (int tributaryIndex = searchStartIndex; tributaryIndex > searchEndIndex; tributaryIndex--)
        {
            // Get current tributary segment
            Vector2 tributarySegmentStart = curvePoints[tributaryIndex];
            Vector2 tributarySegmentEnd = curvePoints[tributaryIndex - 1];

            // Scale proximity threshold based on tributary width at this point
            float normalizedIndex = (float)tributaryIndex / (curvePoints.Length - 1);
            float streamLengthFraction = (1.0f - normalizedIndex) * ChunkPoints.Length;
            float scalingLerpFraction = streamLengthFraction / streamScalingAnchorLength;
            float currentTributaryBedWidth = minimumBedWidth + (streambedWidthAtAnchor - minimumBedWidth) * scalingLerpFraction;
            currentTributaryBedWidth = Math.Max(minimumBedWidth, currentTributaryBedWidth);
            
            // Scale proximity threshold by streambed width
            float adaptiveProximityThreshold = proximityThreshold * currentTributaryBedWidth;

            // Compare against each main stream segment
            for (int mainStreamIndex = 1; mainStreamIndex < mainStreamMap.CurvePoints.Length; mainStreamIndex++)
            {
                Vector2 mainStreamSegmentStart = mainStreamMap.CurvePoints[mainStreamIndex];
                Vector2 mainStreamSegmentEnd = mainStreamMap.CurvePoints[mainStreamIndex - 1];

                // Check for actual segment intersection
                if (MeanderingAlgorithm.LineSegmentsIntersect(
                    tributarySegmentStart, tributarySegmentEnd,
                    mainStreamSegmentStart, mainStreamSegmentEnd,
                    out Vector2 intersectionPoint))
                {
                    // Take the highest tributary index (nearest the true connection point to the main stream).
                    if (!earliestOverlapPoint.HasValue || tributaryIndex > earliestOverlapTributaryIndex)
                    {
                        earliestOverlapPoint = intersectionPoint;
                        earliestOverlapTributaryIndex = tributaryIndex;
                    }
                }

                // Check proximity between line segments with adaptive threshold
                float lineDistance = MeanderingAlgorithm.SegmentToSegmentDistance(
                    tributarySegmentStart, tributarySegmentEnd,
                    mainStreamSegmentStart, mainStreamSegmentEnd);

                // Overlap detected if within threshold
                if (lineDistance > 0 && lineDistance < adaptiveProximityThreshold)
                {
                    // Take the highest tributary index (nearest the true connection point to the main stream).
                    if (!earliestOverlapPoint.HasValue || tributaryIndex > earliestOverlapTributaryIndex)
                    {
                        // A proximity hit records the midpoint of the tributary segment, while an
                        // intersection records the crossing point itself.
                        Vector2 midpoint = (tributarySegmentStart + tributarySegmentEnd) * 0.5f;
                        earliestOverlapPoint = midpoint;
                        earliestOverlapTributaryIndex = tributaryIndex;
                    }
                }
            }
        }

        return (earliestOverlapPoint, earliestOverlapTributaryIndex);
    }

    /// <summary>
    /// Re-checks the tributary against the main stream and, if they overlap,
    /// truncates the mouth and refreshes the distances and connection width factor.
    /// </summary>
    public void FinalizeConnectionToMainStream(MainStreamMap<TCoordinate> mainStreamMap)
    {
        if (CurvePoints == null || CurvePoints.Length < 2) return;
        if (mainStreamMap.CurvePoints == null || mainStreamMap.CurvePoints.Length < 2) return;

        PixelMapCoordinate? truncatedTipOverlapPixel = DetectAndTruncateTributaryMainStreamOverlap(mainStreamMap);
        if (truncatedTipOverlapPixel != null)
        {
            // Refresh distances and width factor for the truncated curve.
            CurvePointDistancesToEnd = CalculateCurvePointDistances();
            // Unlike the constructor, this path does not update the historical curves, the layers,
            // the height cache, the adjusted connection point or the downstream control point.
            CalculateConnectionPointWidthFactor(truncatedTipOverlapPixel.Value, mainStreamMap);
        }
    }

    /// <summary>
    /// Truncates any historical curves that overlap the main stream,
    /// preventing them from poking into the main stream after a forward truncation.
    /// </summary>
    private void TruncateHistoricalCurves(MainStreamMap<TCoordinate> mainStreamMap)
    {
        if (HistoricalCurvePoints == null || HistoricalCurvePoints.Count == 0)
            return;

        if (mainStreamMap.CurvePoints == null || mainStreamMap.CurvePoints.Length < 2)
            return;

        float proximityThreshold = WatershedsConfigAccess.TRIBUTARY_MAINSTREAM_PROXIMITY_THRESHOLD;

        for (int i = 0; i < HistoricalCurvePoints.Count; i++)
        {
            Vector2[] historicalCurve = HistoricalCurvePoints[i];
            if (historicalCurve == null || historicalCurve.Length < 2)
                continue;

            int searchStartIndex = historicalCurve.Length - 1;
            // For short curves this keeps at least one segment in the scan. Otherwise
            // searchEndIndex could reach the start index.
            int searchEndIndex = Math.Min(32, historicalCurve.Length - 2);

            var (earliestCutoffPoint, earliestCutoffTributaryIndex) = FindEarlyTributaryMainStreamOverlap(
                historicalCurve, mainStreamMap, searchStartIndex, searchEndIndex, proximityThreshold);

            if (earliestCutoffPoint.HasValue && earliestCutoffTributaryIndex > 0)
            {
                // Apply the exact same bridging logic to the historical curve
                var (_, newHistoricalCurve) = TruncateAndBridgeOverlappedTributaryMouth(
                    historicalCurve, mainStreamMap, earliestCutoffPoint, earliestCutoffTributaryIndex);
                
                // Each historical curve is replaced in place and keeps its position in the list.
                HistoricalCurvePoints[i] = newHistoricalCurve;
            }
        }
    }

    public void DrawTributaryChunkPointsOnMap(Graphics g)
    {
        DrawChunkPointsOnDebugMap(g, Color.Orange);
    }
}
