/*
 * Draws a camera-facing, spinning quad effect centred on one block on the client while that block
 * is the void-vault spell block and its block entity is playing the "open" animation. The
 * constructor registers the object as an AfterBlit renderer, uploads one quad mesh and subscribes
 * both shader loaders to shader reloads, and Dispose undoes all three. Each frame OnRenderFrame
 * checks game state, the block and its animation, then updates the shared CurrentSize. It then
 * pauses the active shader, draws five layered passes through the outer shader and restores the
 * paused shader. The passes sample the primary framebuffer's color and depth textures.
 */
using dravolor.src.common.block.spell;
using dravolor.src.common.blockentity.station;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.block
{
    public partial class ShapeBlockSpellSummonVoidVaultRendererRM : IRenderer, IDisposable
    {
        private ICoreClientAPI capi;
        private BlockPos pos;
        private MeshRef meshref;
        /// <summary>
        /// Shared by every pass and reset to identity at the start of each one, so no transform
        /// carries over between passes.
        /// </summary>
        private Matrixf matrixf;
        /// <summary>
        /// Accumulated seconds, advanced by deltaTime inside every outer pass, so it grows five
        /// times deltaTime per drawn frame; it drives u_time, counter and the quad's spin.
        /// </summary>
        private float counter1;

        public IShaderProgram ShaderMagicSummonVoidVaultInner { get; private set; }
        public IShaderProgram ShaderMagicSummonVoidVaultOuter { get; private set; }
        /// <summary>
        /// Kept so Dispose unregisters from the same stage the constructor registered with.
        /// </summary>
        private EnumRenderStage renderstage { get; set; }

        public double RenderOrder => 0.05;

        public int RenderRange => 100;

        public static string NAME { get; } = "ShapeBlockSpellSummonVoidVaultRendererRM";
        /// <summary>
        /// Added to each pass's base size; starts at 25 and is pulled back to 25 whenever it
        /// exceeds 26.
        /// </summary>
        private float CurrentSize = 0f;

        public ShapeBlockSpellSummonVoidVaultRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            this.pos = pos;
            CurrentSize = 25f;
            renderstage = EnumRenderStage.AfterBlit;
            // From here on the engine calls OnRenderFrame every frame until Dispose unregisters
            // it.
            this.capi.Event.RegisterRenderer(this, renderstage, "spellsummonvoidvaultrenderer");

            MeshData quad = QuadMeshUtil.GetQuad();
            // A single quad is uploaded once and reused by every pass; its size and look come from
            // the shader uniforms.
            meshref = capi.Render.UploadMesh(quad);

            matrixf = new Matrixf();

            // Reload subscriptions rebuild the shaders after a reload, and the direct calls below
            // build them once before the first frame.
            capi.Event.ReloadShader += LoadShaderMagicSummonVoidVaultInner;
            capi.Event.ReloadShader += LoadShaderMagicSummonVoidVaultOuter;

            LoadShaderMagicSummonVoidVaultInner();
            LoadShaderMagicSummonVoidVaultOuter();
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (meshref == null)
            {
                return;
            }
            // Skips frames until the player is ready, because the code below reads the player
            // entity's position and animation manager.
            if (!capi.PlayerReadyFired)
            {
                return;
            }

            // pause, do not animate
            if (capi.IsGamePaused || (capi.World.Player.Entity).AnimManager.HeadController == null)
            {
                return;
            }

            // Only draws while the block at pos is still the void-vault spell block; any other
            // block there makes the frame a no-op.
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockSpellSummonVoidVaultRM)
            {
                return;
            }
            BlockEntitySpellSummonVoidVaultRM be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntitySpellSummonVoidVaultRM;

            if (be != null)
            {
                Vec3f rgbcolorVec = new Vec3f(255, 255, 255);
                Vec3f rgbcolorVec0 = new Vec3f(0, 0, 0);
                Vec3f rgbcolorVec0a = new Vec3f(3.92f, 3.93f, 3.94f);
                Vec3f rgbcolorVec0b = new Vec3f(3.00f, 3.60f, 3.90f);
                Vec3f rgbcolorVec1 = new Vec3f(2.00f, 2.60f, 2.90f);
                Vec3f rgbcolorVec2 = new Vec3f(2.70f, 1.92f, 0.10f);
                Vec3f rgbcolorVec2a = new Vec3f(1.70f, 0.92f, 0.10f);
                Vec3f rgbcolorVec2b = new Vec3f(0.70f, 0.52f, 0.10f);
                Vec3f rgbcolorVec2c = new Vec3f(0.40f, 0.12f, 0.025f);
                Vec3f rgbcolorVec2d = new Vec3f(4.00f, 4.00f, 0.00f);
                Vec3f rgbcolorVec2e = new Vec3f(3.40f, 3.40f, 0.00f);
                Vec3f rgbcolorVec2f = new Vec3f(4.00f, 3.00f, 0.00f);
                Vec3f rgbcolorVec2g = new Vec3f(3.90f, 3.80f, 0.00f);
                Vec3f rgbcolorVec2h = new Vec3f(3.70f, 2.92f, 0.1f);
                Vec3f rgbcolorVec3 = new Vec3f(3.00f, 3.6f, 2.9f); 
                Vec3f rgbcolorVec5b = new Vec3f(2.50f, 0.00f, 2.00f);
                Vec3f rgbcolorVec6 = new Vec3f(255, 0, 0);
                Vec3f rgbcolorVec7 = new Vec3f(3.0f, 1.6f, 1.9f);
                Vec3f rgbcolorVec8 = new Vec3f(0.3f, 0.2f, 0.1f);
                Vec3f rgbcolorVec9 = new Vec3f(3.90f, 2.92f, 3.81f);
                Vec3f rgbcolorVec10 = new Vec3f(3.00f, 2.6f, 2.9f);
                Vec3f rgbcolorVec10a = new Vec3f(0.35f, 0.22f, 2.10f);
                Vec3f rgbcolorVec13 = new Vec3f(0.0f, 3.6f, 2.9f);
                Vec3f rgbcolorVec13a = new Vec3f(1.0f, 3.6f, 1.9f);
                Vec3f rgbcolorVec13a1 = new Vec3f(1.0f, 5.6f, 1.9f);
                Vec3f rgbcolorVec13a2 = new Vec3f(1.0f, 0.6f, 3.9f);
                Vec3f rgbcolorVec13a3 = new Vec3f(1.0f, 3.6f, 3.9f);
                Vec3f rgbcolorVec13a4 = new Vec3f(0.1f, 3.6f, 3.9f);
                Vec3f rgbcolorVec13a5 = new Vec3f(1.0f, 3.8f, 3.9f);
                Vec3f rgbcolorVec13a6 = new Vec3f(0.1f, 3.9f, 3.95f);
                Vec3f rgbcolorVec13b = new Vec3f(1.0f, 1.6f, 2.9f);
                Vec3f rgbcolorVec14 = new Vec3f(2.0f, 1.6f, 2.9f);
                Vec3f rgbcolorVec15 = new Vec3f(2.0f, 0.0f, 2.9f);
                Vec3f rgbcolorVec16 = new Vec3f(0.6f, 0.0f, 0.9f);
                Vec3f rgbcolorVec17 = new Vec3f(0.2f, 0.0f, 0.5f);
                Vec3f rgbcolorVec18 = new Vec3f(2.5f, 0f, 2.8f);

                int red = 250;
                int green = 200;
                int blue = 200; 
                int alpha = 200;
 
                Vec3f rgbcolorVec18a = new Vec3f();
                // Packs 250,200,200,200 into one int and unpacks its color channels into a Vec3f;
                // this color feeds the three type-0 passes.
                ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(red, green, blue, alpha), ref rgbcolorVec18a);

                Vec3f rgbcolorVec18b = new Vec3f();
                // Same conversion with green, blue and alpha at 255, used by the two type-1
                // passes.
                ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(red, 255, 255, 255), ref rgbcolorVec18b);

                EntityPos plrPos = capi.World.Player.Entity.Pos;

                // Without animUtil the open state can't be read, so nothing is drawn.
                if (be.animUtil == null) { return; }

                    // While the "open" animation runs, the size shrinks and the effect is drawn;
                    // otherwise the size recovers and the frame returns before drawing.
                    if (be.animUtil.activeAnimationsByAnimCode.ContainsKey("open"))
                    {
                        if ((CurrentSize < 26.0f) && (CurrentSize > 0.0f))
                        {
                            // Shrinks by 2.5% per frame, not per second, since deltaTime is not
                            // used: 25 becomes 24.375, then about 23.77. A size of exactly 0 or 26
                            // is left unchanged.
                            CurrentSize-=(CurrentSize*0.025f);
                        }
                        if ((CurrentSize > 26.0f))
                        {
                            CurrentSize=25f;
                        }
                    }
                    else
                    {
                    // Grows by 25% per frame, then snaps back to 25 once past 26. From 25: 31.25,
                    // reset to 25 in the same frame. From 10: 12.5, 15.6, 19.5, 24.4, 30.5, then
                    // 25. The return below then skips drawing.
                    if ((CurrentSize < 26.0f))
                    {
                        CurrentSize = CurrentSize + (CurrentSize * 0.25f);
                    }
                    if ((CurrentSize > 26.0f))
                    {
                        CurrentSize = 25f;
                    } return;
                    }

                    // The engine's active shader is stopped so the outer shader can run, and it is
                    // restored after the passes.
                    IShaderProgram currentShader = capi.Render.CurrentActiveShader;
                    if (currentShader != null)
                    {
                        currentShader.Stop();
                    }

                    // Type-0 passes use a near-constant counterSmooth. Their base sizes step from
                    // 1.75 to 1.95, and the two 1.95 calls draw the same layer twice.
                    RenderProjectileMagicSummonVoidVaultOuter(1.75f+ (float)(CurrentSize), rgbcolorVec18a, deltaTime,  plrPos, true, 0);
                    RenderProjectileMagicSummonVoidVaultOuter(1.95f+ (float)(CurrentSize), rgbcolorVec18a, deltaTime,  plrPos, true, 0);
                    RenderProjectileMagicSummonVoidVaultOuter(1.95f+ (float)(CurrentSize), rgbcolorVec18a, deltaTime,  plrPos, true, 0);
                    // Type-1 passes use the faster, wider counterSmooth swing and the second
                    // color.
                    RenderProjectileMagicSummonVoidVaultOuter(2.00f+ (float)(CurrentSize), rgbcolorVec18b, deltaTime,  plrPos, true, 1);
                    RenderProjectileMagicSummonVoidVaultOuter(2.50f+ (float)(CurrentSize), rgbcolorVec18b, deltaTime,  plrPos, true, 1);
                       
                    if (currentShader != null)
                    {
                        // Reactivates the paused shader so later renderers in this stage find the
                        // GL state they expect.
                        currentShader.Use();
                    }
            }
        }

        public void Dispose()
        {
            // Must mirror the constructor: unregister, drop both reload handlers, then free the
            // quad mesh.
            capi.Event.UnregisterRenderer(this, renderstage);
            capi.Event.ReloadShader -= LoadShaderMagicSummonVoidVaultInner;
            capi.Event.ReloadShader -= LoadShaderMagicSummonVoidVaultOuter;
            meshref?.Dispose();
        }

        /// <summary>
        /// Draws one billboarded quad at the block centre through the inner shader, with time
        /// uniforms fixed at 0 and only counterSmooth moving.
        /// </summary>
        private void RenderProjectileMagicSummonVoidVaultInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (meshref == null || matrixf == null) return;

            // Optional: reduce Z-fighting issues
            capi.Render.GLDepthMask(false);

            // Activate shader and set uniforms
            ShaderMagicSummonVoidVaultInner.Use();
            // The frame size becomes invFrameSize below, so the shader can map pixel coordinates
            // into framebuffer texture coordinates.
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderMagicSummonVoidVaultInner.Uniform("projectileSize", projectileSize);
            ShaderMagicSummonVoidVaultInner.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicSummonVoidVaultInner.Uniform("u_time", 0f);
            ShaderMagicSummonVoidVaultInner.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicSummonVoidVaultInner.Uniform("fogMinIn", 0f);
            ShaderMagicSummonVoidVaultInner.Uniform("fogDensityIn", 0f);
            ShaderMagicSummonVoidVaultInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicSummonVoidVaultInner.Uniform("rgbaLightIn", new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

            // The scene color goes to texture unit 0 and its depth to unit 1, so the shader can
            // sample and depth-test against what was already drawn.
            ShaderMagicSummonVoidVaultInner.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderMagicSummonVoidVaultInner.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            ShaderMagicSummonVoidVaultInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicSummonVoidVaultInner.Uniform("counter", 0f);
            // Oscillates between 10 and 30; the sine period is about 151 milliseconds of in-world
            // time.
            float counterSmooth = 20.0f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24.0)) * 10.0f;
            ShaderMagicSummonVoidVaultInner.Uniform("counterSmooth", counterSmooth);
            ShaderMagicSummonVoidVaultInner.Uniform("invFrameSize", new Vec2f(1.0f / width, 1.0f / height));

            // Project projectile position into view space
            matrixf.Identity();
            // Block centre relative to the player, so the model-view works near the camera origin
            // rather than in large world coordinates.
            float projectileStartX = (float)((pos.X+0.5f) - plrPos.X);
            float projectileStartY = (float)((pos.Y+0.5f) - plrPos.Y);
            float projectileStartZ = (float)((pos.Z+0.5f) - plrPos.Z);
            matrixf.Translate(projectileStartX, projectileStartY, projectileStartZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Overwriting the upper-left 3x3 with identity removes the camera rotation but keeps
            // the translation, so the quad always faces the camera.
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            float size = 1f;
            // A scale of 1 leaves the matrix unchanged.
            matrixf.Scale(size, size, size);

            ShaderMagicSummonVoidVaultInner.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicSummonVoidVaultInner.Uniform("worldPos", new Vec4f(projectileStartX, projectileStartY, projectileStartZ, 0.0f));

            // Render the mesh
            capi.Render.RenderMesh(meshref);

            // Clean up GL state
            ShaderMagicSummonVoidVaultInner.Stop();
            // Depth writes were off so the quad doesn't hide geometry behind it. Turning them back
            // on restores the state the engine expects.
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Same billboard draw as the inner pass, through the outer shader. It also advances
        /// counter1, picks counterSmooth by typeIn and spins the quad in the screen plane.
        /// </summary>
        private void RenderProjectileMagicSummonVoidVaultOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, int typeIn)
        {
            
                // Advances on every call, so a frame with five passes adds five times deltaTime.
                counter1 += deltaTime;

            // Optional: reduce Z-fighting issues
            capi.Render.GLDepthMask(false);

            // Activate shader and set uniforms
            ShaderMagicSummonVoidVaultOuter.Use();
            int width = capi.Render.FrameWidth;
            int height = capi.Render.FrameHeight;
            ShaderMagicSummonVoidVaultOuter.Uniform("projectileSize", projectileSize);
            ShaderMagicSummonVoidVaultOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicSummonVoidVaultOuter.Uniform("u_time", counter1);
            ShaderMagicSummonVoidVaultOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicSummonVoidVaultOuter.Uniform("fogMinIn", 0f);
            ShaderMagicSummonVoidVaultOuter.Uniform("fogDensityIn", 0f);
            ShaderMagicSummonVoidVaultOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicSummonVoidVaultOuter.Uniform("rgbaLightIn", new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

            ShaderMagicSummonVoidVaultOuter.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderMagicSummonVoidVaultOuter.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            ShaderMagicSummonVoidVaultOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicSummonVoidVaultOuter.Uniform("counter", counter1);
            // Type 0 swings between 99000 and 101000. Type 1 swings between -900 and 1100. Type 2
            // swings between 0 and 2000. Any other typeIn keeps the type-0 value.
            float counterSmooth = 100000.0f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0)) * 1000.0f;
            if (typeIn == 1)
            {
                counterSmooth = 100.0f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0)) * 1000.0f;
            }
            if (typeIn == 2)
            {
                counterSmooth = 1000.0f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240.0)) * 1000.0f;
            }
            ShaderMagicSummonVoidVaultOuter.Uniform("counterSmooth", counterSmooth);
            ShaderMagicSummonVoidVaultOuter.Uniform("invFrameSize", new Vec2f(1.0f / width, 1.0f / height));
            // Always 0 here and passed to the shader as riftIndex.
            int riftIndex = 0;

            // Project projectile position into view space
            matrixf.Identity();
            float projectileStartX = (float)((pos.X + 0.5f) - plrPos.X);
            float projectileStartY = (float)((pos.Y + 0.5f) - plrPos.Y);
            float projectileStartZ = (float)((pos.Z + 0.5f) - plrPos.Z);
             matrixf.Translate(projectileStartX, projectileStartY, projectileStartZ);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Billboarding as in the inner pass; the Z rotation below is applied after it, so the
            // spin stays in the screen plane.
            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;
            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;
            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;

            Random random = capi.World.Rand;
            float rotationDistanceStep = 0.05f;
            Vec3d pitchYawRollAngles = new Vec3d(0,0,(0 + counter1 * rotationDistanceStep));
            if (rotation == true)
            {
                // With rotation true the quad spins clockwise at 0.05 rad per accumulated second:
                // counter1 = 10 gives -0.5 rad.
                pitchYawRollAngles = new Vec3d(0, 0, (0 + counter1 * -rotationDistanceStep));
            }
            else
            {
                pitchYawRollAngles = new Vec3d(0, 0, (0 + counter1 * rotationDistanceStep));
            }
            matrixf.RotateX((float)pitchYawRollAngles.X);
            matrixf.RotateY((float)pitchYawRollAngles.Y);
            // Only Z has a non-zero angle; the X and Y rotations are by zero.
            matrixf.RotateZ((float)pitchYawRollAngles.Z);

            float size = 1f;
            matrixf.Scale(size, size, size);
            
            ShaderMagicSummonVoidVaultOuter.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicSummonVoidVaultOuter.Uniform("worldPos", new Vec4f(projectileStartX, projectileStartY, projectileStartZ, 0.0f));
            ShaderMagicSummonVoidVaultOuter.Uniform("riftIndex", riftIndex);

            // Render the mesh
            capi.Render.RenderMesh(meshref);

            // Clean up GL state
            ShaderMagicSummonVoidVaultOuter.Stop();
            // Restores depth writes after the mesh is drawn and the shader stopped.
            capi.Render.GLDepthMask(true);
        }
    }
}
