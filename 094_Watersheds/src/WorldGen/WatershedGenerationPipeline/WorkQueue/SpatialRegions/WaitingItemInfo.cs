using Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue;

namespace Watersheds.WorldGen.WatershedGenerationPipeline.WorkQueue.SpatialRegions
{
    /// <summary>
    /// Represents a work item that has been popped but is waiting for dependencies to complete.
    /// </summary>
    public class WaitingItemInfo
    {
        public readonly WorkItem Item;
        /// <summary>
        /// A public field so callers can decrement it with Interlocked; it reaches zero once, when
        /// the last dependency completes.
        /// </summary>
        public int RemainingDependencies;

        public WaitingItemInfo(WorkItem item, int dependencyCount)
        {
            Item = item;
            RemainingDependencies = dependencyCount;
        }
    }
}
