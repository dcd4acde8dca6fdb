/*
 * Converts small and large stream maps into a flat protobuf record and back. Serializing reads the
 * main stream and the three blended layers, turns each compressed layer into a list of sub-chunk
 * records and flattens vectors into interleaved float arrays. Deserializing checks the schema
 * version and the scale flag and then rebuilds the layers, the main stream and finally the map.
 * Null layers, null curves and empty sub-chunks are carried as nulls in both directions.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Vintagestory.API.Util;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;
using Watersheds.WorldGen.StreamSystems.StreamMapping;
using Watersheds.WorldGen.Storage.ProtoBufContainers;

namespace Watersheds.WorldGen.Storage;

/// <summary>
/// Serializes <see cref="SmallStreamMap"/> and <see cref="LargeStreamMap"/> to/from protobuf records
/// for the <see cref="StreamMapDatabase"/>. Per-layer payloads are the already-compressed chunks of
/// <see cref="StreamMapLayerCompressed"/>, so no extra compression is applied on top here.
/// </summary>
internal static class StreamMapDiskConverter
{
    /// <summary>
    /// Small and large serialization differ only in the scale flag and in the
    /// block-columns-per-pixel constant that is recorded.
    /// </summary>
    public static byte[] SerializeSmall(SmallStreamMap streamMap)
    {
        var record = BuildRecord(streamMap, isLargeScale: false,
            streamMap.MainStream.MainStreamDrainChunkCoordinate.X, streamMap.MainStream.MainStreamDrainChunkCoordinate.Z,
            WatershedsConfigAccess.SMALL_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL);
        return SerializerUtil.Serialize(record);
    }

    public static byte[] SerializeLarge(LargeStreamMap streamMap)
    {
        var record = BuildRecord(streamMap, isLargeScale: true,
            streamMap.MainStream.MainStreamDrainChunkCoordinate.X, streamMap.MainStream.MainStreamDrainChunkCoordinate.Z,
            WatershedsConfigAccess.LARGE_STREAM_MAP_BLOCK_COLUMNS_PER_PIXEL);
        return SerializerUtil.Serialize(record);
    }

    /// <returns>Null if the record can't be read, has another schema version or is not small-scale.</returns>
    public static SmallStreamMap? DeserializeSmall(byte[] bytes)
    {
        var record = SerializerUtil.Deserialize<StreamMapDiskRecord>(bytes);
        // A null result from deserialization means no map, the same outcome as a mismatched
        // record.
        if (record is null) { return null; }
        // The version must equal the 5 written by BuildRecord, and the scale flag must match, so a
        // record written in another format or for the other scale is reported as absent.
        if (record.SchemaVersion != 5 || record.IsLargeScale) { return null; }

        // The stored drain integers become the coordinate type matching the scale.
        var drainCoordinate = new SmallChunkMapCoordinate(record.DrainX, record.DrainZ);
        var mainStream = BuildMainStream(record, drainCoordinate);
        var blendedBed = BuildLayerPair(record.BlendedBed);
        var blendedBank = BuildLayerPair(record.BlendedBank);
        var blendedValley = BuildLayerPair(record.BlendedValley);

        return new SmallStreamMap(mainStream, blendedBed, blendedBank, blendedValley);
    }

    /// <returns>Null if the record is not a valid large stream map.</returns>
    public static LargeStreamMap? DeserializeLarge(byte[] bytes)
    {
        var record = SerializerUtil.Deserialize<StreamMapDiskRecord>(bytes);
        if (record is null) { return null; }
        if (record.SchemaVersion != 5 || !record.IsLargeScale) { return null; }

        var drainCoordinate = new LargeChunkMapCoordinate(record.DrainX, record.DrainZ);
        var mainStream = BuildMainStream(record, drainCoordinate);
        var blendedBed = BuildLayerPair(record.BlendedBed);
        var blendedBank = BuildLayerPair(record.BlendedBank);
        var blendedValley = BuildLayerPair(record.BlendedValley);

        return new LargeStreamMap(mainStream, blendedBed, blendedBank, blendedValley);
    }

    /// <summary>
    /// Each field that BuildMainStream reads from the record has to be written here, and the
    /// generic drain coordinate is passed in as plain X and Z, because the record holds only ints.
    /// The version number is the one both Deserialize methods compare against.
    /// </summary>
    private static StreamMapDiskRecord BuildRecord<TCoordinate>(StreamMap<TCoordinate> streamMap, bool isLargeScale,
        int drainX, int drainZ, int blockColumnsPerPixel)
        where TCoordinate : IChunkCoordinate
    {
        var main = streamMap.MainStream;
        return new StreamMapDiskRecord
        {
            SchemaVersion = 5,
            DrainX = drainX,
            DrainZ = drainZ,
            IsLargeScale = isLargeScale,
            WidthPixels = main.WidthPixels,
            HeightPixels = main.HeightPixels,
            MaxStreamSizeInChunks = main.MaxStreamSizeInChunks,
            BlockColumnsPerPixel = blockColumnsPerPixel,
            IsRiverDrainStream = main.IsRiverDrainStream,
            BraidedStreamEnabled = main.BraidedStreamEnabled,
            MeanderingEnabled = main.MeanderingEnabled,
            MeanderDirectionFlipped = main.MeanderDirectionFlipped,

            BlendedBed = ToLayerPairRecord(streamMap.BlendedBed),
            BlendedBank = ToLayerPairRecord(streamMap.BlendedBank),
            BlendedValley = ToLayerPairRecord(streamMap.BlendedValley),

            MainBed = ToLayerPairRecord(main.Bed),
            MainBank = ToLayerPairRecord(main.Bank),
            MainValley = ToLayerPairRecord(main.Valley),

            MainStreamMouthFadeAlpha = ToLayerRecord(main.StreamMouthFade?.Alpha),
            BedHistoricalPathIndex = ToLayerRecord(main.BedHistoricalPathIndex),

            CurvePointsXY = FlattenVector2Array(main.CurvePoints),
            CurvePointDistancesToEnd = main.CurvePointDistancesToEnd,
            CurvePointSmoothedSlopeDisplacements = main.CurvePointSmoothedSlopeDisplacements,
            CurvePointSmoothedHeightDifferences = main.CurvePointSmoothedHeightDifferences,
            CurvePointRawTerrainHeights = main.CurvePointRawTerrainHeights,
            CurvePointPoolDepths = main.CurvePointPoolDepths,

            HistoricalCurvePointsXY = FlattenHistoricalCurves(main.HistoricalCurvePoints),
        };
    }

    /// <summary>
    /// Rebuilds the main stream from its three layer pairs, the mouth-fade alpha, the historical
    /// path index and the curve arrays, reusing the record's arrays as they are.
    /// </summary>
    private static MainStreamMap<TCoordinate> BuildMainStream<TCoordinate>(StreamMapDiskRecord record, TCoordinate drainCoordinate)
        where TCoordinate : IChunkCoordinate
    {
        var bed = BuildLayerPair(record.MainBed);
        var bank = BuildLayerPair(record.MainBank);
        var valley = BuildLayerPair(record.MainValley);

        // StreamMouthFade is stored as Alpha only; its Position layer is left null.
        var streamMouthFadeAlpha = BuildLayer(record.MainStreamMouthFadeAlpha);
        var streamMouthFade = streamMouthFadeAlpha is null ? null : new StreamLayer(streamMouthFadeAlpha, null);

        var bedHistoricalPathIndex = BuildLayer(record.BedHistoricalPathIndex);

        var curvePoints = UnflattenVector2Array(record.CurvePointsXY);
        var historicalCurvePoints = UnflattenHistoricalCurves(record.HistoricalCurvePointsXY);

        return new MainStreamMap<TCoordinate>(
                drainCoordinate,
                blockColumnsPerPixel: record.BlockColumnsPerPixel,
                isRiverDrainStream: record.IsRiverDrainStream,
                bed: bed, bank: bank, valley: valley,
                streamMouthFade: streamMouthFade,
                bedHistoricalPathIndex: bedHistoricalPathIndex,
                curvePoints: curvePoints,
                curvePointDistancesToEnd: record.CurvePointDistancesToEnd,
                curvePointSmoothedSlopeDisplacements: record.CurvePointSmoothedSlopeDisplacements,
                curvePointSmoothedHeightDifferences: record.CurvePointSmoothedHeightDifferences,
                curvePointRawTerrainHeights: record.CurvePointRawTerrainHeights,
                curvePointPoolDepths: record.CurvePointPoolDepths,
                historicalCurvePoints: historicalCurvePoints);
    }

    /// <summary>
    /// A null layer yields a null pair; the Position part can still be null on its own when the
    /// layer has no position data.
    /// </summary>
    private static StreamLayerPairRecord? ToLayerPairRecord(StreamLayer? layer)
    {
        if (layer is null) { return null; }
        return new StreamLayerPairRecord
        {
            Alpha = ToLayerRecord(layer.Alpha),
            Position = ToLayerRecord(layer.PositionBetweenDrainAndSourceRatio),
        };
    }

    /// <summary>
    /// Writes one sub-chunk record per chunk index, in the same order as GetCompressedChunks, so
    /// chunk i is restored to slot i. For example, a layer of 2 by 2 chunks produces four sub-chunk
    /// records. BuildLayer passes only Width, Height and the sub-chunk list back to the layer
    /// constructor.
    /// </summary>
    private static CompressedLayerRecord? ToLayerRecord(StreamMapLayerCompressed? layer)
    {
        if (layer is null) { return null; }
        var compressedChunks = layer.GetCompressedChunks();
        var isChunkEmpty = layer.GetIsChunkEmpty();
        var count = compressedChunks.Length;
        var subChunks = new List<CompressedSubChunkRecord>(count);
        for (int i = 0; i < count; i++)
        {
            subChunks.Add(new CompressedSubChunkRecord
            {
                IsEmpty = isChunkEmpty[i],
                // Empty chunks carry no payload.
                Bytes = isChunkEmpty[i] ? null : compressedChunks[i],
            });
        }
        return new CompressedLayerRecord
        {
            Width = layer.Width,
            Height = layer.Height,
            NumChunksX = layer.NumChunksX,
            NumChunksY = layer.NumChunksY,
            SubChunks = subChunks,
        };
    }

    /// <summary>
    /// A pair whose alpha is missing is dropped as a whole, even when it has position data, while a
    /// missing position alone still gives a layer.
    /// </summary>
    private static StreamLayer? BuildLayerPair(StreamLayerPairRecord? record)
    {
        if (record is null) { return null; }
        var alpha = BuildLayer(record.Alpha);
        var position = BuildLayer(record.Position);
        if (alpha is null) { return null; }
        return new StreamLayer(alpha, position);
    }

    /// <summary>
    /// A null record or a null sub-chunk list gives no layer. Slots for empty sub-chunks are left
    /// null, and the isChunkEmpty array tells the layer which ones they are.
    /// </summary>
    private static StreamMapLayerCompressed? BuildLayer(CompressedLayerRecord? record)
    {
        if (record is null || record.SubChunks is null) { return null; }
        var count = record.SubChunks.Count;
        var compressedChunks = new byte[count][];
        var isChunkEmpty = new bool[count];
        for (int i = 0; i < count; i++)
        {
            var subChunk = record.SubChunks[i];
            isChunkEmpty[i] = subChunk.IsEmpty;
            compressedChunks[i] = subChunk.IsEmpty ? null! : subChunk.Bytes!;
        }
        return new StreamMapLayerCompressed(record.Width, record.Height, compressedChunks, isChunkEmpty);
    }

    private static float[]? FlattenVector2Array(Vector2[]? points)
    {
        if (points is null) { return null; }
        // Points are stored interleaved: (1, 2) and (3, 4) become [1, 2, 3, 4].
        var flat = new float[points.Length * 2];
        for (int i = 0; i < points.Length; i++)
        {
            flat[i * 2] = points[i].X;
            flat[i * 2 + 1] = points[i].Y;
        }
        return flat;
    }

    private static Vector2[]? UnflattenVector2Array(float[]? flat)
    {
        if (flat is null) { return null; }
        // Integer division drops a trailing float, so an array of length 5 gives two points.
        var count = flat.Length / 2;
        var points = new Vector2[count];
        for (int i = 0; i < count; i++) { points[i] = new Vector2(flat[i * 2], flat[i * 2 + 1]); }
        return points;
    }

    private static List<HistoricalCurveRecord>? FlattenHistoricalCurves(List<Vector2[]>? historical)
    {
        // An empty list is stored as null, so it comes back as null after a round trip.
        if (historical is null || historical.Count == 0) { return null; }
        var result = new List<HistoricalCurveRecord>(historical.Count);
        foreach (var curve in historical)
        {
            result.Add(new HistoricalCurveRecord { PointsXY = FlattenVector2Array(curve) });
        }
        return result;
    }

    private static List<Vector2[]>? UnflattenHistoricalCurves(List<HistoricalCurveRecord>? records)
    {
        if (records is null || records.Count == 0) { return null; }
        var result = new List<Vector2[]>(records.Count);
        // A curve whose PointsXY is null comes back as a null entry in the list.
        foreach (var record in records) { result.Add(UnflattenVector2Array(record.PointsXY)!); }
        return result;
    }
}
