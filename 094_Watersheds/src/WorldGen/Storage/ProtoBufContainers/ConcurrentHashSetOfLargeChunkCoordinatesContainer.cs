/*
 * Lets protobuf store a ConcurrentHashSet of LargeChunkMapCoordinate values by copying it into a
 * List written as member 2, next to a Version member. Before serialization the list is rebuilt
 * from the set, and after deserialization the set is rebuilt from the list. Both copies are made
 * under _valueLock, unless an owner's ReaderWriterLockSlim given through SetParentLock has its
 * write lock held by the current thread; then the copy runs without _valueLock. Value rebuilds a
 * null set from the list on demand.
 */
using System.Collections.Generic;
using ProtoBuf;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers;

/// <summary>
/// A ConcurrentHashSet is not serializable, so this acts as a very thin wrapper for a serializable container of LargeChunkMapCoordinates.
/// </summary>
[ProtoContract]
public class ConcurrentHashSetOfLargeChunkCoordinatesContainer : LockAble<ConcurrentHashSetOfLargeChunkCoordinatesContainer> {
    private System.Threading.ReaderWriterLockSlim _parentLock;

    /// <summary>
    /// Until this is called, _parentLock is null, the write-held checks are false, and the hooks
    /// always take _valueLock.
    /// </summary>
    internal void SetParentLock(System.Threading.ReaderWriterLockSlim parentLock) {
        _parentLock = parentLock;
    }

    [ProtoMember(1)]
    public int Version { get; set; }

    [ProtoMember(2)]
    private List<LargeChunkMapCoordinate> _concurrentHashSetOfLargeChunkCoordinates { get; set; } = new List<LargeChunkMapCoordinate>();

    private ConcurrentHashSet<LargeChunkMapCoordinate> _value = new ConcurrentHashSet<LargeChunkMapCoordinate>();

    private readonly object _valueLock = new();

    public ConcurrentHashSetOfLargeChunkCoordinatesContainer() {
        // A deserialized Version replaces this starting value.
        this.Version = 5;
    }

    public ConcurrentHashSet<LargeChunkMapCoordinate> Value {
        get { return WithLock(_valueLock, () => {
            if (_value == null) {
                // Handle the case where Value is null (this happens when the array is deserialized and empty).
                _value = new ConcurrentHashSet<LargeChunkMapCoordinate>();
                // A null list leaves the new set empty. Duplicate coordinates in the list collapse
                // into one entry through TryAdd.
                if (_concurrentHashSetOfLargeChunkCoordinates != null) {
                    // Synchronize ConcurrentHashSetOfLargeChunkCoordinates to Value
                    foreach (var coordinate in _concurrentHashSetOfLargeChunkCoordinates) {
                        _value.TryAdd(coordinate);
                    }
                }
            }

            return _value;
        });
        }
        // Assigning null is allowed, and the next get rebuilds a set from the list.
        set { WithLock(_valueLock, () => _value = value); }
    }

    [ProtoBeforeSerialization]
    private void BeforeSerialization() {
        if (_parentLock?.IsWriteLockHeld == true) {
            // Parent lock is already held, call directly
            _concurrentHashSetOfLargeChunkCoordinates.Clear();
            foreach (var largeChunkMapCoordinate in this._value) {
                _concurrentHashSetOfLargeChunkCoordinates.Add(largeChunkMapCoordinate);
            }

            return;
        }

        WithLock(_valueLock, () => {
            _concurrentHashSetOfLargeChunkCoordinates.Clear();
            foreach (var largeChunkMapCoordinate in this._value) {
                _concurrentHashSetOfLargeChunkCoordinates.Add(largeChunkMapCoordinate);
            }
        });
    }

    [ProtoAfterDeserialization]
    private void AfterDeserialization() {
        // Makes sure a set exists before it is refilled from the deserialized list.
        if (this._value == null) {
            this._value = new ConcurrentHashSet<LargeChunkMapCoordinate>();
        }

        if (_parentLock?.IsWriteLockHeld == true) {
            // Parent lock is already held, call directly
            _value.Clear();
            foreach (var coordinate in this._concurrentHashSetOfLargeChunkCoordinates) {
                _value.TryAdd(coordinate);
            }

            return;
        }

        WithLock(_valueLock, () => {
            _value.Clear();
            foreach (var coordinate in this._concurrentHashSetOfLargeChunkCoordinates) {
                _value.TryAdd(coordinate);
            }
        });
    }

    public void ClearData() {
        // The set and the list are both cleared under _valueLock.
        WithLock(_valueLock, () => {
            _value.Clear();
            this._concurrentHashSetOfLargeChunkCoordinates.Clear();
        });
    }
}
