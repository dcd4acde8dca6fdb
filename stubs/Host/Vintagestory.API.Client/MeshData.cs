// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A mesh; the stand-in renders nothing, so it holds no geometry.</summary>
    public class MeshData
    {
        public float[] Uv;
        public byte[] Rgba;
        public MeshData(bool initialiseArrays = true) { }
        public MeshData Scale(Vintagestory.API.MathTools.Vec3f origin, float scaleX, float scaleY, float scaleZ) => this;
    }
}
