using ProtoBuf;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems {
    /// <summary>
    /// Snapshot of both streams at the moment one truncated the other, so the state before
    /// truncation can be rebuilt later.
    /// </summary>
    [ProtoContract]
    public class TruncationEvent<TCoordinate> where TCoordinate : struct, IChunkCoordinate {
        /// <summary>
        /// The source coordinate of the stream BEFORE this truncation occurred
        /// </summary>
        [ProtoMember(1)]
        public TCoordinate PreTruncationSourceCoordinate { get; set; }

        /// <summary>
        /// The source coordinate of the stream AFTER this truncation occurred
        /// </summary>
        [ProtoMember(2)]
        public TCoordinate PostTruncationSourceCoordinate { get; set; }

        /// <summary>
        /// The coordinate where the stream conflict occurred
        /// </summary>
        [ProtoMember(3)]
        public TCoordinate ConflictCoordinate { get; set; }

        /// <summary>
        /// The drain coordinate of the stronger stream that caused this truncation
        /// </summary>
        [ProtoMember(4)]
        public TCoordinate StrongerStreamDrainCoordinate { get; set; }

        /// <summary>
        /// Paired with StrongerStreamDrainCoordinate, so an event names both streams taking part.
        /// </summary>
        [ProtoMember(5)]
        public TCoordinate WeakerStreamDrainCoordinate { get; set; }

        /// <summary>
        /// Flow of the other stream in the conflict, kept apart from this stream's own pre- and
        /// post-truncation flows.
        /// </summary>
        [ProtoMember(6)]
        public double OtherStreamTotalFlow {  get; set; }

        /// <summary>
        /// The total flow of this stream BEFORE the truncation
        /// </summary>
        [ProtoMember(7)]
        public double PreTruncationTotalFlow { get; set; }

        /// <summary>
        /// The total flow of this stream AFTER the truncation
        /// </summary>
        [ProtoMember(8)]
        public double PostTruncationTotalFlow { get; set; }

        /// <summary>
        /// The length of the main stream BEFORE the truncation
        /// </summary>
        [ProtoMember(9)]
        public int PreTruncationLength { get; set; }

        /// <summary>
        /// The length of the main stream AFTER the truncation
        /// </summary>
        [ProtoMember(10)]
        public int PostTruncationLength { get; set; }

        /// <summary>
        /// A parameterless constructor for protobuf-net; every field is set by the caller.
        /// </summary>
        public TruncationEvent() {}
    }
}
