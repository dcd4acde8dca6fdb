/*
 * Draws the planchets in an autofeeder slot on the client as a tilted stack of item meshes, with
 * one copy per item up to 30. The constructor registers the renderer for the opaque stage and
 * builds the mesh. The mesh and horizontal scale reflect the stack at the last UpdateMeshes call,
 * so a change of item needs another call. Dispose unregisters the renderer and frees the uploaded
 * mesh.
 */
using System;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Coinage.BlockEntityRenderers
{
    internal class AutofeederPlanchetRenderer : IRenderer
    {
        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        private readonly Matrixf ModelMat = new();

        private readonly ICoreClientAPI _capi;
        private readonly BlockPos _pos;
        private readonly ItemSlot _slot;

        private MeshRef? _planchetMeshRef;
        private float _scaleXZ;

        public AutofeederPlanchetRenderer(ICoreClientAPI capi, ItemSlot planchetSlot, BlockPos pos)
        {
            _capi = capi;
            _pos = pos;
            _slot = planchetSlot;

            _capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "autofeederplanchet");

            UpdateMeshes();
        }

        public void UpdateMeshes()
        {
            if (_slot.Empty) return;

            // Horizontal scale comes from the item's coinPress.scaleXZ attribute and is 0 when
            // that attribute is absent.
            _scaleXZ = _slot.Itemstack.ItemAttributes["coinPress"]["scaleXZ"].AsFloat(0f);

            _capi.Tesselator.TesselateItem(_slot.Itemstack.Item, out MeshData planchetMesh);

            // The previous GPU mesh is freed before it is replaced, and the CPU copy is freed once
            // uploaded.
            _planchetMeshRef?.Dispose();
            _planchetMeshRef = _capi.Render.UploadMesh(planchetMesh);
            planchetMesh.Dispose();
        }

        public void Dispose()
        {
            _capi.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);

            _planchetMeshRef?.Dispose();
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Ensure that the meshref is initialized
            if (_planchetMeshRef is null || _slot.Empty) return;

            IRenderAPI rpi = _capi.Render;
            Vec3d camPos = _capi.World.Player.Entity.CameraPos;

            rpi.GlDisableCullFace();
            rpi.GlToggleBlend(true);

            IStandardShaderProgram prog = rpi.PreparedStandardShader(_pos.X, _pos.Y, _pos.Z);
            prog.Tex2D = _capi.ItemTextureAtlas.AtlasTextures[0].TextureId;
            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

            // Applied in order: a fixed offset, a camera-relative block position, then scaling and
            // a -0.2 rad tilt about Z around the block centre.
            prog.ModelMatrix = ModelMat.Identity()
                .Translate(-0.7, 0.3, 0) // Translate due to our mesh scaling
                .Translate(_pos.X - camPos.X, _pos.Y - camPos.Y, _pos.Z - camPos.Z)

                .Translate(.5f, 0.0f, .5f) // Rotate around the block's center
                .Scale(_scaleXZ, 0.3f, _scaleXZ)
                .Rotate(0f, 0f, -0.2f)
                .Translate(-.5f, 0.0f, -.5f)

                .Values;

            // A stack of 64 draws 30 copies and a stack of 12 draws 12. Each step adds 0.06 in
            // scaled, tilted space, which is about 0.018 blocks after the 0.3 vertical scale.
            for (int i = 0; i < Math.Min(30, _slot.Itemstack.StackSize); i++)
            {
                rpi.RenderMesh(_planchetMeshRef);
                prog.ModelMatrix = ModelMat
                    .Translate(0, 0.06f, 0)
                    .Values;
            }

            prog.Stop();
        }
    }
}
