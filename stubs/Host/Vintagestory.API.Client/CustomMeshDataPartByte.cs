// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public class CustomMeshDataPartByte
    {
        public byte[] Values;
        public int Count;
        public int[] InterleaveOffsets;
        public int[] InterleaveSizes;
        public int InterleaveStride;
        public bool Instanced;
        public DataConversion Conversion;
    }

    /// <summary>How the shader reads custom vertex data.</summary>
    public enum DataConversion { Float, NormalizedFloat, Integer }
}
