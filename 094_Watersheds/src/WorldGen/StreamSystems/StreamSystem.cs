using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;
using Watersheds.WorldGen.Storage.ProtoBufContainers;

namespace Watersheds.WorldGen.StreamSystems {
    /// <summary>
    /// Stream system rooted at one drain chunk, holding its main stream, tributaries, flow,
    /// validity and truncation history. Each field has its own lock object, so reading two
    /// properties in turn is not one atomic snapshot.
    /// </summary>
    [ProtoContract]
    public class StreamSystem<TCoordinate> : LockAble<StreamSystem<TCoordinate>> where TCoordinate : struct, IChunkCoordinate {
        /// <summary>
        /// Reference to the parent StreamMap's lock for coordinated locking
        /// </summary>
        private ReaderWriterLockSlim? _parentLock;

        /// <summary>
        /// Sets the parent StreamMap's lock for coordinated locking
        /// </summary>
        /// <param name="parentLock">The parent StreamMap's lock</param>
        internal void SetParentLock(ReaderWriterLockSlim parentLock) {
            // Stored so the main stream container can be handed the same lock each time it is
            // fetched.
            _parentLock = parentLock;
        }
        [ProtoMember(1)]
        public int Version { get; set; }
        private readonly object _totalFlowLock = new object();
        [ProtoMember(2)]
        private double _totalFlow = 0;
        public double TotalFlow {
            // TotalFlow is the sum of the flow of each main stream chunk added through
            // AddMainStreamChunkCoord.
            get => WithLock(_totalFlowLock, () => _totalFlow);
            set => WithLock(_totalFlowLock, () => _totalFlow = value);
        }

        [ProtoMember(3)]
        public TCoordinate DrainCoordinate { get; init; }

        [ProtoMember(4)]
        private readonly MainStreamChunkCoordinatesContainer<TCoordinate> _mainStreamChunkCoordinatesContainer = new MainStreamChunkCoordinatesContainer<TCoordinate>();
        private readonly object _mainStreamChunkCoordinatesContainerLock = new object();
        public MainStreamChunkCoordinatesContainer<TCoordinate> MainStreamChunkCoordinatesContainer {
            // The parent lock is pushed into the container on every read, so a container restored
            // from protobuf picks it up before first use.
            get => WithLock(_mainStreamChunkCoordinatesContainerLock, () => {
                // _parentLock may still be null here if SetParentLock has not been called yet.
                _mainStreamChunkCoordinatesContainer.SetParentLock(this._parentLock);
                return _mainStreamChunkCoordinatesContainer;
            });
        }

        /// <summary>
        /// Starts equal to DrainCoordinate and moves to each newly added main stream chunk, so a
        /// new chunk is always checked against this coordinate.
        /// </summary>
        [ProtoMember(5)]
        /// <summary>
        /// Last known main stream coordinate of this stream system in the direction away from the drain
        /// </summary>
        private TCoordinate _topOfMainStreamCoordinate { get; set; } = new();

        private readonly object _topOfMainStreamCoordinateLock = new object();

        public TCoordinate TopOfMainStreamCoordinate {
            get => WithLock(_topOfMainStreamCoordinateLock, () => _topOfMainStreamCoordinate);
            set => WithLock(_topOfMainStreamCoordinateLock, () => _topOfMainStreamCoordinate = value);
        }

        /// <summary>
        /// Synchronization lock for adding influences to this stream (both local and received from tributaries)
        /// Prevents race conditions during influence propagation
        /// </summary>
        public readonly object influenceAdditionLock = new object();

        [ProtoMember(6)]
        public volatile bool validationComplete;

        /// <summary>
        /// If not true, should cause downstream main streams to cease generation asap after reaching a top or cancellation.
        /// </summary>
        [ProtoMember(7)]
        public ValidToGenerate _validToGenerate = new ValidToGenerate();
        private readonly object _validToGenerateLock = new object();
        /// <summary>
        /// The getter returns the shared ValidToGenerate instance, not a copy, so changes to its
        /// Status affect this stream directly.
        /// </summary>
        public ValidToGenerate Validation {
            get => WithLock(_validToGenerateLock, () => _validToGenerate);
            set => WithLock(_validToGenerateLock, () => _validToGenerate = value);
        }
        /// <summary>
        /// Persisted counter used to detect artificially deep chains of stronger streams.
        /// Stores depth - 1.
        /// </summary>
        [ProtoMember(8), DefaultValue(-1)]
        private int _strongerStreamChainDepth = -1;
        private readonly object _strongerStreamChainDepthLock = new object();
        /// <summary>
        /// Holds depth minus one, so the default of -1 means a depth of zero, and a value of 2
        /// means a chain three streams deep.
        /// </summary>
        public int StrongerStreamChainDepth {
            get => WithLock(_strongerStreamChainDepthLock, () => _strongerStreamChainDepth);
            set => WithLock(_strongerStreamChainDepthLock, () => _strongerStreamChainDepth = value);
        }

