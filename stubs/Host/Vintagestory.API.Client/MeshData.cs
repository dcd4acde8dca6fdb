// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A mesh; the stand-in renders nothing, so it holds no geometry.</summary>
    public class MeshData
    {
        public float[] Uv;
        public byte[] Rgba;
        /// <summary>How many vertices the mesh has (the stand-in keeps no positions).</summary>
        public int VerticesCount;
        public MeshData(bool initialiseArrays = true) { }
        public MeshData Clone() => new MeshData { Uv = (float[])Uv?.Clone(), Rgba = (byte[])Rgba?.Clone(), VerticesCount = VerticesCount };
        public void AddMeshData(MeshData data) => VerticesCount += data.VerticesCount;
        public MeshData Scale(Vintagestory.API.MathTools.Vec3f origin, float scaleX, float scaleY, float scaleZ) => this;
        public MeshData Translate(float x, float y, float z) => this;
        public MeshData Rotate(Vintagestory.API.MathTools.Vec3f origin, float radX, float radY, float radZ) => this;
        public void Dispose() { }
    }
}
