/*
 * Draws a camera-facing magic effect over a spellforge station block on the client each frame, and
 * spawns drifting particles near it. The constructor registers the renderer for the AfterBlit
 * stage, uploads one shared quad mesh and loads three shader programs, reloading them whenever the
 * client reloads shaders; Dispose undoes each of those registrations. OnRenderFrame reads the
 * block and block entity at the stored position and draws only while runes are active and the
 * input slot holds an item. It draws outer quads chosen by the item code's suffix first, then one
 * inner quad. The draw methods share the quad, the matrix and the CurrentSize field, and each
 * advances its own time counter by the frame delta.
 */
using System;
using cairo;
using dravolor.src.common.block.eldritchportal;
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
 
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer.block
{
    public partial class MagicStationSpellforgeRendererRM : IRenderer, IDisposable
	{
        /// <summary>
        /// Fixed name for this renderer type; it is independent of the
        /// "magicstationspellforgerenderer" name passed when registering.
        /// </summary>
        public static string NAME { get; } = "MagicStationSpellforgeRendererRM";

        /// <summary>
        /// Client API, the station block position and the uploaded quad are set once in the
        /// constructor and used by every draw call.
        /// </summary>
        private ICoreClientAPI capi;
		private BlockPos pos;
		private MeshRef meshref;
		/// <summary>
		/// Reused scratch matrix: each draw method resets it to identity before building its own
		/// model-view, so calls never see each other's transform.
		/// </summary>
		private Matrixf matrixf;
		/// <summary>
		/// Accumulated seconds for the outer layer. It grows once per outer draw, so three outer
		/// draws in a frame advance it by three times the frame delta.
		/// </summary>
		private float counter1;
        /// <summary>
        /// Accumulated seconds for the inner layer, advanced once per inner draw.
        /// </summary>
        private float counter2;

        /// <summary>
        /// Shader programs replaced by the reload handlers subscribed in the constructor; they are
        /// used directly, without a null check, in the draw methods.
        /// </summary>
        public IShaderProgram ShaderMagicStationSpellforgeInner { get; private set; }
        public IShaderProgram ShaderMagicStationSpellforgeOuter { get; private set; }
        public IShaderProgram ShaderMagicStationSpellforgeEye { get; private set; }
        /// <summary>
        /// Stage remembered so Dispose unregisters from the same stage the constructor registered
        /// for.
        /// </summary>
        EnumRenderStage renderstage { get; set; }
        /// <summary>
        /// Sort key within the render stage: a low value places this renderer early among renderers
        /// of the same stage.
        /// </summary>
        public double RenderOrder
		{
			get { return 0.05; }
		}

        /// <summary>
        /// Render range reported to the engine, in blocks.
        /// </summary>
        public int RenderRange
        {
            get { return 100; }
        }

        /// <summary>
        /// Size offset added to every layer's projectileSize. It rests at 20, shrinks while the
        /// station finishes powering up, and is pushed back up to 20 when the effect is idle.
        /// </summary>
        float CurrentSize = 0;
        /// <summary>
        /// Sets up everything the renderer needs before its first frame. Dispose must be called to
        /// release these registrations and the mesh.
        /// </summary>
        public MagicStationSpellforgeRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            this.pos = pos;
            CurrentSize = 20;
            renderstage = EnumRenderStage.AfterBlit;
            capi.Event.RegisterRenderer(this, renderstage, "magicstationspellforgerenderer");

            // One unit quad serves every layer; the layers differ only in shader, uniforms and
            // transform.
            MeshData quadBase = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(quadBase);
            matrixf = new Matrixf();

            // Subscribing before the first load means each program is rebuilt whenever the client
            // reloads shaders, not only at construction.
            capi.Event.ReloadShader += LoadShaderMagicStationSpellforgeInner;
            capi.Event.ReloadShader += LoadShaderMagicStationSpellforgeOuter;
            capi.Event.ReloadShader += LoadShaderMagicStationSpellforgeEye;
            LoadShaderMagicStationSpellforgeInner();
            LoadShaderMagicStationSpellforgeOuter();
            LoadShaderMagicStationSpellforgeEye();
        }

        /// <summary>
        /// Per-frame entry point. It bails out early when the player is not ready, the game is
        /// paused, the block is not a spellforge, or the station is idle. Otherwise it adjusts
        /// CurrentSize, draws the layers and emits particles while the player is within 40 blocks.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Early returns before the shader switch below leave the previously active shader
            // untouched.
            if (meshref == null) return;
            if (!capi.PlayerReadyFired)
                return;
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;
            
            // The block may have been broken or replaced since this renderer was created, so the
            // type is checked on every frame.
            Block block2 = capi.World.BlockAccessor.GetBlock(pos);
            if (block2 is not BlockStationSpellforgeRM BlockStationSpellforgeRM)
                return;
            
            BlockEntityStationSpellforgeRM beb = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationSpellforgeRM;
            if (beb != null)
            {
                // Idle with runes off: a shrunken size is raised back to 20, so the next active
                // phase starts from full size. Values above 20 are left as they are.
                if (!beb.CurrentUpgradeRunes)
                {
                    if (CurrentSize < 20)
                    {
                        CurrentSize = 20;
                    }
                    return;
                }
                // Same reset for an empty input slot. Checking emptiness here also guarantees that
                // Itemstack is present in the code-path checks further down.
                if (beb.inventory[beb.SlotInput].Empty)
                {
                    if (CurrentSize < 20)
                    {
                        CurrentSize = 20;
                    }
                    return;
                }
                // Whatever shader was active when the frame reached this point is stopped so the
                // station programs can run. It is resumed after drawing.
                IShaderProgram prevProg = this.capi.Render.CurrentActiveShader;
                prevProg?.Stop();
                Vec3f rgbcolor2 = new Vec3f(0, 0, 0);
                Vec3f rgbcolor = new Vec3f(255, 0, 0);
                Vec3f rgbcolorpurple = new Vec3f(3f, 1.6f, 1.9f);
                Vec3f rgbcolorpurple2 = new Vec3f(0.3f, 0.2f, 0.1f);
                Vec3f rgbcolorpurple3 = new Vec3f(1f, 5.6f, 1.9f);
                Vec3f rgbcolorpurple4 = new Vec3f(0f, 3.6f, 2.9f);
                Vec3f rgbcolorblue = new Vec3f(1f, 3.6f, 1.9f);
                Vec3f rgbcolorblue2 = new Vec3f(2.7f, 1.92f, 0.1f);
                Vec3f rgbcolorblue2light = new Vec3f(1.7f, 0.92f, 0.1f);
                Vec3f rgbcolorblue2dark = new Vec3f(0.7f, 0.52f, 0.1f);
                Vec3f rgbcolorblue2veryDark = new Vec3f(0.4f, 0.12f, 0.025f);
                Vec3f rgbcolorblue3 = new Vec3f(0.7f, 3.16f, 3.9f);
                Vec3f rgbcolorblue3light = new Vec3f(1f, 0.6f, 3.9f);
                Vec3f rgbcolorblue4 = new Vec3f(1f, 3.6f, 3.9f);
                Vec3f rgbcolorblue4light = new Vec3f(0.1f, 3.6f, 3.9f);
                Vec3f rgbcolorblue4dark = new Vec3f(1f, 3.8f, 3.9f);
                Vec3f rgbcolorblue5 = new Vec3f(0.1f, 3.9f, 3.95f);
                Vec3f rgbcolorblue6 = new Vec3f(1f, 1.6f, 2.9f);
                Vec3f rgbcolorblue7 = new Vec3f(2f, 1.6f, 2.9f);
                Vec3f rgbcolorblue8 = new Vec3f(2f, 0f, 2.9f);
                Vec3f rgbcolorblue8light = new Vec3f(0.6f, 0f, 0.9f);
                Vec3f rgbcolorblue8veryLight = new Vec3f(0.2f, 0f, 0.5f);
                Vec3f rgbcolorblue8dark = new Vec3f(2.5f, 0f, 2.8f);
                Vec3f rgbcolorblue9 = new Vec3f(4f, 4, 0f);
                Vec3f rgbcolorblue9dark = new Vec3f(3.4f, 3.4f, 0f);
                Vec3f rgbcolorblue9light = new Vec3f(4f, 3, 0f);
                Vec3f rgbcolorblue9veryDark = new Vec3f(3.9f, 3.8f, 0f);
                Vec3f rgbcolorblue9veryLight = new Vec3f(2.9f, 2.8f, 0f);
                Vec3f rgbcolorblue9white = new Vec3f(3.7f, 2.92f, 0.1f);
                Vec3f rgbcolorwhite = new Vec3f(255f, 255, 255f);
                // Player entity position is the reference point: every draw and the distance check
                // use block-centre minus this position.
                EntityPos plrPos = this.capi.World.Player.Entity.Pos;

                // While the powering-up timer is within 1 of its maximum, the size shrinks by 1%
                // per frame. For example, 20 becomes 19.8, then 19.602. Being geometric, it
                // approaches 0 without going below it.
                if (beb.PoweringUpTotalTimer > beb.PoweringUpTotalMax - 1f)
                {
                    if (CurrentSize < 21 && CurrentSize > 0)
                    {
                        CurrentSize -= CurrentSize * 0.01f;
                    }
                }
                // Lower bound so a negative size never reaches the shaders.
                if (CurrentSize < 0)
                {
                    CurrentSize = 0;
                }
                if (!beb.inventory[beb.SlotInput].Empty)
                {
                    // Outer layers are drawn only for item codes containing
                    // "spellcipherempty-tier". The suffix picks the colour, and a code matching
                    // several suffixes is drawn once per matching branch.
                    if (beb.inventory[beb.SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier"))
                    {
                        if (beb.inventory[beb.SlotInput].Itemstack.Collectible.Code.Path.Contains("-light"))
                        {
                            // Each branch draws the same outer quad three times with identical
                            // arguments. Each call also adds deltaTime to counter1, so the outer
                            // counter runs three times as fast per matching branch.
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorwhite, deltaTime, plrPos, true);
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorwhite, deltaTime, plrPos, true);
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorwhite, deltaTime, plrPos, true);
                        }
                        if (beb.inventory[beb.SlotInput].Itemstack.Collectible.Code.Path.Contains("-neutral"))
                        {
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorblue3, deltaTime, plrPos, true);
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorblue3, deltaTime, plrPos, true);
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorblue3, deltaTime, plrPos, true);
                        }
                        if (beb.inventory[beb.SlotInput].Itemstack.Collectible.Code.Path.Contains("-dark"))
                        {
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorblue8, deltaTime, plrPos, true);
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorblue8, deltaTime, plrPos, true);
                            RenderProjectileMagicStationSpellforgeOuter(1.5f + CurrentSize, rgbcolorblue8, deltaTime, plrPos, true);
                        }
                    }
                }
                // The inner layer is drawn after the outer ones, and always once per active frame,
                // whatever the item is. Its base size is 1.25 rather than the outer layer's 1.5.
                RenderProjectileMagicStationSpellforgeInner(1.25f + CurrentSize, rgbcolorwhite, deltaTime, plrPos, true);
                
                // Offset from the player to the block centre, squared and summed below.
                float dx3 = (float)(pos.X + 0.5f - plrPos.X);
                float dy3 = (float)(pos.Y + 0.5f - plrPos.Y);
                float dz3 = (float)(pos.Z + 0.5f - plrPos.Z);
                // Comparing squared distance with 1600 avoids a square root: 1600 is 40 squared.
                // For example, an offset of (30, 20, 10) gives 900 + 400 + 100 = 1400, so
                // particles spawn.
                if (dx3 * dx3 + dy3 * dy3 + dz3 * dz3 < 1600)
                {
                    // Random alpha from 80 to 127, because the upper bound of Next is exclusive.
                    int color2 = capi.World.Rand.Next(80, 128);
                    // The spawn box spans the whole block, from its minimum corner to the opposite
                    // corner one block further on each axis.
                    Vec3d position = new Vec3d((double)((float)pos.X), (double)((float)pos.Y), (double)((float)pos.Z));
                    Vec3d position2 = new Vec3d((double)((float)pos.X + 1), (double)((float)pos.Y + 1), (double)((float)pos.Z + 1));
                    // Particles use a velocity range of ±0.125 on each axis, a 5-second life and
                    // zero gravity. The size is (0.0625 + r·0.25)/2, which gives about 0.031 to
                    // 0.156. Two calls with different quantities are made each frame.
                    capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(10, 35, 58, color2), position, position2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, ((float)0.0625 + (float)capi.World.Rand.NextDouble() * (float)0.25) / 2, EnumParticleModel.Quad, null);
                    capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(10, 35, 58, color2), position, position2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, ((float)0.0625 + (float)capi.World.Rand.NextDouble() * (float)0.25) / 2, EnumParticleModel.Quad, null);
                }
                // Restores the shader that was stopped before drawing, so later renderers find it
                // active again.
                prevProg?.Use();
            }
        }
        /// <summary>
        /// Reverses every constructor registration. The three reload handlers are removed so the
        /// engine no longer reloads shaders for a renderer that is gone.
        /// </summary>
        public void Dispose()
        {
            capi.Event.UnregisterRenderer(this, renderstage);
            capi.Event.ReloadShader -= LoadShaderMagicStationSpellforgeInner;
            capi.Event.ReloadShader -= LoadShaderMagicStationSpellforgeOuter;
            capi.Event.ReloadShader -= LoadShaderMagicStationSpellforgeEye;
            meshref?.Dispose();
        }
        /// <summary>
        /// Draws a billboarded quad with the eye shader. Its pulse comes from game time rather than
        /// an accumulated counter, so it does not depend on how often it is called.
        /// </summary>
        private void RenderProjectileMagicStationSpellforgeEye(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (meshref == null || matrixf == null)
                return;

            // Depth writes are turned off while the translucent quad is drawn, so it does not hide
            // geometry drawn after it. The mask is turned back on at the end.
            capi.Render.GLDepthMask(false);
            ShaderMagicStationSpellforgeEye.Use();

            int fwidth = capi.Render.FrameWidth;
            int fheight = capi.Render.FrameHeight;
           
            ShaderMagicStationSpellforgeEye.Uniform("projectileSize", projectileSize);
            ShaderMagicStationSpellforgeEye.Uniform("projectilePrimaryColor", rgbcolorVec);
            // Time and counter are fixed at 0 for this layer; only counterSmooth below varies.
            ShaderMagicStationSpellforgeEye.Uniform("u_time", 0f);
            
            ShaderMagicStationSpellforgeEye.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationSpellforgeEye.Uniform("fogMinIn", 0f);
            ShaderMagicStationSpellforgeEye.Uniform("fogDensityIn", 0f);
            ShaderMagicStationSpellforgeEye.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationSpellforgeEye.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            // The primary framebuffer's colour and depth textures are bound to units 0 and 1, so
            // the shader can sample the already-rendered scene and its depth.
            ShaderMagicStationSpellforgeEye.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderMagicStationSpellforgeEye.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

            ShaderMagicStationSpellforgeEye.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationSpellforgeEye.Uniform("counter", 0f);
            // Oscillates between 10 and 30: 20 ± 10 times the sine of elapsed milliseconds divided
            // by 24.
            float modifierSmooth = 20f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24d) * 10f;
            ShaderMagicStationSpellforgeEye.Uniform("counterSmooth", modifierSmooth);
            // Reciprocal of the frame size in pixels; for a 1920 by 1080 frame this is (1/1920,
            // 1/1080).
            ShaderMagicStationSpellforgeEye.Uniform("invFrameSize", new Vec2f(1f / (float)fwidth, 1f / (float)fheight));
            matrixf.Identity();
            
            float originx = (float)(pos.X + 0.5f - plrPos.X);
            float originy = (float)(pos.Y + 0.5f - plrPos.Y);
            float originz = (float)(pos.Z + 0.5f - plrPos.Z);

            // The quad is placed at the block centre, relative to the player.
            matrixf.Translate(originx, originy, originz);
            // Applies the camera's view matrix after the translation, so the matrix holds the
            // view-space position of the block centre.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Overwriting the upper-left 3×3 with identity removes the camera rotation and keeps
            // only the translation. The quad therefore always faces the viewer. This must happen
            // after ReverseMul and before any rotation added later.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;

            // A scale of 1 leaves the billboard matrix unchanged.
            float size = 1f;
            matrixf.Scale(size, size, size);
            ShaderMagicStationSpellforgeEye.UniformMatrix("modelViewMatrix", matrixf.Values);
            // Camera-relative origin handed to the shader; the w component is 0.
            ShaderMagicStationSpellforgeEye.Uniform("worldPos", new Vec4f(originx, originy, originz, 0f));
            
            capi.Render.RenderMesh(meshref);
            ShaderMagicStationSpellforgeEye.Stop();
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Draws the inner billboard layer with a slow in-plane spin driven by counter2.
        /// </summary>
        private void RenderProjectileMagicStationSpellforgeInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // The counter is advanced before the null guard, so time still accumulates on frames
            // where the quad cannot be drawn.
            counter2 += deltaTime;
            if (meshref == null || matrixf == null)
                return;

            capi.Render.GLDepthMask(false);
            ShaderMagicStationSpellforgeInner.Use();

            int fwidth = capi.Render.FrameWidth;
            int fheight = capi.Render.FrameHeight;
           
            ShaderMagicStationSpellforgeInner.Uniform("projectileSize", projectileSize);
            ShaderMagicStationSpellforgeInner.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationSpellforgeInner.Uniform("fogMinIn", 0f);
            ShaderMagicStationSpellforgeInner.Uniform("fogDensityIn", 0f);
            ShaderMagicStationSpellforgeInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationSpellforgeInner.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            ShaderMagicStationSpellforgeInner.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderMagicStationSpellforgeInner.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

            ShaderMagicStationSpellforgeInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationSpellforgeInner.Uniform("counter", counter2);
            // Slow pulse between 0 and 200: 100 ± 100 times the sine of elapsed milliseconds
            // divided by 2400.
            float modifierSmooth = 100f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f;
            ShaderMagicStationSpellforgeInner.Uniform("counterSmooth", modifierSmooth);
            ShaderMagicStationSpellforgeInner.Uniform("invFrameSize", new Vec2f(1f / (float)fwidth, 1f / (float)fheight));
            matrixf.Identity();
            
            float originx = (float)(pos.X + 0.5f - plrPos.X);
            float originy = (float)(pos.Y + 0.5f - plrPos.Y);
            float originz = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(originx, originy, originz);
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


            Random random = capi.World.Rand;
            Vec3d vec;
            // The rotation flag picks the spin direction. At 0.05 radians per accumulated second,
            // a full turn takes about 126 seconds of counter time.
            if (rotation)
            {
                vec = new Vec3d((double)0f, (double)0f, (double)(0f + counter2 * -0.05f));
            }
            else
            {
                vec = new Vec3d((double)0f, (double)0f, (double)(0f + counter2 * 0.05f));
            }
            // Rotating after the billboard step turns the quad within the screen plane, because
            // the X and Y angles are always 0.
            matrixf.RotateX((float)vec.X);
            matrixf.RotateY((float)vec.Y);
            matrixf.RotateZ((float)vec.Z);
            float size = 1f;
            matrixf.Scale(size, size, size);
            ShaderMagicStationSpellforgeInner.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicStationSpellforgeInner.Uniform("worldPos", new Vec4f(originx, originy, originz, 0f));
            
            capi.Render.RenderMesh(meshref);
            ShaderMagicStationSpellforgeInner.Stop();
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Draws the outer billboard layer tinted with the given colour. It spins like the inner
        /// layer but is driven by counter1, and it has no null guard of its own; OnRenderFrame
        /// checks meshref before calling it.
        /// </summary>
        private void RenderProjectileMagicStationSpellforgeOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // Advanced on every call, including repeated calls in the same frame.
            counter1 += deltaTime;
            capi.Render.GLDepthMask(false);
            ShaderMagicStationSpellforgeOuter.Use();

            int fwidth = capi.Render.FrameWidth;
            int fheight = capi.Render.FrameHeight;
           
            ShaderMagicStationSpellforgeOuter.Uniform("projectileSize", projectileSize);
            ShaderMagicStationSpellforgeOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicStationSpellforgeOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationSpellforgeOuter.Uniform("fogMinIn", 0f);
            ShaderMagicStationSpellforgeOuter.Uniform("fogDensityIn", 0f);
            ShaderMagicStationSpellforgeOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationSpellforgeOuter.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            ShaderMagicStationSpellforgeOuter.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
            ShaderMagicStationSpellforgeOuter.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);

            ShaderMagicStationSpellforgeOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationSpellforgeOuter.Uniform("counter", counter1);
            // Pulse between 900 and 1100, with the same period as the inner layer but a larger
            // base.
            float modifierSmooth = 1000f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f;
            ShaderMagicStationSpellforgeOuter.Uniform("counterSmooth", modifierSmooth);
            ShaderMagicStationSpellforgeOuter.Uniform("invFrameSize", new Vec2f(1f / (float)fwidth, 1f / (float)fheight));
            matrixf.Identity();
            // Sent to the shader as the riftIndex uniform, always 0 here.
            int riftIndex = 0;

            float originx = (float)(pos.X + 0.5f - plrPos.X);
            float originy = (float)(pos.Y + 0.5f - plrPos.Y);
            float originz = (float)(pos.Z + 0.5f - plrPos.Z);

            matrixf.Translate(originx, originy, originz);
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


            Random random = capi.World.Rand;
            Vec3d vec;
            // Same direction rule as the inner layer. Every call from OnRenderFrame passes true,
            // so the outer quads spin with a negative angle.
            if (rotation)
            {
                vec = new Vec3d((double)0f, (double)0f, (double)(0f + counter1 * -0.05f));
            }
            else
            {
                vec = new Vec3d((double)0f, (double)0f, (double)(0f + counter1 * 0.05f));
            }
            matrixf.RotateX((float)vec.X);
            matrixf.RotateY((float)vec.Y);
            matrixf.RotateZ((float)vec.Z);
            float size = 1f;
            matrixf.Scale(size, size, size);
            ShaderMagicStationSpellforgeOuter.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicStationSpellforgeOuter.Uniform("worldPos", new Vec4f(originx, originy, originz, 0f));
            ShaderMagicStationSpellforgeOuter.Uniform("riftIndex", riftIndex);

            // Drawn with the current depth mask off; the mask is restored after the shader stops,
            // so the next layer starts from the same state.
            capi.Render.RenderMesh(meshref);
            ShaderMagicStationSpellforgeOuter.Stop();
            capi.Render.GLDepthMask(true);
        }
    }
}
