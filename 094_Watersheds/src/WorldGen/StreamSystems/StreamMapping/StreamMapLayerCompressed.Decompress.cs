using System.IO.Compression;

namespace Watersheds.WorldGen.StreamSystems.StreamMapping;

public partial class StreamMapLayerCompressed
{
    /// <summary>
    /// Unpacks one sub-chunk on first use and keeps it; the per-chunk lock lets only one thread
    /// unpack it. The data is laid out with the sub-chunk's own (edge-narrowed) width as stride.
    /// </summary>
    private ushort[] DecompressChunk(int chunkIndex)
    {
        ushort[] cached = Volatile.Read(ref decompressedChunks[chunkIndex]);
        if (cached != null) return cached;
        lock (chunkLocks[chunkIndex])
        {
            cached = decompressedChunks[chunkIndex];
            if (cached != null) return cached;
            int chunkX = chunkIndex % numChunksX, chunkY = chunkIndex / numChunksX;
            int chunkWidth = Math.Min(CHUNK_SIZE, width - chunkX * CHUNK_SIZE);
            int chunkHeight = Math.Min(CHUNK_SIZE, height - chunkY * CHUNK_SIZE);
            var pixels = new ushort[chunkWidth * chunkHeight];
            byte[] compressed = compressedChunks[chunkIndex];
            if (compressed != null)
            {
                byte[] bytes = new byte[pixels.Length * sizeof(ushort)];
                using (var gzip = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
                {
                    gzip.ReadExactly(bytes, 0, bytes.Length);
                }
                Buffer.BlockCopy(bytes, 0, pixels, 0, bytes.Length);
            }
            Volatile.Write(ref decompressedChunks[chunkIndex], pixels);
            return pixels;
        }
    }
}
