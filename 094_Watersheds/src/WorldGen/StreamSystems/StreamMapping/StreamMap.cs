/*
 * Merges one main stream and its tributaries into shared blended bed, bank, valley and
 * stream-mouth-fade layers, then answers per-pixel terrain queries against them. The building
 * constructor makes a map for each tributary and registers its junction on the main stream. It
 * then calls BlendLayers, which keeps, for every pixel and layer, the strongest alpha among all
 * streams together with that stream's drain-to-source position. SampleAtPoint reads the blended
 * alphas and picks the stream with the strongest alpha on the first layer present, in the order
 * bed, bank, valley. From that stream's curve points it derives influence, height displacement,
 * bank points and flow direction. Pixel samples and bank lookups are held in bounded LRU caches,
 * and a debug bitmap can be drawn from the blended layers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Vintagestory.API.MathTools;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Color = System.Drawing.Color;

#nullable enable

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Owns the main stream map, every tributary map and the four blended layers. Dispose releases the
/// caches, the blended layers and all the stream maps.
/// </summary>
public class StreamMap<TCoordinate> : IDisposable where TCoordinate : IChunkCoordinate
{
    /// <summary>
    /// Always present. Its alphas are the starting values in blending, so it wins ties against
    /// tributaries both there and in FindStreamWithStrongestAlpha.
    /// </summary>
    private readonly MainStreamMap<TCoordinate> mainStream;
    /// <summary>
    /// Filled only by AddTributaryStream during construction. The restoring constructor leaves it
    /// empty, so sampling a restored map can only ever attribute a pixel to the main stream.
    /// </summary>
    private readonly List<TributaryStreamMap<TCoordinate>> tributaryStreams;

    /// <summary>
    /// The blended layers are assigned only by BlendLayers or by the restoring constructor. After
    /// construction they are only read.
    /// </summary>
    internal StreamLayer BlendedBed => blendedBed;
    internal StreamLayer BlendedBank => blendedBank;
    internal StreamLayer BlendedValley => blendedValley;
    /// <summary>Stream mouth fade where 1 = stream mouth.</summary>
    internal StreamLayer BlendedStreamMouthFade => blendedStreamMouthFade;
    /// <summary>
    /// Exposed so callers can reach main-stream data, such as pool depth or curve points, that the
    /// blended layers do not carry.
    /// </summary>
    internal MainStreamMap<TCoordinate> MainStream => mainStream;

    private StreamLayer blendedValley;
    private StreamLayer blendedBank;
    private StreamLayer blendedBed;
    private StreamLayer blendedStreamMouthFade;

    public int TributaryStreamCount => tributaryStreams.Count;
    /// <summary>
    /// Map size in pixels, copied from the main stream map. The blend buffers, the bank search
    /// bounds and the debug image all use it.
    /// </summary>
    private readonly int heightPixels;
    private readonly int widthPixels;
    /// <summary>
    /// Product of two config values. It is handed to each TributaryStreamMap as its size limit.
    /// </summary>
    private readonly int maxStreamSizeInChunks;

    /// <summary>
    /// Shared with the main stream map. Every pixel-to-world conversion here goes through it, so
    /// all streams use one coordinate space.
    /// </summary>
    public readonly StreamCoordinateTransformerBase<TCoordinate> coordinateTransformer;

    public const int WINDOW_SIZE = 4;
    public const int KERNEL_SIZE = 30;

    /// <summary>
    /// Holds finished samples keyed by pixel coordinate, with capacity 2^20 entries. A hit returns
    /// the stored object unchanged. This is consistent only because the blended layers never change
    /// once construction has finished.
    /// </summary>
    private readonly BoundedLruDictionary<PixelMapCoordinate, StreamMapSampleWithStream<TCoordinate>> sampleCache = new BoundedLruDictionary<PixelMapCoordinate, StreamMapSampleWithStream<TCoordinate>>(1048576); // 2^20
    /// <summary>
    /// Keyed only by the world coordinate of the curve point, not by stream, so two streams that
    /// meet at one point share a cached result.
    /// </summary>
    private readonly BoundedLruDictionary<WorldMapCoordinate, (WorldMapCoordinate? leftBank, WorldMapCoordinate? rightBank)> bankPointsCache = new BoundedLruDictionary<WorldMapCoordinate, (WorldMapCoordinate? leftBank, WorldMapCoordinate? rightBank)>(131072); // 2^17

    /// <summary>
    /// Set only by the building constructor. The restoring constructor leaves it null, and
    /// BlendLayers collects detailed timings only while it is non-null.
    /// </summary>
    public ProfilingData? Profiling { get; private set; }

    /// <summary>
    /// Builds the map of a stream system: the main stream, then each tributary (registering its
    /// connection on the main stream), then the blended layers that sampling reads.
    /// </summary>
    protected StreamMap(TCoordinate drainCoordinate, MainStreamMap<TCoordinate> mainStreamMap, List<TributaryStream<TCoordinate>>? tributaryStreams = null, int? mainStreamChunkCount = null, int? tributaryCount = null)
    {
        // All timings use DateTime.Now, a wall-clock reading, so the figures include thread
        // scheduling and any clock adjustment.
        var startTime = DateTime.Now;
        mainStream = mainStreamMap;
        coordinateTransformer = mainStreamMap.CoordinateTransformer;
        widthPixels = mainStreamMap.WidthPixels;
        heightPixels = mainStreamMap.HeightPixels;
        // Computed the same way in both constructors so both behave alike.
        maxStreamSizeInChunks = WatershedsConfigAccess.MAX_STREAM_LENGTH * WatershedsConfigAccess.STREAM_MAP_SIZE_MULTIPLIER;
        this.tributaryStreams = new List<TributaryStreamMap<TCoordinate>>();
        // Profiling must be set before the tributary loop, because AddTributaryStream dereferences
        // it. The tributary count falls back in order: an explicit count, then the list length,
        // then 0. For example, passing null for the count with a list of 3 records 3.
        Profiling = new ProfilingData { TributaryCount = tributaryCount ?? tributaryStreams?.Count ?? 0, MainStreamChunksCount = mainStreamChunkCount ?? 0 };

        var tributaryStart = DateTime.Now;
        if (tributaryStreams != null)
        {
            // The loop index becomes the tributary's profiling index. Each tributary's junction is
            // registered on the main stream as soon as its map exists.
            for (int i = 0; i < tributaryStreams.Count; i++) AddTributaryStream(tributaryStreams[i], mainStreamMap, i);
        }
        Profiling.TributaryProcessingTimeMs = (DateTime.Now - tributaryStart).TotalMilliseconds;

        var blendStart = DateTime.Now;
        // BlendLayers reads the finished layers of the main stream and every tributary, so it must
        // run only after all tributaries are added.
        BlendLayers();
        Profiling.BlendLayersTimeMs = (DateTime.Now - blendStart).TotalMilliseconds;
        Profiling.TotalGenerationTimeMs = (DateTime.Now - startTime).TotalMilliseconds;
    }

    /// <summary>Restores a map from its stored main stream and blended layers (no tributaries are rebuilt).</summary>
    protected StreamMap(MainStreamMap<TCoordinate> mainStreamMap, StreamLayer blendedBed, StreamLayer blendedBank, StreamLayer blendedValley)
    {
        // Rebuilds only what sampling needs. The blended layers are supplied directly, so no
        // blending or tributary work runs.
        mainStream = mainStreamMap;
        coordinateTransformer = mainStreamMap.CoordinateTransformer;
        widthPixels = mainStreamMap.WidthPixels;
        heightPixels = mainStreamMap.HeightPixels;
        maxStreamSizeInChunks = WatershedsConfigAccess.MAX_STREAM_LENGTH * WatershedsConfigAccess.STREAM_MAP_SIZE_MULTIPLIER;
        tributaryStreams = new List<TributaryStreamMap<TCoordinate>>();
        this.blendedBed = blendedBed;
        this.blendedBank = blendedBank;
        this.blendedValley = blendedValley;
        // The mouth fade is the main stream's own layer, the same object BlendLayers would assign.
        blendedStreamMouthFade = mainStreamMap.StreamMouthFade;
    }

    /// <summary>
    /// Finalizes the main stream first, then each tributary in list order. After each tributary it
    /// registers a junction on the main stream, found from the tributary's second chunk point
    /// (index 1). AddTributaryStream uses ConnectionPointChunk for the same step instead.
    /// </summary>
    private void FinalizeStreamLayers()
    {
        FinalizeStreamMap(mainStream);
        foreach (var tributaryStream in tributaryStreams)
        {
            FinalizeStreamMap(tributaryStream);
            mainStream.RegisterTributaryConnection(
                tributaryStream.FindNearestMainStreamCenterPointPixel(tributaryStream.ChunkPoints[1].worldChunkCoordinate, mainStream),
                tributaryStream.ConnectionPointWidthFactor
            );
        }
    }

    /// <summary>
    /// Order matters within this method. Curve point distances to the end are stored before the
    /// layers are computed with a null argument. The terrain heights sampled at curve points come
    /// last. These arrays are later read by GetStreamWidthFactor and CalculateSmoothedSeaLevelFade.
    /// </summary>
    private static void FinalizeStreamMap(StreamMapBase<TCoordinate> stream)
    {
        {
            stream.CurvePointDistancesToEnd = stream.CalculateCurvePointDistancesPublic();
            (stream.Bed, stream.Bank, stream.Valley) = stream.ComputeLayersPublic(null);
        }
        stream.CurvePointRawTerrainHeights = stream.GetSampledCurvePointTerrainHeightsPublic();
    }


    /// <summary>
    /// Wraps one tributary in a TributaryStreamMap, adds it to the list, and records its build time
    /// under the given index. When deferMeandering is true, the junction is not registered here;
    /// the constructor always uses the default of false.
    /// </summary>
    private void AddTributaryStream(TributaryStream<TCoordinate> tributaryStream, MainStreamMap<TCoordinate> mainStreamMap, int tributaryIndex, bool deferMeandering = false)
    {
        var tributaryStartTime = DateTime.Now;
        var streamProfilingData = new StreamProfilingData();

        // The TributaryStreamMap constructor does the tributary's own work against the main
        // stream. It writes its timings into streamProfilingData, which ends up in the
        // per-tributary profiling entry.
        TributaryStreamMap<TCoordinate> tributaryStreamMap = new TributaryStreamMap<TCoordinate>(tributaryStream, mainStreamMap, maxStreamSizeInChunks, streamProfilingData, deferMeandering);
        tributaryStreams.Add(tributaryStreamMap);

        if (!deferMeandering)
        {
            // Registers the junction on the main stream at the nearest main curve pixel to the
            // connection chunk, weighted by the tributary's width factor at that point.
            mainStreamMap.RegisterTributaryConnection(
                tributaryStreamMap.FindNearestMainStreamCenterPointPixel(tributaryStream.ConnectionPointChunk, mainStreamMap),
                tributaryStreamMap.ConnectionPointWidthFactor
            );
        }

        var tributaryElapsedMs = (DateTime.Now - tributaryStartTime).TotalMilliseconds;
        // The null-forgiving operator holds here because the building constructor sets Profiling
        // before calling this method.
        this.Profiling!.TributaryDetails.Add(new TributaryProfilingData
        {
            TributaryIndex = tributaryIndex,
            StreamProfiling = streamProfilingData,
            TotalTimeMs = tributaryElapsedMs
        });
    }

    /// <summary>
    /// Builds the blended layers pixel by pixel. Each layer gets an alpha channel and a position
    /// channel. For every layer, the stream with the highest alpha wins and that same stream's
    /// position is kept. Values are stored as ushort, scaled by 65535.
    /// </summary>
    private void BlendLayers()
    {
        // Detailed timings are collected only when Profiling exists. Without it, the per-pixel
        // timing locks are never taken.
        var blendDetail = Profiling != null ? new BlendLayersProfilingData() : null;

        var totalPixels = widthPixels * heightPixels;

        // ArrayPool may hand back arrays longer than requested and holding earlier contents. Hence
        // the explicit clears below, and all indexing stays below totalPixels.
        ushort[] blendedBedAlpha = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
        ushort[] blendedBedPosition = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
        ushort[] blendedBankAlpha = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
        ushort[] blendedBankPosition = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
        ushort[] blendedValleyAlpha = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);
        ushort[] blendedValleyPosition = System.Buffers.ArrayPool<ushort>.Shared.Rent(totalPixels);

        // Pixels in chunks that are skipped later are never written, so they must start at zero,
        // which reads as "no stream".
        Array.Clear(blendedBedAlpha, 0, totalPixels);
        Array.Clear(blendedBedPosition, 0, totalPixels);
        Array.Clear(blendedBankAlpha, 0, totalPixels);
        Array.Clear(blendedBankPosition, 0, totalPixels);
        Array.Clear(blendedValleyAlpha, 0, totalPixels);
        Array.Clear(blendedValleyPosition, 0, totalPixels);

        try
        {
            // Thread-safe timing accumulation
            object mainStreamLock = new object();
            object tributaryLock = new object();
            object maxSelectionLock = new object();

            double mainStreamSamplingTimeMs = 0;
            double tributarySamplingTimeMs = 0;
            double maxSelectionTimeMs = 0;

            int chunkSize = StreamMapLayerCompressed.ChunkSizePixels;
            // Ceiling division, so a partial chunk at the edge still counts. For example, a width
            // of 100 with a chunk size of 32 gives (100 + 31) / 32 = 4 chunks.
            int numChunksX = (widthPixels + chunkSize - 1) / chunkSize;
            int numChunksY = (heightPixels + chunkSize - 1) / chunkSize;

            // Marks chunks where any stream has a non-empty bed, bank or valley alpha chunk. The
            // main stream is checked first; tributaries are checked only when it is empty,
            // stopping at the first one with data.
            bool[] chunkHasData = new bool[numChunksY * numChunksX];
            for (int cy = 0; cy < numChunksY; cy++)
            {
                for (int cx = 0; cx < numChunksX; cx++)
                {
                    bool hasMainData = !mainStream.Bed.Alpha.IsChunkEmptyAt(cx, cy) ||
                                       !mainStream.Bank.Alpha.IsChunkEmptyAt(cx, cy) ||
                                       !mainStream.Valley.Alpha.IsChunkEmptyAt(cx, cy);

                    if (!hasMainData)
                    {
                        foreach (var tribStream in tributaryStreams)
                        {
                            bool hasTribData = !tribStream.Bed.Alpha.IsChunkEmptyAt(cx, cy) ||
                                               !tribStream.Bank.Alpha.IsChunkEmptyAt(cx, cy) ||
                                               !tribStream.Valley.Alpha.IsChunkEmptyAt(cx, cy);
                            if (hasTribData)
                            {
                                chunkHasData[cy * numChunksX + cx] = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        chunkHasData[cy * numChunksX + cx] = true;
                    }
                }
            }

            // Rows are spread over at most WatershedsMod.MaxThreads workers. The bool table is
            // only read inside the loop.
            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = WatershedsMod.MaxThreads };
            var parallelStart = DateTime.Now;

            System.Threading.Tasks.Parallel.For(0, heightPixels, parallelOptions, y =>
            {
                // Each row belongs to one chunk row, so the chunk index is found from y without a
                // per-pixel lookup.
                int cy = y / chunkSize;
                for (int cx = 0; cx < numChunksX; cx++)
                {
                    // Skipping keeps the zeros from Array.Clear, so empty regions cost one flag
                    // check per chunk.
                    if (!chunkHasData[cy * numChunksX + cx]) continue;

                    int startX = cx * chunkSize;
                    int endX = Math.Min(startX + chunkSize, widthPixels);

                    for (int x = startX; x < endX; x++)
                    {
                        int index = y * widthPixels + x;

                        var mainSamplingStart = DateTime.Now;
                        // The main stream's samples are the initial maxima. A missing position
                        // layer counts as 0.
                        float maxBedAlpha = mainStream.Bed.Alpha.SamplePointBilinear(x, y);
                        float maxBankAlpha = mainStream.Bank.Alpha.SamplePointBilinear(x, y);
                        float maxValleyAlpha = mainStream.Valley.Alpha.SamplePointBilinear(x, y);
                        float maxBedPosition = mainStream.Bed.PositionBetweenDrainAndSourceRatio?.SamplePointBilinear(x, y) ?? 0.0f;
                        float maxBankPosition = mainStream.Bank.PositionBetweenDrainAndSourceRatio?.SamplePointBilinear(x, y) ?? 0.0f;
                        float maxValleyPosition = mainStream.Valley.PositionBetweenDrainAndSourceRatio?.SamplePointBilinear(x, y) ?? 0.0f;
                        if (blendDetail != null)
                        {
                            var mainSamplingElapsed = (DateTime.Now - mainSamplingStart).TotalMilliseconds;
                            lock (mainStreamLock) { mainStreamSamplingTimeMs += mainSamplingElapsed; }
                        }

                        var maxSelectionStart = DateTime.Now;
                        var tributarySamplingStart = DateTime.Now;
                        // A tributary replaces a value only when its alpha is strictly greater.
                        // Each layer is decided on its own, so a pixel's bed may come from one
                        // stream while its bank comes from another.
                        foreach (var tributaryStream in tributaryStreams)
                        {
                            float bedAlpha = tributaryStream.Bed.Alpha.SamplePointBilinear(x, y);
                            float bankAlpha = tributaryStream.Bank.Alpha.SamplePointBilinear(x, y);
                            float valleyAlpha = tributaryStream.Valley.Alpha.SamplePointBilinear(x, y);
                            // Only bed alpha is scaled before the comparison, which lets a
                            // tributary bed outrank the main stream's bed. Bank and valley alphas
                            // are compared unscaled.
                            bedAlpha *= WatershedsConfigAccess.TRIBUTARY_BED_ALPHA_MULTIPLIER;

                            if (bedAlpha > maxBedAlpha)
                            {
                                maxBedAlpha = bedAlpha;
                                // The winning stream's position is sampled only when it wins,
                                // which saves a bilinear sample per layer on most pixels.
                                maxBedPosition = tributaryStream.Bed.PositionBetweenDrainAndSourceRatio?.SamplePointBilinear(x, y) ?? 0.0f;
                            }

                            if (bankAlpha > maxBankAlpha)
                            {
                                maxBankAlpha = bankAlpha;
                                maxBankPosition = tributaryStream.Bank.PositionBetweenDrainAndSourceRatio?.SamplePointBilinear(x, y) ?? 0.0f;
                            }

                            if (valleyAlpha > maxValleyAlpha)
                            {
                                maxValleyAlpha = valleyAlpha;
                                maxValleyPosition = tributaryStream.Valley.PositionBetweenDrainAndSourceRatio?.SamplePointBilinear(x, y) ?? 0.0f;
                            }
                        }
                        if (blendDetail != null)
                        {
                            var tributarySamplingElapsed = (DateTime.Now - tributarySamplingStart).TotalMilliseconds;
                            lock (tributaryLock) { tributarySamplingTimeMs += tributarySamplingElapsed; }
                            var maxSelectionElapsed = (DateTime.Now - maxSelectionStart).TotalMilliseconds;
                            lock (maxSelectionLock) { maxSelectionTimeMs += maxSelectionElapsed; }
                        }

                        // Each blended channel stores a 0..1 float scaled into the full ushort
                        // range, so 1.0 becomes 65535 and 0.5 becomes 32767. Bed alpha above 1,
                        // such as a tributary bed alpha boosted by the multiplier, is clamped to 1
                        // before the cast.
                        blendedBedAlpha[index] = (ushort)(Math.Min(maxBedAlpha, 1f) * 65535);
                        // Positions are written without the clamp applied to bed alpha. For
                        // example, a position of 0.25 is stored as 16383.
                        blendedBedPosition[index] = (ushort)(maxBedPosition * 65535);
                        blendedBankAlpha[index] = (ushort)(maxBankAlpha * 65535);
                        blendedBankPosition[index] = (ushort)(maxBankPosition * 65535);
                        blendedValleyAlpha[index] = (ushort)(maxValleyAlpha * 65535);
                        blendedValleyPosition[index] = (ushort)(maxValleyPosition * 65535);
                    }
                }
            });

            if (blendDetail != null)
            {
                blendDetail.ParallelBlendingLoopTimeMs = (DateTime.Now - parallelStart).TotalMilliseconds;
                blendDetail.MainStreamSamplingTimeMs = mainStreamSamplingTimeMs;
                blendDetail.TributarySamplingTimeMs = tributarySamplingTimeMs;
                blendDetail.MaxSelectionTimeMs = maxSelectionTimeMs;
            }

            var layerCreationStart = DateTime.Now;
            // Each blended layer pairs an alpha grid with a position grid, both sized widthPixels
            // by heightPixels.
            blendedBed = new StreamLayer(new StreamMapLayerCompressed(blendedBedAlpha, widthPixels, heightPixels), new StreamMapLayerCompressed(blendedBedPosition, widthPixels, heightPixels));
            blendedBank = new StreamLayer(new StreamMapLayerCompressed(blendedBankAlpha, widthPixels, heightPixels), new StreamMapLayerCompressed(blendedBankPosition, widthPixels, heightPixels));
            blendedValley = new StreamLayer(new StreamMapLayerCompressed(blendedValleyAlpha, widthPixels, heightPixels), new StreamMapLayerCompressed(blendedValleyPosition, widthPixels, heightPixels));
            blendedStreamMouthFade = mainStream.StreamMouthFade; // Reuse existing compressed grid from main stream and ignore any tributaries

            if (blendDetail != null)
            {
                blendDetail.LayerCreationTimeMs = (DateTime.Now - layerCreationStart).TotalMilliseconds;
                Profiling!.BlendLayersDetail = blendDetail;
            }
        }
        finally
        {
            // The finally block returns all six rented buffers even if layer creation throws.
            System.Buffers.ArrayPool<ushort>.Shared.Return(blendedBedAlpha);
            System.Buffers.ArrayPool<ushort>.Shared.Return(blendedBedPosition);
            System.Buffers.ArrayPool<ushort>.Shared.Return(blendedBankAlpha);
            System.Buffers.ArrayPool<ushort>.Shared.Return(blendedBankPosition);
            System.Buffers.ArrayPool<ushort>.Shared.Return(blendedValleyAlpha);
            System.Buffers.ArrayPool<ushort>.Shared.Return(blendedValleyPosition);
        }
    }

    /// <summary>
    /// Returns the stream whose raw alpha on the given layer is highest at the pixel, or null when
    /// none is above 0. Ties go to the main stream, then to the earliest tributary. Tributary bed
    /// alpha is compared here without the multiplier used in blending.
    /// </summary>
    private StreamMapBase<TCoordinate>? FindStreamWithStrongestAlpha(PixelMapCoordinate pixelCoord, StreamLayerType layerType)
    {
        float maxAlpha = 0f;
        StreamMapBase<TCoordinate>? strongestStream = null;

        // Check main stream
        {
            // Any layer type other than bed, bank or valley yields 0, so it can never select a
            // stream.
            float alpha = layerType switch
            {
                StreamLayerType.bed => mainStream.Bed.Alpha.SamplePointBilinear(pixelCoord.X, pixelCoord.Z),
                StreamLayerType.bank => mainStream.Bank.Alpha.SamplePointBilinear(pixelCoord.X, pixelCoord.Z),
                StreamLayerType.valley => mainStream.Valley.Alpha.SamplePointBilinear(pixelCoord.X, pixelCoord.Z),
                _ => 0f
            };
            if (alpha > maxAlpha)
            {
                maxAlpha = alpha;
                strongestStream = mainStream;
            }
        }

        // Check tributary streams
        foreach (var tributaryStream in tributaryStreams)
        {
            float alpha = layerType switch
            {
                StreamLayerType.bed => tributaryStream.Bed.Alpha.SamplePointBilinear(pixelCoord.X, pixelCoord.Z),
                StreamLayerType.bank => tributaryStream.Bank.Alpha.SamplePointBilinear(pixelCoord.X, pixelCoord.Z),
                StreamLayerType.valley => tributaryStream.Valley.Alpha.SamplePointBilinear(pixelCoord.X, pixelCoord.Z),
                _ => 0f
            };
            if (alpha > maxAlpha)
            {
                maxAlpha = alpha;
                strongestStream = tributaryStream;
            }
        }

        return strongestStream;
    }

    /// <summary>
    /// Builds the result for a pixel no stream touches. The world coordinate is the pixel's X and Z
    /// truncated to int, without the coordinate transformer. A distance of float.MaxValue and a
    /// curve index of -1 mark that there is no stream.
    /// </summary>
    private static StreamMapSample GetUnaffectedSample(PixelMapCoordinate streamMapPixelCoordinate)
    {
        return new StreamMapSample
        {
            worldCoordinate = new WorldMapCoordinate((int)streamMapPixelCoordinate.X, (int)streamMapPixelCoordinate.Z),
            streamLayer = StreamLayerType.unaffected,
            nearestPointOnCurveLine = null,
            nearestLeftBankPoint = null,
            nearestRightBankPoint = null,
            blockDistanceFromCentreStreamLine = float.MaxValue,
            regionBasedDisplacement = 0f,
            slopeBasedDisplacement = 0f,
            totalHeightDisplacement = 0f,
            streamInfluenceOnTerrain = 0f,
            bedAlpha = 0f,
            bankAlpha = 0f,
            valleyAlpha = 0f,
            WidthFactor = 0f,
            streamMouthFade = 0f,
            bankInfluenceModifier = 0f,
            bedInfluenceModifier = 0f,
            nearestCurvePointIndex = -1,
            flowDirection = null,
            isFromTributary = false
        };
    }

    /// <summary>
    /// Copies every field of the base sample into the subclass and attaches the stream it came
    /// from. The stream is null for unaffected pixels.
    /// </summary>
    private static StreamMapSampleWithStream<TCoordinate> WrapSampleWithStream(StreamMapSample baseSample, StreamMapBase<TCoordinate>? stream)
    {
        return new StreamMapSampleWithStream<TCoordinate>
        {
            worldCoordinate = baseSample.worldCoordinate,
            streamLayer = baseSample.streamLayer,
            nearestPointOnCurveLine = baseSample.nearestPointOnCurveLine,
            nearestLeftBankPoint = baseSample.nearestLeftBankPoint,
            nearestRightBankPoint = baseSample.nearestRightBankPoint,
            blockDistanceFromCentreStreamLine = baseSample.blockDistanceFromCentreStreamLine,
            regionBasedDisplacement = baseSample.regionBasedDisplacement,
            slopeBasedDisplacement = baseSample.slopeBasedDisplacement,
            totalHeightDisplacement = baseSample.totalHeightDisplacement,
            streamInfluenceOnTerrain = baseSample.streamInfluenceOnTerrain,
            bedAlpha = baseSample.bedAlpha,
            bankAlpha = baseSample.bankAlpha,
            valleyAlpha = baseSample.valleyAlpha,
            WidthFactor = baseSample.WidthFactor,
            streamMouthFade = baseSample.streamMouthFade,
            bedInfluenceModifier = baseSample.bedInfluenceModifier,
            bankInfluenceModifier = baseSample.bankInfluenceModifier,
            nearestCurvePointIndex = baseSample.nearestCurvePointIndex,
            maxSteepnessNearby = baseSample.maxSteepnessNearby,
            flowDirection = baseSample.flowDirection,
            isFromTributary = baseSample.isFromTributary,
            SampledStream = stream
        };
    }

    /// <summary>
    /// Uses Pascal's rule recursively and expects 0 &lt;= k &lt;= n. For example, C(4,2) = C(3,1) +
    /// C(3,2) = 3 + 3 = 6. The number of calls grows quickly with n.
    /// </summary>
    private static int BinomialCoefficient(int n, int k)
    {
        if (k == 0 || k == n)
        {
            return 1;
        }
        if (k == 1)
        {
            return n;
        }
        return BinomialCoefficient(n - 1, k - 1) + BinomialCoefficient(n - 1, k);
    }

    /// <summary>
    /// Returns the stream description at one pixel, serving repeat calls from the cache. Unaffected
    /// pixels are cached too, so a miss costs the full computation only once per pixel until the
    /// entry is evicted.
    /// </summary>
    public StreamMapSampleWithStream<TCoordinate> SampleAtPoint(PixelMapCoordinate streamMapPixelCoordinate)
    {
        if (sampleCache.TryGetValue(streamMapPixelCoordinate, out var cachedSample))
        {
            return cachedSample;
        }

        StreamMapBase<TCoordinate>? sampledStream = null;

        // The blended alphas decide which layer the pixel belongs to. The per-stream layers are
        // consulted afterwards only to find the owning stream.
        float bedAlpha = blendedBed.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        float bankAlpha = blendedBank.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        float valleyAlpha = blendedValley.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);

        // Try to find the stream with the highest layer alpha, in order of priority
        if (bedAlpha > 0)
        {
            // Layer priority is bed, then bank, then valley. Only the highest layer present is
            // used to choose the stream.
            sampledStream = FindStreamWithStrongestAlpha(streamMapPixelCoordinate, StreamLayerType.bed);
        }
        else if (bankAlpha > 0)
        {
            sampledStream = FindStreamWithStrongestAlpha(streamMapPixelCoordinate, StreamLayerType.bank);
        }
        else if (valleyAlpha > 0)
        {
            sampledStream = FindStreamWithStrongestAlpha(streamMapPixelCoordinate, StreamLayerType.valley);
        }

        // Null also results when the blended alpha is positive but no single stream's raw alpha
        // is. This treats the pixel as unaffected.
        if (sampledStream == null)
        {
            // No stream found - return default/empty values
            var unaffectedSample = GetUnaffectedSample(streamMapPixelCoordinate);
            var wrappedSample = WrapSampleWithStream(unaffectedSample, null);
            sampleCache.Set(streamMapPixelCoordinate, wrappedSample);
            return wrappedSample;
        }

        // This distance is passed as the minimum distance to the curve point search, and later
        // added to distance-to-end in the width factor.
        float minDistanceFromStreamCentre = sampledStream.CalculateDistanceFromValleyStart(streamMapPixelCoordinate);

        var (nearestIdx, blockDistanceFromStreamCentre) = sampledStream.FindNearestCurvePointForWaterHeight(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z, minDistanceFromStreamCentre);

        // If sampling the bed stream, prefer to use the historical path index (bias toward historical path - gives lots of meandering into smaller streams). This causes bed sampling to return a curve point index
        // that may be different from the one used above, so we need to recalculate the point on the right stream for our sampling
        Vector2[] sampledCurvePoints = sampledStream.CurvePoints;
        int sampledCurvePointIndexOffset = nearestIdx;
        // Inside the bed, the water point is taken from the historical path stored for this pixel
        // rather than from the main curve. The normalized value is scaled back to an integer path
        // index; for example, 0.5 becomes 32767.
        if (bedAlpha > 0 && sampledStream.BedHistoricalPathIndex != null)
        {
            float pickedPathIndexNormalized = sampledStream.BedHistoricalPathIndex.SamplePoint((int)streamMapPixelCoordinate.X, (int)streamMapPixelCoordinate.Z);
            int pickedPathIndexInt = (int)(pickedPathIndexNormalized * 65535.0f);
            sampledCurvePoints = sampledStream.GetCurvePointsForHistoricalPathIndex(pickedPathIndexInt);
            sampledCurvePointIndexOffset = StreamMapBase<TCoordinate>.FindNearestCurvePointOnPath(sampledCurvePoints, streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z).index;
        }

        // Recemnt izet calculateion to use piexel paht found for bed
        int forwardIdx = Math.Min(sampledCurvePointIndexOffset + WatershedsConfigAccess.WATER_FORWARD_OFFSET, sampledCurvePoints.Length - 1);
        WorldMapCoordinate? nearestPointOnCurveLineForWaterHeight = coordinateTransformer.PixelToWorldCoordinate(SmallStreamCoordinateTransformer.Vector2ToMapCoordinate(sampledCurvePoints[forwardIdx]));

        // Width, influence, displacement and flow all use nearestIdx from the stream's main curve,
        // even when the water point came from a historical path.
        float widthFactor = GetStreamWidthFactor<TCoordinate>(sampledStream, nearestIdx, minDistanceFromStreamCentre);


        // Must run before CalculateHeightDisplacement, which needs the chosen layer, both
        // influence modifiers and the mouth fade it outputs.
        GetStreamInfluenceOnTerrain(streamMapPixelCoordinate, bedAlpha, bankAlpha, valleyAlpha, out float streamInfluenceOnTerrain, out StreamLayerType streamLayer, out var bankInfluenceModifier, out var bedInfluenceModifier, out float streamMouthFade);
        CalculateHeightDisplacement(streamMapPixelCoordinate, sampledStream, bedAlpha, nearestIdx, streamLayer, bankInfluenceModifier, bedInfluenceModifier, streamMouthFade, out var regionBasedDisplacement, out var slopeBasedDisplacement, out var totalHeightDisplacement);
        // Bank points are searched around the water-height point, so two pixels sharing that point
        // share the cached bank result.
        var (nearestLeftBankPoint, nearestRightBankPoint) = FindNearestBankPoints(nearestPointOnCurveLineForWaterHeight, sampledStream);
        WorldMapCoordinate? flowDirection = CalculateFlowDirection(sampledStream, nearestIdx);

        var baseSample = new StreamMapSample
        {
            worldCoordinate = new WorldMapCoordinate((int)streamMapPixelCoordinate.X, (int)streamMapPixelCoordinate.Z),
            streamLayer = streamLayer,
            nearestPointOnCurveLine = nearestPointOnCurveLineForWaterHeight,
            nearestLeftBankPoint = nearestLeftBankPoint,
            nearestRightBankPoint = nearestRightBankPoint,
            blockDistanceFromCentreStreamLine = blockDistanceFromStreamCentre,
            regionBasedDisplacement = regionBasedDisplacement,
            slopeBasedDisplacement = slopeBasedDisplacement,
            totalHeightDisplacement = totalHeightDisplacement,
            streamInfluenceOnTerrain = streamInfluenceOnTerrain,
            bedAlpha = bedAlpha,
            bankAlpha = bankAlpha,
            valleyAlpha = valleyAlpha,
            WidthFactor = widthFactor,
            streamMouthFade = streamMouthFade,
            bankInfluenceModifier = (float)bankInfluenceModifier,
            bedInfluenceModifier = (float)bedInfluenceModifier,
            nearestCurvePointIndex = nearestIdx,
            maxSteepnessNearby = sampledStream?.GetMaxSteepnessNearCurvePoint(nearestIdx, WatershedsConfigAccess.RAPIDS_STEEPNESS_SEARCH_RADIUS) ?? 0.0f,
            flowDirection = flowDirection,
            isFromTributary = sampledStream?.IsTributary ?? false
        };

        StreamMapSampleWithStream<TCoordinate> result = WrapSampleWithStream(baseSample, sampledStream);
        sampleCache.Set(streamMapPixelCoordinate, result);
        return result;
    }

    /// <summary>
    /// Width shrinks with distance toward the end of the curve. For example, dist 20 plus 10 from
    /// the centre, against a max of 120, gives 1 - 30/120 = 0.75; a tributary with connection
    /// factor 0.5 gets 0.375. It returns 0 when there are no distances or the last one is 0.
    /// </summary>
    private static float GetStreamWidthFactor<TCoord>(StreamMapBase<TCoord>? sampledStream, int nearestIdx, float minDistanceFromStreamCentre) where TCoord : IChunkCoordinate
    {
        float widthFactor = 0;
        if (sampledStream?.CurvePointDistancesToEnd != null && sampledStream.CurvePointDistancesToEnd.Length > 0)
        {
            float distToEnd = sampledStream.CurvePointDistancesToEnd[nearestIdx];
            float distFromEnd = distToEnd + minDistanceFromStreamCentre;

            // The last entry is used as the largest distance to the end. nearestIdx must be a
            // valid index into this array.
            float maxDistToEnd = sampledStream.CurvePointDistancesToEnd[sampledStream.CurvePointDistancesToEnd.Length - 1];
            if (maxDistToEnd > 0)
            {
                float ratioToEnd = 1f - (distFromEnd / maxDistToEnd);
                ratioToEnd = Math.Clamp(ratioToEnd, 0f, 1f);

                if (sampledStream is TributaryStreamMap<TCoordinate> tributary)
                {
                    widthFactor = ratioToEnd * tributary.ConnectionPointWidthFactor;
                }
                else
                {
                    widthFactor = ratioToEnd;
                }
            }
        }
        return widthFactor;
    }

    /// <summary>
    /// Chooses the pixel's layer by the same bed, bank, valley priority as sampling. It computes
    /// how strongly the stream overrides terrain, and returns both influence modifiers and the
    /// mouth fade for the displacement step.
    /// </summary>
    private void GetStreamInfluenceOnTerrain(PixelMapCoordinate streamMapPixelCoordinate, float bedAlpha, float bankAlpha, float valleyAlpha, out float streamInfluenceOnTerrain, out StreamLayerType streamLayer, out double bankInfluenceModifier, out double bedInfluenceModifier, out float streamMouthFade)
    {
        // Get position ratio values for influence calculation
        float bankPositionBetweenDrainAndSource = blendedBank.PositionBetweenDrainAndSourceRatio.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        float bedPositionBetweenDrainAndSource = blendedBed.PositionBetweenDrainAndSourceRatio.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        // Positions are clamped to 0..1 here, since blending stores them unclamped.
        bankPositionBetweenDrainAndSource = Math.Clamp(bankPositionBetweenDrainAndSource, 0f, 1f);
        bedPositionBetweenDrainAndSource = Math.Clamp(bedPositionBetweenDrainAndSource, 0f, 1f);

        // Influence values are used for how much a stream affects the underlying terrain height. Bed especially is usually above the stream water / ground depth
        float valleyInfluenceOnTerrain = WatershedsConfigAccess.STREAM_VALLEY_TERRAIN_INFLUENCE * valleyAlpha;
        // The modifier runs linearly from the source value at position 0 to the anchor value at
        // position 1. For example, with a source value of 0.2, an anchor value of 0.8 and position
        // 0.5, the result is 0.5 before clamping.
        bankInfluenceModifier = WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_AT_SOURCE + (bankPositionBetweenDrainAndSource * (WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_AT_ANCHOR - WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_AT_SOURCE));
        bedInfluenceModifier = WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_AT_SOURCE + (bedPositionBetweenDrainAndSource * (WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_AT_ANCHOR - WatershedsConfigAccess.STREAM_TERRAIN_INFLUENCE_AT_SOURCE));
        bankInfluenceModifier = Math.Clamp(bankInfluenceModifier, 0.0f, 1.0f);
        bedInfluenceModifier = Math.Clamp(bedInfluenceModifier, 0.0f, 1.0f);
        streamMouthFade = blendedStreamMouthFade.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        // Multiplying by 1 - fade removes all stream influence where the fade is 1 (the mouth) and
        // leaves it unchanged where the fade is 0.
        float localStreamMouthFade = 1.0f - streamMouthFade;
        if (bedAlpha > 0)
        {
            streamLayer = StreamLayerType.bed;
            // In the bed, influence moves from the bank modifier at the bed edge to the bed
            // modifier at full bed alpha. In the bank, it moves from valley influence to the bank
            // modifier.
            float bedInfluenceOnTerrain = GameMath.Lerp((float)bankInfluenceModifier, (float)bedInfluenceModifier, bedAlpha);
            streamInfluenceOnTerrain = bedInfluenceOnTerrain * localStreamMouthFade;
        }
        else if (bankAlpha > 0)
        {
            streamLayer = StreamLayerType.bank;
            float bankInfluenceOnTerrain = GameMath.Lerp(valleyInfluenceOnTerrain, (float)bankInfluenceModifier, bankAlpha);
            streamInfluenceOnTerrain = bankInfluenceOnTerrain * localStreamMouthFade;
        }
        else if (valleyAlpha > 0)
        {
            streamLayer = StreamLayerType.valley;
            streamInfluenceOnTerrain = valleyInfluenceOnTerrain * localStreamMouthFade;
        }
        else
        {
            streamLayer = StreamLayerType.unaffected;
            streamInfluenceOnTerrain = 0f;
        }
    }

    /// <summary>
    /// Total displacement is the sum of a region part from the blended layers, a slope part from
    /// the stream's smoothed curve displacements, and a pool depth boost. Near sea level, all three
    /// are faded toward plain valley depth.
    /// </summary>
    private void CalculateHeightDisplacement(PixelMapCoordinate streamMapPixelCoordinate, StreamMapBase<TCoordinate>? sampledStream, float bedAlpha, int nearestIdx, StreamLayerType streamLayer, double bankInfluenceModifier, double bedInfluenceModifier, float streamMouthFade, out float regionBasedDisplacement, out float slopeBasedDisplacement, out float totalHeightDisplacement)
    {
        // Region-based displacement (bed/bank/valley depth)
        regionBasedDisplacement = (float)GetHeightDisplacement(streamMapPixelCoordinate, blendedBed, blendedBank, blendedValley, streamMouthFade, (float)bedInfluenceModifier, (float)bankInfluenceModifier);

        slopeBasedDisplacement = 0f;
        if (streamLayer == StreamLayerType.bed)
        {
            if (sampledStream?.CurvePointSmoothedSlopeDisplacements != null &&
                nearestIdx >= 0 && nearestIdx < sampledStream.CurvePointSmoothedSlopeDisplacements.Length)
            {
                // Slope displacement applies only in the bed, scaled by bed alpha and by 1 - mouth
                // fade. An index outside the array leaves it at 0.
                slopeBasedDisplacement = sampledStream.CurvePointSmoothedSlopeDisplacements[nearestIdx] * bedAlpha * (1.0f - streamMouthFade);
            }
        }

        // Pool bias
        float poolDepthBoost = 0f;
        if (streamLayer == StreamLayerType.bed)
        {
            float localStreamMouthFade = 1.0f - streamMouthFade;
            // Pools are read from each stream's own bed rather than the blended one. The deepest
            // pool among streams with bed alpha above 0 wins.
            float mainBedAlpha = mainStream.Bed.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
            if (mainBedAlpha > 0)
            {
                float poolDepth = mainStream.SamplePoolDepthAtPixel(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z, mainBedAlpha);
                poolDepthBoost = Math.Max(poolDepthBoost, poolDepth);
            }

            foreach (var tributary in tributaryStreams)
            {
                float tribBedAlpha = tributary.Bed.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
                if (tribBedAlpha > 0)
                {
                    float poolDepth = tributary.SamplePoolDepthAtPixel(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z, tribBedAlpha);
                    poolDepthBoost = Math.Max(poolDepthBoost, poolDepth);
                }
            }

            poolDepthBoost = poolDepthBoost * localStreamMouthFade;
        }

        // Sea level smoothing
        if (sampledStream != null)
        {
            // Averages the fade over up to 33 curve points, 16 either side. A value below 1 means
            // the surrounding bed lies near or under sea level.
            float seaLevelFade = CalculateSmoothedSeaLevelFade(sampledStream, nearestIdx, 16);
            if (seaLevelFade < 1.0f)
            {
                float rawValleyDisplacement = CalculateValleyDisplacement(streamMapPixelCoordinate, streamMouthFade);
                // With a fade of 0, the region part becomes pure valley depth, and the slope and
                // pool parts vanish; a fade of 0.5 mixes the two halfway.
                regionBasedDisplacement = GameMath.Lerp(rawValleyDisplacement, regionBasedDisplacement, seaLevelFade);
                slopeBasedDisplacement = slopeBasedDisplacement * seaLevelFade;
                poolDepthBoost = poolDepthBoost * seaLevelFade;
            }
        }

        totalHeightDisplacement = regionBasedDisplacement + slopeBasedDisplacement + poolDepthBoost;
    }

    /// <summary>
    /// Returns 1 above the fade band and 0 at or below its lower edge, averaged over the window.
    /// For example, with sea level 110 and offsets giving fadeStart 108 and fadeEnd 104, a height
    /// of 106 scores (106 - 104) / 4 = 0.5. Missing heights return 1.
    /// </summary>
    private static float CalculateSmoothedSeaLevelFade<TCoord>(StreamMapBase<TCoord>? sampledStream, int currentCurvePointIndex, int windowRadius) where TCoord : IChunkCoordinate
    {
        if (sampledStream?.CurvePointRawTerrainHeights == null ||
            sampledStream.CurvePointRawTerrainHeights.Length == 0)
        {
            return 1.0f;
        }

        int seaLevel = WatershedsMod.SeaLevel;
        int fadeStart = seaLevel - WatershedsConfigAccess.SEA_LEVEL_FADE_START_OFFSET;
        int fadeEnd = seaLevel - WatershedsConfigAccess.SEA_LEVEL_FADE_END_OFFSET;
        float fadeRange = fadeStart - fadeEnd;

        float totalFade = 0.0f;
        int validSamples = 0;

        for (int i = -windowRadius; i <= windowRadius; i++)
        {
            int index = currentCurvePointIndex + i;

            // Window points beyond either end of the curve are skipped, so the average uses only
            // real points.
            if (index < 0 || index >= sampledStream.CurvePointRawTerrainHeights.Length)
                continue;

            int rawHeight = sampledStream.CurvePointRawTerrainHeights[index];
            float sampleFade = 1.0f;

            if (rawHeight <= fadeStart)
            {
                sampleFade = Math.Clamp((rawHeight - fadeEnd) / fadeRange, 0.0f, 1.0f);
            }

            totalFade += sampleFade;
            validSamples++;
        }

        return validSamples > 0 ? (totalFade / validSamples) : 1.0f;
    }

    /// <summary>
    /// Valley depth is scaled by the valley position raised to 0.65, then by 1 - mouth fade. For
    /// example, position 0.5 gives about 0.637 of the maximum depth.
    /// </summary>
    private float CalculateValleyDisplacement(PixelMapCoordinate streamMapPixelCoordinate, float streamMouthFade)
    {
        float valleyDepth = WatershedsConfigAccess.STREAMVALLEY_MAXIMUM_DEPTH;

        double valleyPosRatio = blendedValley.PositionBetweenDrainAndSourceRatio.SamplePointBilinear(
            streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        double valleyInfluenceOnTerrain = Math.Pow(valleyPosRatio, 0.65);
        valleyInfluenceOnTerrain = Math.Clamp(valleyInfluenceOnTerrain, 0.0, 1.0);

        float localStreamMouthFade = 1.0f - streamMouthFade;
        return (float)(valleyDepth * valleyInfluenceOnTerrain * localStreamMouthFade);
    }

    /// <summary>
    /// Chooses a maximum depth by layer and scales it by a position-based influence and by 1 -
    /// mouth fade. Bed and bank combine with the valley term by taking the larger value, so
    /// overlapping valley depth never makes a pixel shallower.
    /// </summary>
    private static double GetHeightDisplacement(PixelMapCoordinate streamMapPixelCoordinate, StreamLayer bed, StreamLayer bank, StreamLayer valley, float streamMouthFade, float bedInfluenceModifier, float bankInfluenceModifier)
    {
        float maxBedDepth = WatershedsConfigAccess.STREAMBED_MAXIMUM_DEPTH;
        float maxBankDepth = WatershedsConfigAccess.STREAMBANK_MAXIMUM_DEPTH;
        float maxValleyDepth = WatershedsConfigAccess.STREAMVALLEY_MAXIMUM_DEPTH;

        double bedPositionBetweenDrainAndSource = bed.PositionBetweenDrainAndSourceRatio.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        double bankPositionBetweenDrainAndSource = bank.PositionBetweenDrainAndSourceRatio.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        double valleyPositionBetweenDrainAndSource = valley.PositionBetweenDrainAndSourceRatio.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);

        float positionRatioBias = 0.5f;
        // The +0.5 bias saturates every position of 0.5 or more to 1. For example, 0.2 becomes
        // 0.7, and 0.7^0.85 is about 0.738, which is then multiplied by the influence modifier.
        bedPositionBetweenDrainAndSource = Math.Clamp(bedPositionBetweenDrainAndSource + positionRatioBias, 0.0, 1.0);
        bankPositionBetweenDrainAndSource = Math.Clamp(bankPositionBetweenDrainAndSource + positionRatioBias, 0.0, 1.0);

        double bedInfluenceOnTerrain = Math.Pow(bedPositionBetweenDrainAndSource, 0.85) * bedInfluenceModifier;
        double bankInfluenceOnTerrain = Math.Pow(bankPositionBetweenDrainAndSource, 0.85) * bankInfluenceModifier;
        double valleyInfluenceOnTerrain = Math.Pow(valleyPositionBetweenDrainAndSource, 0.65);
        bedInfluenceOnTerrain = Math.Clamp(bedInfluenceOnTerrain, 0.0, 1.0);
        bankInfluenceOnTerrain = Math.Clamp(bankInfluenceOnTerrain, 0.0, 1.0);
        valleyInfluenceOnTerrain = Math.Clamp(valleyInfluenceOnTerrain, 0.0, 1.0);

        float bedAlpha = bed.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        float bankAlpha = bank.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);
        float valleyAlpha = valley.Alpha.SamplePointBilinear(streamMapPixelCoordinate.X, streamMapPixelCoordinate.Z);

        // Blended alphas come from ushort channels and should fall within 0..1. A tributary bed
        // alpha above 1 after the multiplier is clamped to 1 before the ushort cast.
        if (bedAlpha < 0f || bedAlpha > 1f || bankAlpha < 0f || bankAlpha > 1f || valleyAlpha < 0f || valleyAlpha > 1f)
        {
            // Throws rather than returning a depth, so SampleAtPoint propagates the exception for
            // such a pixel and caches nothing for it.
            throw new ArgumentException($"Opacity values must be between 0 and 1. Got bed: {bedAlpha}, bank: {bankAlpha}, valley: {valleyAlpha}");
        }

        double delta = 0.0f;
        float localStreamMouthFade = 1.0f - streamMouthFade;
        // In the bed, the depth ceiling moves from bank depth at the bed edge to bed depth at full
        // bed alpha. In the bank, it moves from valley depth to bank depth by bank alpha.
        float maxDepthForBank = GameMath.Lerp(maxBankDepth, maxBedDepth, bedAlpha);
        float maxDepthForValley = GameMath.Lerp(maxValleyDepth, maxBankDepth, bankAlpha);
        float maxDepthForValleyFromBedAndBank = maxValleyDepth * valleyAlpha;

        if (bedAlpha > 0f && bedAlpha <= 1f)
        {
            delta = Math.Max(
                maxDepthForBank * bedInfluenceOnTerrain * localStreamMouthFade,
                maxDepthForValleyFromBedAndBank * valleyInfluenceOnTerrain * localStreamMouthFade
            );
        }
        else if (bedAlpha == 0f && bankAlpha > 0f)
        {
            delta = Math.Max(
                maxDepthForValley * bankInfluenceOnTerrain * localStreamMouthFade,
                maxDepthForValleyFromBedAndBank * valleyInfluenceOnTerrain * localStreamMouthFade
            );
        }
        else if (bedAlpha == 0f && bankAlpha == 0f && valleyAlpha > 0f)
        {
            delta = maxDepthForValleyFromBedAndBank * valleyInfluenceOnTerrain * localStreamMouthFade;
        }

        // Stays 0 when no alpha is positive.
        return delta;
    }

    /// <summary>
    /// Returns nulls for a null stream or an out-of-range index. Otherwise it converts the curve
    /// point to world space and reuses FindNearestBankPoints, including its cache.
    /// </summary>
    public (WorldMapCoordinate? leftBank, WorldMapCoordinate? rightBank) GetBankPointsForCurveIndex(int curvePointIndex, StreamMapBase<TCoordinate>? sampledStream)
    {
        if (sampledStream == null || curvePointIndex < 0 || curvePointIndex >= sampledStream.CurvePoints.Length)
        {
            return (null, null);
        }

        Vector2 curvePoint = sampledStream.CurvePoints[curvePointIndex];
        WorldMapCoordinate? nearestPointOnCurveLine = coordinateTransformer.PixelToWorldCoordinate(SmallStreamCoordinateTransformer.Vector2ToMapCoordinate(curvePoint));

        return FindNearestBankPoints(nearestPointOnCurveLine, sampledStream);
    }

    /// <summary>
    /// Searches rings of growing radius around the curve point for pixels with bed alpha at or
    /// below 0.3. Each hit is sorted to one side by its dot product with the two perpendiculars,
    /// keeping the nearest per side. Null stays when a side finds nothing within 100 pixels.
    /// </summary>
    private (WorldMapCoordinate? leftBank, WorldMapCoordinate? rightBank) FindNearestBankPoints(WorldMapCoordinate? nearestPointOnCurveLineForWaterHeight, StreamMapBase<TCoordinate>? sampledStream)
    {
        if (nearestPointOnCurveLineForWaterHeight == null)
        {
            return (null, null);
        }

        if (bankPointsCache.TryGetValue(nearestPointOnCurveLineForWaterHeight.Value, out var cachedResult))
        {
            return cachedResult;
        }

        // Convert nearest point to pixel coordinates
        PixelMapCoordinate? centerPixel = coordinateTransformer.WorldToPixelCoordinate(nearestPointOnCurveLineForWaterHeight.Value);

        if (centerPixel == null)
            return (null, null);

        // The stream must be non-null whenever the point is; SampleAtPoint only reaches here with
        // a stream.
        int currentCurvePointIndex = sampledStream!.FindNearestCurvePoint(centerPixel.Value.X, centerPixel.Value.Z).index;

        // Determine stream direction for perpendicular calculation
        Vector2[] curvePoints = sampledStream.CurvePoints;
        Vector2 forwardDirection;
        if (currentCurvePointIndex > 0)
        {
            // Forward points from the current curve point toward the previous index, or from the
            // next point to the current one at index 0. A one-point curve falls back to (0, -1).
            forwardDirection = Vector2.Normalize(curvePoints[currentCurvePointIndex - 1] - curvePoints[currentCurvePointIndex]);
        }
        else if (currentCurvePointIndex < curvePoints.Length - 1)
        {
            forwardDirection = Vector2.Normalize(curvePoints[currentCurvePointIndex] - curvePoints[currentCurvePointIndex + 1]);
        }
        else
        {
            forwardDirection = new Vector2(0, -1); // fallback
        }


        // Calculate perpendicular directions (left and right of stream)
        Vector2 leftDirection = new Vector2(forwardDirection.Y, -forwardDirection.X);
        Vector2 rightDirection = new Vector2(-forwardDirection.Y, forwardDirection.X);

        // Search outward in expanding circles until we find both banks
        WorldMapCoordinate? nearestLeftBank = null;
        WorldMapCoordinate? nearestRightBank = null;
        float leftBankDistance = float.MaxValue;
        float rightBankDistance = float.MaxValue;

        int maxSearchRadius = 100; // Maximum search distance in pixels

        // Search in expanding circles to efficiently find bank boundaries
        for (int radius = 1; radius <= maxSearchRadius; radius++)
        {
            // Check points at this radius
            int circumference = (int)(2 * Math.PI * radius);
            // Samples about every two pixels of circumference, never fewer than 8. For example,
            // radius 1 (circumference 6) checks 8 points and radius 20 (circumference 125) checks
            // 62.
            int numChecks = Math.Max(8, circumference / 2);

            for (int i = 0; i < numChecks; i++)
            {
                float angle = (float)(2 * Math.PI * i / numChecks);
                int x = (int)centerPixel.Value.X + (int)(radius * Math.Cos(angle));
                int z = (int)centerPixel.Value.Z + (int)(radius * Math.Sin(angle));

                // Boundary check
                if (x < 0 || x >= widthPixels || z < 0 || z >= heightPixels)
                    continue;

                float bedAlphaAtPoint = blendedBed.Alpha.SamplePointBilinear(x, z);
                if (bedAlphaAtPoint <= 0.3f)
                {
                    Vector2 delta = new Vector2(x - centerPixel.Value.X, z - centerPixel.Value.Z);

                    float dotRight = Vector2.Dot(delta, rightDirection);
                    float dotLeft = Vector2.Dot(delta, leftDirection);
                    float dist = delta.Length();

                    // Points on the right side take priority when they also score on the left. A
                    // nearer hit at a larger radius can still replace an earlier one.
                    if (dotRight > 0 && (dotLeft <= 0 || dotRight > dotLeft) && dist < leftBankDistance)
                    {
                        // Point lies along the right vector, recorded as the left bank
                        WorldMapCoordinate? world = coordinateTransformer.PixelToWorldCoordinate(new PixelMapCoordinate(x, z));
                        if (world != null)
                        {
                            nearestLeftBank = world;
                            leftBankDistance = dist;
                        }
                    }
                    else if (dotLeft > 0 && dist < rightBankDistance)
                    {
                        // Point lies along the left vector, recorded as the right bank
                        WorldMapCoordinate? world = coordinateTransformer.PixelToWorldCoordinate(new PixelMapCoordinate(x, z));
                        if (world != null)
                        {
                            nearestRightBank = world;
                            rightBankDistance = dist;
                        }
                    }
                }
            }

            // Early termination if we've found both banks reasonably close
            if (nearestLeftBank != null && nearestRightBank != null && radius > 10)
                break;
        }

        var result = (leftBank: nearestLeftBank, rightBank: nearestRightBank);
        // Results with null sides are cached too, so a failed search is not repeated for the same
        // point.
        bankPointsCache.Set(nearestPointOnCurveLineForWaterHeight.Value, result);
        return result;
    }

    /// <summary>
    /// Standard "over" compositing of a foreground with the given opacity onto the background. For
    /// example, a fully transparent background with a foreground at 0.5 keeps the foreground's
    /// colour, and alpha becomes 127.
    /// </summary>
    private static Color BlendColors(Color background, Color foreground, float foregroundAlpha)
    {
        // Background alpha as 0.0-1.0; foregroundAlpha is already 0.0-1.0
        float backgroundAlpha = background.A / 255f;

        // Calculate blended result
        float resultAlpha = foregroundAlpha + backgroundAlpha * (1f - foregroundAlpha);

        if (resultAlpha == 0)
            return Color.Transparent;

        // Blend colors using alpha compositing and create Color
        int finalRed = (int)((foreground.R * foregroundAlpha + background.R * backgroundAlpha * (1f - foregroundAlpha)) / resultAlpha);
        int finalGreen = (int)((foreground.G * foregroundAlpha + background.G * backgroundAlpha * (1f - foregroundAlpha)) / resultAlpha);
        int finalBlue = (int)((foreground.B * foregroundAlpha + background.B * backgroundAlpha * (1f - foregroundAlpha)) / resultAlpha);
        int finalAlpha = (int)(resultAlpha * 255f);

        return Color.FromArgb(finalAlpha, finalRed, finalGreen, finalBlue);
    }

    /// <summary>
    /// Draws valley, then bank, then bed, then mouth fade, each composited over the earlier result.
    /// The bed therefore covers the bank and valley, and the black mouth fade darkens everything.
    /// Chunk points are drawn on top.
    /// </summary>
    public System.Drawing.Bitmap RenderToImage()
    {
        System.Drawing.Bitmap img = new System.Drawing.Bitmap(widthPixels, heightPixels);

        // Clear to transparent black
        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img))
        {
            g.Clear(System.Drawing.Color.Transparent);
        }

        PixelMapCoordinate topLeft = new PixelMapCoordinate(0, 0);
        // The range covers the whole map, so the loops below visit every pixel.
        PixelMapCoordinate bottomRight = new PixelMapCoordinate(widthPixels, heightPixels);

        // Pre-compute all pixel colors and cache them in a local array
        System.Drawing.Color[,] pixelCache = new System.Drawing.Color[widthPixels, heightPixels];

        // Initialize cache with transparent
        for (int y = 0; y < heightPixels; ++y)
        {
            for (int x = 0; x < widthPixels; ++x)
            {
                pixelCache[x, y] = System.Drawing.Color.Transparent;
            }
        }

        for (int y = (int)topLeft.Z; y < bottomRight.Z; ++y)
        {
            for (int x = (int)topLeft.X; x < bottomRight.X; ++x)
            {
                float valleyAlpha = blendedValley.Alpha.SamplePointBilinear(x, y);
                if (valleyAlpha > 0f)
                {
                    Color valleyColor = System.Drawing.Color.FromArgb(255, 34, 139, 34); // Forest green
                    pixelCache[x, y] = BlendColors(pixelCache[x, y], valleyColor, valleyAlpha);
                }
            }
        }

        // Render bank alpha (yellow with blending)
        for (int y = (int)topLeft.Z; y < bottomRight.Z; ++y)
        {
            for (int x = (int)topLeft.X; x < bottomRight.X; ++x)
            {
                float bankAlpha = blendedBank.Alpha.SamplePointBilinear(x, y);
                if (bankAlpha > 0f)
                {
                    Color bankColor = System.Drawing.Color.FromArgb(255, 238, 232, 170); // Pale yellow
                    pixelCache[x, y] = BlendColors(pixelCache[x, y], bankColor, bankAlpha);
                }
            }
        }

        // Render bed alpha (navy with blending)
        for (int y = (int)topLeft.Z; y < bottomRight.Z; ++y)
        {
            for (int x = (int)topLeft.X; x < bottomRight.X; ++x)
            {
                float bedAlpha = blendedBed.Alpha.SamplePointBilinear(x, y);
                if (bedAlpha > 0f)
                {
                    Color bedColor = System.Drawing.Color.FromArgb(255, 0, 0, 128); // Navy
                    pixelCache[x, y] = BlendColors(pixelCache[x, y], bedColor, bedAlpha);
                }
            }
        }


        // Indicate where the stream meets the sea
        for (int y = (int)topLeft.Z; y < bottomRight.Z; ++y)
        {
            for (int x = (int)topLeft.X; x < bottomRight.X; ++x)
            {
                float streamMouthFadeAlpha = blendedStreamMouthFade.Alpha.SamplePointBilinear(x, y);
                if (streamMouthFadeAlpha > 0f)
                {
                    Color streamMouthFadeColor = System.Drawing.Color.Black;
                    pixelCache[x, y] = BlendColors(pixelCache[x, y], streamMouthFadeColor, streamMouthFadeAlpha);
                }
            }
        }

        // Write all cached colors to the bitmap
        for (int y = 0; y < heightPixels; ++y)
        {
            for (int x = 0; x < widthPixels; ++x)
            {
                // SetPixel is called once per pixel, so rendering time grows with map area.
                img.SetPixel(x, y, pixelCache[x, y]);
            }
        }

        // Draw debug chunk points
        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img))
        {
            mainStream.DebugMapDrawChunkPoints(g, System.Drawing.Color.Red, System.Drawing.Color.Black);

            // Draw tributary chunk points in a different color
            foreach (var tributaryStream in tributaryStreams)
            {
                tributaryStream.DrawTributaryChunkPointsOnMap(g);
            }
        }

        return img;
    }

    /// <summary>
    /// Returns a unit vector from an upstream curve point to a downstream one, scaled to about 1000
    /// and truncated to ints. For example, a difference of (3, 4) gives (600, 800). It returns null
    /// for a bad index, a failed conversion or points that coincide.
    /// </summary>
    private WorldMapCoordinate? CalculateFlowDirection(StreamMapBase<TCoordinate>? stream, int currentIndex)
    {
        if (stream == null || currentIndex < 0 || currentIndex >= stream.CurvePoints.Length)
        {
            return null;
        }

        int downstreamDistance = WatershedsConfigAccess.STREAM_WATER_PUSH_DOWNSTREAM_SAMPLE_DISTANCE;
        int upstreamDistance = WatershedsConfigAccess.STREAM_WATER_PUSH_UPSTREAM_SAMPLE_DISTANCE;

        // Upstream is in the opposite direction to CurvePoints array indexing
        // (array index increases → moving away from source)
        int upstreamIndex = Math.Min(currentIndex + upstreamDistance, stream.CurvePoints.Length - 1);
        Vector2 upstreamPoint = stream.CurvePoints[upstreamIndex];

        // Sample downstream point in direction of array index decreasing → towards source
        // For tributaries, check if we should sample the main stream
        int downstreamIndex = currentIndex - downstreamDistance;
        Vector2 downstreamPoint;

        // When a tributary's downstream sample would fall before index 0, the sample continues
        // along the main stream. For example, index 2 with a distance of 5 gives -3, so it steps 3
        // points back from the main curve point nearest the tributary's first point.
        if (stream is TributaryStreamMap<TCoordinate> && downstreamIndex < 0)
        {
            // Tributary is near its source - sample the main stream instead
            Vector2 sourcePoint = stream.CurvePoints[0];
            int mainStreamSourceIndex = mainStream.FindNearestCurvePoint((int)sourcePoint.X, (int)sourcePoint.Y).index;

            // What's the curve index step distance we need to move backwards to reach the point from before converstion to main stream flowpath
            int steps = Math.Abs(downstreamIndex );

            // Get a point on the main stream which is behind the point we wew taking downstream towards the source on the tributary. Hopefully, this gives a gradient
            // that is consitend with the water movement velocity and direction we get earlier further down the tributary
            int mainStreamIndex = Math.Max(0, mainStreamSourceIndex - steps);
            downstreamPoint = mainStream.CurvePoints[mainStreamIndex];
        }
        else
        {
            // Normal case - sample from current stream
            downstreamIndex = Math.Max(0, downstreamIndex);
            downstreamPoint = stream.CurvePoints[downstreamIndex];
        }

        // Convert to world coordinates first
        var upstreamWorldCoordinate = coordinateTransformer.PixelToWorldCoordinate(new PixelMapCoordinate((int)upstreamPoint.X, (int)upstreamPoint.Y));
        var downstreamWorldCoordinate = coordinateTransformer.PixelToWorldCoordinate(new PixelMapCoordinate((int)downstreamPoint.X, (int)downstreamPoint.Y));

        if (!upstreamWorldCoordinate.HasValue || !downstreamWorldCoordinate.HasValue)
        {
            return null;
        }

        WorldMapCoordinate upstream = upstreamWorldCoordinate.Value;
        WorldMapCoordinate downstream = downstreamWorldCoordinate.Value;

        int dx = downstream.X - upstream.X;
        int dz = downstream.Z - upstream.Z;
        float magnitude = (float)Math.Sqrt(dx * dx + dz * dz);

        // Guards against dividing by a zero length when both points map to the same world cell.
        if (magnitude > 0.001f)
        {
            return new WorldMapCoordinate(
                (int)(dx / magnitude * 1000),
                (int)(dz / magnitude * 1000)
            );
        }

        return null;
    }

    /// <summary>
    /// Standard dispose pattern. There is no finalizer here, so SuppressFinalize matters only for a
    /// subclass that adds one.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The _disposed guard makes repeat calls do nothing. The mouth-fade layer is not disposed
    /// separately because it is the main stream's own StreamMouthFade object.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Clear all sample caches
                sampleCache?.Clear();
                bankPointsCache?.Clear();

                // Dispose blended layers
                blendedBed?.Dispose();
                blendedBank?.Dispose();
                blendedValley?.Dispose();

                // Dispose main stream map
                mainStream?.Dispose();

                // Dispose all tributary streams
                if (tributaryStreams != null)
                {
                    foreach (var tributary in tributaryStreams)
                    {
                        tributary?.Dispose();
                    }
                }
            }

            _disposed = true;
        }
    }

    private bool _disposed;
}
