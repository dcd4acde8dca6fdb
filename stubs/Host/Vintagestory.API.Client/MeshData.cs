// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    /// <summary>A mesh; the stand-in renders nothing, so it holds no geometry.</summary>
    public class MeshData
    {
        public float[] Uv;
        public byte[] Rgba;
        public int[] Flags;
        public CustomMeshDataPartFloat CustomFloats;
        public CustomMeshDataPartShort CustomShorts;
        public CustomMeshDataPartInt CustomInts;
        public CustomMeshDataPartByte CustomBytes;
        /// <summary>How many vertices the mesh has (the stand-in keeps no positions).</summary>
        public int VerticesCount;
        public int GetVerticesCount() => VerticesCount;
        /// <summary>Empties the mesh (keeps its arrays for reuse).</summary>
        public MeshData Clear() { VerticesCount = 0; IndicesCount = 0; XyzFacesCount = 0; return this; }
        /// <summary>Vertex positions (x, y, z per vertex) and triangle indices, where the mesh is built vertex by vertex.</summary>
        public float[] xyz = new float[0];
        public int[] Indices = new int[0];
        public int IndicesCount;
        /// <summary>The render pass of each face (the stand-in keeps no faces).</summary>
        public short[] RenderPassesAndExtraBits = new short[0];
        /// <summary>How many render-pass entries are in use.</summary>
        public int RenderPassCount => RenderPassesAndExtraBits?.Length ?? 0;
        public EnumDrawMode mode = EnumDrawMode.Triangles;
        public MeshData SetMode(EnumDrawMode drawMode) { mode = drawMode; return this; }
        /// <summary>Removes the wind-sway bits (25 and up) from every vertex flag.</summary>
        public void ClearWindFlags() { if (Flags != null) for (int i = 0; i < Flags.Length; i++) Flags[i] &= 0x1FFFFFF; }

        /// <summary>Adds a vertex with a colour (RGBA bytes, little-endian int) and no texture coordinates.</summary>
        public void AddVertexSkipTex(float x, float y, float z, int color = -1)
        {
            if (xyz.Length < (VerticesCount + 1) * 3) System.Array.Resize(ref xyz, System.Math.Max((VerticesCount + 1) * 3, xyz.Length * 2));
            if (Rgba == null) Rgba = new byte[0];
            if (Rgba.Length < (VerticesCount + 1) * 4) System.Array.Resize(ref Rgba, System.Math.Max((VerticesCount + 1) * 4, Rgba.Length * 2));
            xyz[VerticesCount * 3] = x; xyz[VerticesCount * 3 + 1] = y; xyz[VerticesCount * 3 + 2] = z;
            for (int i = 0; i < 4; i++) Rgba[VerticesCount * 4 + i] = (byte)(color >> (8 * i));
            VerticesCount++;
        }

        /// <summary>Adds a vertex with texture coordinates, a colour and render flags.</summary>
        public void AddVertexWithFlags(float x, float y, float z, float u, float v, int color, int flags)
        {
            int n = VerticesCount;
            AddVertexSkipTex(x, y, z, color);
            if (Uv == null || Uv.Length < (n + 1) * 2) System.Array.Resize(ref Uv, System.Math.Max((n + 1) * 2, (Uv?.Length ?? 0) * 2));
            if (Flags == null || Flags.Length < n + 1) System.Array.Resize(ref Flags, System.Math.Max(n + 1, (Flags?.Length ?? 0) * 2));
            Uv[n * 2] = u; Uv[n * 2 + 1] = v; Flags[n] = flags;
        }

        public void AddIndices(params int[] indices)
        {
            foreach (int index in indices) AddIndex(index);
        }

        public void AddIndex(int index)
        {
            if (Indices.Length <= IndicesCount) System.Array.Resize(ref Indices, System.Math.Max(IndicesCount + 1, Indices.Length * 2));
            Indices[IndicesCount++] = index;
        }

        public MeshData(bool initialiseArrays = true) { }
        public MeshData(int capacityVertices, int capacityIndices, bool withNormals = false, bool withUv = true, bool withRgba = true, bool withFlags = true) { }
        public MeshData Clone() => new MeshData
        {
            Uv = (float[])Uv?.Clone(), Rgba = (byte[])Rgba?.Clone(), VerticesCount = VerticesCount, xyz = (float[])xyz?.Clone(), Indices = (int[])Indices?.Clone(), IndicesCount = IndicesCount,
            Flags = (int[])Flags?.Clone(), XyzFaces = (byte[])XyzFaces?.Clone(), XyzFacesCount = XyzFacesCount, TextureIds = (int[])TextureIds?.Clone(),
            CustomBytes = CustomBytes == null ? null : new CustomMeshDataPartByte { Values = (byte[])CustomBytes.Values?.Clone(), Count = CustomBytes.Count, InterleaveOffsets = CustomBytes.InterleaveOffsets, InterleaveSizes = CustomBytes.InterleaveSizes, InterleaveStride = CustomBytes.InterleaveStride, Instanced = CustomBytes.Instanced, Conversion = CustomBytes.Conversion },
        };
        public void AddMeshData(MeshData data) => VerticesCount += data.VerticesCount;
        public MeshData Scale(Vintagestory.API.MathTools.Vec3f origin, float scaleX, float scaleY, float scaleZ) => this;
        public MeshData Scale(float scaleX, float scaleY, float scaleZ) => Scale(new Vintagestory.API.MathTools.Vec3f(0.5f, 0f, 0.5f), scaleX, scaleY, scaleZ);
        public MeshData Translate(float x, float y, float z) => this;
        public MeshData Translate(Vintagestory.API.MathTools.Vec3f offset) => this;
        public MeshData Rotate(Vintagestory.API.MathTools.Vec3f origin, float radX, float radY, float radZ) => this;
        public MeshData Rotate(float radX, float radY, float radZ) => this;
        public MeshData MatrixTransform(float[] matrix) => this;
        public MeshData WithRenderpasses() => this;
        public MeshData WithXyzFaces() => this;
        public MeshData WithColorMaps() => this;
        public void Dispose() { }

        /// <summary>How many vertices carry render flags.</summary>
        public int FlagsCount => Flags == null ? 0 : System.Math.Min(Flags.Length, VerticesCount);
        /// <summary>The face (BlockFacing index) of each quad.</summary>
        public byte[] XyzFaces = new byte[0];
        public int XyzFacesCount;
        /// <summary>The atlas texture id of each face.</summary>
        public int[] TextureIds = new int[0];
        public void AddTextureId(int textureId)
        {
            System.Array.Resize(ref TextureIds, TextureIds.Length + 1);
            TextureIds[TextureIds.Length - 1] = textureId;
        }
        /// <summary>Moves, turns and scales the mesh as the transform says (the stand-in keeps no geometry to move).</summary>
        public MeshData ModelTransform(Vintagestory.API.Common.ModelTransform transform) => this;
    }
}
