/*
 * Draws a stove block entity's interior fire as a small mesh. Two shape assets are tesselated and
 * uploaded to the GPU once, in the constructor. Each frame, the block entity's state picks the lit
 * mesh, the fuel-bed mesh or nothing. The standard shader is then set up with block light plus a
 * heat tint and glow taken from the furnace temperature. Dispose unregisters the renderer from the
 * opaque stage and frees both meshes.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
namespace IndustrialStory
{
    public class BrazierFireRenderer : IRenderer
    {
        private readonly ICoreClientAPI capi;
        private readonly BlockEntityStove be;
        private readonly BlockPos pos;
        /// <summary>
        /// Reused every frame; Identity() resets it before each transform chain, so no matrix is
        /// allocated per draw.
        /// </summary>
        private readonly Matrixf modelMat = new();
        /// <summary>
        /// Null when the shape asset is missing, in which case OnRenderFrame simply skips drawing
        /// while burning.
        /// </summary>
        private MultiTextureMeshRef litMeshRef;
        private MultiTextureMeshRef fuelMeshRef; // present but not lit — shown while smouldering
        public double RenderOrder => 0.5;
        public int RenderRange => 48;
        /// <summary>
        /// Applied on all three axes around the block's vertical centre line, so the mesh covers
        /// 0.2 to 0.8 of the block in X and Z.
        /// </summary>
        private const float Scale = 0.6f;
        // Vertical lift so the fire sits on top of the fuel bed.
        private const float LiftY = 0.0625f;
        public BrazierFireRenderer(BlockEntityStove be, ICoreClientAPI capi)
        {
            this.be = be;
            this.capi = capi;
            this.pos = be.Pos;
            litMeshRef = BuildMesh("industrialstory:shapes/block/clay/brazier-fire.json");
            fuelMeshRef = BuildMesh("industrialstory:shapes/block/clay/brazier-fuel.json");
        }
        private MultiTextureMeshRef BuildMesh(string shapePath)
        {
            Shape shape = Shape.TryGet(capi, new AssetLocation(shapePath));
            // Returning null instead of throwing lets the renderer run with one or both meshes
            // absent.
            if (shape == null) return null;
            var texSource = new ShapeTextureSource(capi, shape);
            capi.Tesselator.TesselateShape("brazier-fire", shape, out MeshData mesh, texSource);
            return capi.Render.UploadMultiTextureMesh(mesh);
        }
        // Which mesh to draw: lit fire while burning, the smouldering charcoal bed once fuel is
        // in but no longer burning, or nothing when genuinely empty.
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (!be.ShowInteriorFire) return;
            // The lit mesh wins whenever IsBurning is true, even with no fuel stack; the fuel bed
            // shows only when not burning and a fuel stack exists.
            var meshRef = be.IsBurning ? litMeshRef : (be.FuelStack != null ? fuelMeshRef : null);
            if (meshRef == null) return;

            IRenderAPI rpi = capi.Render;
            Vec3d camPos = capi.World.Player.Entity.CameraPos;

            // Culling is off so both sides of the thin flame faces are visible.
            rpi.GlDisableCullFace();
            rpi.GlToggleBlend(true, EnumBlendMode.Standard);

            IStandardShaderProgram prog = rpi.StandardShader;
            prog.Use();
            prog.DontWarpVertices = 0;
            prog.AddRenderFlags = 0;
            prog.RgbaAmbientIn = rpi.AmbientColor;
            prog.RgbaFogIn = rpi.FogColor;
            prog.FogMinIn = rpi.FogMin;
            prog.FogDensityIn = rpi.FogDensity;
            prog.RgbaTint = ColorUtil.WhiteArgbVec;
            prog.NormalShaded = 1;
            prog.ExtraGodray = 0f;
            prog.SsaoAttn = 0f;
            prog.AlphaTest = 0.05f;
            prog.OverlayOpacity = 0f;

            int temp = (int)be.furnaceTemperature;
            Vec4f light = capi.World.BlockAccessor.GetLightRGBs(pos.X, pos.Y, pos.Z);
            float[] incRgb = ColorUtil.GetIncandescenceColorAsColor4f(temp);
            // Adds the incandescence colour for the furnace temperature to the block light, so the
            // fire looks self-lit in dark surroundings.
            light[0] += incRgb[0]; light[1] += incRgb[1]; light[2] += incRgb[2];
            prog.RgbaLightIn = light;
            // Integer division: 1100° gives (1100-500)/4 = 150, anything at or below 500° gives 0,
            // and 1520° or more clamps to 255.
            prog.ExtraGlow = GameMath.Clamp((temp - 500) / 4, 0, 255);

            // Positions are relative to the camera because the view matrix is the camera-at-origin
            // one. The centre shift, scale and shift back shrink the mesh around the block's
            // centre column, while its base stays at LiftY.
            prog.ModelMatrix = modelMat.Identity()
                .Translate(pos.X - camPos.X, pos.Y - camPos.Y + LiftY, pos.Z - camPos.Z)
                .Translate(0.5, 0, 0.5)
                .Scale(Scale, Scale, Scale)
                .Translate(-0.5, 0, -0.5)
                .Values;
            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

            rpi.RenderMultiTextureMesh(meshRef, "tex");
            prog.Stop();
        }

        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);

            litMeshRef?.Dispose();
            fuelMeshRef?.Dispose();
        }
    }
}
