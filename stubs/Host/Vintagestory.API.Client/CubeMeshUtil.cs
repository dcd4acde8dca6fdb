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
        /// <summary>A cube of the given half sizes (x and z, y) around translate: 24 vertices (4 per face, faces in
        /// BlockFacing order), texture coordinates 0..1 on each face, white, no flags. Its texture coordinates are not scaled with it.</summary>
        public static MeshData GetCubeOnlyScaleXyz(float scaleH, float scaleV, Vintagestory.API.MathTools.Vec3f translate)
        {
            var mesh = new MeshData(24, 36);
            // Each face: its normal axis and sign, then the two axes that span it.
            int[][] faces = { new[] { 2, -1, 0, 1 }, new[] { 0, 1, 2, 1 }, new[] { 2, 1, 0, 1 }, new[] { 0, -1, 2, 1 }, new[] { 1, 1, 0, 2 }, new[] { 1, -1, 0, 2 } };
            float[] half = { scaleH, scaleV, scaleH };
            float[] center = { translate.X, translate.Y, translate.Z };
            foreach (var f in faces)
            {
                int start = mesh.VerticesCount;
                for (int corner = 0; corner < 4; corner++)
                {
                    var p = new float[3];
                    p[f[0]] = center[f[0]] + f[1] * half[f[0]];
                    float u = corner == 1 || corner == 2 ? 1 : 0, v = corner >= 2 ? 1 : 0;
                    p[f[2]] = center[f[2]] + (u * 2 - 1) * half[f[2]];
                    p[f[3]] = center[f[3]] + (v * 2 - 1) * half[f[3]];
                    mesh.AddVertexWithFlags(p[0], p[1], p[2], u, v, -1, 0);
                }
                mesh.AddIndices(start, start + 1, start + 2, start, start + 2, start + 3);
            }
            return mesh;
        }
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
