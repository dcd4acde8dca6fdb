/*
 * Draws a camera-facing, rotating glow over a spellforge station block while a spell cipher sits
 * in its input slot, and scatters faint particles over the block when the player is within 40
 * blocks of it. The constructor registers the instance for the AfterBlit stage. Each frame,
 * OnRenderFrame checks the block and its entity, adjusts a size value kept between frames, and
 * calls the outer and inner draw helpers. Each helper sets its shader's uniforms and builds a
 * camera-relative matrix in one shared scratch Matrixf. Once the block at its position is no
 * longer a spellforge, the renderer unregisters itself through Dispose, and a flag makes repeated
 * Dispose calls do nothing.
 */
using System;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using static dravolor.src.system.modsystems.ModSystemShaderRegistryRM;

namespace dravolor.src.client.renderer.block
{
    public class MagicStationSpellforgeRendererRM : IRenderer, IDisposable
    {
        #region Fields, Properties
        /// <summary>
        /// Client API kept from the constructor; it supplies the world, the render state and the
        /// event bus used for registering and unregistering.
        /// </summary>
        private ICoreClientAPI capi;
        /// <summary>
        /// Created and initialised in the constructor; the per-frame particles below are spawned
        /// through the world API, not through this object.
        /// </summary>
        public ParticleSystemRM ParticlesRM;
        public static string NAME { get; } = "MagicStationSpellforgeRendererRM";

        /// <summary>
        /// All three draw helpers render the same shared quad; only the shader and uniforms differ
        /// between layers.
        /// </summary>
        private MeshRef MeshRef => SharedProjectileQuadMesh;
        private IShaderProgram ShaderMagicStationSpellforgeInner => ModSystemShaderRegistryRM.ShaderMagicStationSpellforgeInner;
        private IShaderProgram ShaderMagicStationSpellforgeOuter => ModSystemShaderRegistryRM.ShaderMagicStationSpellforgeOuter;
        private IShaderProgram ShaderMagicStationSpellforgeEye => ModSystemShaderRegistryRM.ShaderMagicStationSpellforgeEye;
        /// <summary>
        /// Small render order value within the AfterBlit stage.
        /// </summary>
        public double RenderOrder => 0.05;
        public int RenderRange => 100;

        /// <summary>
        /// Block this renderer belongs to; every frame re-reads the block and block entity here,
        /// and the draw helpers centre the glow on it.
        /// </summary>
        private BlockPos pos;
        /// <summary>
        /// Scratch matrix shared by the three draw helpers; each resets it with Identity before
        /// use, so the order of the draw calls does not leak state between layers.
        /// </summary>
        private Matrixf matrixf;

        /// <summary>
        /// Seconds accumulated by the outer helper; drives its z rotation and is sent to the shader
        /// as "counter". Every outer call adds deltaTime, so three outer calls in a frame advance
        /// it by three times deltaTime.
        /// </summary>
        float counter1;
        /// <summary>
        /// Seconds accumulated by the inner helper, used the same way for the inner layer.
        /// </summary>
        float counter2;
        /// <summary>
        /// Size added to each layer's base size; it persists across frames so it can shrink
        /// gradually while the spell finishes.
        /// </summary>
        private float CurrentSize = 0;
        /// <summary>
        /// Set only while the instance is registered with the event bus; UnregisterRenderer checks
        /// it so unregistering happens once.
        /// </summary>
        private bool rendererRegistered = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the MagicStationSpellforgeRendererRM class.
        /// </summary>
        /// <param name="capi">API for mod instructions.</param>
        /// <param name="pos">position of a block.</param>
        public MagicStationSpellforgeRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            matrixf = new Matrixf();
            // Registration happens immediately, so OnRenderFrame can run from the next frame
            // without any further setup call.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            rendererRegistered = true;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            this.pos = pos;
        }
        #endregion

        #region Render
        /// <summary>
        /// Render on our game frame.
        /// </summary>
        /// <param name="deltaTime">time difference between the last tick.</param>
        /// <param name="stage">stage of the render process.</param>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Nothing is drawn before the player is fully loaded, because the code below reads the
            // player entity's position and animation manager.
            if (!capi.PlayerReadyFired) return;
            // While paused, nothing is rendered and the rotation counters do not advance, because
            // they only grow inside the draw helpers.
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;

            Block blockabs = capi.World.BlockAccessor.GetBlock(pos);
            // If the block was broken or replaced, the renderer unregisters itself and stops;
            // later frames are not called, since it is no longer registered.
            if (blockabs is not BlockStationSpellforgeRM) { Dispose(); return; }

