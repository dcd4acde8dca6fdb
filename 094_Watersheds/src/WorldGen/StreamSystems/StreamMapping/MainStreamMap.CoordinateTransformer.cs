using Watersheds.Config;
using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping
{
    public partial class MainStreamMap<TCoordinate>
    {
        /// <summary>
        /// The transformer of a main stream's map: centred on the drain chunk, reaching the
        /// maximum stream size (in chunks of the drain's scale) to every side.
        /// </summary>
        private static StreamCoordinateTransformerBase<TCoordinate> CreateCoordinateTransformer(TCoordinate drainChunkCoordinate, int blockColumnsPerPixel)
        {
            int maxStreamSizeInChunks = WatershedsConfigAccess.MAX_STREAM_LENGTH * WatershedsConfigAccess.STREAM_MAP_SIZE_MULTIPLIER;
            int chunkSize = drainChunkCoordinate.Scale == ChunkScale.Small ? 32 : 64;
            int pixels = (maxStreamSizeInChunks * 2 + 1) * chunkSize / blockColumnsPerPixel;
            object transformer = drainChunkCoordinate.Scale == ChunkScale.Small
                ? new SmallStreamCoordinateTransformer(new SmallChunkMapCoordinate(drainChunkCoordinate.X, drainChunkCoordinate.Z), pixels, pixels, maxStreamSizeInChunks, blockColumnsPerPixel)
                : new LargeStreamCoordinateTransformer(new LargeChunkMapCoordinate(drainChunkCoordinate.X, drainChunkCoordinate.Z), pixels, pixels, maxStreamSizeInChunks, blockColumnsPerPixel);
            return (StreamCoordinateTransformerBase<TCoordinate>)transformer;
        }
    }
}
