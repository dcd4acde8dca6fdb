/*
 * Draws a camera-facing void rift over one block while that block's entity plays its "open"
 * animation. Each AfterBlit frame, OnRenderFrame checks that the block still exists and updates
 * the shared CurrentSize. It then draws five stacked quads through the outer shader, each sized at
 * a base value plus CurrentSize. Every draw advances the shared counter1, rebuilds matrixf as a
 * model-view matrix, and samples the primary framebuffer's colour and depth. The renderer
 * registers itself when constructed and unregisters once, through Dispose, when the block is gone.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using dravolor.src.common.block.spell;
using dravolor.src.common.blockentity.station;

namespace dravolor.src.client.renderer.block
{
    public class ShapeBlockSpellSummonVoidVaultRendererRM : IRenderer, IDisposable
    {
        public static string NAME { get; } = "ShapeBlockSpellSummonVoidVaultRendererRM";
        ICoreClientAPI capi;
        /// <summary>
        /// The quad mesh and both shaders are read from the shader registry's statics at every
        /// draw, and each draw method skips its work when either of them is null.
        /// </summary>
        private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
        IShaderProgram ShaderBlockSpellSummonVoidVaultInner => ModSystemShaderRegistryRM.ShaderBlockSpellSummonVoidVaultInner;
        IShaderProgram ShaderBlockSpellSummonVoidVaultOuter => ModSystemShaderRegistryRM.ShaderBlockSpellSummonVoidVaultOuter;
        public ParticleSystemRM ParticlesRM; 
        public double RenderOrder => 0.05;
        public int RenderRange => 100;
        

        BlockPos pos;

        Matrixf matrixf;

        /// <summary>
        /// Animation clock in seconds, raised by deltaTime on every outer-shader draw. With five
        /// draws per frame it advances five times the frame time, and each ring sees a slightly
        /// later value than the one before.
        /// </summary>
        float counter1;
        bool rendererRegistered;
        /// <summary>
        /// Extra size added to each ring's base size. It starts at 25, decays toward zero while the
        /// vault is open, and snaps back to 25 when it is closed.
        /// </summary>
        float CurrentSize = 0;
        public ShapeBlockSpellSummonVoidVaultRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            matrixf = new Matrixf();

            // rendererRegistered records this registration so that UnregisterRenderer acts only
            // once.
            this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            rendererRegistered = true;

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();

            this.pos = pos;

            CurrentSize = 25;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Nothing is drawn before the player is ready, while the game is paused, or before the
            // player's head animation controller exists.
            if (!capi.PlayerReadyFired)
            {
                return;
            }

            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
            {
                return;
            }

            // Once the block at pos is no longer a vault block, the renderer removes itself for
            // good; a missing block entity only skips this frame.
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockSpellSummonVoidVaultRM)
            {
                this.Dispose();
                return;
            }
            if (capi.World.BlockAccessor.GetBlockEntity(pos) is not BlockEntitySpellSummonVoidVaultRM blockEntity)
            {
                return;
            }

            var player = capi.World.Player;
            var camPos = player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

            int alpha = 250;
            int r = 200;
            int g = 200;
            int b = 200;
            
            // Both colours are packed into an RGBA int and unpacked back into a 0..1 vector. The
            // grey channels of 200 come out at about 0.78 each, and the second colour is white.
            Vec3f ccolor = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha,r,g,b), ref ccolor);
            
            Vec3f cccolor = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha,255,255,255), ref cccolor);
            
            if (blockEntity.animUtil == null) { return; }
            // While open, the size loses 2.5% of itself each frame: 25, 24.375, about 23.77, and
            // about 5.5 after 60 frames. It approaches zero but stays above it, and the rate is
            // per frame, not scaled by deltaTime.
            if (blockEntity.animUtil.activeAnimationsByAnimCode.ContainsKey("open"))
            {
                if (CurrentSize < 26 && CurrentSize > 0)
                {
                    CurrentSize -= CurrentSize * 0.025f;
                }

                if (CurrentSize > 26)
                {
                    CurrentSize = 25;
                }
            }
            else
            {
                // While closed, the size grows by a quarter. From 25 that gives 31.25, which the
                // next check resets to 25, so closing restores the full size within one frame.
                // Nothing is drawn while closed.
                if (CurrentSize < 26)
                {
                    CurrentSize += CurrentSize * 0.25f;
                }

                if (CurrentSize > 26)
                {
                    CurrentSize = 25;
                }

                return;
            }
            
            // The engine's active shader is stopped here and resumed at the end, so the custom
            // shader programs can be bound in between.
            IShaderProgram prog = capi.Render.CurrentActiveShader;
            prog?.Stop();

            // Five rings, from smallest to largest base size: three grey rings use the slow typeIn
            // 0 wave and two white rings use the faster typeIn 1 wave. All five spin in the same
            // direction.
            RenderProjectileBlockSpellSummonVoidVaultOuter(1.75f + CurrentSize, ccolor, deltaTime, plrPos, true,0);
            RenderProjectileBlockSpellSummonVoidVaultOuter(1.95f + CurrentSize, ccolor, deltaTime, plrPos, true,0);
            RenderProjectileBlockSpellSummonVoidVaultOuter(1.95f + CurrentSize, ccolor, deltaTime, plrPos, true,0);
            RenderProjectileBlockSpellSummonVoidVaultOuter(2f + CurrentSize, cccolor, deltaTime, plrPos, true,1);
            RenderProjectileBlockSpellSummonVoidVaultOuter(2.5f + CurrentSize, cccolor, deltaTime, plrPos, true,1);
            // Restores the shader that was active before this renderer ran.
            prog?.Use();
        }
        public void Dispose()
        {
            UnregisterRenderer();
        }
        
        //***********************************************PROJECTILE SHADER RENDERING CODE*********************************************************
        private void RenderProjectileBlockSpellSummonVoidVaultInner(
            float projectileSize,
            Vec3f rgbcolorVec,
            float deltaTime,
            EntityPos plrPos, 
            bool rotation)
        {
            // Draws one camera-facing quad with the inner shader at the block centre. Its u_time
            // and counter uniforms stay at zero; only counterSmooth moves, as a 20 ± 10 sine of
            // in-world time.
            IShaderProgram prog = ShaderBlockSpellSummonVoidVaultInner;
            var meshRef = MeshRef;
            
            if (prog == null || meshRef == null)
            {
                return;
            }
            
            // Depth writes are off so the translucent quad leaves the depth buffer untouched, and
            // they are turned back on after the draw.
            capi.Render.GLDepthMask(false);
            prog.Use();
            
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            
            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);
            prog.Uniform("u_time", 0.0f);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
                                
            // Colour and depth of the primary framebuffer are bound to texture units 0 and 1 so
            // the shader can read the scene behind the quad.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", (float)0f);
            var counterSmooth = 20f + (float)GameMath.Sin((capi.InWorldEllapsedMilliseconds) / 24.0) * 10.0f;
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));
            
                matrixf.Identity();
            // Offset from the player to the block centre. Rendering is relative to the camera
            // origin, so the translation uses this difference rather than world coordinates.
            float width1 = (float)(pos.X + 0.5f - plrPos.X);
            float height1 = (float)(pos.Y + 0.5f - plrPos.Y);
            float height2 = (float)(pos.Z + 0.5f - plrPos.Z);
            
            matrixf.Translate(width1, height1, height2);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3x3 with identity after the camera multiply removes the
            // camera rotation but keeps the translation, so the quad always faces the viewer.
            matrixf.Values[0] = 1.0f;
            matrixf.Values[1] = 0.0f;
            matrixf.Values[2] = 0.0f;

            matrixf.Values[4] = 0.0f;
            matrixf.Values[5] = 1.0f;
            matrixf.Values[6] = 0.0f;

            matrixf.Values[8] = 0.0f;
            matrixf.Values[9] = 0.0f;
            matrixf.Values[10] = 1.0f;

            float PULSESCALEAMT = 1.0f; //pulseMagnitude
            matrixf.Scale(PULSESCALEAMT, PULSESCALEAMT, PULSESCALEAMT);
            
            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(width1, height1, height2, 0.0f));
            capi.Render.RenderMesh(meshRef);
            
            prog.Stop();
            capi.Render.GLDepthMask(true);
        }
        
        private void RenderProjectileBlockSpellSummonVoidVaultOuter(
            float projectileSize,
            Vec3f rgbcolorVec,
            float deltaTime,
            EntityPos plrPos, 
            bool rotation,
            int typeIn)
        {
            IShaderProgram prog = ShaderBlockSpellSummonVoidVaultOuter;
            var meshRef = MeshRef;
            
            if (prog == null || meshRef == null)
            {
                return;
            }

            counter1 += deltaTime;
            capi.Render.GLDepthMask(false);
            prog.Use();
            
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            
            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);
            prog.Uniform("u_time", counter1);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
                                
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", (float)counter1);
            
            // counterSmooth depends on typeIn. Type 0 gives 100000 ± 1000 with a period of about
            // 151 s (2π × 24000 ms). Type 1 gives 100 ± 1000 with a period of about 15 s and can
            // go negative. Type 2 gives 1000 ± 1000 with a period of about 1.5 s.
            var counterSmooth = 100000f + (float)GameMath.Sin((capi.InWorldEllapsedMilliseconds) / 24000.0) * 1000.0f;

            if (typeIn == 1)
            {
                counterSmooth = 100f + (float)GameMath.Sin((capi.InWorldEllapsedMilliseconds) / 2400.0) * 1000.0f;
            }
            if (typeIn == 2)
            {
                counterSmooth = 1000f + (float)GameMath.Sin((capi.InWorldEllapsedMilliseconds) / 240.0) * 1000.0f;
            }

            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1f / width, 1f / height));

            // The shader's riftIndex uniform is sent as 0 on every draw.
            int typeThing = 0;
            
            matrixf.Identity();
            float width1 = (float)(pos.X + 0.5f - plrPos.X);
            float height1 = (float)(pos.Y + 0.5f - plrPos.Y);
            float height2 = (float)(pos.Z + 0.5f - plrPos.Z);
            
            matrixf.Translate(width1, height1, height2);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // This is the same billboarding as in the inner draw: the camera rotation is dropped
            // and the translation is kept.
            matrixf.Values[0] = 1.0f;
            matrixf.Values[1] = 0.0f;
            matrixf.Values[2] = 0.0f;

            matrixf.Values[4] = 0.0f;
            matrixf.Values[5] = 1.0f;
            matrixf.Values[6] = 0.0f;

            matrixf.Values[8] = 0.0f;
            matrixf.Values[9] = 0.0f;
            matrixf.Values[10] = 1.0f;
            
            //Rotation
            var rotations = new Vec3d(0, 0, 0 + counter1*0.05f);
            // The spin is about the view axis after billboarding, at counter1 × 0.05 rad, negated
            // when rotation is true. For example, counter1 = 10 gives −0.5 rad. Only Z is ever
            // non-zero.
            if (rotation)
            {
                rotations = new Vec3d(0, 0, 0 + counter1*-0.05f);
            }
            else
            {
                rotations = new Vec3d(0, 0, 0 + counter1*0.05f);
            }
            matrixf.RotateX((float)rotations.X); 
            matrixf.RotateY((float)rotations.Y); 
            matrixf.RotateZ((float)rotations.Z);

            float PULSESCALEAMT = 1.0f;//pulseMagnitude
            matrixf.Scale(PULSESCALEAMT, PULSESCALEAMT, PULSESCALEAMT); 
        
            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(width1, height1, height2, 0.0f));
            prog.Uniform("riftIndex", typeThing);
            
            
            capi.Render.RenderMesh(meshRef);
            
            prog.Stop();
            capi.Render.GLDepthMask(true);
        }
        
        //Start of Unregistering Code
        private void UnregisterRenderer()
        {
            // Returns if already unregistered, so repeated Dispose calls do nothing.
            if (!rendererRegistered)
            {
                return; 
            }
            
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            
            rendererRegistered = false;
        }
    }
}
