// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public static class QuadMeshUtil
    {
        /// <summary>A quad of 4 vertices (the stand-in's mesh holds no geometry).</summary>
        public static MeshData GetQuad() => new MeshData();
    }
}
