/*
 * Adapts the shared stream coordinate transformer to large chunk coordinates. The constructor
 * hands the drain chunk, map size in pixels, maximum stream span in chunks and block columns per
 * pixel (default 1) to the base class, and this class supplies the chunk size.
 */
using System.Numerics;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
    public class LargeStreamCoordinateTransformer : StreamCoordinateTransformerBase<LargeChunkMapCoordinate>
    {
        public LargeStreamCoordinateTransformer(
            LargeChunkMapCoordinate drainChunkCoordinate,
            int widthPixels,
            int heightPixels,
            int maxStreamSizeInChunks,
            int blockColumnsPerPixel = 1
        ) : base(drainChunkCoordinate, widthPixels, heightPixels, maxStreamSizeInChunks, blockColumnsPerPixel)
        {
        }

        /// <summary>
        /// Fixes the chunk size at 64 for this scale. The small-chunk transformer uses 32.
        /// </summary>
        protected override int GetChunkSize() => 64;

        public static PixelMapCoordinate Vector2ToMapCoordinate(Vector2 vector)
        {
            // Passes X then Y to the constructor, so the vector's Y is used as the map's second
            // horizontal axis.
            return new PixelMapCoordinate(vector.X, vector.Y);
        }
    }
}
