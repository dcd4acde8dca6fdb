using Watersheds.WorldGen.Coordinates;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Base class for stream coordinate transformers with common functionality
/// </summary>
/// <typeparam name="TCoordinate">Type of chunk coordinate</typeparam>
public abstract class StreamCoordinateTransformerBase<TCoordinate>
    where TCoordinate : IChunkCoordinate
{
    protected readonly TCoordinate drainChunkCoordinate;
    protected readonly int widthPixels;
    protected readonly int heightPixels;
    protected readonly int maxStreamSizeInChunks;
    protected readonly int mapSizeInBlocks;
    protected readonly int blockColumnsPerPixel;

    protected abstract int GetChunkSize();

    /// <summary>
    /// Gets the width of the pixel map
    /// </summary>
    public int WidthPixels => widthPixels;

    /// <summary>
    /// Gets the height of the pixel map
    /// </summary>
    public int HeightPixels => heightPixels;

    /// <summary>
    /// Gets the chunk size for this coordinate transformer
    /// </summary>
    public int ChunkSize => GetChunkSize();

    /// <summary>
    /// Gets the number of world block columns packed into one pixel along each axis
    /// </summary>
    public int BlockColumnsPerPixel => blockColumnsPerPixel;

    protected StreamCoordinateTransformerBase(
        TCoordinate drainChunkCoordinate,
        int widthPixels,
        int heightPixels,
        int maxStreamSizeInChunks,
        int blockColumnsPerPixel = 1)
    {
        this.drainChunkCoordinate = drainChunkCoordinate;
        this.widthPixels = widthPixels;
        this.heightPixels = heightPixels;
        this.maxStreamSizeInChunks = maxStreamSizeInChunks;
        this.blockColumnsPerPixel = blockColumnsPerPixel;
        // Example: maxStreamSizeInChunks 4, chunk size 32 and 2 block columns per pixel give 9 *
        // 32 / 2 = 144. GetChunkSize runs here before any derived constructor body, so it must not
        // read derived instance fields. A blockColumnsPerPixel of zero throws here.
        mapSizeInBlocks = (maxStreamSizeInChunks * 2 + 1) * GetChunkSize() / blockColumnsPerPixel;
    }

    /// <summary>
    /// Converts a world chunk coordinate to map pixel coordinate
    /// Assumes the chunk size and block columns per pixel
    /// </summary>
    /// <param name="chunkCoordinate">Chunk coordinate</param>
    /// <returns>Pixel coordinate on the map</returns>
    public PixelMapCoordinate WorldChunkToStreamMapCoordinate(TCoordinate chunkCoordinate)
    {
        int chunkSize = GetChunkSize();
        int drainChunkX = drainChunkCoordinate.X;
        int drainChunkZ = drainChunkCoordinate.Z;
        int chunkDeltaX = chunkCoordinate.X - drainChunkX;
        int chunkDeltaZ = chunkCoordinate.Z - drainChunkZ;
        // Adding half a chunk aims at the chunk's middle block rather than its corner. Example:
        // chunk size 32, delta 1, 2 columns per pixel and width 256 give 48 blocks, then 48 / 2 +
        // 128 = 152.
        int blockWorldOffsetX = chunkDeltaX * chunkSize + chunkSize / 2;
        int blockWorldOffsetZ = chunkDeltaZ * chunkSize + chunkSize / 2;
        float x = blockWorldOffsetX / (float)blockColumnsPerPixel + (widthPixels / 2f);
        float z = blockWorldOffsetZ / (float)blockColumnsPerPixel + (heightPixels / 2f);
        return new PixelMapCoordinate(x, z);
    }

    /// <summary>
    /// Converts a world map coordinate to pixel map coordinate
    /// assuming the position of THIS COORDINATE SYSTEM's bounds (to bounds checking in the world space)
    /// </summary>
    /// <param name="worldCoord">World coordinate</param>
    /// <returns>Pixel coordinate on the map, or null if outside the map bounds</returns>
    public PixelMapCoordinate? WorldToPixelCoordinate(WorldMapCoordinate worldCoord)
    {
        // Calculate offset from center of the world
        int chunkSize = GetChunkSize();

        int centerChunkX = drainChunkCoordinate.X;
        int centerChunkZ = drainChunkCoordinate.Z;

        // The drain chunk's corner block, not its middle, lands on the map centre. This matches
        // the corner-based offsets in the other two conversions.
        int worldCenterX = centerChunkX * chunkSize;
        int worldCenterZ = centerChunkZ * chunkSize;

        // Calculate offset from center
        int offsetX = worldCoord.X - worldCenterX;
        int offsetZ = worldCoord.Z - worldCenterZ;

        // Check if coordinate is within map bounds
        int maxOffset = maxStreamSizeInChunks * chunkSize;
        // Both limits are inclusive, so the accepted range is 2 * maxOffset + 1 blocks wide.
        if (offsetX > maxOffset || offsetX < -maxOffset ||
            offsetZ > maxOffset || offsetZ < -maxOffset)
        {
            return null;
        }

        // Convert to pixel coordinates
        float pixelX = offsetX / (float)blockColumnsPerPixel + (widthPixels / 2f);
        // The pixel check below is still needed when the map is narrower than the world range
        // allows. It also rejects an offset of exactly +maxOffset that lands on pixel widthPixels.
        float pixelZ = offsetZ / (float)blockColumnsPerPixel + (heightPixels / 2f);

        // Final bounds check
        if (pixelX < 0 || pixelX >= widthPixels || pixelZ < 0 || pixelZ >= heightPixels)
        {
            return null;
        }

        return new PixelMapCoordinate(pixelX, pixelZ);
    }

    /// <summary>
    /// Converts a pixel map coordinate back to world coordinates
    /// </summary>
    /// <param name="pixelCoord">Pixel map coordinate</param>
    /// <returns>World coordinate, or null if outside valid range</returns>
    public WorldMapCoordinate? PixelToWorldCoordinate(PixelMapCoordinate pixelCoord)
    {
        // Convert from pixel coordinates to offset from center
        float offsetPixelX = pixelCoord.X - (widthPixels / 2f);
        float offsetPixelZ = pixelCoord.Z - (heightPixels / 2f);

        // Convert to world offset
        int offsetX = (int)(offsetPixelX * blockColumnsPerPixel);
        // The int cast truncates toward zero, so fractional offsets round toward the drain corner
        // on both sides: -1.5 becomes -1 and 1.5 becomes 1. Pixel to world to pixel is therefore
        // not exact for fractional pixels.
        int offsetZ = (int)(offsetPixelZ * blockColumnsPerPixel);

        // Check bounds in world space
        int chunkSize = GetChunkSize();
        int maxOffset = maxStreamSizeInChunks * chunkSize;
        if (offsetX > maxOffset || offsetX < -maxOffset ||
            offsetZ > maxOffset || offsetZ < -maxOffset)
        {
            return null;
        }

        // Convert to absolute world coordinates
        int centerChunkX = drainChunkCoordinate.X;
        int centerChunkZ = drainChunkCoordinate.Z;

        int worldCenterX = centerChunkX * chunkSize;
        int worldCenterZ = centerChunkZ * chunkSize;

        int worldX = offsetX + worldCenterX;
        int worldZ = offsetZ + worldCenterZ;

        return new WorldMapCoordinate(worldX, worldZ);
    }

    /// <summary>
    /// Converts a world map coordinate to map chunk coordinate
    /// </summary>
    /// <param name="worldCoordinate">World coordinate</param>
    /// <returns>Map chunk coordinate</returns>
    public TCoordinate WorldToMapChunkCoordinate(WorldMapCoordinate worldCoordinate)
    {
        if (typeof(TCoordinate) == typeof(SmallChunkMapCoordinate))
        {
            var smallChunkCoord = Mapping.WorldToMapChunkCoordinate(worldCoordinate.X, worldCoordinate.Z);
            // C# rejects a direct cast from a concrete type to a type parameter, so the value
            // passes through object first.
            return (TCoordinate)(object)smallChunkCoord;
        }
        else if (typeof(TCoordinate) == typeof(LargeChunkMapCoordinate))
        {
            var largeChunkCoord = worldCoordinate.ToLargeChunkCoordinate();
            return (TCoordinate)(object)largeChunkCoord;
        }

        // Any other coordinate type fails here at call time, not when the transformer is built.
        throw new NotSupportedException($"Coordinate type {typeof(TCoordinate).Name} is not supported");
    }
}
