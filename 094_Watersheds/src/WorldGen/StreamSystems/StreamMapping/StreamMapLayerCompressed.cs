using System;
using System.Buffers;
using System.IO;
using System.IO.Compression;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

/// <summary>
/// Stream map layer stored as compressed chunks - tracks which chunks are empty
/// </summary>
public partial class StreamMapLayerCompressed : IDisposable
{
    /// <summary>
    /// Width and height are in pixels; a layer of width 300 splits into 2 chunk columns, the second
    /// only 44 pixels wide.
    /// </summary>
    private readonly int width;
    private readonly int height;
    /// <summary>
    /// Indexed row-major as chunkY * numChunksX + chunkX, the same layout as isChunkEmpty and
    /// decompressedChunks.
    /// </summary>
    private readonly byte[][] compressedChunks; // Null for empty chunks
    private readonly bool[] isChunkEmpty; // True for chunks with all zeros
    private const int CHUNK_SIZE = 256;
    private readonly int numChunksX;
    private readonly int numChunksY;

    // Cache for decompressed chunks
    private readonly ushort[][] decompressedChunks;
    private readonly object[] chunkLocks; // Per-chunk locks for thread-safe lazy loading
    private bool disposed;

    /// <summary>
    /// Pixels must hold width * height values in row-major order; each chunk is copied out, tested
    /// for all zeros and gzip-compressed on its own.
    /// </summary>
    public StreamMapLayerCompressed(ushort[] pixels, int width, int height)
    {
        this.width = width;
        this.height = height;
        // Ceiling division so a partial edge chunk still gets a slot: width 513 gives 3 chunk
        // columns.
        this.numChunksX = (width + CHUNK_SIZE - 1) / CHUNK_SIZE;
        this.numChunksY = (height + CHUNK_SIZE - 1) / CHUNK_SIZE;

        int numChunks = numChunksX * numChunksY;
        this.compressedChunks = new byte[numChunks][];
        this.isChunkEmpty = new bool[numChunks];
        this.decompressedChunks = new ushort[numChunks][];
        this.chunkLocks = new object[numChunks];
        for (int i = 0; i < numChunks; i++)
            this.chunkLocks[i] = new object();

        // Pre-allocate buffers for worst-case single chunk: CHUNK_SIZE x CHUNK_SIZE ushorts (65536)
        const int maxChunkPixels = CHUNK_SIZE * CHUNK_SIZE;
        // Declared outside the try so the finally block can return whichever buffers were actually
        // rented.
        ushort[]? chunkUShorts = null;
        byte[]? chunkBytes = null;

        try
        {
            // Rented arrays can be longer than asked for and hold old data, so only the first
            // chunkPixels entries are ever read or written.
            chunkUShorts = ArrayPool<ushort>.Shared.Rent(maxChunkPixels);
            chunkBytes = ArrayPool<byte>.Shared.Rent(maxChunkPixels * sizeof(ushort));

            // Process each chunk individually
            for (int chunkY = 0; chunkY < numChunksY; chunkY++)
            {
                for (int chunkX = 0; chunkX < numChunksX; chunkX++)
                {
                    // Calculate chunk bounds
                    int chunkWidth = Math.Min(CHUNK_SIZE, width - chunkX * CHUNK_SIZE);
                    // Edge chunks are narrower or shorter than CHUNK_SIZE; for height 600 the last
                    // chunk row is 600 - 512 = 88 pixels tall.
                    int chunkHeight = Math.Min(CHUNK_SIZE, height - chunkY * CHUNK_SIZE);
                    int chunkPixels = chunkWidth * chunkHeight;

                    // Clear only the portion we'll use
                    Array.Clear(chunkUShorts, 0, chunkPixels);

                    // Fill chunk data from source and check if empty
                    bool isEmpty = true;
                    for (int dy = 0; dy < chunkHeight; dy++)
                    {
                        for (int dx = 0; dx < chunkWidth; dx++)
                        {
                            int sourceX = chunkX * CHUNK_SIZE + dx;
                            int sourceY = chunkY * CHUNK_SIZE + dy;
                            int sourceIndex = sourceY * width + sourceX;

                            ushort pixel = pixels[sourceIndex];
                            // Chunk data is packed with the chunk's own width as stride, not
                            // CHUNK_SIZE, so readers must use the same narrowed width.
                            chunkUShorts[dy * chunkWidth + dx] = pixel;

                            if (pixel != 0)
                                isEmpty = false;
                        }
                    }

                    int chunkIndex = chunkY * numChunksX + chunkX;
                    isChunkEmpty[chunkIndex] = isEmpty;

                    // Only compress non-empty chunks
                    if (!isEmpty)
                    {
                        // Convert ushorts to bytes (reuse buffer)
                        int byteCount = chunkPixels * sizeof(ushort);
                        // Copies raw ushort memory into bytes, so the compressed data carries the
                        // machine's byte order.
                        Buffer.BlockCopy(chunkUShorts, 0, chunkBytes, 0, byteCount);

                        // Compress chunk
                        using (var memoryStream = new MemoryStream())
                        {
                            // The gzip stream must be disposed before ToArray so its final block
                            // and footer are flushed into memoryStream.
                            using (var gzipStream = new GZipStream(memoryStream, CompressionLevel.Optimal))
                            {
                                gzipStream.Write(chunkBytes, 0, byteCount);
                            }
                            compressedChunks[chunkIndex] = memoryStream.ToArray();
                        }
                    }
                    else
                    {
                        // Empty chunks store no data; readers must check isChunkEmpty before
                        // touching this slot.
                        compressedChunks[chunkIndex] = null!;
                    }
                }
            }
        }
        finally
        {
            if (chunkUShorts != null)
                ArrayPool<ushort>.Shared.Return(chunkUShorts);
            if (chunkBytes != null)
                ArrayPool<byte>.Shared.Return(chunkBytes);
        }
    }

