using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
    public abstract partial class StreamMapBase<TCoordinate>
    {
        /// <summary>The largest height range among this stream's chunk sections within a Manhattan radius of a chunk (0 when none lies there).</summary>
        protected double GetMaxHeightRangeInManhattanRadius(TCoordinate center, int radius)
        {
            double max = 0;
            foreach (var section in streamMapChunkSections)
            {
                var c = section.worldChunkCoordinate;
                if (Math.Abs(c.X - center.X) + Math.Abs(c.Z - center.Z) <= radius && section.heightRange > max) max = section.heightRange;
            }
            return max;
        }
    }
}
