/*
 * Draws the autofeeder's wheel mesh on the client, turning it each frame about the vertical axis
 * through the block centre. The turn follows the current angle of the mechanical power consumer.
 * The mesh is uploaded once in the constructor and freed along with the renderer registration in
 * Dispose.
 */
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent.Mechanics;

namespace Coinage.BlockEntityRenderers
{
    internal class AutofeederWheelRenderer : IRenderer
    {
        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        private readonly Matrixf ModelMat = new();

        /// <summary>
        /// Read every frame for AngleRad, so the wheel follows the mechanical network without its
        /// own timing state.
        /// </summary>
        private readonly BEBehaviorMPConsumer _mechPowerConsumer;
        private readonly ICoreClientAPI _api;
        private readonly MeshRef _wheelMeshRef;
        private readonly BlockPos _pos;

        public AutofeederWheelRenderer(ICoreClientAPI api, BlockPos pos, MeshData meshData, BEBehaviorMPConsumer mechPowerConsumer)
        {
            _api = api;
            _pos = pos;
            _mechPowerConsumer = mechPowerConsumer;
            _wheelMeshRef = api.Render.UploadMesh(meshData);

            api.Event.RegisterRenderer(this, EnumRenderStage.Opaque, "coinpressautofeeder");
        }

        public void Dispose()
        {
            _api.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            _wheelMeshRef.Dispose();
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Ensure that the meshref is initialized
            if (_wheelMeshRef is null) return;

            IRenderAPI rpi = _api.Render;
            Vec3d camPos = _api.World.Player.Entity.CameraPos;

            rpi.GlDisableCullFace();
            rpi.GlToggleBlend(true);

            IStandardShaderProgram prog = rpi.PreparedStandardShader(_pos.X, _pos.Y, _pos.Z);
            // Uses the block texture atlas, while the planchet renderers draw from the item atlas.
            prog.Tex2D = _api.BlockTextureAtlas.AtlasTextures[0].TextureId;

            // Translating to the centre before rotating keeps the wheel spinning in place instead
            // of around the block corner. The angle is negated before it is applied.
            prog.ModelMatrix = ModelMat.Identity()
                .Translate(_pos.X - camPos.X, _pos.Y - camPos.Y, _pos.Z - camPos.Z)
                .Translate(.5f, 0.0f, .5f) // Rotate around the block's center
                .RotateY(-_mechPowerConsumer.AngleRad)
                .Translate(-.5f, 0.0f, -.5f)
                .Values;

            prog.ViewMatrix = rpi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rpi.CurrentProjectionMatrix;

            rpi.RenderMesh(_wheelMeshRef);
            prog.Stop();
        }
    }
}
