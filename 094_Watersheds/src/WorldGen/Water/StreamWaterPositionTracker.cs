/*
 * Keeps stream water block records in a thread-safe first-in, first-out queue. Any thread may call
 * Add, and consumers call TryGetNext until it returns false.
 */
using System.Collections.Concurrent;
using Watersheds.WorldGen.WatershedGenerationPipeline.WaterFlowStages;

namespace Watersheds.WorldGen.Water
{
    public class StreamWaterPositionTracker
    {
        private readonly ConcurrentQueue<StreamWaterBlockInfo> streamWaterBlocks = new ConcurrentQueue<StreamWaterBlockInfo>();

        public void Add(StreamWaterBlockInfo info)
        {
            streamWaterBlocks.Enqueue(info);
        }

        public bool TryGetNext(out StreamWaterBlockInfo blockInfo)
        {
            return streamWaterBlocks.TryDequeue(out blockInfo);
        }

        /// <summary>
        /// This is only a snapshot, because another thread may add a record right after it reads
        /// true.
        /// </summary>
        public bool IsEmpty => streamWaterBlocks.IsEmpty;
    }
}
