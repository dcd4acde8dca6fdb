// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public static class QuadMeshUtil
    {
        /// <summary>A quad of 4 vertices (the stand-in's mesh holds no geometry).</summary>
        public static MeshData GetQuad() => new MeshData();
        /// <summary>A quad at x, y, z of the given width and height (no geometry is kept).</summary>
        public static MeshData GetCustomQuadModelData(float x, float y, float z, float dw, float dh) => new MeshData { VerticesCount = 4 };
    }
}