    /// <summary>
    /// Constructor from pre-compressed sub-chunk data and isEmpty flags.
    /// </summary>
    public StreamMapLayerCompressed(int width, int height, byte[][] compressedSubChunks, bool[] subChunkEmpty)
    {
        this.width = width;
        this.height = height;
        this.numChunksX = (width + CHUNK_SIZE - 1) / CHUNK_SIZE;
        this.numChunksY = (height + CHUNK_SIZE - 1) / CHUNK_SIZE;

        int expectedChunks = numChunksX * numChunksY;
        // Both arrays are taken by reference, not copied, so callers must not change them
        // afterwards.
        if (compressedSubChunks == null || compressedSubChunks.Length != expectedChunks)
            throw new ArgumentException(
                $"compressedSubChunks length {compressedSubChunks?.Length ?? 0} does not match expected {expectedChunks} for {width}x{height}",
                nameof(compressedSubChunks));
        if (subChunkEmpty == null || subChunkEmpty.Length != expectedChunks)
            throw new ArgumentException(
                $"subChunkEmpty length {subChunkEmpty?.Length ?? 0} does not match expected {expectedChunks} for {width}x{height}",
                nameof(subChunkEmpty));

        this.compressedChunks = compressedSubChunks;
        this.isChunkEmpty = subChunkEmpty;
        this.decompressedChunks = new ushort[expectedChunks][];
        this.chunkLocks = new object[expectedChunks];
        for (int i = 0; i < expectedChunks; i++)
            this.chunkLocks[i] = new object();
    }

    public int Width => width;
    public int Height => height;
    public int NumChunksX => numChunksX;
    public int NumChunksY => numChunksY;

    /// <summary>
    /// Get the compressed chunk data (avoids decompress + recompress).
    /// Returns null for chunk indices where isChunkEmpty[chunkIndex] is true.
    /// </summary>
    public byte[][] GetCompressedChunks() => compressedChunks;

    /// <summary>
    /// Get the empty-chunk flags (row-major, chunkY * numChunksX + chunkX).
    /// </summary>
    public bool[] GetIsChunkEmpty() => isChunkEmpty;

