// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public static class CubeMeshUtil
    {
        /// <summary>A unit cube around the origin (the stand-in's mesh holds no geometry).</summary>
        public static MeshData GetCube() => new MeshData();
        /// <summary>A cube of the given half sizes around center.</summary>
        public static MeshData GetCube(float scaleX, float scaleY, float scaleZ, Vintagestory.API.MathTools.Vec3f translate) => new MeshData();
        public static MeshData GetCube(float scaleH, float scaleV, Vintagestory.API.MathTools.Vec3f translate) => new MeshData();
        /// <summary>A cube of the given half sizes whose texture coordinates are not scaled with it.</summary>
        public static MeshData GetCubeOnlyScaleXyz(float scaleH, float scaleV, Vintagestory.API.MathTools.Vec3f translate) => new MeshData();
        /// <summary>The face index of each of a cube's six faces, in BlockFacing order.</summary>
        public static readonly byte[] CubeFaceIndices = { 0, 1, 2, 3, 4, 5 };
        /// <summary>Gives the cube mesh its six faces and their normals.</summary>
        public static void SetXyzFacesAndPacketNormals(MeshData mesh)
        {
            mesh.XyzFaces = (byte[])CubeFaceIndices.Clone();
            mesh.XyzFacesCount = 6;
        }
    }
}
