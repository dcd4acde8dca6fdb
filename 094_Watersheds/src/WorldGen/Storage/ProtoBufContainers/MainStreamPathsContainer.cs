/*
 * Holds potential stream drain coordinates, grouped by stage, in a
 * PotentialStreamsDrainCoordinatesByStageContainer that protobuf stores as field 2. The
 * constructor seeds an empty set for every stage up to the configured distance. The property gives
 * this container's parent lock to the child before handing it out, so the child's serialization
 * hooks can see whether that write lock is held.
 */
using ProtoBuf;
using System.Threading;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.Storage.ProtoBufContainers
{
    [ProtoContract]
    public class MainStreamPathsContainer<TCoordinate> : LockAble<MainStreamPathsContainer<TCoordinate>> where TCoordinate : struct, IChunkCoordinate
    {
        private ReaderWriterLockSlim? _parentLock;

        internal void SetParentLock(ReaderWriterLockSlim parentLock)
        {
            _parentLock = parentLock;
        }

        [ProtoMember(2)]
        public readonly PotentialStreamsDrainCoordinatesByStageContainer<TCoordinate> _potentialStreamsDrainCoordinatesByStageContainer = new();
        private readonly object _potentialStreamsDrainCoordinatesByStageContainerLock = new();

        [ProtoMember(1)]
        public int Version { get; set; }

        public MainStreamPathsContainer()
        {
            Version = 5;
            // Example: a distance of 3 creates stages 0, 1 and 2. TryAdd leaves a stage alone if
            // it is already present.
            for (int stage = 0; stage < WatershedsConfigAccess.MAIN_STREAM_PATH_ITERATION_DISTANCE; stage++)
            {
                _potentialStreamsDrainCoordinatesByStageContainer.Value.TryAdd(stage, new());
            }
        }

        public PotentialStreamsDrainCoordinatesByStageContainer<TCoordinate> PotentialStreamsDrainCoordinatesByStageContainer
        {
            get => WithLock(_potentialStreamsDrainCoordinatesByStageContainerLock, () =>
            {
                _potentialStreamsDrainCoordinatesByStageContainer.SetParentLock(_parentLock);
                return _potentialStreamsDrainCoordinatesByStageContainer;
            });
        }
    }
}