        private readonly object _conflictingStreamsLock = new object();
        /// <summary>
        /// Dictionary of other streams and the conflict coordinate with those streams.
        /// </summary>
        private Dictionary<StreamSystem<TCoordinate>, TCoordinate>? _conflictingStreams = null;
        /// <summary>
        /// Stays null until assigned, and the getter does not create an empty dictionary, so
        /// callers must handle null.
        /// </summary>
        public Dictionary<StreamSystem<TCoordinate>, TCoordinate> ConflictingStreams {
            get => WithLock(_conflictingStreamsLock, () => _conflictingStreams);
            set => WithLock(_conflictingStreamsLock, () => _conflictingStreams = value);
        }

        [ProtoMember(9)]
        private List<TributaryStream<TCoordinate>> _tributaryStreams = new List<TributaryStream<TCoordinate>>();
        private readonly object _tributaryStreamsLock = new object();
        /// <summary>
        /// A null list from deserialization or from the setter is replaced by an empty list, so
        /// callers never receive null.
        /// </summary>
        public List<TributaryStream<TCoordinate>> TributaryStreams {
            get {
                return WithLock(_tributaryStreamsLock, () => _tributaryStreams ??= []);
            }
            set {
                WithLock(_tributaryStreamsLock, () => _tributaryStreams = value ?? []);
            }
        }

        /// <summary>
        /// A professional approach to truncation history where events capture the exact state at the time of truncation.
        /// This ensures we can always reconstruct the correct pre-truncation state, regardless of future results.
        /// </summary>
        [ProtoMember(10)]
        private readonly List<TruncationEvent<TCoordinate>> _truncationsReceivedHistory = new List<TruncationEvent<TCoordinate>>();
        private readonly object _truncationsReceivedHistoryLock = new object();
        public List<TruncationEvent<TCoordinate>> TruncationsReceivedHistory {
            // Returns a copy, so editing the returned list does not change the history; use
            // AddReceivedTruncation to record an event.
            get => WithLock(_truncationsReceivedHistoryLock, () => new List<TruncationEvent<TCoordinate>>(_truncationsReceivedHistory));
        }
        public void AddReceivedTruncation(TruncationEvent<TCoordinate> truncation) {
            WithLock(_truncationsReceivedHistoryLock, () => {
                _truncationsReceivedHistory.Add(truncation);
            });
        }
        /// <summary>
        /// Sometimes a stream chunk is met with a claim over it by another stream.  If another stream is stronger, this
        /// stream gets truncated.  That counts as a cancellation.  A professional approach to truncation history where
        /// events capture the exact state at the time of truncation.  This ensures we can always reconstruct the correct
        /// pre-truncation state, regardless of future results.
        /// </summary>
        [ProtoMember(11)]
        private readonly List<TruncationEvent<TCoordinate>> _truncationsCausedHistory = new List<TruncationEvent<TCoordinate>>();
        private readonly object _truncationsCausedHistoryLock = new object();

        public List<TruncationEvent<TCoordinate>> TruncationsCausedHistory {
            // Returns a copy, so editing the returned list does not change the history; use
            // AddCausedTruncation to record an event.
            get => WithLock(_truncationsCausedHistoryLock, () => new List<TruncationEvent<TCoordinate>>(_truncationsCausedHistory));
        }
        public void AddCausedTruncation(TruncationEvent<TCoordinate> truncation) {
            WithLock(_truncationsCausedHistoryLock, () => {
                _truncationsCausedHistory.Add(truncation);
            });
        }

        [ProtoContract]
        public class ValidToGenerate : LockAble<ValidToGenerate> {
            [ProtoMember(1)]
            public int Version { get; set; }
            /// <summary>
            /// The ProtoEnum names give each value a stable name, and the enum order still fixes
            /// each value's number.
            /// </summary>
            [ProtoContract]
            public enum OverrideType {
                /// <summary>
                /// This stream begins on the same chunk where a stronger stream has
                /// this stream's previous source chunk as part of its main stream.
                /// </summary>
                [ProtoEnum(Name = "ByLargerStream")]
                ByLargerStream,
                /// <summary>
                /// This stream is at its maximum allowed length and remains shorter than the minimum stream length.
                /// </summary>
                [ProtoEnum(Name = "TooShort")]
                TooShort,
                /// <summary>
                /// Assume valid until determined otherwise.
                /// </summary>
                [ProtoEnum(Name = "Valid")]
                Valid,
                /// <summary>
                /// Default value.  Don't trust it.
                /// </summary>
                [ProtoEnum(Name = "NotYetDetermined")]
                NotYetDetermined,
                /// <summary>
                /// This stream is likely a tributary stream waiting to be spliced on properly.
                /// </summary>

