/*
 * Maps each stage number to a set of potential stream drain coordinates and converts that map to
 * and from a form protobuf can write. The live ConcurrentDictionary of ConcurrentHashSets is not
 * serialized directly. BeforeSerialization flattens it into a list of
 * StageStreamsDrainCoordinatesPair, one per stage with its coordinates copied into a List, and
 * AfterDeserialization rebuilds the dictionary from that list. Getting or replacing the dictionary
 * reference goes through _valueLock. The two hooks skip that lock when the parent
 * ReaderWriterLockSlim, passed in by MainStreamPathsContainer, has its write lock held on the
 * calling thread.
 */
using ProtoBuf;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class PotentialStreamsDrainCoordinatesByStageContainer<TCoordinate> : LockAble<PotentialStreamsDrainCoordinatesByStageContainer<TCoordinate>> where TCoordinate : struct, IChunkCoordinate
    {
        private ReaderWriterLockSlim? _parentLock;

        internal void SetParentLock(ReaderWriterLockSlim parentLock)
        {
            _parentLock = parentLock;
        }


        [ProtoMember(1)]
        public int Version { get; set; }


        [ProtoMember(2)]
        private readonly List<StageStreamsDrainCoordinatesPair> _serializedPotentialStreamsByStage = new();

        private ConcurrentDictionary<int, ConcurrentHashSet<TCoordinate>> _value = new();
        private readonly object _valueLock = new();

        public PotentialStreamsDrainCoordinatesByStageContainer()
        {
            Version = 5;
        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy, so callers change stage sets directly.
        /// Only getting or replacing the reference happens inside WithLock.
        /// </summary>
        public ConcurrentDictionary<int, ConcurrentHashSet<TCoordinate>> Value
        {
            get => WithLock(_valueLock, () =>
            {
                // If the setter stored null, the getter rebuilds the dictionary from the last
                // snapshot instead of returning null.
                if (_value == null)
                {
                    _value = new();
                    if (_serializedPotentialStreamsByStage != null)
                    {
                        // If a stage appears twice in the snapshot, the later entry wins because
                        // the indexer overwrites. A null coordinate list becomes an empty set.
                        foreach (var item in _serializedPotentialStreamsByStage)
                        {
                            // Unwrap the List back into your ConcurrentHashSet
                            _value[item.Stage] = item.StreamsDrainCoordinates != null
                                ? new ConcurrentHashSet<TCoordinate>(item.StreamsDrainCoordinates)
                                : new ConcurrentHashSet<TCoordinate>();
                        }
                    }
                }
                return _value;
            });
            set => WithLock(_valueLock, () => _value = value);
        }


        [ProtoBeforeSerialization]
        private void BeforeSerialization()
        {
            if (_parentLock?.IsWriteLockHeld != true)
            {
                WithLock(_valueLock, () =>
                {
                    // Clearing first stops repeated serializations from stacking old pairs. Stages
                    // are written in the dictionary's enumeration order, which need not follow
                    // stage number.
                    _serializedPotentialStreamsByStage.Clear();
                    foreach (var item in _value)
                    {
                        // The spread copies the set into a new List, so the pair does not share
                        // storage with the live set.
                        var pair = new StageStreamsDrainCoordinatesPair(item.Key, [.. item.Value]);
                        _serializedPotentialStreamsByStage.Add(pair);
                    }
                });
            }
            else
            {
                _serializedPotentialStreamsByStage.Clear();
                foreach (var item in _value)
                {
                    var pair = new StageStreamsDrainCoordinatesPair(item.Key, [.. item.Value]);
                    _serializedPotentialStreamsByStage.Add(pair);
                }
            }
        }

        [ProtoAfterDeserialization]
        private void AfterDeserialization()
        {
            if (_value == null)
                _value = new ConcurrentDictionary<int, ConcurrentHashSet<TCoordinate>>();

            // Without a snapshot list there is nothing to restore, and _value keeps whatever it
            // already holds.
            if (_serializedPotentialStreamsByStage == null) return;

            if (_parentLock?.IsWriteLockHeld != true)
            {
                WithLock(_valueLock, () =>
                {
                    // Clearing first means stages missing from the stored data are not carried
                    // over from before deserialization.
                    _value.Clear();
                    foreach (var item in _serializedPotentialStreamsByStage)
                    {
                        _value[item.Stage] = item.StreamsDrainCoordinates != null
                            ? new ConcurrentHashSet<TCoordinate>(item.StreamsDrainCoordinates)
                            : new ConcurrentHashSet<TCoordinate>();
                    }
                });
            }
            else
            {
                _value.Clear();
                foreach (var item in _serializedPotentialStreamsByStage)
                {
                    _value[item.Stage] = item.StreamsDrainCoordinates != null
                        ? new ConcurrentHashSet<TCoordinate>(item.StreamsDrainCoordinates)
                        : new ConcurrentHashSet<TCoordinate>();
                }
            }
        }

        /// <summary>
        /// Clears both the live data and the pending snapshot. Both are cleared under the lock.
        /// </summary>
        public void ClearData()
        {
            WithLock(_valueLock, () =>
            {
                _value.Clear();
                _serializedPotentialStreamsByStage.Clear();
            });
        }

        /// <summary>
        /// One stage and its drain coordinates as a protobuf message. It is built by
        /// BeforeSerialization and read back when the dictionary is rebuilt.
        /// </summary>
        [ProtoContract]
        public class StageStreamsDrainCoordinatesPair : LockAble<StageStreamsDrainCoordinatesPair>
        {
            [ProtoMember(1)]
            public int Version { get; set; }

            [ProtoMember(2)]
            private int _stage;
            public int Stage
            {
                // CompareExchange with 0 as both the new value and the comparand writes only when
                // the field already holds 0. It never changes the value and returns the current
                // value atomically.
                get => Interlocked.CompareExchange(ref _stage, 0, 0);
                set => Interlocked.Exchange(ref _stage, value);
            }

            [ProtoMember(3)]
            private List<TCoordinate> _streamsDrainCoordinates { get; set; }
            private readonly object _streamsDrainCoordinatesLock = new();

            /// <summary>
            /// Stores the given list reference without copying it. BeforeSerialization always
            /// passes a freshly built list.
            /// </summary>
            public StageStreamsDrainCoordinatesPair(int stage, List<TCoordinate> streamsDrainCoordinates)
            {
                Version = 5;
                _stage = stage;
                _streamsDrainCoordinates = streamsDrainCoordinates;
            }

            /// <summary>
            /// protobuf-net uses this constructor when reading pairs. _streamsDrainCoordinates
            /// stays null until field 3 is read, which is why readers check it for null.
            /// </summary>
            public StageStreamsDrainCoordinatesPair()
            {
                Version = 5;
            }

            public List<TCoordinate> StreamsDrainCoordinates
            {
                get => WithLock(_streamsDrainCoordinatesLock, () => _streamsDrainCoordinates);
                set => WithLock(_streamsDrainCoordinatesLock, () => _streamsDrainCoordinates = value);
            }
        }

    }
}
