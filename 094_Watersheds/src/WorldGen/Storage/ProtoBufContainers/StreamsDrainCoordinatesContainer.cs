/*
 * Holds a set of stream drain coordinates and converts it to and from a protobuf List, because the
 * live ConcurrentHashSet is not written directly. BeforeSerialization copies the set into the
 * ProtoMember(2) list, and AfterDeserialization rebuilds the set from it, collapsing repeated
 * coordinates. Reading or replacing the set reference, ClearData and both hooks pass _valueLock to
 * WithLock. The hooks skip it when the owner's ReaderWriterLockSlim write lock is held on the
 * calling thread.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Threading;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class StreamsDrainCoordinatesContainer<TCoordinate> : LockAble<StreamsDrainCoordinatesContainer<TCoordinate>> where TCoordinate : struct, IChunkCoordinate
    {
        // Wire parent lock in BOTH containers so BeforeSerialization
        // never tries to WithLock the child independently from the outer write lock.
        private ReaderWriterLockSlim? _parentLock;
        internal void SetParentLock(ReaderWriterLockSlim parentLock) => _parentLock = parentLock;



        [ProtoMember(1)]
        public int Version { get; set; }

        [ProtoMember(2)]
        private List<TCoordinate> _concurrentHashSetOfStreamDrainCoordinates { get; set; } = new();

        private ConcurrentHashSet<TCoordinate> _value = new();
        private readonly object _valueLock = new();

        public StreamsDrainCoordinatesContainer()
        {
            Version = 5;
        }

        /// <summary>
        /// Hands out the live set itself, so callers add to it and remove from it directly.
        /// </summary>
        public ConcurrentHashSet<TCoordinate> Value
        {
            get => WithLock(_valueLock, () =>
            {
                // If the setter stored null, the getter rebuilds a set from the last wire list
                // instead of returning null.
                if (_value == null)
                {
                    _value = new();
                    if (_concurrentHashSetOfStreamDrainCoordinates != null)
                    {
                        foreach (var item in _concurrentHashSetOfStreamDrainCoordinates)
                        {
                            _value.TryAdd(item);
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
                    // Clearing first stops repeated serializations from writing coordinates twice.
                    // The list takes the set's enumeration order.
                    _concurrentHashSetOfStreamDrainCoordinates.Clear();
                    foreach (var item in _value) _concurrentHashSetOfStreamDrainCoordinates.Add(item);
                });
            }
            else
            {
                _concurrentHashSetOfStreamDrainCoordinates.Clear();
                foreach (var item in _value) _concurrentHashSetOfStreamDrainCoordinates.Add(item);
            }
        }

        [ProtoAfterDeserialization]
        private void AfterDeserialization()
        {
            if (_value == null) _value = new ConcurrentHashSet<TCoordinate>();
            // Without a wire list there is nothing to restore, so the current set is kept as it
            // is.
            if (_concurrentHashSetOfStreamDrainCoordinates == null) return;

            if (_parentLock?.IsWriteLockHeld != true)
            {
                WithLock(_valueLock, () =>
                {
                    _value.Clear();
                    foreach (var item in _concurrentHashSetOfStreamDrainCoordinates) _value.TryAdd(item);
                });
            }
            else
            {
                _value.Clear();
                foreach (var item in _concurrentHashSetOfStreamDrainCoordinates) _value.TryAdd(item);
            }
        }

        /// <summary>
        /// Clears both the live data and the pending snapshot. Both are cleared under
        /// the lock.
        /// </summary>
        public void ClearData()
        {
            WithLock(_valueLock, () =>
            {
                _value.Clear();
                _concurrentHashSetOfStreamDrainCoordinates.Clear();
            });
        }
    }
}
