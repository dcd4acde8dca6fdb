/*
 * Draws a summoning portal at one block as a stack of camera-facing quads, using the shared quad
 * mesh and the portal shaders from the shader registry. The constructor registers the renderer for
 * the AfterBlit stage, so it draws every frame from then on. Each frame, OnRenderFrame checks that
 * the portal block is still there, shrinks CurrentSize, draws five outer layers and, within 40
 * blocks of the player, spawns particles. Once the block is gone, the renderer unregisters itself
 * through Dispose. The shader that was active before the frame is stopped first and reinstated at
 * the end.
 */
using dravolor.src.common.block.spell;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.block
{
    public class ShapeBlockSpellSummonPortalRendererRM : IRenderer, IDisposable
    {
        private MeshRef MeshRef
        { get { return ModSystemShaderRegistryRM.SharedProjectileQuadMesh; } }
        private IShaderProgram ShaderBlockSpellSummonPortalInner
        { get { return ModSystemShaderRegistryRM.ShaderBlockSpellSummonPortalInner; } }
        private IShaderProgram ShaderBlockSpellSummonPortalOuter
        { get { return ModSystemShaderRegistryRM.ShaderBlockSpellSummonPortalOuter; } }

        private ICoreClientAPI capi;
        public ParticleSystemRM ParticlesRM;

        BlockPos pos;
        Matrixf matrixf;

        /// <summary>
        /// Animation clock for the outer shader. Each outer draw adds deltaTime to it, so with five
        /// layers it grows by five times deltaTime per frame.
        /// </summary>
        float counter1;
        /// <summary>
        /// Guards UnregisterRenderer, so a second Dispose does not unregister twice.
        /// </summary>
        bool rendererRegistered;

        public double RenderOrder => 0.05;

        public int RenderRange => 100;

        /// <summary>
        /// Extra size added to every layer. It starts at 25 and decays toward 0, so the portal
        /// looks like it shrinks into place.
        /// </summary>
        private float CurrentSize = 0f;

        public ShapeBlockSpellSummonPortalRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            matrixf = new Matrixf();
            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, ShapeBlockSpellSummonPortalRendererRM.NAME);
            rendererRegistered = true;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            this.pos = pos;

            CurrentSize = 25;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Draws nothing until the player is ready, while the game is paused, or while the
            // player's head controller is missing.
            if (!capi.PlayerReadyFired) return;

            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
                return;

            // Check if block still exists
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockSpellSummonPortalRM)
            {
                // The block was removed or replaced, so the renderer unregisters itself and stops
                // drawing for good.
                Dispose();
                return;
            }

            BlockEntitySpellSummonPortalRM? be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntitySpellSummonPortalRM;
            // The block is present but its block entity is not available, so only this frame is
            // skipped.
            if (be == null)
                return;

            // Affect by player position
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            // Captured after the early returns, so the paths that draw nothing have nothing to
            // restore.
            IShaderProgram? prevProg = capi.Render.CurrentActiveShader;

            prevProg?.Stop();

            // These vectors go to the shader unchanged as colour inputs. Values above 1, such as
            // 5.6, are not normalised.
            Vec3f BackgroundRiftWidth = new Vec3f(1f * 1, 5.6f * 1, 1.9f * 1);
            Vec3f BackgroundRiftOpening = new Vec3f(1f * 1, 0.6f * 1, 3.9f * 1);

            Vec3f BackgroundRipple2 = new Vec3f(2 * 1, 1.6f * 1, 2.9f * 1);
            int BackgroundRippleBuildHex = 250;
            Vec3f testRGB = new Vec3f();
            // The first argument is the alpha channel. Only the RGB part reaches the Vec3f.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(BackgroundRippleBuildHex, 190, 10, 250), ref testRGB);

            Vec3f BackgroundRippleBuildMat = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(BackgroundRippleBuildHex, 50, 10, 250), ref BackgroundRippleBuildMat);


            // Loses 1% per frame, not per second, so the shrink speed depends on frame rate. From
            // 25, it is about 9.15 after 100 frames and about 1.23 after 300. It only approaches 0
            // and never reaches it.
            if (CurrentSize < 26 && CurrentSize > 0)
            {
                CurrentSize -= CurrentSize * 0.01f;
            }
            // Clamp so a negative size never reaches the shader.
            if (CurrentSize < 0)
            {
                CurrentSize = 0;
            }
            // Drawn smallest to largest, each layer is offset from CurrentSize. The typeIn
            // argument picks how counterSmooth oscillates for that layer.
            RenderProjectileBlockSpellSummonPortalOuter(0.7f + CurrentSize, testRGB, deltaTime, plrPos, true, 0);
            RenderProjectileBlockSpellSummonPortalOuter(0.8f + CurrentSize, BackgroundRippleBuildMat, deltaTime, plrPos, true, 0);


            RenderProjectileBlockSpellSummonPortalOuter(1 + CurrentSize, BackgroundRiftOpening, deltaTime, plrPos, true, 0);
            RenderProjectileBlockSpellSummonPortalOuter(1.5f + CurrentSize, BackgroundRiftWidth, deltaTime, plrPos, true, 1);
            RenderProjectileBlockSpellSummonPortalOuter(2.5f + CurrentSize, BackgroundRipple2, deltaTime, plrPos, true, 2);

            float xPlrPos = (float)(this.pos.X + 0.5f - plrPos.X);
            float yPlrPos = (float)(this.pos.Y + 0.5f - plrPos.Y);
            float zPlrPos = (float)(this.pos.Z + 0.5f - plrPos.Z);
            // Compares squared distance to 40², so no square root is needed. For example, 30
            // blocks off on X and 20 on Z gives 900 + 400 = 1300, which is below 1600, so
            // particles spawn.
            if (((xPlrPos) * (xPlrPos)) + ((yPlrPos) * (yPlrPos)) + ((zPlrPos) * (zPlrPos)) < (40 * 40))
            {
                // Next has an exclusive upper bound, so the particle alpha is 80 to 127.
                int Rand1 = capi.World.Rand.Next(80, 128);
                Vec3d particleOffset = new Vec3d(pos.X, pos.Y, pos.Z);
                // Particles spawn anywhere inside the block's unit cube. They move at up to 1/8
                // per axis, live 5, ignore gravity, and have a size between 0.03125 and 0.15625.
                Vec3d particleOffset2 = new Vec3d(pos.X + 1, pos.Y + 1, pos.Z + 1);
                //orange ray particles
                capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(255, 144, 0, Rand1), particleOffset, particleOffset2, new Vec3f(-1f / 8, -1f / 8, -1f / 8), new Vec3f(1f / 8, 1f / 8, 1f / 8), 5f, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2);
                //pink ray particles
                capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 87, 173, Rand1), particleOffset, particleOffset2, new Vec3f(-1f / 8, -1f / 8, -1f / 8), new Vec3f(1f / 8, 1f / 8, 1f / 8), 5f, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2);
            }
            // Reinstates whatever program the engine had active before this frame.
            prevProg?.Use();
        }

        /// <summary>
        /// Only unregisters the renderer. It is also called from OnRenderFrame when the block
        /// disappears.
        /// </summary>
        public void Dispose()
        {
            UnregisterRenderer();
        }

        /// <summary>
        /// Same billboard setup as the outer draw, but with u_time and counter fixed at 0, no spin,
        /// no riftIndex, and a faster counterSmooth of 20 ± 10.
        /// </summary>
        private void RenderProjectileBlockSpellSummonPortalInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram? prog = ShaderBlockSpellSummonPortalInner;
            MeshRef? meshRef = MeshRef;

            if (prog == null || meshRef == null) return;

            // Draws without writing depth, so the translucent layers neither hide each other nor
            // hide later geometry. Depth writing is turned back on after the draw.
            capi.Render.GLDepthMask(false);

            prog.Use();

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);
            prog.Uniform("u_time", 0f);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            // Texture units 0 and 1 give the shader the scene's colour and depth from the primary
            // framebuffer.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", 0f);
            float counterSmooth = 20f + (float)Math.Sin(capi.InWorldEllapsedMilliseconds / 24.0) * 10f;
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            matrixf.Identity();
            // 0.5 because the mesh has origin 0
            float xPlrPos = (float)(this.pos.X + 0.5f - plrPos.X);
            float yPlrPos = (float)(this.pos.Y + 0.5f - plrPos.Y);
            float zPlrPos = (float)(this.pos.Z + 0.5f - plrPos.Z);
            matrixf.Translate(xPlrPos, yPlrPos, zPlrPos);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Writes identity into the upper-left 3x3 of the camera-multiplied matrix. This
            // removes the camera's rotation but keeps the translation, so the quad always faces
            // the viewer.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            float size2 = 1f;
            matrixf.Scale(size2, size2, size2);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(xPlrPos, yPlrPos, zPlrPos, 0f));

            capi.Render.RenderMesh(meshRef);

            prog.Stop();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Draws one outer layer as a camera-facing quad that spins in the screen plane. It shares
        /// counter1 and matrixf with the other draws, so the layers within one frame get slightly
        /// different times and angles.
        /// </summary>
        private void RenderProjectileBlockSpellSummonPortalOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, int typeIn)
        {
            IShaderProgram? prog = ShaderBlockSpellSummonPortalOuter;
            MeshRef? meshRef = MeshRef;

            if (prog == null || meshRef == null) return;

            // Advanced before any uniform is set, so u_time, counter and the spin angle all use
            // the new value.
            counter1 += deltaTime;

            capi.Render.GLDepthMask(false);

            prog.Use();

            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);
            prog.Uniform("u_time", counter1);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", counter1);
            // Type 0 is 1000 ± 100 with a period of about 15 s (2π × 2400 ms). Type 1 swings from
            // -900 to 1100 over the same period. Type 2 swings from 0 to 2000 with a period of
            // about 1.5 s.
            float counterSmooth = 1000f + (float)Math.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100f;
            if (typeIn == 1)
            {
                counterSmooth = 100f + (float)Math.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 1000f;
            }
            if (typeIn == 2)
            {
                counterSmooth = 1000f + (float)Math.Sin(capi.InWorldEllapsedMilliseconds / 240.0) * 1000f;
            }
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            // Always 0 here.
            int riftIndex = 0;

            matrixf.Identity();

            // 0.5 because the mesh has origin 0
            float xPlrPos = (float)(this.pos.X + 0.5f - plrPos.X);
            float yPlrPos = (float)(this.pos.Y + 0.5f - plrPos.Y);
            float zPlrPos = (float)(this.pos.Z + 0.5f - plrPos.Z);
            matrixf.Translate(xPlrPos, yPlrPos, zPlrPos);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Clears the camera rotation so the quad faces the camera before it is spun about Z.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            Vec3d rotationOffset = new Vec3d(0f, 0f, (0f + counter1 * 0.05f));
            // true spins at -0.05 rad per unit of counter1. At 60 fps and five layers, that is
            // about -0.25 rad per second.
            if (rotation)
            {
                rotationOffset = new Vec3d(0f, 0f, (0f + counter1 * -0.05f));
            }
            else
            {
                rotationOffset = new Vec3d(0f, 0f, (0f + counter1 * 0.05f));
            }
            matrixf.RotateX((float)rotationOffset.X);
            matrixf.RotateY((float)rotationOffset.Y);
            matrixf.RotateZ((float)rotationOffset.Z);

            float size2 = 1f;
            matrixf.Scale(size2, size2, size2);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(xPlrPos, yPlrPos, zPlrPos, 0f));

            prog.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshRef);

            // Stops its own program, so the next layer or the restored program starts from a clean
            // state.
            prog.Stop();
            capi.Render.GLDepthMask(true);
        }

        private void UnregisterRenderer()
        {
            if (!rendererRegistered)
                return;

            // Unregisters from the same AfterBlit stage it was registered to in the constructor.
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }

        /// <summary>
        /// Name given when registering the renderer.
        /// </summary>
        public static string NAME { get; } = "ShapeBlockSpellSummonPortalRendererRM";
    }
}