            BlockEntityStationSpellforgeRM blockEntityStationSpellforgeRM = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationSpellforgeRM;
            // A missing or differently typed block entity skips the whole frame without disposing,
            // so the renderer keeps waiting for it.
            if(blockEntityStationSpellforgeRM != null)
            {
                var camPos = capi.World.Player.Entity.CameraPos;
                EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);

                var currentActiveShader = capi.Render.CurrentActiveShader;
                // Whatever shader the engine had bound is stopped here and restored at the end,
                // because each draw helper binds and stops its own program.
                currentActiveShader?.Stop();

                Vec3f rgbcolorVecBlack = new Vec3f(0, 0, 0);
                Vec3f rgbcolorVecRed = new Vec3f(255, 0, 0);
                Vec3f rgbcolorVecMagenta = new Vec3f(3f, 1.6f, 1.9f);
                Vec3f rgbcolorVecMagenta1 = new Vec3f(0.3f, 0.2f, 0.1f);
                Vec3f rgbcolorVecMagenta2 = new Vec3f(1f, 5.6f, 1.9f);
                Vec3f rgbcolorVecMagenta3 = new Vec3f(0f, 3.6f, 2.9f);
                Vec3f rgbcolorVecMagenta4 = new Vec3f(1f, 3.6f, 1.9f);
                Vec3f rgbcolorVecMagenta5 = new Vec3f(2.7f, 1.92f, 0.1f);
                Vec3f rgbcolorVecMagenta6 = new Vec3f(1.7f, 0.92f, 0.1f);
                Vec3f rgbcolorVecMagenta7 = new Vec3f(0.7f, 0.52f, 0.1f);
                Vec3f rgbcolorVecMagenta8 = new Vec3f(0.4f, 0.12f, 0.025f);
                Vec3f rgbcolorVecMagenta9 = new Vec3f(0.7f, 3.16f, 3.9f);
                Vec3f rgbcolorVecMagenta10 = new Vec3f(1f, 0.6f, 3.9f);
                Vec3f rgbcolorVecMagenta11 = new Vec3f(1f, 3.6f, 3.9f);
                Vec3f rgbcolorVecMagenta12 = new Vec3f(0.1f, 3.6f, 3.9f);
                Vec3f rgbcolorVecMagenta13 = new Vec3f(1f, 3.8f, 3.9f);
                Vec3f rgbcolorVecMagenta14 = new Vec3f(0.1f, 3.9f, 3.95f);
                Vec3f rgbcolorVecMagenta15 = new Vec3f(1f, 1.6f, 2.9f);
                Vec3f rgbcolorVecMagenta16 = new Vec3f(2f, 1.6f, 2.9f);
                Vec3f rgbcolorVecMagenta17 = new Vec3f(2f, 0f, 2.9f);
                Vec3f rgbcolorVecMagenta18 = new Vec3f(0.6f, 0f, 0.9f);
                Vec3f rgbcolorVecMagenta19 = new Vec3f(0.2f, 0f, 0.5f);
                Vec3f rgbcolorVecMagenta20 = new Vec3f(2.5f, 0f, 2.8f);
                Vec3f rgbcolorVecMagenta21 = new Vec3f(4f, 4f, 0f);
                Vec3f rgbcolorVecMagenta22 = new Vec3f(3.4f, 3.4f, 0f);
                Vec3f rgbcolorVecMagenta23 = new Vec3f(4f, 3f, 0f);
                Vec3f rgbcolorVecMagenta24 = new Vec3f(3.9f, 3.8f, 0f);
                Vec3f rgbcolorVecMagenta25 = new Vec3f(2.9f, 2.8f, 0f);
                Vec3f rgbcolorVecMagenta26 = new Vec3f(3.7f, 2.92f, 0.1f);
                Vec3f rgbcolorVecMagenta27 = new Vec3f(255f, 255f, 255f);

