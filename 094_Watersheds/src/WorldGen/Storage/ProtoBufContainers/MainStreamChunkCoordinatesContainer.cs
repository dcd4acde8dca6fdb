/*
 * Keeps an ordered, duplicate-free list of stream chunk sections, keyed by each section's
 * worldChunkCoordinate, and carries it through protobuf. The live state is two collections kept in
 * step: _orderedList holds sections in insertion order and _uniqueSet holds their coordinates for
 * lookups and for rejecting repeats. Public members pass _valueLock to WithLock. Serialization
 * copies _orderedList into the ProtoMember(2) list, and deserialization rebuilds both live
 * collections from that list. When the owner's ReaderWriterLockSlim write lock is held on the
 * calling thread, both hooks skip _valueLock.
 */
using ProtoBuf;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.StreamSystems;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class MainStreamChunkCoordinatesContainer<TCoordinate> : LockAble<MainStreamChunkCoordinatesContainer<TCoordinate>>
        where TCoordinate : struct, IChunkCoordinate
    {
        /// <summary>
        /// Set by the owner through SetParentLock and null until then. While it is null, the check
        /// in both hooks comes out true, so they take _valueLock.
        /// </summary>
        private ReaderWriterLockSlim? _parentLock;

        internal void SetParentLock(ReaderWriterLockSlim parentLock)
        {
            _parentLock = parentLock;
        }

        [ProtoMember(1)]
        public int Version { get; set; }

        [ProtoMember(2)]
        private readonly List<StreamChunkSection<TCoordinate>> _serializedStreamChunkCoordinates = new List<StreamChunkSection<TCoordinate>>();

        /// <summary>
        /// _orderedList and _uniqueSet must hold the same coordinates. TryAdd, TruncateAt and
        /// AfterDeserialization change both inside the same locked block.
        /// </summary>
        private List<StreamChunkSection<TCoordinate>> _orderedList = new();
        private HashSet<TCoordinate> _uniqueSet = new();
        private readonly object _valueLock = new();

        public MainStreamChunkCoordinatesContainer()
        {
            Version = 5;
        }

        public int Count => WithLock(_valueLock, () => _orderedList.Count);

        public bool TryAdd(StreamChunkSection<TCoordinate> section)
        {
            return WithLock(_valueLock, () =>
            {
                // If the coordinate is already present, the add fails and the section is dropped,
                // even when its other data differs. The first section seen for a coordinate wins.
                if (_uniqueSet.Add(section.worldChunkCoordinate))
                {
                    _orderedList.Add(section);
                    return true;
                }
                return false;
            });
        }

        public bool Contains(TCoordinate coordinate)
        {
            return WithLock(_valueLock, () => _uniqueSet.Contains(coordinate));
        }

        public StreamChunkSection<TCoordinate> GetAt(int index)
        {
            return WithLock(_valueLock, () =>
            {
                if (index < 0 || index >= _orderedList.Count)
                    throw new System.ArgumentOutOfRangeException(nameof(index));
                return _orderedList[index];
            });
        }

        public IReadOnlyList<StreamChunkSection<TCoordinate>> GetOrderedSections()
        {
            // Returns a copy, so later adds or truncations don't change a list the caller already
            // holds.
            return WithLock(_valueLock, () => new List<StreamChunkSection<TCoordinate>>(_orderedList));
        }

        public IReadOnlyList<TCoordinate> GetOrderedCoordinates()
        {
            return WithLock(_valueLock, () => _orderedList.Select(s => s.worldChunkCoordinate).ToList());
        }

        public ConcurrentHashSet<StreamChunkSection<TCoordinate>> ToConcurrentHashSet()
        {
            return WithLock(_valueLock, () =>
            {
                var result = new ConcurrentHashSet<StreamChunkSection<TCoordinate>>();
                foreach (var item in _orderedList)
                {
                    result.TryAdd(item);
                }
                return result;
            });
        }

        public void TruncateAt(int lastIndexToKeep)
        {
            WithLock(_valueLock, () =>
            {
                // The valid range is 0 to Count-1, so an empty container throws for any value.
                // Passing Count-1 removes nothing.
                if (lastIndexToKeep < 0 || lastIndexToKeep >= _orderedList.Count)
                    throw new System.ArgumentOutOfRangeException(nameof(lastIndexToKeep));

                // Example: with 5 sections and lastIndexToKeep 2, removeCount is 2 and the loop
                // removes indexes 4 then 3, leaving indexes 0 through 2.
                int removeCount = _orderedList.Count - lastIndexToKeep - 1;
                if (removeCount > 0)
                {
                    // Walks from the end so RemoveAt never shifts an index still to be visited.
                    // Each removed coordinate also leaves _uniqueSet, so it can be added again
                    // later.
                    for (int i = _orderedList.Count - 1; i > lastIndexToKeep; i--)
                    {
                        _uniqueSet.Remove(_orderedList[i].worldChunkCoordinate);
                        _orderedList.RemoveAt(i);
                    }
                }
            });
        }

        [ProtoBeforeSerialization]
        private void BeforeSerialization()
        {
            // Only take the lock if the parent's write lock is NOT held on this same thread
            if (_parentLock?.IsWriteLockHeld != true)
            {
                WithLock(_valueLock, () =>
                {
                    // Clearing first stops a second serialization of the same instance from
                    // writing the sections twice.
                    _serializedStreamChunkCoordinates.Clear();
                    _serializedStreamChunkCoordinates.AddRange(_orderedList);
                });
            }
            else
            {
                // Parent write lock is held — safe to read directly without re-acquiring
                _serializedStreamChunkCoordinates.Clear();
                _serializedStreamChunkCoordinates.AddRange(_orderedList);
            }
        }

        [ProtoAfterDeserialization]
        private void AfterDeserialization()
        {
            if (_orderedList == null)
                _orderedList = new List<StreamChunkSection<TCoordinate>>();
            if (_uniqueSet == null)
                _uniqueSet = new HashSet<TCoordinate>();

            // With no snapshot list there is nothing to rebuild, and the live collections keep
            // their current contents.
            if (_serializedStreamChunkCoordinates == null) return;

            if (_parentLock?.IsWriteLockHeld != true)
            {
                WithLock(_valueLock, () =>
                {
                    _orderedList.Clear();
                    _uniqueSet.Clear();
                    foreach (var item in _serializedStreamChunkCoordinates)
                    {
                        // Coordinates repeated in the stored data collapse to their first
                        // occurrence, the same rule TryAdd keeps.
                        if (_uniqueSet.Add(item.worldChunkCoordinate))
                        {
                            _orderedList.Add(item);
                        }
                    }
                });
            }
            else
            {
                _orderedList.Clear();
                _uniqueSet.Clear();
                foreach (var item in _serializedStreamChunkCoordinates)
                {
                    if (_uniqueSet.Add(item.worldChunkCoordinate))
                    {
                        _orderedList.Add(item);
                    }
                }
            }
        }
    }
}
