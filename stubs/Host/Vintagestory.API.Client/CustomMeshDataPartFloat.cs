// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public class CustomMeshDataPartFloat
    {
        public float[] Values;
        public int Count;
        public bool Instanced;
        public CustomMeshDataPartFloat() { }
        public CustomMeshDataPartFloat(int arraySize) { Values = new float[arraySize]; }
        public bool StaticDraw = true;
        public int[] InterleaveOffsets;
        public int[] InterleaveSizes;
        public int InterleaveStride;
    }
}