    /// <summary>
    /// Chunk size in pixels.
    /// </summary>
    public static int ChunkSizePixels => CHUNK_SIZE;

    /// <summary>
    /// Check if a specific chunk is empty (no erosion)
    /// </summary>
    public bool IsChunkEmptyAt(int chunkX, int chunkY)
    {
        // Chunks outside the grid count as empty rather than throwing.
        if (chunkX < 0 || chunkX >= numChunksX || chunkY < 0 || chunkY >= numChunksY)
            return true;
        int chunkIndex = chunkY * numChunksX + chunkX;
        return isChunkEmpty[chunkIndex];
    }

    /// <summary>
    /// Dispose the compressed map layer and free resources
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing; only the decompressed cache is dropped, the compressed data
        // stays in place.
        if (disposed)
            return;

        disposed = true;

        // Release cached chunks (will be garbage collected)
        if (decompressedChunks != null)
        {
            for (int i = 0; i < decompressedChunks.Length; i++)
                decompressedChunks[i] = null!;
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Sample point with in-place decompression (no full buffer)
    /// </summary>
    public float SamplePoint(int x, int y)
    {
        // Integer sampling throws outside the layer; the bilinear sampler clamps before calling
        // here.
        if (x < 0 || x >= width || y < 0 || y >= height)
            throw new ArgumentException("Coordinates out of bounds");

        // Check if chunk is empty
        int chunkX = x / CHUNK_SIZE;
        int chunkY = y / CHUNK_SIZE;
        int chunkIndex = chunkY * numChunksX + chunkX;

        // Fast path: if chunk is empty, return 0.0f immediately
        if (isChunkEmpty[chunkIndex])
            return 0.0f;

        ushort[] chunkData = DecompressChunk(chunkIndex);
        int localX = x % CHUNK_SIZE;
        int localY = y % CHUNK_SIZE;
        // Must match the stride used when packing: a 44-pixel-wide edge chunk is indexed localY *
        // 44 + localX.
        int chunkWidth = Math.Min(CHUNK_SIZE, width - chunkX * CHUNK_SIZE);

        // Maps the full ushort range onto 0..1, so 65535 gives 1.0 and 32768 about 0.5.
        return chunkData[localY * chunkWidth + localX] / 65535.0f;
    }

    /// <summary>
    /// Bilinear interpolation sample with in-place decompression (no full buffer)
    /// </summary>
    public float SamplePointBilinear(float x, float y)
    {
        // Clamp coordinates to valid bounds (must account for 2x2 neighborhood access)
        // For any x,y, we need x0,y0 and x0+1,y0+1 to be valid, so clamp to width-1.001/height-1.001
        if (x < 0)
            x = 0f;
        if (y < 0)
            y = 0f;
        // Clamping just below the last pixel keeps x0 + 1 inside the layer; width 256 clamps x to
        // 254.999, so x0 = 254 and x1 = 255.
        if (x >= width - 1.0f)
            x = width - 1.001f;
        if (y >= height - 1.0f)
            y = height - 1.001f;

        int x0 = (int)x;
        int y0 = (int)y;
        int x1 = x0 + 1;
        int y1 = y0 + 1;

        // Ensure we don't go out of bounds
        if (x1 >= width)
            x1 = width - 1;
        if (y1 >= height)
            y1 = height - 1;

        // Fractional weights in [0, 1); x = 10.25 blends 75% of column 10 with 25% of column 11.
        float fx = x - x0;
        float fy = y - y0;

        // Get the four corner values with in-place decompression
        float value00 = SamplePoint(x0, y0);
        float value10 = SamplePoint(x1, y0);
        float value01 = SamplePoint(x0, y1);
        float value11 = SamplePoint(x1, y1);

        // Bilinear interpolation formula
        float value0 = value00 * (1 - fx) + value10 * fx;
        float value1 = value01 * (1 - fx) + value11 * fx;
        float result = value0 * (1 - fy) + value1 * fy;

        return result;
    }
}
