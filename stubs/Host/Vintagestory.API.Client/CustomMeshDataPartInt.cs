// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public class CustomMeshDataPartInt
    {
        public int[] Values;
        public CustomMeshDataPartInt() { }
        public CustomMeshDataPartInt(int arraySize) { Values = new int[arraySize]; }
        public int Count;
        public int[] InterleaveOffsets;
        public int[] InterleaveSizes;
        public int InterleaveStride;
    }
}
