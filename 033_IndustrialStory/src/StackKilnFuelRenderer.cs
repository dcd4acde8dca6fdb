/*
 * Draws one camera-relative cube of charcoal, or of embers while burning, in the block below and
 * in front of a kiln controller. The cube is tinted and made to glow by glowLevel. The owner sets
 * visibility, burning and glow through SetVisible, and nothing is drawn until it is first made
 * visible.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace IndustrialStory
{
    public class StackKilnFuelRenderer : IRenderer, IDisposable
    {
        BlockPos pos;

        ICoreClientAPI api;

        /// <summary>
        /// Offset from the controller to the fuel block, fixed by the facing in the constructor.
        /// </summary>
        Vec3i fuelOffset = new Vec3i(0, 0, 0);

        MeshRef cubeMeshRef;

        int charcoalTextureId;
        int emberTextureId;

        public double RenderOrder
        {
            get { return 0.5; }
        }

        public int RenderRange
        {
            get { return 24; }
        }

        bool visible;
        bool burning;
        /// <summary>
        /// Drives both ExtraGlow and the colour tint in OnRenderFrame.
        /// </summary>
        public int glowLevel;

        public StackKilnFuelRenderer(BlockPos controllerPos, ICoreClientAPI api, string facing)
        {
            this.pos = controllerPos;
            this.api = api;

            charcoalTextureId = api.Render.GetOrLoadTexture(new AssetLocation("block/coal/charcoal.png"));
            emberTextureId = api.Render.GetOrLoadTexture(new AssetLocation("block/coal/ember.png"));

            // One block down and one block toward the facing; "north" or any unrecognised facing
            // uses the -Z default.
            fuelOffset = facing switch
            {
                "east"  => new Vec3i( 1, -1,  0),
                "south" => new Vec3i( 0, -1,  1),
                "west"  => new Vec3i(-1, -1,  0),
                _       => new Vec3i( 0, -1, -1),
            };

            // Create a standard 1x1x1 cube mesh
            MeshData cubeMesh = CubeMeshUtil.GetCube(0.5f, 0.5f, new Vec3f(0, 0, 0));
            // One zero flag for each of the cube's 24 vertices, four per face.
            cubeMesh.Flags = new int[24];

            cubeMeshRef = api.Render.UploadMesh(cubeMesh);
        }

        public void SetVisible(bool visible, bool burning = false, int glowLevel = 0)
        {
            this.visible = visible;
            this.burning = burning;
            this.glowLevel = glowLevel;
        }

        protected Matrixf ModelMat = new Matrixf();

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (!visible || cubeMeshRef == null) return; //If not visible or no meshRef return.

            float x = pos.X + fuelOffset.X;
            float y = pos.Y + fuelOffset.Y;
            float z = pos.Z + fuelOffset.Z;

            // The tint brightens red and green by glowLevel/128 and blue by glowLevel/512, so
            // glowLevel 64 gives (1.5, 1.5, 1.125).
            var prog = api.Render.PreparedStandardShader((int)x, (int)y, (int)z, new Vec4f(
                1 + glowLevel / 128f,
                1 + glowLevel / 128f,
                1 + glowLevel / 512f,
                1f
            ));
            // Set up lighting and glow.
            prog.ExtraGlow = glowLevel;

            var rapi = api.Render;

            var curPos = api.World.Player.Entity.CameraPos;

            rapi.BindTexture2d(burning ? emberTextureId : charcoalTextureId); //If burning bind the ember texture else bind the normal one

            // The position is relative to the camera to match CameraMatrixOriginf, and the +0.5
            // moves the origin-centred cube to the middle of its block.
            prog.ModelMatrix = ModelMat
                .Identity()
                .Translate(0.5 + x - curPos.X, y - curPos.Y + 0.5, 0.5 + z - curPos.Z)
                .Values;
            prog.ViewMatrix = rapi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;

            rapi.RenderMesh(cubeMeshRef);

            prog.Stop();
        }

        public void Dispose()
        {
            // Only the Opaque-stage registration is removed here.
            api.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            cubeMeshRef?.Dispose();
        }
    }
}
