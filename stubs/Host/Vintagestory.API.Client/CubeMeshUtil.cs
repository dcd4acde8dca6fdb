// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public static class CubeMeshUtil
    {
        /// <summary>A unit cube around the origin (the stand-in's mesh holds no geometry).</summary>
        public static MeshData GetCube() => new MeshData();
        /// <summary>A cube of the given half sizes around center.</summary>
        public static MeshData GetCube(float scaleX, float scaleY, float scaleZ, Vintagestory.API.MathTools.Vec3f translate) => new MeshData();
    }
}