                [ProtoEnum(Name = "InvalidStream")]
                InvalidStream,
                /// <summary>
                /// This stream terminated because it encountered unused land but it is so close to a bounds 
                /// that it likely would have generated a longer stream if it were allowed to try a little
                /// bit longer.
                /// </summary>
                [ProtoEnum(Name = "NearOutOfBoundsArea")]
                NearOutOfBoundsArea,
                /// <summary>
                /// Stream was truncated by a stronger stream chain that terminated longer than allowed.
                /// </summary>
                [ProtoEnum(Name = "ByStrongerStreamChainSafeguard")]
                ByStrongerStreamChainSafeguard,
                /// <summary>
                /// Stream continues beyond chunk containing the large scale stream enhancement process.
                /// </summary>
                [ProtoEnum(Name = "ByLargeScaleStream")]
                ByLargeScaleStream,
            }
            private readonly object _statusLock = new object();
            [ProtoMember(2, IsRequired = true)]
            private OverrideType _status = OverrideType.NotYetDetermined;
            public OverrideType Status {
                get => WithLock(_statusLock, () => _status);
                set => WithLock(_statusLock, () => _status = value);
            }
            private readonly object _firstOverriddenAtLock = new object();
            [ProtoMember(3)]
            private TCoordinate _firstOverriddenAt;
            public TCoordinate FirstOverriddenAt {
                get => WithLock(_firstOverriddenAtLock, () => _firstOverriddenAt);
                set => WithLock(_firstOverriddenAtLock, () => _firstOverriddenAt = value);
            }
            private readonly object _drainCoordinateOfOverridingChunkLock = new object();
            [ProtoMember(4)]
            private TCoordinate _drainCoordinateOfOverridingChunk;
            public TCoordinate DrainCoordinateOfOverridingChunk {
                get => WithLock(_drainCoordinateOfOverridingChunkLock, () => _drainCoordinateOfOverridingChunk);
                set => WithLock(_drainCoordinateOfOverridingChunkLock, () => _drainCoordinateOfOverridingChunk = value);
            }
            private readonly object _totalFlowOfOverridingChunkLock = new object();
            [ProtoMember(5)]
            private double _totalFlowOfOverridingChunk;
            public double TotalFlowOfOverridingChunk {
                get => WithLock(_totalFlowOfOverridingChunkLock, () => _totalFlowOfOverridingChunk);
                set => WithLock(_totalFlowOfOverridingChunkLock, () => _totalFlowOfOverridingChunk = value);
            }

            /// <summary>
            /// Status starts as NotYetDetermined until a validation pass sets it.
            /// </summary>
            public ValidToGenerate() {
                Version = 5;
            }
        }

        // Used by deserialization.
        internal StreamSystem() {
            Version = 5;
        }

        public StreamSystem(StreamChunkSection<TCoordinate> drainSection) {
            Version = 5;
            DrainCoordinate = drainSection.worldChunkCoordinate;
            TopOfMainStreamCoordinate = drainSection.worldChunkCoordinate;
            // The container is still empty at this point, so the drain goes through the branch
            // that skips the adjacency check.
            AddMainStreamChunkCoord(drainSection);
        }

        public bool AddMainStreamChunkCoord(StreamChunkSection<TCoordinate> mainStreamChunkSection) {
            // A stream already at MAX_STREAM_LENGTH takes no more chunks, and TotalFlow is left
            // unchanged.
            if (MainStreamChunkCoordinatesContainer.Count >= WatershedsConfigAccess.MAX_STREAM_LENGTH) {
                return false;
            }

            TCoordinate coordinate = mainStreamChunkSection.worldChunkCoordinate;
            
            // If container is empty, add without adjacency check (handles reconstruction case)
            if (MainStreamChunkCoordinatesContainer.Count == 0) {
                MainStreamChunkCoordinatesContainer.TryAdd(mainStreamChunkSection);
                TopOfMainStreamCoordinate = coordinate;
                TotalFlow += mainStreamChunkSection.flow;
                return true;
            }

            // Duplicates are rejected before the adjacency check, so a coordinate is never counted
            // twice in TotalFlow.
            if (MainStreamChunkCoordinatesContainer.Contains(coordinate)) {
                return false;
            }

            // Check adjacency to top of main stream
            if (!AreChunksAdjacent(TopOfMainStreamCoordinate, coordinate)) {
                return false;
            }

            // The top and TotalFlow change only after the add succeeds, so a failed add leaves
            // both as they were.
            if (!MainStreamChunkCoordinatesContainer.TryAdd(mainStreamChunkSection)) {
                return false;
            }

            // Update properties immediately
            TopOfMainStreamCoordinate = coordinate;
            TotalFlow += mainStreamChunkSection.flow;
            return true;
        }

        /// <summary>
        /// Only the four edge neighbours count. For example, (3,4) and (4,4) are adjacent, but
        /// (3,4) and (4,5) are diagonal and are not.
        /// </summary>
        private static bool AreChunksAdjacent(TCoordinate a, TCoordinate b) {
            int dx = Math.Abs(a.X - b.X);
            int dz = Math.Abs(a.Z - b.Z);
            bool adjacent = (dx == 1 && dz == 0) ||
                   (dx == 0 && dz == 1);

            return adjacent;
        }
    }
}
