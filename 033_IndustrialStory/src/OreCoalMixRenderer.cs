using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    /// <summary>
    /// Draws the ore and coal mix inside a smelter as a cube whose height follows the fill level
    /// (in sixteenths, 0..14, as the smelters give it), tinted brighter with glowLevel while it burns or holds molten metal.
    /// </summary>
    public class OreCoalMixRenderer : IRenderer, IDisposable
    {
        BlockPos pos;
        ICoreClientAPI api;
        MeshRef cubeMeshRef;
        int textureId;
        float fillLevel;
        public int glowLevel;
        protected Matrixf ModelMat = new Matrixf();

        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        public OreCoalMixRenderer(BlockPos pos, ICoreClientAPI api)
        {
            this.pos = pos;
            this.api = api;
            textureId = api.Render.GetOrLoadTexture(new AssetLocation("block/coal/charcoal.png"));
            MeshData cubeMesh = CubeMeshUtil.GetCube(0.5f, 0.5f, new Vec3f(0, 0, 0));
            cubeMesh.Flags = new int[24];
            cubeMeshRef = api.Render.UploadMesh(cubeMesh);
        }

        public void SetFillLevel(float level)
        {
            fillLevel = GameMath.Clamp(level, 0, 14) / 14f;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (fillLevel <= 0 || cubeMeshRef == null) return;

            var rapi = api.Render;
            var prog = rapi.PreparedStandardShader(pos.X, pos.Y, pos.Z, new Vec4f(1 + glowLevel / 128f, 1 + glowLevel / 128f, 1 + glowLevel / 512f, 1f));
            prog.ExtraGlow = glowLevel;
            var camPos = api.World.Player.Entity.CameraPos;
            rapi.BindTexture2d(textureId);
            // The cube is scaled to the inner 10/16 of the block and up to 10/16 high from 1/16
            // above the floor, so a full smelter shows a cube filling its shaft.
            float height = 10 / 16f * fillLevel;
            prog.ModelMatrix = ModelMat
                .Identity()
                .Translate(pos.X - camPos.X + 0.5, pos.Y - camPos.Y + 1 / 16f + height / 2, pos.Z - camPos.Z + 0.5)
                .Scale(10 / 16f, height, 10 / 16f)
                .Values;
            prog.ViewMatrix = rapi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;
            rapi.RenderMesh(cubeMeshRef);
            prog.Stop();
        }

        public void Dispose()
        {
            api.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            cubeMeshRef?.Dispose();
        }
    }
}
