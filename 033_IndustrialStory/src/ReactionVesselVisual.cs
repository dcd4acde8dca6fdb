/*
 * Holds the shared geometry and drawing helpers for the apparatus renderers. They build box meshes
 * for a liquid, a fill layer, a fill ring around a central opening and a patch filling that
 * opening, and load the reaction vessel block and heating pan item as meshes. Box meshes come from
 * BuildBoxes, which turns each given box into six quads; each Build method uploads its mesh and
 * returns a reference the caller disposes. Each Render method sets up the standard shader, binds a
 * texture, sets camera-relative matrices, draws, then stops the shader and turns culling back on.
 * RenderFill and RenderFluid share their shader setup through UseFillShader.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public static class ReactionVesselVisual
    {
        /// <summary>
        /// Liquid box bounds in block units, used by BuildFluidBox. IY1 is also the fixed base when
        /// RenderFluid scales the height, and the full height IY2 - IY1 is about 0.2527.
        /// </summary>
        public const float IX1 = 0.359375f, IX2 = 0.640625f;
        public const float IY1 = 0.0309375f, IY2 = 0.28359374f;
        public const float IZ1 = 0.359375f, IZ2 = 0.640625f;

        /// <summary>
        /// Fill layer bounds, written in sixteenths of a block.
        /// </summary>
        private const float FX1 = 3.5f / 16f, FX2 = 12.5f / 16f;
        private const float FY1 = 0.75f / 16f, FY2 = 3.25f / 16f;
        private const float FZ1 = 3.5f / 16f, FZ2 = 12.5f / 16f;

        /// <summary>
        /// Square opening in the middle of the fill layer, which the fill ring leaves empty and
        /// BuildFillUnderVessel fills.
        /// </summary>
        private const float HX1 = 0.34375f, HX2 = 1 - 0.34375f;
        private const float HZ1 = 0.34375f, HZ2 = 1 - 0.34375f;

        /// <summary>
        /// Tesselates the north variant of the reaction vessel block and uploads it. It returns
        /// null when that block isn't registered, and RenderVessel then draws nothing.
        /// </summary>
        public static MultiTextureMeshRef BuildVesselMesh(ICoreClientAPI capi)
        {
            Block reactionVessel = capi.World.GetBlock(new AssetLocation("industrialstory", "reactionvessel-north"));
            if (reactionVessel == null) return null;

            capi.Tesselator.TesselateBlock(reactionVessel, out MeshData md);
            return capi.Render.UploadMultiTextureMesh(md);
        }

        /// <summary>
        /// Works like BuildVesselMesh for the heating pan item, returning null when the item isn't
        /// registered.
        /// </summary>
        public static MultiTextureMeshRef BuildPanMesh(ICoreClientAPI capi)
        {
            Item heatingPan = capi.World.GetItem(new AssetLocation("industrialstory", "heatingpan"));
            if (heatingPan == null) return null;

            capi.Tesselator.TesselateItem(heatingPan, out MeshData md);
            return capi.Render.UploadMultiTextureMesh(md);
        }

        public static MeshRef BuildFluidBox(ICoreClientAPI capi)
        {
            return capi.Render.UploadMesh(BuildBoxes(
                (IX1, IY1, IZ1, IX2, IY2, IZ2)
            ));
        }

        public static MeshRef BuildFillBox(ICoreClientAPI capi)
        {
            return capi.Render.UploadMesh(BuildBoxes(
                (FX1, FY1, FZ1, FX2, FY2, FZ2)
            ));
        }

        /// <summary>
        /// Four boxes cover the fill layer's area except the central opening. Two full-depth strips
        /// lie left and right of it, and two strips in front and behind span only the opening's
        /// width, so no boxes overlap. The result has 96 vertices and 144 indices.
        /// </summary>
        public static MeshRef BuildFillRing(ICoreClientAPI capi)
        {
            return capi.Render.UploadMesh(BuildBoxes(
                (FX1, FY1, FZ1, HX1, FY2, FZ2),
                (HX2, FY1, FZ1, FX2, FY2, FZ2),
                (HX1, FY1, FZ1, HX2, FY2, HZ1),
                (HX1, FY1, HZ2, HX2, FY2, FZ2)
            ));
        }

        /// <summary>
        /// Covers only the opening, from FY1 up to 1.25/16, which is lower than the top of the
        /// surrounding fill layer.
        /// </summary>
        public static MeshRef BuildFillUnderVessel(ICoreClientAPI capi)
        {
            return capi.Render.UploadMesh(BuildBoxes(
                (HX1, FY1, HZ1, HX2, 1.25f / 16f, HZ2)
            ));
        }

        public static void RenderFill(
            ICoreClientAPI capi,
            MeshRef fillBox,
            BlockPos pos,
            Vec3d camPos,
            float baseY,
            ItemStack fillStack,
            Matrixf mat)
        {
            if (fillBox == null || fillStack == null) return;

            // The texture is the item's first texture, or for a block its first inventory texture;
            // if neither exists, nothing is drawn.
            AssetLocation textureBase = fillStack.Item?.FirstTexture?.Base ?? fillStack.Block?.FirstTextureInventory?.Base;
            if (textureBase == null) return;

            textureBase = textureBase.Clone().WithPathPrefixOnce("textures/").WithPathAppendixOnce(".png");

            IRenderAPI rpi = capi.Render;

            rpi.GlDisableCullFace();

            IStandardShaderProgram prog = UseFillShader(capi, pos);

            rpi.BindTexture2d(capi.Render.GetOrLoadTexture(textureBase));
            // All the box meshes are centred on the block in x and z, so no rotation is needed;
            // baseY only lifts them.
            prog.ModelMatrix = mat
                .Identity()
                .Translate(pos.X - camPos.X, pos.Y - camPos.Y + baseY, pos.Z - camPos.Z)
                .Values;

            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

            rpi.RenderMesh(fillBox);

            prog.Stop();
            rpi.GlEnableCullFace();
        }

        public static void RenderVessel(
            ICoreClientAPI capi,
            MultiTextureMeshRef vesselMesh,
            BlockPos pos, Vec3d camPos, float baseY, Matrixf mat, float rotY)
        {
            if (vesselMesh == null) return;

            IRenderAPI rpi = capi.Render;

            rpi.GlDisableCullFace();
            // Blending is switched on and AlphaTest set to 0.05, so translucent texels blend while
            // nearly transparent ones are dropped; blending is switched off again after the draw.
            rpi.GlToggleBlend(true, EnumBlendMode.Standard);

            IStandardShaderProgram prog = rpi.PreparedStandardShader(pos.X, pos.Y, pos.Z);
            prog.DontWarpVertices = 0;
            prog.AddRenderFlags = 0;
            prog.RgbaTint = ColorUtil.WhiteArgbVec;
            prog.NormalShaded = 1;
            prog.ExtraGodray = 0;
            prog.SsaoAttn = 0;
            prog.AlphaTest = 0.05f;
            prog.OverlayOpacity = 0;

            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
            // Rotates by rotY around the block's vertical centre line: it moves to the centre,
            // rotates, then shifts back by half a block.
            prog.ModelMatrix = mat
                .Identity()
                .Translate(pos.X - camPos.X + 0.5, pos.Y - camPos.Y + baseY, pos.Z - camPos.Z + 0.5)
                .RotateY(rotY)
                .Translate(-0.5, 0, -0.5)
                .Values;

            rpi.RenderMultiTextureMesh(vesselMesh, "tex");

            prog.Stop();

            rpi.GlToggleBlend(false);
            rpi.GlEnableCullFace();
        }

        public static void RenderFluid(
            ICoreClientAPI capi,
            MeshRef fluidBox,
            BlockPos pos,
            Vec3d camPos,
            float baseY,
            ItemStack fluidStack,
            Matrixf mat,
            float heightScale)
        {
            // Draws nothing when there is no mesh, no stack or no collectible on the stack.
            if (fluidBox == null || fluidStack?.Collectible == null) return;

            AssetLocation textureBase = fluidStack.Item?.FirstTexture?.Base ?? fluidStack.Block?.FirstTextureInventory?.Base;
            if (textureBase == null) return;

            AssetLocation textureLoc = textureBase.Clone().WithPathPrefixOnce("textures/").WithPathAppendixOnce(".png");

            IRenderAPI rpi = capi.Render;

            rpi.GlDisableCullFace();
            IStandardShaderProgram prog = UseFillShader(capi, pos);

            rpi.BindTexture2d(capi.Render.GetOrLoadTexture(textureLoc));
            // Scales the height about y = IY1, so the bottom stays fixed and only the top moves to
            // IY1 + (IY2 - IY1) * heightScale. For example, heightScale 0.5 puts the top at 0.0309
            // + 0.2527 * 0.5 ≈ 0.157, plus baseY.
            prog.ModelMatrix = mat
                .Identity()
                .Translate(pos.X - camPos.X, pos.Y - camPos.Y + baseY, pos.Z - camPos.Z)
                .Translate(0, IY1, 0)
                .Scale(1, heightScale, 1)
                .Translate(0, -IY1, 0)
                .Values;

            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;
            rpi.RenderMesh(fluidBox);

            prog.Stop();
            rpi.GlEnableCullFace();
        }

        /// <summary>
        /// Each box adds 24 vertices and 36 indices. The face counter is passed by ref, so each
        /// box's faces follow the previous box's in the arrays. Every colour byte is set to 255,
        /// and zero boxes give an empty mesh.
        /// </summary>
        private static MeshData BuildBoxes(params (float x1, float y1, float z1, float x2, float y2, float z2)[] boxes)
        {
            int vertices = 24 * boxes.Length;
            int indices = 36 * boxes.Length;

            MeshData mesh = new MeshData(vertices, indices, false, true, true, true)
            {
                xyz = new float[vertices * 3],
                Uv = new float[vertices * 2],
                Rgba = new byte[vertices * 4],
                Flags = new int[vertices],
                Indices = new int[indices]
            };

            for (int i = 0; i < mesh.Rgba.Length; i++) mesh.Rgba[i] = 255;

            int face = 0;
            foreach ((float x1, float y1, float z1, float x2, float y2, float z2) in boxes)
            {
                AddBox(mesh, ref face, x1, y1, z1, x2, y2, z2);
            }

            mesh.VerticesCount = vertices;
            mesh.IndicesCount = indices;
            return mesh;
        }

        /// <summary>
        /// Puts the standard shader to use, unshaded and white-tinted, with the world's ambient and fog
        /// and the light at pos.
        /// </summary>
        private static IStandardShaderProgram UseFillShader(ICoreClientAPI capi, BlockPos pos)
        {
            IRenderAPI rpi = capi.Render;
            // The shader is left in use on return; the callers set the matrices, draw and then
            // call Stop.
            IStandardShaderProgram prog = rpi.StandardShader;
            prog.Use();
            prog.RgbaAmbientIn = rpi.AmbientColor;
            prog.RgbaFogIn = rpi.FogColor;
            prog.FogMinIn = rpi.FogMin;
            prog.FogDensityIn = rpi.FogDensity;
            prog.RgbaTint = ColorUtil.WhiteArgbVec;
            prog.DontWarpVertices = 0;
            prog.ExtraGodray = 0;
            prog.AddRenderFlags = 0;

            prog.NormalShaded = 0;
            prog.RgbaLightIn = capi.World.BlockAccessor.GetLightRGBs(pos.X, pos.Y, pos.Z);
            return prog;
        }

        /// <summary>
        /// Adds the six faces in order: top, bottom, the faces at z1 and z2, then x2 and x1. Each
        /// face's UV size is its own extent in block units along the two axes it spans.
        /// </summary>
        private static void AddBox(MeshData mesh, ref int f, float x1, float y1, float z1, float x2, float y2, float z2)
        {
            float w = x2 - x1, h = y2 - y1, d = z2 - z1;

            AddFace(mesh, f++, x1, y2, z1, x2, y2, z1, x2, y2, z2, x1, y2, z2, w, d);
            AddFace(mesh, f++, x1, y1, z2, x2, y1, z2, x2, y1, z1, x1, y1, z1, w, d);
            AddFace(mesh, f++, x2, y2, z1, x1, y2, z1, x1, y1, z1, x2, y1, z1, w, h);
            AddFace(mesh, f++, x1, y2, z2, x2, y2, z2, x2, y1, z2, x1, y1, z2, w, h);
            AddFace(mesh, f++, x2, y2, z2, x2, y2, z1, x2, y1, z1, x2, y1, z2, d, h);
            AddFace(mesh, f++, x1, y2, z1, x1, y2, z2, x1, y1, z2, x1, y1, z1, d, h);
        }

        /// <summary>
        /// Writes one quad at faceIndex, with vertices from faceIndex * 4 and indices from
        /// faceIndex * 6, as triangles (0,1,2) and (0,2,3). UVs run from 0 to the face's size, so
        /// the texture keeps its scale instead of stretching. For example, the fluid box top is
        /// 0.28125 wide and uses 0.28125 of the texture in u.
        /// </summary>
        private static void AddFace(MeshData mesh, int faceIndex,
            float x0, float y0, float z0,
            float x1, float y1, float z1,
            float x2, float y2, float z2,
            float x3, float y3, float z3,
            float uSize, float vSize)
        {
            int vi = faceIndex * 4, p = vi * 3, uv = vi * 2, idx = faceIndex * 6;
            mesh.xyz[p + 0] = x0; mesh.xyz[p + 1] = y0; mesh.xyz[p + 2] = z0;
            mesh.xyz[p + 3] = x1; mesh.xyz[p + 4] = y1; mesh.xyz[p + 5] = z1;
            mesh.xyz[p + 6] = x2; mesh.xyz[p + 7] = y2; mesh.xyz[p + 8] = z2;
            mesh.xyz[p + 9] = x3; mesh.xyz[p + 10] = y3; mesh.xyz[p + 11] = z3;
            mesh.Uv[uv + 0] = 0; mesh.Uv[uv + 1] = 0;
            mesh.Uv[uv + 2] = uSize; mesh.Uv[uv + 3] = 0;
            mesh.Uv[uv + 4] = uSize; mesh.Uv[uv + 5] = vSize;
            mesh.Uv[uv + 6] = 0;     mesh.Uv[uv + 7] = vSize;
            mesh.Indices[idx + 0] = vi + 0; mesh.Indices[idx + 1] = vi + 1; mesh.Indices[idx + 2] = vi + 2;
            mesh.Indices[idx + 3] = vi + 0; mesh.Indices[idx + 4] = vi + 2; mesh.Indices[idx + 5] = vi + 3;
        }
    }
}
