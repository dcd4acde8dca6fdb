/*
 * Holds one chunk's share of a stream in a protobuf-serialised form: its world chunk coordinate,
 * height range, flow and an optional stream map coordinate. Only the stream map coordinate stays
 * writable after construction.
 */
using Watersheds.WorldGen.Coordinates;
using ProtoBuf;

namespace Watersheds.WorldGen.StreamSystems;

[ProtoContract]
public class StreamChunkSection<TCoordinate>
    where TCoordinate : IChunkCoordinate
{
    [ProtoMember(1)]
    public readonly TCoordinate worldChunkCoordinate;
    [ProtoMember(2)]
    public readonly float heightRange;
    [ProtoMember(3)]
    public PixelMapCoordinate? streamMapCoordinate;
    [ProtoMember(4)]
    public readonly double flow;

    public StreamChunkSection() { }

    public StreamChunkSection(
        TCoordinate worldChunkCoordinate,
        float heightRange,
        double flow,
        PixelMapCoordinate? streamMapCoordinate = null)
    {
        this.worldChunkCoordinate = worldChunkCoordinate;
        this.heightRange = heightRange;
        this.flow = flow;
        this.streamMapCoordinate = streamMapCoordinate;
    }

    /// <summary>
    /// Null is never equal. Otherwise only the chunk coordinate is compared, so height range, flow
    /// and map coordinate are ignored, matching GetHashCode below.
    /// </summary>
    public virtual bool Equals(StreamChunkSection<TCoordinate>? other)
        => other != null && worldChunkCoordinate.Equals(other.worldChunkCoordinate);

    public override int GetHashCode() => worldChunkCoordinate.GetHashCode();
}
