/*
 * Keeps one tributary's chunk path as a serializable list that starts at the chunk joining the
 * main stream and grows toward the source. SourcePoint follows whichever chunk was appended last.
 * After protobuf deserialization, ConnectionPointChunk is reset from the first path entry. The
 * helper methods expose the path's four-way neighbours and a fresh concurrent-set copy of the
 * path.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;

namespace Watersheds.WorldGen.StreamSystems {
    [ProtoContract]
    public class TributaryStream<TCoordinate> where TCoordinate : IChunkCoordinate {
        [ProtoMember(1)]
        public int Version { get; set; }
        [ProtoMember(2)]
        public TCoordinate ConnectionPointChunk { get; set; }
        /// <summary>
        /// The entire path of this stream; starting with the first chunk in this tributary stream and ending with the connection chunk
        /// with the main stream.
        /// </summary>
        [ProtoMember(3)]
        private List<StreamChunkSection<TCoordinate>> _streamPath = new List<StreamChunkSection<TCoordinate>>();
        /// <summary>
        /// Never yields null: a null backing list is replaced lazily on read, and assigning null
        /// stores a new empty list instead.
        /// </summary>
        public List<StreamChunkSection<TCoordinate>> StreamPath {
            get {
                return _streamPath ??= new List<StreamChunkSection<TCoordinate>>();
            } set {
                _streamPath = value ?? new List<StreamChunkSection<TCoordinate>>();
            }
        }
        [ProtoMember(4)]
        public bool IsValid { get; set; }
        [ProtoMember(5)]
        public TCoordinate SourcePoint { get; set; }
        [ProtoMember(6)]
        public TributarySide Side { get; set; }

        public TributaryStream() {
            Version = 5;
        }

        /// <summary>
        /// The path begins with only the connection section. SourcePoint keeps its default value
        /// until AddChunkToPath is called, and IsValid starts false.
        /// </summary>
        public TributaryStream(StreamChunkSection<TCoordinate> connectionSection) {
            Version = 5;
            ConnectionPointChunk = connectionSection.worldChunkCoordinate;
            StreamPath = new List<StreamChunkSection<TCoordinate>> { connectionSection };
            IsValid = false;
            Side = TributarySide.Unspecified;
        }

        /// <summary>
        /// Forces ConnectionPointChunk to match path index 0 after loading; a null or empty path
        /// leaves the stored value unchanged.
        /// </summary>
        [ProtoAfterDeserialization]
        private void RealignConnectionPointChunk() {
            // Realign ConnectionPointChunk if it's not aligned (fixes alignment when skipping chunks)
            if (_streamPath != null && _streamPath.Count > 0) {
                TCoordinate actualConnectionPoint = _streamPath[0].worldChunkCoordinate;
                if (!actualConnectionPoint.Equals(this.ConnectionPointChunk)) {
                    this.ConnectionPointChunk = actualConnectionPoint;
                }
            }
        }
        /// <summary>
        /// Appends at the source end, so index 0 stays the connection chunk and the last entry is
        /// the newest source; duplicates are not rejected.
        /// </summary>
        public void AddChunkToPath(StreamChunkSection<TCoordinate> streamSection) {
            StreamPath.Add(streamSection);
            SourcePoint = streamSection.worldChunkCoordinate;
        }

        /// <summary>
        /// Merges the east, west, south and north neighbours of every path chunk into one set. Path
        /// chunks themselves appear whenever they border another path chunk; for a two-chunk path
        /// A–B, B is included as A's neighbour.
        /// </summary>
        public HashSet<TCoordinate> GetAdjacentChunks() {
            HashSet<TCoordinate> adjacentChunks = new HashSet<TCoordinate>();
            foreach (StreamChunkSection<TCoordinate> streamChunkSection in this.StreamPath) {
                TCoordinate streamSectionCoordinate = streamChunkSection.worldChunkCoordinate;
                adjacentChunks.Add((TCoordinate)streamSectionCoordinate.East());
                adjacentChunks.Add((TCoordinate)streamSectionCoordinate.West());
                adjacentChunks.Add((TCoordinate)streamSectionCoordinate.South());
                adjacentChunks.Add((TCoordinate)streamSectionCoordinate.North());
            }
            return adjacentChunks;
        }

        /// <summary>
        /// Builds a new set on every call, so equal sections collapse into one entry and later path
        /// changes are not reflected.
        /// </summary>
        public ConcurrentHashSet<StreamChunkSection<TCoordinate>> GetStreamPathAsHashSet() {
            ConcurrentHashSet<StreamChunkSection<TCoordinate>> result = new ConcurrentHashSet<StreamChunkSection<TCoordinate>>();
            foreach (var streamSection in this.StreamPath) {
                result.TryAdd(streamSection);
            }
            return result;
        }
    }
}
