/*
 * Describes the protobuf layout that stores one stream map on disk. It holds scalar settings and a
 * drain position, and six bed, bank and valley layers (blended and main), each stored as an alpha
 * layer and a position layer. It also holds two single compressed layers, curve arrays for each
 * point and a list of historical curves. Every type here only holds data, so the ProtoMember
 * numbers are what tie these properties to stored bytes.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class StreamMapDiskRecord
    {
        [ProtoMember(1)] public int SchemaVersion { get; set; }
        [ProtoMember(2)] public int DrainX { get; set; }
        [ProtoMember(3)] public int DrainZ { get; set; }
        [ProtoMember(4)] public bool IsLargeScale { get; set; }
        [ProtoMember(5)] public int WidthPixels { get; set; }
        [ProtoMember(6)] public int HeightPixels { get; set; }
        [ProtoMember(7)] public int MaxStreamSizeInChunks { get; set; }
        [ProtoMember(8)] public int BlockColumnsPerPixel { get; set; }
        [ProtoMember(9)] public bool IsRiverDrainStream { get; set; }
        [ProtoMember(10)] public bool BraidedStreamEnabled { get; set; }
        [ProtoMember(11)] public bool MeanderingEnabled { get; set; }
        [ProtoMember(12)] public bool MeanderDirectionFlipped { get; set; }

        [ProtoMember(13)] public StreamLayerPairRecord BlendedBed { get; set; }
        [ProtoMember(14)] public StreamLayerPairRecord BlendedBank { get; set; }
        [ProtoMember(15)] public StreamLayerPairRecord BlendedValley { get; set; }
        [ProtoMember(16)] public StreamLayerPairRecord MainBed { get; set; }
        [ProtoMember(17)] public StreamLayerPairRecord MainBank { get; set; }
        [ProtoMember(18)] public StreamLayerPairRecord MainValley { get; set; }
        [ProtoMember(19)] public CompressedLayerRecord MainStreamMouthFadeAlpha { get; set; }
        [ProtoMember(20)] public CompressedLayerRecord BedHistoricalPathIndex { get; set; }

        /// <summary>
        /// Each curve array is its own repeated field. protobuf-net reads an array written empty
        /// back as null, so readers should handle null here.
        /// </summary>
        [ProtoMember(21)] public float[] CurvePointsXY { get; set; }
        [ProtoMember(22)] public float[] CurvePointDistancesToEnd { get; set; }
        [ProtoMember(23)] public float[] CurvePointSmoothedSlopeDisplacements { get; set; }
        [ProtoMember(24)] public float[] CurvePointSmoothedHeightDifferences { get; set; }
        [ProtoMember(25)] public int[] CurvePointRawTerrainHeights { get; set; }
        [ProtoMember(26)] public float[] CurvePointPoolDepths { get; set; }

        // List of wrapped arrays, so each historical curve keeps its order
        [ProtoMember(27)] public List<HistoricalCurveRecord> HistoricalCurvePointsXY { get; set; }
    }

    /// <summary>
    /// Protobuf has no repeated field whose items are themselves repeated, so each historical
    /// curve's array is wrapped in its own message to be stored in a list.
    /// </summary>
    [ProtoContract]
    public class HistoricalCurveRecord
    {
        [ProtoMember(1)] public float[] PointsXY { get; set; }
    }

    [ProtoContract]
    public class StreamLayerPairRecord
    {
        [ProtoMember(1)] public CompressedLayerRecord Alpha { get; set; }
        [ProtoMember(2)] public CompressedLayerRecord Position { get; set; }
    }

    [ProtoContract]
    public class CompressedLayerRecord
    {
        [ProtoMember(1)] public int Width { get; set; }
        [ProtoMember(2)] public int Height { get; set; }
        [ProtoMember(3)] public int NumChunksX { get; set; }
        [ProtoMember(4)] public int NumChunksY { get; set; }
        [ProtoMember(5)] public List<CompressedSubChunkRecord> SubChunks { get; set; }
    }

    /// <summary>
    /// Each sub-chunk carries an IsEmpty flag beside its Bytes. An empty Bytes array comes back as
    /// null after a round trip.
    /// </summary>
    [ProtoContract]
    public class CompressedSubChunkRecord
    {
        [ProtoMember(1)] public bool IsEmpty { get; set; }
        [ProtoMember(2)] public byte[] Bytes { get; set; }
    }
}
