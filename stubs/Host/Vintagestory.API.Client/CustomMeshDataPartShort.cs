// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public class CustomMeshDataPartShort
    {
        public short[] Values;
        public int Count;
        public int[] InterleaveOffsets;
        public int[] InterleaveSizes;
        public int InterleaveStride;
    }
}
