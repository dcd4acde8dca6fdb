/*
 * Draws a single planchet mesh on the coin press on the client for as long as its slot holds an
 * item. The mesh is scaled horizontally by the item's coinPress.scaleXZ attribute and vertically
 * by 0.3. The constructor registers the renderer and builds the mesh, UpdateMeshes rebuilds it
 * from the current stack, and Dispose unregisters it and frees the GPU mesh.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Coinage.BlockEntityRenderers
{
    internal class CoinpressPlanchetRenderer : IRenderer
    {
        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        private readonly Matrixf ModelMat = new();

        private readonly ICoreClientAPI _capi;
        private readonly BlockPos _pos;
        private readonly ItemSlot _slot;

        private MeshRef? _planchetMeshRef;
        private float _scaleXZ;

        public CoinpressPlanchetRenderer(ICoreClientAPI capi, ItemSlot planchetSlot, BlockPos pos)
        {
            _capi = capi;
            _pos = pos;
            _slot = planchetSlot;

            _capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "coinpressplanchet");

            UpdateMeshes();
        }

        public void UpdateMeshes()
        {
            if (_slot.Empty) return;

            // Defaults to 0 when the item has no coinPress.scaleXZ attribute.
            _scaleXZ = _slot.Itemstack.ItemAttributes["coinPress"]["scaleXZ"].AsFloat(0f);

            _capi.Tesselator.TesselateItem(_slot.Itemstack.Item, out MeshData planchetMesh);

            // Frees the old GPU mesh before uploading the new one, then frees the CPU copy.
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

            // Raises the mesh 0.17 blocks, then scales it around the block centre so it shrinks
            // toward the middle rather than toward a corner.
            prog.ModelMatrix = ModelMat.Identity()
                .Translate(0, 0.17f, 0) // Translate due to our mesh scaling

                .Translate(_pos.X - camPos.X, _pos.Y - camPos.Y, _pos.Z - camPos.Z)
                .Translate(.5f, 0.0f, .5f) // Rotate around the block's center
                .Scale(_scaleXZ, 0.3f, _scaleXZ)
                .Translate(-.5f, 0.0f, -.5f)
                .Values;

            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

            rpi.RenderMesh(_planchetMeshRef);
            prog.Stop();
        }
    }
}