                // Without upgrade runes, or with an empty input slot, nothing is drawn; the size
                // is only raised to at least 20 so the next glow starts at full size.
                if (!blockEntityStationSpellforgeRM.CurrentUpgradeRunes)
                {
                    if (CurrentSize < 20) { CurrentSize = 20; }
                }
                else if (blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Empty)
                {
                    if (CurrentSize < 20) { CurrentSize = 20; }
                }
                else
                {
                    // Once the powering-up timer passes one below its maximum, the size shrinks by
                    // 1% per frame while it is between 0 and 21. Example: 20 becomes 19.8, then
                    // 19.602, and so on, approaching 0 without reaching it.
                    if (blockEntityStationSpellforgeRM.PoweringUpTotalTimer > (blockEntityStationSpellforgeRM.PoweringUpTotalMax - 1))
                    {
                        //when the spell is almost done
                        if (CurrentSize < 21 && CurrentSize > 0)
                            CurrentSize -= (CurrentSize) * 0.01f;
                    }

                    // Clamps a negative size to 0. A size that starts at 0 stays 0, because the
                    // shrink step requires a value above 0.
                    if (CurrentSize < 0)
                    {
                        CurrentSize = 0;
                    }


                    // The cipher's code path picks the outer colour: "-light" uses white,
                    // "-neutral" a cyan-blue, "-dark" a violet. These are independent checks, so a
                    // path matching more than one tag draws more than one set of layers.
                    if (!blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Empty && blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") && blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Itemstack.Collectible.Code.Path.Contains("-light"))
                    {
                        //outer
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta27, deltaTime, plrPos, true);
                        // Each of the three identical outer calls advances counter1 again before
                        // rotating, so the three layers land at slightly different angles within
                        // one frame.
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta27, deltaTime, plrPos, true);
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta27, deltaTime, plrPos, true);
                    }
                    if (!blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Empty && blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") && blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Itemstack.Collectible.Code.Path.Contains("-neutral"))
                    {
                        //outer
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta9, deltaTime, plrPos, true);
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta9, deltaTime, plrPos, true);
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta9, deltaTime, plrPos, true);
                    }
                    if (!blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Empty && blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") && blockEntityStationSpellforgeRM.inventory[blockEntityStationSpellforgeRM.SlotInput].Itemstack.Collectible.Code.Path.Contains("-dark"))
                    {
                        //outer
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta17, deltaTime, plrPos, true);
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta17, deltaTime, plrPos, true);
                        RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorVecMagenta17, deltaTime, plrPos, true);
                    }


                    //inner
                    RenderProjectileMagicStationSpellforgeInner(1.25f + CurrentSize, rgbcolorVecMagenta27, deltaTime, plrPos, true);


                    // Offset from the player to the block centre; the squared distance is compared
                    // against 40 squared (1600) to avoid a square root.
                    float distX = (float)(pos.X + 0.5f - plrPos.X);
                    float distY = (float)(pos.Y + 0.5f - plrPos.Y);
                    float distZ = (float)(pos.Z + 0.5f - plrPos.Z);
                    float distSq = distX * distX + distY * distY + distZ * distZ;
                    if (distSq < 40 * 40)
                    {
                        // Random alpha for both particle bursts; Random.Next excludes its upper
                        // bound, so the value lies in 80..127.
                        int howMuch = (int)((float)capi.World.Rand.Next(80, 128));
                        Vec3d orgin = new Vec3d((float)(pos.X), (float)(pos.Y), (float)(pos.Z));
                        // Particles spawn anywhere inside the unit cube of the block, from its
                        // minimum corner to the opposite corner.
                        Vec3d end = new Vec3d((float)(pos.X + 1), (float)(pos.Y + 1), (float)(pos.Z + 1));
                        //outer
                        capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(10, 35, 58, howMuch), orgin, end, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2.0f, EnumParticleModel.Quad, null);
                        //inner
                        capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(10, 35, 58, howMuch), orgin, end, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2.0f, EnumParticleModel.Quad, null);
                    }
                }

                // Rebinds the shader that was active before this frame's drawing; a null check
                // matches the stop above, so nothing is rebound when none was active.
                currentActiveShader?.Use();
            }
        }

        /// <summary>
        /// Dispose of the renderer by unregistering it.
        /// </summary>
        public void Dispose()
        {
            // Safe to call more than once, since UnregisterRenderer returns early when already
            // unregistered.
            UnregisterRenderer();
        }

        /// <summary>
        /// RenderProjectileMagicStationSpellforgeEye, the render preset for the middle of the pedestal of the magic station forge
        /// </summary>
        /// <param name="projectileSize">projectileSize</param>
        /// <param name="rgbcolorVec">rgbcolorVec</param>
        /// <param name="deltaTime">deltaTime</param>
        /// <param name="plrPos">plrPos</param>
        /// <param name="rotation">rotation</param>
        private void RenderProjectileMagicStationSpellforgeEye(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // Draws a non-rotating layer with fixed counter and time uniforms; only the pulse
            // value changes over time.
            IShaderProgram prog = ShaderMagicStationSpellforgeEye;
            MeshRef meshRef = MeshRef;

            // If the shader or shared mesh is not loaded yet, the layer is skipped without
            // touching depth or shader state.
            if (prog == null || meshRef == null) return;

            // Depth writes are off while the glow draws, so the translucent quad does not hide
            // geometry drawn behind it later; they are turned back on at the end.
            capi.Render.GLDepthMask(false);

            prog.Use();

            int screenWidth = capi.Render.FrameWidth;
            int screenHeight = capi.Render.FrameHeight;


            prog.Uniform("projectileSize", projectileSize);
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);

            //making the shader work
            prog.Uniform("u_time", 0.0f);
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            // The primary framebuffer's colour and depth textures go to texture units 0 and 1, so
            // the shader can sample the scene already rendered behind the quad.
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            //end making the shader work

            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", 0f);
            // Pulse value between 10 and 30; at elapsed 0 ms the sine is 0 and the value is 20.
            // Dividing the milliseconds by 24 makes it oscillate quickly.
            float counterSmooth = ((20f) + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24d) * 10f);
            prog.Uniform("counterSmooth", counterSmooth);
            // Reciprocal frame size, e.g. a 1920 × 1080 frame gives about 0.00052 × 0.00093, which
            // lets the shader turn pixel coordinates into 0..1 texture coordinates.
            prog.Uniform("invFrameSize", new Vec2f(1.0f / screenWidth, 1.0f / screenHeight));


            matrixf.Identity();

            // The block centre is expressed relative to the player, matching the origin-based
            // camera matrix used below.
            float x = (float)(pos.X + 0.5f - plrPos.X);
            float y = (float)(pos.Y + 0.5f - plrPos.Y);
            float z = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(x, y, z);

            // Multiplying by the camera matrix places the quad in view space for the current
            // camera.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);


            // Overwriting the upper-left 3×3 with identity removes the camera's rotation and keeps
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

            matrixf.Scale(1f, 1f, 1f);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);

            prog.Uniform("worldPos", new Vec4f(x, y, z, 0));

            // Draws the quad with the uniforms above; the shader is stopped right after, which is
            // why OnRenderFrame restores the engine's shader itself.
            capi.Render.RenderMesh(meshRef);

            prog.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// RenderProjectileMagicStationSpellforgeInner, the render preset for the inside of the magic station forge
        /// </summary>
        /// <param name="projectileSize">projectileSize</param>
        /// <param name="rgbcolorVec">rgbcolorVec</param>
        /// <param name="deltaTime">deltaTime</param>
        /// <param name="plrPos">plrPos</param>
        /// <param name="rotation">rotation</param>
        ///
        private void RenderProjectileMagicStationSpellforgeInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderMagicStationSpellforgeInner;
            MeshRef meshRef = MeshRef;

            // Returns before advancing counter2, so the inner rotation pauses while its shader or
            // mesh is missing.
            if (prog == null || meshRef == null) return;

            // counter2 holds the seconds this layer has been drawn and drives both its rotation
            // and its "counter" uniform.
            counter2 += deltaTime;
            capi.Render.GLDepthMask(false);

            prog.Use();

            int screenWidth = capi.Render.FrameWidth;
            int screenHeight = capi.Render.FrameHeight;


            // No colour uniform is sent here, so the rgbcolorVec argument does not affect this
            // layer.
            prog.Uniform("projectileSize", projectileSize);
            //x no colour

            //making the shader work
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            //end making the shader work

            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", counter2);
            // Slow pulse between 0 and 200 centred on 100; dividing the milliseconds by 2400 gives
            // a period of about 15 seconds.
            float counterSmooth = (100 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f);
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1.0f / screenWidth, 1.0f / screenHeight));


            matrixf.Identity();

            float x = (float)(pos.X + 0.5f - plrPos.X);
            float y = (float)(pos.Y + 0.5f - plrPos.Y);
            float z = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(x, y, z);

            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);


            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;

            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;

            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;
            Random rand = capi.World.Rand;

            Vec3d rot;
            // Rotation is only about z, which after the billboard step is the viewing axis, so the
            // quad spins in the screen plane. Example: counter2 = 10 gives -0.5 radians when
            // rotation is true and 0.5 when it is false.
            if (rotation == false)
            {
                rot = new Vec3d(0f, 0f, 0f + (counter2 * .05f)); //x-axis y-axis z-axis
            }
            else
            {
                rot = new Vec3d(0f, 0f, 0f + (counter2 * -.05f)); //x-axis y-axis z-axis
            }
            // X and Y rotations are applied with zero angles, so only the z turn changes the
            // matrix.
            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z);

            matrixf.Scale(1f, 1f, 1f);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);

            prog.Uniform("worldPos", new Vec4f(x, y, z, 0));

            capi.Render.RenderMesh(meshRef);

            prog.Stop();

            capi.Render.GLDepthMask(true);
        }


        /// <summary>
        /// RenderProjectileMagicStationSpellforgeOuter, the render preset for the outside of the magic station forge
        /// </summary>
        /// <param name="projectileSize">projectileSize</param>
        /// <param name="rgbcolorVec">rgbcolorVec</param>
        /// <param name="deltaTime">deltaTime</param>
        /// <param name="plrPos">plrPos</param>
        /// <param name="rotation">rotation</param>
        private void RenderProjectileMagicStationSpellforgeOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram prog = ShaderMagicStationSpellforgeOuter;
            MeshRef meshRef = MeshRef;

            if (prog == null || meshRef == null) return;


            // counter1 grows on every outer call, including repeated calls in one frame, and feeds
            // this layer's rotation and "counter" uniform.
            counter1 += deltaTime;
            capi.Render.GLDepthMask(false);

            prog.Use();

            int screenWidth = capi.Render.FrameWidth;
            int screenHeight = capi.Render.FrameHeight;


            prog.Uniform("projectileSize", projectileSize);
            // Unlike the inner layer, the outer layer passes the alignment colour chosen in
            // OnRenderFrame to its shader.
            prog.Uniform("projectilePrimaryColor", rgbcolorVec);

            //making the shader work
            prog.Uniform("rgbaFogIn", capi.Render.FogColor);
            prog.Uniform("fogMinIn", 0f);
            prog.Uniform("fogDensityIn", 0f);
            prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            prog.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
            //end making the shader work

            prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            prog.Uniform("counter", counter1);
            // Pulse between 900 and 1100, on the same slow period as the inner layer but offset by
            // 900.
            float counterSmooth = (1000 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f);
            prog.Uniform("counterSmooth", counterSmooth);
            prog.Uniform("invFrameSize", new Vec2f(1.0f / screenWidth, 1.0f / screenHeight));

            #region RiftParticle

            // Fixed at 0 and passed to the shader as "riftIndex" after the matrix is built.
            int riftIndex = 0;

            #endregion
            matrixf.Identity();

            float x = (float)(pos.X + 0.5f - plrPos.X);
            float y = (float)(pos.Y + 0.5f - plrPos.Y);
            float z = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(x, y, z);

            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);


            matrixf.Values[0] = 1;
            matrixf.Values[1] = 0;
            matrixf.Values[2] = 0;

            matrixf.Values[4] = 0;
            matrixf.Values[5] = 1;
            matrixf.Values[6] = 0;

            matrixf.Values[8] = 0;
            matrixf.Values[9] = 0;
            matrixf.Values[10] = 1;
            Random rand = capi.World.Rand;

            Vec3d rot;
            // Same z-only spin as the inner layer but driven by counter1; all current calls pass
            // true, so the outer and inner layers turn in the same direction.
            if (rotation == false)
            {
                rot = new Vec3d(0f, 0f, 0f + (counter1 * .05f)); //x-axis y-axis z-axis
            }
            else
            {
                rot = new Vec3d(0f, 0f, 0f + (counter1 * -.05f)); //x-axis y-axis z-axis
            }
            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z);

            matrixf.Scale(1f, 1f, 1f);

            prog.UniformMatrix("modelViewMatrix", matrixf.Values);
            prog.Uniform("worldPos", new Vec4f(x, y, z, 0));
            prog.Uniform("riftIndex", riftIndex);

            capi.Render.RenderMesh(meshRef);

            prog.Stop();

            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Unregister the renderer if it isnt already set to false.
        /// </summary>
        private void UnregisterRenderer()
        {
            // Guard that stops a second call from unregistering again; it also covers Dispose
            // being reached from OnRenderFrame and from outside code.
            if (!rendererRegistered)
            {
                return;
            }
            // Unregisters from the same AfterBlit stage used in the constructor, then clears the
            // flag so later calls return early.
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }
        #endregion
    }
}
