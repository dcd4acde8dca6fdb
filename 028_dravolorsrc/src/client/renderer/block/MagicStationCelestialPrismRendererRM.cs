/*
 * Draws a camera-facing, slowly spinning shader effect around one celestial prism station block
 * and adds particles over it while the station generates essence. The constructor registers the
 * object for the AfterBlit stage. Each frame, OnRenderFrame checks that the block and its block
 * entity still qualify, then draws three outer-shader quads of growing size through
 * RenderProjectileMagicStationCelestialPrismOuter. All draws share one Matrixf and the counter1
 * clock, and only the outer draw advances that clock. When the block is gone or idle, the renderer
 * unregisters itself through Dispose, and nothing in this class registers it again.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.block
{
    public class MagicStationCelestialPrismRendererRM : IRenderer, IDisposable
    {
        public static string NAME { get; } = "MagicStationCelestialPrismRendererRM";
        /// <summary>
        /// Mesh and shaders are read from ModSystemShaderRegistryRM on every access, so a null
        /// there only skips drawing for that frame.
        /// </summary>
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        private IShaderProgram ShaderMagicStationCelestialPrismInner => ModSystemShaderRegistryRM.ShaderMagicStationCelestialPrismInner;
        private IShaderProgram ShaderMagicStationCelestialPrismOuter => ModSystemShaderRegistryRM.ShaderMagicStationCelestialPrismOuter;
        private ICoreClientAPI capi;
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Block whose centre every quad and the particle box are placed around, fixed for the life
        /// of the renderer.
        /// </summary>
        private BlockPos pos;

        /// <summary>
        /// Reused by every draw and reset with Identity first, so no transform carries over between
        /// quads.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Effect clock in frame time. Each outer draw adds deltaTime, so with three outer draws
        /// per frame it advances by three times the frame time.
        /// </summary>
        private float counter1 = 0;
        public double RenderOrder => 0.05;
        public int RenderRange => 100;
        /// <summary>
        /// Lets UnregisterRenderer run its work once, so Dispose can be called repeatedly,
        /// including from inside OnRenderFrame.
        /// </summary>
        private bool rendererRegistered = false;

        public MagicStationCelestialPrismRendererRM(ICoreClientAPI capi, BlockPos pos)
        {


            this.capi = capi;
            matrixf = new Matrixf();

            // Rendering begins with the AfterBlit pass; the flag set below lets Dispose undo this
            // exactly once.
            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);

            rendererRegistered = true;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            this.pos = pos;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Not ready, paused or missing head controller only skips this frame; the renderer
            // stays registered for later frames.
            if (!capi.PlayerReadyFired)
            {
                return;
            }

            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }

            // A different block at pos means the station was removed, which ends the effect for
            // good.
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockStationCelestialPrismRM)
            {
                Dispose();
                return;
            }

            // A missing block entity only skips the frame, because the block itself is still a
            // prism.
            if (capi.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityStationCelestialPrismRM blockEntityInfuser)
            {
                return;
            }

            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            // An idle station also disposes the renderer, so the effect does not come back from
            // this instance when generation resumes.
            if (!blockEntityInfuser.IsGeneratingEssence)
            {
                Dispose();
                return;
            }

            // Each draw calls Use and Stop on its own program, so the shader active on entry is
            // stopped here and restored at the end of the frame.
            IShaderProgram prevProg = capi.Render.CurrentActiveShader;
            prevProg?.Stop();

            var pstio1     = new Vec3f(0f, 0f, 0f);
            var pstiic1Red = new Vec3f(255f, 0, 0f);
            var pstiic1    = new Vec3f(3f, 1.6f, 1.9f);
            var pstiic2    = new Vec3f(0.3f, 0.20f, 0.10f);
            var pstiic3    = new Vec3f(1, 5.6f, 1.9f);
            var pstiic4    = new Vec3f(0, 3.6f, 2.9f);
            var pstiic5    = new Vec3f(1, 3.6f, 1.9f);
            var pstiic6    = new Vec3f(1, 3.6f, 3.9f);
            var pstiic7    = new Vec3f(255, 255, 255);

            // base1 shifts all three sizes: 1.75, 2 and 4 become 1.4, 1.65 and 3.65, drawn
            // smallest first.
            float base1 = -0.35f;

            RenderProjectileMagicStationCelestialPrismOuter(1.75f + base1, pstiic7, deltaTime, plrPos, true);
            RenderProjectileMagicStationCelestialPrismOuter(2f    + base1, pstiic6, deltaTime, plrPos, true);
            RenderProjectileMagicStationCelestialPrismOuter(4f    + base1, pstiic4, deltaTime, plrPos, true);


            float xDelta1 = (float)(pos.X + 0.5f - plrPos.X);
            float yDelta1 = (float)(pos.Y + 0.5f - plrPos.Y);
            float zDelta1 = (float)(pos.Z + 0.5f - plrPos.Z);

            // Compares squared distance with 40 squared to avoid a square root. A player 30, 20
            // and 10 blocks off gives 900 + 400 + 100 = 1400 < 1600, so particles spawn.
            bool isNearPlayer = (xDelta1 * xDelta1 + yDelta1 * yDelta1 + zDelta1 * zDelta1) < 40 * 40;
            if (blockEntityInfuser.CurrentUpgradeRunes && (isNearPlayer))
            {
                // Alpha is 80 to 127 because Next excludes its upper bound. Both spawns share it
                // and use the block's unit cube as the spawn box.
                int alpha      = capi.World.Rand.Next(80, 128);
                var posFrom    = new Vec3d(pos.X + 0f, pos.Y + 0f, pos.Z + 0f);
                var posTo      = new Vec3d(pos.X + 1f, pos.Y + 1f, pos.Z + 1f);
                // Velocity is up to 0.125 per axis, life length is 5 and gravity effect is 0. Size
                // is (0.0625 + [0, 0.25)) / 2, which gives 0.03125 up to just under 0.15625.
                capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(140, 140, 1, alpha), posFrom, posTo, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad, null);
                capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 255, 255, alpha), posFrom, posTo, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad, null);
            }

            // Restores the shader stopped above so later renderers in this stage find it active.
            prevProg?.Use();                    
        }

        /// <summary>
        /// Only leaves the render stage; the shared mesh and shaders from the registry are not
        /// touched.
        /// </summary>
        public void Dispose()
        {
            UnregisterRenderer();
            return;
        }

        private void RenderProjectileMagicStationCelestialPrismInner( float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderMagicStationCelestialPrismInner;
            MeshRef meshRef = MeshRef;

            if (prog == null || MeshRef == null)
            {
                return;
            }

            capi.Render.GLDepthMask(false);
            prog.Use();

            var frameWidth = capi.Render.FrameWidth;
            var frameHeight = capi.Render.FrameHeight;

            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);

            prog.Uniform("u_time", 0f);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", 0f);
            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24d) * 10f;
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));

            matrixf.Identity();

            float xDelta = (float)(pos.X + 0.5f - plrPos.X);
            float yDelta = (float)(pos.Y + 0.5f - plrPos.Y);
            float zDelta = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(xDelta, yDelta, zDelta);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);


            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            float scale1 = 1f;
            matrixf.Scale(scale1, scale1, scale1);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(xDelta, yDelta, zDelta, 0));

            capi.Render.RenderMesh(meshRef);

            prog.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Draws one camera-facing quad of the given size and colour on the block centre, turned
        /// about its own Z axis by counter1.
        /// </summary>
        private void RenderProjectileMagicStationCelestialPrismOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderMagicStationCelestialPrismOuter;
            MeshRef meshRef = MeshRef;

            if (prog == null || MeshRef == null)
            {
                return;
            }

            // The clock advances before the draw, and only when the shader and mesh exist.
            counter1 += deltaTime;
            // With depth writes off, this quad leaves the depth buffer unchanged, so later layers
            // are not rejected behind it; the mask is restored after the draw.
            capi.Render.GLDepthMask(false);
            prog.Use();

            var frameWidth = capi.Render.FrameWidth;
            var frameHeight = capi.Render.FrameHeight;

            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);

            prog.Uniform("u_time", counter1);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // Colour and depth of the primary framebuffer go to texture units 0 and 1.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", counter1);
            // Swings between 900 and 1100; with milliseconds / 2400 a full cycle takes 2400·2π ≈
            // 15,080 ms.
            float counterSmooth = 1000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f;
            prog.Uniform("counterSmooth", counterSmooth);
            // Reciprocal of the frame size, e.g. 1 / 1920 ≈ 0.00052 for a frame 1920 pixels wide.
            prog.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));

            int riftIndex = 0;


            matrixf.Identity();

            // Block centre measured from the player keeps the numbers small at large world
            // coordinates.
            float xDelta = (float)(pos.X + 0.5f - plrPos.X);
            float yDelta = (float)(pos.Y + 0.5f - plrPos.Y);
            float zDelta = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(xDelta, yDelta, zDelta);
            // Multiplying by the camera matrix turns the translation into view space.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);


            // Overwriting the upper-left 3×3 with identity drops the camera rotation but keeps the
            // view-space translation, so the quad always faces the camera.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            Vec3d rot = new(0, 0, 0 + counter1 * 0.05f);

            // With rotation true the angle is -0.05 per counter unit; counter1 = 10 gives -0.5
            // radians. Only Z is non-zero, so the quad turns in its own plane.
            if (rotation) {
                rot = new(0, 0, 0 + counter1 * -0.05f);
            } else {
                rot = new(0, 0, 0 + counter1 * 0.05f);
            }

            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z);

            float scale1 = 1f;
            matrixf.Scale(scale1, scale1, scale1);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(xDelta, yDelta, zDelta, 0));

            // Always 0 for this station.
            prog.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshRef);

            prog.Stop();
            capi.Render.GLDepthMask(true);
        }

        private void UnregisterRenderer()
        {
            if (!rendererRegistered)
            {
                return;
            }

            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }
    }
}
