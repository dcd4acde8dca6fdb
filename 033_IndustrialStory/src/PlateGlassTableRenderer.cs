/*
 * Draws a thin glass slab on a table block, textured by the block entity's glass type and glowing
 * according to its temperature. The constructor builds and uploads one box mesh. Update copies the
 * fill level, temperature and glass code from the block entity and resolves the texture.
 * OnRenderFrame draws from those copies, skipping the frame when nothing is filled or no texture
 * was resolved. The slab is turned about the block's vertical centre line by the block entity's
 * mesh angle, and Dispose unregisters the renderer and frees the mesh.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class PlateGlassTableRenderer : IRenderer
    {
        public double RenderOrder => 0.5;

        public int RenderRange => 24;

        /// <summary>
        /// Reused every frame to build the model matrix, so no matrix is allocated per frame.
        /// </summary>
        private readonly Matrixf modelMat = new Matrixf();
        private readonly BlockPos pos;
        private readonly ICoreClientAPI api;
        private readonly BlockEntityPlateGlassTable blockEntity;
        /// <summary>
        /// GPU mesh uploaded in the constructor and released in Dispose.
        /// </summary>
        private MeshRef slabMeshRef;
        
        /// <summary>
        /// Slab bounds in block units: the slab spans 0.78125 - 0.21875 = 0.5625 across x and
        /// 0.015625 in height, and runs in z from SlabZ1 to 1.
        /// </summary>
        private const float SlabX1 = 0.21875f;
        private const float SlabX2 = 0.78125f;
        private const float SlabY1 = 0.14375f;
        private const float SlabY2 = 0.159375f;
        private const float SlabZ1 = 0.125f;
        private const float SlabZ2 = 1f;

        public float FillLevel { get; set; }
        public float Temperature { get; set; }
        public AssetLocation TextureName { get; set; }
        public AssetLocation GlassCode { get; set; }

        public PlateGlassTableRenderer(BlockEntityPlateGlassTable be, ICoreClientAPI capi)
        {
            pos = be.Pos;
            api = capi;
            blockEntity = be;

            slabMeshRef = capi.Render.UploadMesh(BuildSlabMesh());
        }

        /// <summary>
        /// OnRenderFrame reads only these copies, so a change on the block entity shows up after
        /// the next Update call.
        /// </summary>
        public void Update()
        {
            GlassCode = blockEntity.GlassCode;
            FillLevel = blockEntity.FillLevel;
            Temperature = blockEntity.Temperature;
            TextureName = ResolveGlassTexture(GlassCode);
        }

        /// <summary>
        /// Maps the glass code's path to a glass texture in the game domain and ignores the code's
        /// own domain. For example, path "amethyst" gives game:block/glass/violet.png, "clear"
        /// gives game:block/glass/plain.png, and any other path such as "red" is used unchanged. A
        /// null code gives null, which stops rendering.
        /// </summary>
        private static AssetLocation ResolveGlassTexture(AssetLocation glassCode)
        {
            if (glassCode == null) return null;
            string path = glassCode.Path switch
            {
                "clear" => "plain",
                "amethyst" => "violet",
                _ => glassCode.Path
            };
            return new AssetLocation("game:block/glass/" + path + ".png");
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // FillLevel only decides whether anything is drawn; the slab's size never depends on
            // it. Returning here leaves the shader and cull state untouched.
            if (FillLevel <= 0f || TextureName == null) return;

            IRenderAPI render = api.Render;
            Vec3d camPos = api.World.Player.Entity.CameraPos;

            // With face culling off, every slab face draws from either side whatever its vertex
            // winding; culling is turned back on after the draw.
            render.GlDisableCullFace();
            IStandardShaderProgram shader = render.StandardShader;
            shader.Use();
            shader.RgbaAmbientIn = render.AmbientColor;
            shader.RgbaFogIn = render.FogColor;
            shader.FogMinIn = render.FogMin;
            shader.FogDensityIn = render.FogDensity;
            shader.RgbaTint = ColorUtil.WhiteArgbVec;
            shader.DontWarpVertices = 0;
            shader.ExtraGodray = 0f;
            shader.AddRenderFlags = 0;

            shader.TempGlowMode = 1;
            Vec4f lightRGBs = api.World.BlockAccessor.GetLightRGBs(pos.X, pos.Y, pos.Z);
            float[] incandescenceColor = ColorUtil.GetIncandescenceColorAsColor4f((int)Temperature);
            // Glow grows with heat above 550. For example, 700 gives (700 - 550) / 1.5 = 100,
            // anything at or below 550 gives 0, and 932.5 or more is clamped to 255. The same
            // value becomes the glow colour's alpha (divided by 255) and ExtraGlow.
            int glowLevel = (int)GameMath.Clamp((Temperature - 550) / 1.5f, 0f, 255f);
            shader.RgbaLightIn = lightRGBs;
            shader.RgbaGlowIn = new Vec4f(incandescenceColor[0], incandescenceColor[1], incandescenceColor[2], glowLevel / 255f);
            shader.ExtraGlow = glowLevel;
            shader.NormalShaded = 0;

            render.BindTexture2d(api.Render.GetOrLoadTexture(TextureName));

            // Positions are relative to the camera, matching the origin-centred view matrix set
            // below. The middle translations rotate the slab about the block centre (0.5, 0.5 in x
            // and z) instead of its corner.
            modelMat
                .Identity()
                .Translate(pos.X - camPos.X, pos.Y - camPos.Y, pos.Z - camPos.Z)
                .Translate(0.5f, 0f, 0.5f)
                .RotateY(blockEntity.MeshAngle)
                .Translate(-0.5f, 0f, -0.5f);
            shader.ModelMatrix = modelMat.Values;
            shader.ProjectionMatrix = render.CurrentProjectionMatrix;
            shader.ViewMatrix = render.CameraMatrixOriginf;

            render.RenderMesh(slabMeshRef);

            shader.Stop();
            render.GlEnableCullFace();
        }

        public void Dispose()
        {
            api.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            slabMeshRef?.Dispose();
        }

        /// <summary>
        /// Builds six quads of four vertices each, giving 24 vertices and 36 indices. They are the
        /// top at SlabY2, the bottom at SlabY1, the ends at SlabZ1 and z = 1, and the sides at
        /// SlabX2 and SlabX1. Every vertex colour byte is 255, so vertices are white and opaque.
        /// </summary>
        private static MeshData BuildSlabMesh()
        {
            MeshData mesh = new MeshData(24, 36, false, true, true, true);
            mesh.xyz = new float[24 * 3];
            mesh.Uv = new float[24 * 2];
            mesh.Rgba = new byte[24 * 4];
            mesh.Flags = new int[24];
            mesh.Indices = new int[36];
            for (int i = 0; i < mesh.Rgba.Length; i++) mesh.Rgba[i] = 255;

            int face = 0;
            AddFace(mesh, face++, SlabX1, SlabY2, SlabZ1, SlabX2, SlabY2, SlabZ1, SlabX2, SlabY2, 1f, SlabX1, SlabY2, 1f);
            AddFace(mesh, face++, SlabX1, SlabY1, 1f, SlabX2, SlabY1, 1f, SlabX2, SlabY1, SlabZ1, SlabX1, SlabY1, SlabZ1);
            AddFace(mesh, face++, SlabX2, SlabY2, SlabZ1, SlabX1, SlabY2, SlabZ1, SlabX1, SlabY1, SlabZ1, SlabX2, SlabY1, SlabZ1);
            AddFace(mesh, face++, SlabX1, SlabY2, 1f, SlabX2, SlabY2, 1f, SlabX2, SlabY1, 1f, SlabX1, SlabY1, 1f);
            AddFace(mesh, face++, SlabX2, SlabY2, 1f, SlabX2, SlabY2, SlabZ1, SlabX2, SlabY1, SlabZ1, SlabX2, SlabY1, 1f);
            AddFace(mesh, face++, SlabX1, SlabY2, SlabZ1, SlabX1, SlabY2, 1f, SlabX1, SlabY1, 1f, SlabX1, SlabY1, SlabZ1);

            mesh.VerticesCount = 24;
            mesh.IndicesCount = 36;
            return mesh;
        }

        /// <summary>
        /// Writes quad faceIndex into the shared arrays: its vertices start at faceIndex * 4 and
        /// its indices at faceIndex * 6, forming triangles (0,1,2) and (0,2,3). For example, face 2
        /// fills vertices 8–11 and indices 12–17. Every face maps the texture from 0 to 1 in u and
        /// v, so the whole texture is stretched over each face.
        /// </summary>
        private static void AddFace(MeshData mesh, int faceIndex, float x0, float y0, float z0, float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3)
        {
            int vi = faceIndex * 4, p = vi * 3, uv = vi * 2, idx = faceIndex * 6;
            mesh.xyz[p + 0] = x0; mesh.xyz[p + 1] = y0; mesh.xyz[p + 2] = z0;
            mesh.xyz[p + 3] = x1; mesh.xyz[p + 4] = y1; mesh.xyz[p + 5] = z1;
            mesh.xyz[p + 6] = x2; mesh.xyz[p + 7] = y2; mesh.xyz[p + 8] = z2;
            mesh.xyz[p + 9] = x3; mesh.xyz[p + 10] = y3; mesh.xyz[p + 11] = z3;
            mesh.Uv[uv + 0] = 0; mesh.Uv[uv + 1] = 0;
            mesh.Uv[uv + 2] = 1; mesh.Uv[uv + 3] = 0;
            mesh.Uv[uv + 4] = 1; mesh.Uv[uv + 5] = 1;
            mesh.Uv[uv + 6] = 0; mesh.Uv[uv + 7] = 1;
            mesh.Indices[idx + 0] = vi + 0; mesh.Indices[idx + 1] = vi + 1; mesh.Indices[idx + 2] = vi + 2;
            mesh.Indices[idx + 3] = vi + 0; mesh.Indices[idx + 4] = vi + 2; mesh.Indices[idx + 5] = vi + 3;
        }
    }
}
