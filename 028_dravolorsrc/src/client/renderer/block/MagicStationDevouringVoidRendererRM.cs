/*
 * Draws layered, camera-facing shader quads around one devouring void station block and adds
 * particles over it while the station generates essence. After the constructor registers the
 * object for AfterBlit, OnRenderFrame runs each frame and checks that the block and its block
 * entity still qualify. It then draws nine quads in a fixed order, mixing a static inner shader
 * with a spinning outer one. All draws share one Matrixf, and only outer draws advance the
 * counter1 clock. Once the block is removed or idle, Dispose unregisters the renderer, and this
 * class never registers it again.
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
    public class MagicStationDevouringVoidRendererRM : IRenderer, IDisposable
    {
        public static string NAME { get; } = "MagicStationDevouringVoidRendererRM";
        /// <summary>
        /// Mesh and shaders are fetched from ModSystemShaderRegistryRM on each access, so draws are
        /// skipped while either is null.
        /// </summary>
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        private IShaderProgram ShaderMagicStationDevouringVoidInner => ModSystemShaderRegistryRM.ShaderMagicStationDevouringVoidInner;
        private IShaderProgram ShaderMagicStationDevouringVoidOuter => ModSystemShaderRegistryRM.ShaderMagicStationDevouringVoidOuter;
        private ICoreClientAPI capi;
        public ParticleSystemRM ParticlesRM;
        /// <summary>
        /// Block the quads and the particle box are centred on; set once in the constructor.
        /// </summary>
        private BlockPos pos;

        /// <summary>
        /// Shared by both draw methods; each one resets it with Identity before building its
        /// transform.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Only the outer draw adds deltaTime here, twice per frame, so the clock runs at double
        /// the frame time.
        /// </summary>
        private float counter1 = 0;
        public double RenderOrder => 0.05;
        public int RenderRange => 100;
        /// <summary>
        /// Makes UnregisterRenderer do its work once, so repeated Dispose calls are harmless.
        /// </summary>
        private bool rendererRegistered = false;

        public MagicStationDevouringVoidRendererRM(ICoreClientAPI capi, BlockPos pos)
        {


            this.capi = capi;
            matrixf = new Matrixf();

            // Per-frame calls start with the AfterBlit stage; rendererRegistered records this for
            // Dispose.
            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);

            rendererRegistered = true;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            this.pos = pos;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Until the player is ready the frame is skipped, but the renderer stays registered.
            if (!capi.PlayerReadyFired)
            {
                return;
            }

            // Pausing or a missing head controller also only skips the frame.
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }

            // Another block at pos means the station is gone, so the renderer unregisters for
            // good.
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockStationDevouringVoidRM)
            {
                Dispose();
                return;
            }

            // Without the expected block entity, nothing is drawn this frame but the renderer
            // stays alive.
            if (capi.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntityStationDevouringVoidRM blockEntityInfuser)
            {
                return;
            }

            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            // An idle station unregisters the renderer; this instance does not resume when
            // generation restarts.
            if (!blockEntityInfuser.IsGeneratingEssence)
            {
                Dispose();
                return;
            }

            // The draw methods use and stop their own programs, so the caller's shader is stopped
            // now and reactivated at the end.
            IShaderProgram prevProg = capi.Render.CurrentActiveShader;
            prevProg?.Stop();

            var pstio1     = new Vec3f(0f, 0f, 0f);
            var pstiic1Red = new Vec3f(255f, 0, 0f);
            var pstiic1    = new Vec3f(3f, 1.6f, 1.9f);
            var pstiic2    = new Vec3f(0.3f, 0.20f, 0.10f);
            var pstiic3    = new Vec3f(1, 5.6f, 1.9f);

            // After base1 the order is inner at 1.92 three times and 1.7, outer at 1.9 twice in
            // colour (255, 0, 0), then inner at 4.74 and 4.5 twice. Equal sizes draw the same quad
            // again over itself.
            float base1 = 0.5f;

            RenderProjectileMagicStationDevouringVoidInner(2.42f - base1, pstio1, deltaTime, plrPos, true);
            RenderProjectileMagicStationDevouringVoidInner(2.42f - base1, pstio1, deltaTime, plrPos, true);
            RenderProjectileMagicStationDevouringVoidInner(2.42f - base1, pstio1, deltaTime, plrPos, true);
            RenderProjectileMagicStationDevouringVoidInner(2.2f  - base1, pstio1, deltaTime, plrPos, true);

            RenderProjectileMagicStationDevouringVoidOuter(2.4f - base1, pstiic1Red, deltaTime, plrPos, true);
            RenderProjectileMagicStationDevouringVoidOuter(2.4f - base1, pstiic1Red, deltaTime, plrPos, true);

            RenderProjectileMagicStationDevouringVoidInner(5.24f - base1, pstio1, deltaTime, plrPos, true);
            RenderProjectileMagicStationDevouringVoidInner(5f    - base1, pstio1, deltaTime, plrPos, true);
            RenderProjectileMagicStationDevouringVoidInner(5f    - base1, pstio1, deltaTime, plrPos, true);


            // Block centre relative to the player, reused for the distance test below.
            float xDelta = (float)(pos.X + 0.5f - plrPos.X);
            float yDelta = (float)(pos.Y + 0.5f - plrPos.Y);
            float zDelta = (float)(pos.Z + 0.5f - plrPos.Z);

            // Squared distance is compared with 1600 to avoid a square root; an offset of 20, 20,
            // 20 gives 1200, inside the 40-block range.
            bool isNearPlayer = (xDelta * xDelta + yDelta * yDelta + zDelta * zDelta) < 40 * 40;
            if (blockEntityInfuser.CurrentUpgradeRunes && (isNearPlayer))
            {
                // Alpha falls in 80..127 because the upper bound of Next is exclusive; both spawns
                // use it and spawn within the block's unit cube.
                int alpha      = capi.World.Rand.Next(80, 128);
                var posFrom    = new Vec3d(pos.X + 0f, pos.Y + 0f, pos.Z + 0f);
                var posTo      = new Vec3d(pos.X + 1f, pos.Y + 1f, pos.Z + 1f);
                // Particles get velocity up to ±0.125 per axis, life length 5 and no gravity, with
                // size from 0.03125 up to just under 0.15625 after halving.
                capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(1, 1, 140, alpha), posFrom, posTo, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad, null);
                capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(1, 1, 1, alpha), posFrom, posTo, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad, null);
            }

            // Reactivates the shader that was active on entry, for the renderers that follow.
            prevProg?.Use();                    
        }

        /// <summary>
        /// Unregisters only; the registry's mesh and shaders stay as they are.
        /// </summary>
        public void Dispose()
        {
            UnregisterRenderer();
            return;
        }

        /// <summary>
        /// Draws one camera-facing quad with the inner shader. It passes 0 for u_time and counter
        /// and applies no rotation, so it neither reads nor changes counter1.
        /// </summary>
        private void RenderProjectileMagicStationDevouringVoidInner( float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderMagicStationDevouringVoidInner;
            MeshRef meshRef = MeshRef;

            if (prog == null || MeshRef == null)
            {
                return;
            }

            // Depth writes are disabled during the draw so this quad does not hide the layers
            // drawn after it; they are re-enabled at the end.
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
            // Scene colour and depth from the first framebuffer are bound to texture units 0 and
            // 1.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", 0f);
            // Ranges 10 to 30 and cycles fast: with milliseconds / 24 a full period is 24·2π ≈ 151
            // ms.
            float counterSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24d) * 10f;
            prog.Uniform("counterSmooth", counterSmooth);
            // Screen-size reciprocal, e.g. 1 / 1080 ≈ 0.00093 for a 1080-pixel-high frame.
            prog.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));

            matrixf.Identity();

            float xDelta = (float)(pos.X + 0.5f - plrPos.X);
            float yDelta = (float)(pos.Y + 0.5f - plrPos.Y);
            float zDelta = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(xDelta, yDelta, zDelta);
            // Moving to the block centre and then applying the camera matrix gives a view-space
            // position.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);


            // Resetting the rotation part of the matrix to identity keeps the translation, so the
            // quad faces the camera from any angle.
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
        /// Like the inner draw, but it advances counter1, feeds it to u_time and counter, and spins
        /// the quad about its own Z axis.
        /// </summary>
        private void RenderProjectileMagicStationDevouringVoidOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderMagicStationDevouringVoidOuter;
            MeshRef meshRef = MeshRef;

            if (prog == null || MeshRef == null)
            {
                return;
            }

            // Advanced before drawing and skipped when the shader or mesh is missing.
            counter1 += deltaTime;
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
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", counter1);
            // Varies between 900 and 1100 over a cycle of about 15,080 ms (2400·2π).
            float counterSmooth = 1000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f;
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));

            int riftIndex = 0;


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

            System.Random random = capi.World.Rand;
            Vec3d rot = new(0, 0, 0 + counter1 * 0.05f);

            // rotation true gives -0.05 radians per counter unit; counter1 = 20 yields -1.0. X and
            // Y stay zero, so the quad turns in its own plane.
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

            // Always 0 here.
            prog.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshRef);

            prog.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Skips the call when already unregistered, and clears the flag so a second call does
        /// nothing.
        /// </summary>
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
