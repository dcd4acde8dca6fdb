/*
 * Adapts the shared stream coordinate transformer to small chunk coordinates. Constructor
 * arguments pass to the base class unchanged, with blockColumnsPerPixel defaulting to 1. The only
 * scale-specific value is the chunk size, and a static helper turns a Vector2 into a pixel
 * coordinate.
 */
using System.Numerics;
using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;
using Watersheds.WorldGen.Storage;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
    public class SmallStreamCoordinateTransformer : StreamCoordinateTransformerBase<SmallChunkMapCoordinate>
    {
        public SmallStreamCoordinateTransformer(
            SmallChunkMapCoordinate drainChunkCoordinate,
            int widthPixels,
            int heightPixels,
            int maxStreamSizeInChunks,
            int blockColumnsPerPixel = 1
        ) : base(drainChunkCoordinate, widthPixels, heightPixels, maxStreamSizeInChunks, blockColumnsPerPixel)
        {
        }

        /// <summary>
        /// Fixes the chunk size at 32 for this scale, half of the 64 the large-chunk transformer
        /// supplies.
        /// </summary>
        protected override int GetChunkSize() => 32;

        public static PixelMapCoordinate Vector2ToMapCoordinate(Vector2 vector)
        {
            // Uses the vector's Y as the second map coordinate, mirroring the large transformer's
            // helper.
            return new PixelMapCoordinate(vector.X, vector.Y);
        }
    }
}
