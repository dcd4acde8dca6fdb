/*
 * Draws a summoning-portal effect as a camera-facing quad at one block position, layering several
 * passes of a custom shader and, when the player is within 40 blocks, spawning particles. The
 * constructor registers the instance for the AfterBlit stage, uploads one quad mesh and loads both
 * shaders; it also subscribes the two shader loaders to ReloadShader. Dispose undoes those
 * registrations. Each frame, OnRenderFrame checks that the portal block and its block entity are
 * still present, shrinks the portal size and calls the outer pass five times with growing sizes.
 * The pass methods share the one quad mesh and the one matrix, and the outer pass also advances
 * the shared counter1 clock.
 */
using System;
using dravolor.src.common.block.spell;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer.block
{
    public partial class ShapeBlockSpellSummonPortalRendererRM : IRenderer, IDisposable
    {
        private ICoreClientAPI capi;
        private BlockPos pos;
        private Vintagestory.API.Client.MeshRef meshref;
        private Vintagestory.API.Client.Matrixf matrixf;
        /// <summary>
        /// Running clock for the outer pass, summed from deltaTime. Every outer call adds the
        /// frame's delta, so five calls per frame advance it five times faster than real time, and
        /// each ring sees a slightly later value.
        /// </summary>
        private float counter1;
        /// <summary>
        /// Extra size added to every ring. It starts at 25 in the constructor and decays toward
        /// zero in OnRenderFrame.
        /// </summary>
        private float CurrentSize = 0f;

        public IShaderProgram ShaderMagicStationDevouringVoidInner { get; private set; }
        public IShaderProgram ShaderMagicStationDevouringVoidOuter { get; private set; }
        /// <summary>
        /// Kept so that Dispose unregisters from the same stage the constructor registered with.
        /// </summary>
        EnumRenderStage renderstage { get; set; }
        public double RenderOrder { get { return 0.05; } }
        public int RenderRange { get { return 100; } }
        public static string NAME { get; } = "ShapeBlockSpellSummonPortalRendererRM";

        public ShapeBlockSpellSummonPortalRendererRM(ICoreClientAPI capi, BlockPos pos)
        {
            this.capi = capi;
            this.pos = pos;
            CurrentSize = 25f;
            renderstage = EnumRenderStage.AfterBlit;
            capi.Event.RegisterRenderer(this, renderstage, "spellsummonportalrenderer");

            // A single quad is uploaded once and reused by every pass; each pass places it only
            // through the matrix and shader uniforms.
            MeshData quad = QuadMeshUtil.GetQuad();
            meshref = this.capi.Render.UploadMesh(quad);
            matrixf = new Matrixf();

            // Both loaders stay subscribed so the shader properties are refreshed after a reload.
            // The event holds delegates to this instance, so Dispose must remove them.
            capi.Event.ReloadShader += LoadShaderMagicStationDevouringVoidInner;
            capi.Event.ReloadShader += LoadShaderMagicStationDevouringVoidOuter;

            // The loaders are also run now because frames can be rendered before any reload event
            // fires.
            LoadShaderMagicStationDevouringVoidInner();
            LoadShaderMagicStationDevouringVoidOuter();
        }
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            if (meshref == null)
                return;

            // Frames are skipped until the player is ready, while paused, or while the head
            // controller is null, because the passes read the player entity's position.
            if (!capi.PlayerReadyFired)
                return;

            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
                return;

            // If the block at pos is no longer the portal block, nothing is drawn, but the
            // renderer stays registered until Dispose.
            if (capi.World.BlockAccessor.GetBlock(pos) is not BlockSpellSummonPortalRM)
                return;

            if (capi.World.BlockAccessor.GetBlockEntity(pos) is BlockEntitySpellSummonPortalRM be)
            {
                // The engine's active shader is stopped here and restarted with Use at the end,
                // because each pass starts and stops its own program. Only this branch does so;
                // the early returns never touch the active shader.
                var currentShader = capi.Render.CurrentActiveShader;
                currentShader?.Stop();

                // Настройки
                Vec3f outerColor1 = new Vec3f(255, 255, 255);
                Vec3f outerColor2 = new Vec3f(0, 0, 0);
                Vec3f innerColor1 = new Vec3f(3.92f, 3.93f, 3.94f);
                Vec3f innerColor2 = new Vec3f(3f, 3.6f, 3.9f);
                Vec3f innerColor3 = new Vec3f(2f, 2.6f, 2.9f);
                Vec3f innerColor4 = new Vec3f(2.7f, 1.92f, 0.1f);
                Vec3f innerColor5 = new Vec3f(1.7f, 0.92f, 0.1f);
                Vec3f innerColor6 = new Vec3f(0.7f, 0.52f, 0.1f);
                Vec3f innerColor7 = new Vec3f(0.4f, 0.12f, 0.025f);
                Vec3f outerColor3 = new Vec3f(4, 4, 0);
                Vec3f outerColor4 = new Vec3f(3.4f, 3.4f, 0);
                Vec3f outerColor5 = new Vec3f(4, 3f, 0);
                Vec3f outerColor6 = new Vec3f(3.9f, 3.8f, 0);
                Vec3f innerColor8 = new Vec3f(3.7f, 2.92f, 0.1f);
                Vec3f innerColor9 = new Vec3f(3f, 3.6f, 2.9f);
                Vec3f innerColor10 = new Vec3f(2.5f, 0, 2);
                Vec3f outerColor7 = new Vec3f(255, 0, 0);
                Vec3f innerColor11 = new Vec3f(3, 1.6f, 1.9f);
                Vec3f innerColor12 = new Vec3f(0.3f, 0.2f, 0.1f);
                Vec3f innerColor13 = new Vec3f(3.9f, 2.92f, 3.81f);
                Vec3f innerColor14 = new Vec3f(3f, 2.6f, 2.9f);
                Vec3f innerColor15 = new Vec3f(0.35f, 0.22f, 2.1f);
                Vec3f innerColor16 = new Vec3f(0f, 3.6f, 2.9f);
                Vec3f innerColor17 = new Vec3f(1f, 3.6f, 1.9f);
                Vec3f innerColor18 = new Vec3f(1f, 5.6f, 1.9f);
                Vec3f innerColor19 = new Vec3f(1f, 0.6f, 3.9f);
                Vec3f innerColor20 = new Vec3f(1f, 3.6f, 3.9f);
                Vec3f innerColor21 = new Vec3f(0.1f, 3.6f, 3.9f);
                Vec3f innerColor22 = new Vec3f(1f, 3.8f, 3.9f);
                Vec3f innerColor23 = new Vec3f(0.1f, 3.9f, 3.95f);
                Vec3f innerColor24 = new Vec3f(1f, 1.6f, 2.9f);
                Vec3f innerColor25 = new Vec3f(2f, 1.6f, 2.9f);
                Vec3f innerColor26 = new Vec3f(2f, 0, 2.9f);
                Vec3f innerColor27 = new Vec3f(0.6f, 0, 0.9f);
                Vec3f innerColor28 = new Vec3f(0.2f, 0, 0.5f);
                Vec3f innerColor29 = new Vec3f(2.5f, 0, 2.8f);

                int alpha1 = 250;



                // ToRgba packs four channels, but the Vec3f receives only three, so alpha1 does
                // not reach the shader through these vectors.
                Vec3f rgbcolorVec2 = new Vec3f();
                ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha1, 190, 10, 250), ref rgbcolorVec2);
                Vec3f rgbcolorVec1 = new Vec3f();
                ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(alpha1, 50, 10, 250), ref rgbcolorVec1);



                // Every pass positions the quad relative to this player position, matching the
                // camera-origin matrix.
                EntityPos plrPos = capi.World.Player.Entity.Pos;

                // Каждый фрейм плавно меняем размер портала, уменьшаем его нахуй, чтобы он плавно исчезал
                if (CurrentSize < 26f && CurrentSize > 0f)
                {
                    // One percent is removed per frame: 25 becomes 24.75, and after 100 frames it
                    // is about 25 × 0.99^100 ≈ 9.15. The decay follows frame count, not deltaTime.
                    CurrentSize -= CurrentSize * 0.01f;
                }
                // Как только он достигал до минуса, просто перестаем это делать нахуй
                if (CurrentSize < 0f)
                {
                    CurrentSize = 0f;
                }
                // The five rings are drawn smallest first; with CurrentSize at 0 their sizes are
                // 0.7, 0.8, 1, 1.5 and 2.5. The last argument picks the counterSmooth formula
                // inside the outer pass.
                RenderProjectileMagicStationDevouringVoidOuter(0.7f + CurrentSize, rgbcolorVec2, deltaTime, plrPos, true, 0);
                RenderProjectileMagicStationDevouringVoidOuter(0.8f + CurrentSize, rgbcolorVec1, deltaTime, plrPos, true, 0);
                RenderProjectileMagicStationDevouringVoidOuter(1f + CurrentSize, innerColor19, deltaTime, plrPos, true, 0);
                RenderProjectileMagicStationDevouringVoidOuter(1.5f + CurrentSize, innerColor18, deltaTime, plrPos, true, 1);
                RenderProjectileMagicStationDevouringVoidOuter(2.5f + CurrentSize, innerColor25, deltaTime, plrPos, true, 2);

                // This is the offset from the player to the centre of the block, used only for the
                // distance test below.
                float dx = (float)(pos.X + 0.5f - plrPos.X);
                float dy = (float)(pos.Y + 0.5f - plrPos.Y);
                float dz = (float)(pos.Z + 0.5f - plrPos.Z);

                // 40 * 40
                if (dx * dx + dy * dy + dz * dz < 1600)
                {
                    // Next has an exclusive upper bound, so alpha lies between 80 and 127.
                    int alpha = capi.World.Rand.Next(80, 128);
                    var minpos = new Vec3d(pos.X, pos.Y, pos.Z);
                    var maxpos = new Vec3d(pos.X + 1, pos.Y + 1, pos.Z + 1);

                    // Particles start anywhere inside the block's unit cube, with each velocity
                    // axis between -0.125 and 0.125, a life of 5 and no gravity. The scale (0.0625
                    // + r·0.25)/2 ranges from 0.03125 to 0.15625.
                    capi.World.SpawnParticles(
                    0.02f,
                    ColorUtil.ColorFromRgba(255, 144, 0, alpha),
                    minpos,
                    maxpos,
                    new Vec3f(-0.125f, -0.125f, -0.125f),
                    new Vec3f(0.125f, 0.125f, 0.125f),
                    5f,
                    0,
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2,
                    EnumParticleModel.Quad
                    );
                    // A second spawn uses the same bounds and motion, but a different colour and
                    // quantity.
                    capi.World.SpawnParticles(
                    0.03f,
                    ColorUtil.ColorFromRgba(255, 87, 173, alpha),
                    minpos,
                    maxpos,
                    new Vec3f(-0.125f, -0.125f, -0.125f),
                    new Vec3f(0.125f, 0.125f, 0.125f),
                    5f,
                    0,
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2,
                    EnumParticleModel.Quad
                    );
                }
                // This restores the shader that was active before the passes, so later renderers
                // in the stage find it as they left it.
                currentShader?.Use();
            }
        }
        public void Dispose()
        {
            // Unregistering must use the stored stage, because a renderer is registered per stage.
            capi.Event.UnregisterRenderer(this, renderstage);
            capi.Event.ReloadShader -= LoadShaderMagicStationDevouringVoidInner;
            capi.Event.ReloadShader -= LoadShaderMagicStationDevouringVoidOuter;
            meshref?.Dispose();
        }
        /// <summary>
        /// Draws one ring with the inner shader. Time, counter and fog density are fixed at 0, so
        /// only counterSmooth animates.
        /// </summary>
        private void RenderProjectileMagicStationDevouringVoidInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (meshref == null || matrixf == null)
                return;
            // Depth writes are off while the quad draws, so one ring's depth cannot hide later
            // rings; the mask is turned back on at the end.
            capi.Render.GLDepthMask(false);
            ShaderMagicStationDevouringVoidInner.Use();
            // Устанавливаем размер для шейдеров
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;
            ShaderMagicStationDevouringVoidInner.Uniform("projectileSize", projectileSize);
            ShaderMagicStationDevouringVoidInner.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicStationDevouringVoidInner.Uniform("u_time", 0f);

            ShaderMagicStationDevouringVoidInner.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationDevouringVoidInner.Uniform("fogMinIn", 0f);
            ShaderMagicStationDevouringVoidInner.Uniform("fogDensityIn", 0f);
            ShaderMagicStationDevouringVoidInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationDevouringVoidInner.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

            // The colour and depth textures of framebuffer 0 are bound to units 0 and 1 for the
            // shader to sample.
            ShaderMagicStationDevouringVoidInner.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderMagicStationDevouringVoidInner.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderMagicStationDevouringVoidInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            ShaderMagicStationDevouringVoidInner.Uniform("counter", 0f);
            // Делаем так чтобы было размывание кольца
            float counterSmooth = 20 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24d) * 10f;
            ShaderMagicStationDevouringVoidInner.Uniform("counterSmooth", counterSmooth);

            // This passes the reciprocal of the frame size; for example, 1920×1080 gives (1/1920,
            // 1/1080).
            ShaderMagicStationDevouringVoidInner.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            // Устанавливаем матрицы
            matrixf.Identity();

            // The offset is relative to the player because CameraMatrixOriginf places the camera
            // at the origin.
            float dx = (float)(pos.X + 0.5f - plrPos.X);
            float dy = (float)(pos.Y + 0.5f - plrPos.Y);
            float dz = (float)(pos.Z + 0.5f - plrPos.Z);
            matrixf.Translate(dx, dy, dz);

            // ReverseMul puts the camera matrix in front of the translation, giving camera ×
            // translate for the block centre.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            // Overwriting the upper-left 3×3 with identity drops the camera rotation but keeps the
            // translated position, so the quad always faces the screen.
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            float scale = 1f;
            matrixf.Scale(scale, scale, scale);

            ShaderMagicStationDevouringVoidInner.UniformMatrix("modelViewMatrix", matrixf.Values);

            // The same player-relative offset is passed with w = 0, so it reads as a
            // direction-like vector rather than a point.
            ShaderMagicStationDevouringVoidInner.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));

            capi.Render.RenderMesh(meshref);

            // Осторожно все шейдеры обязаны станавливаться, они как зубная паста, вынул - все
            ShaderMagicStationDevouringVoidInner.Stop();
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Draws one ring with the outer shader, animated by counter1. typeIn 1 and 2 choose other
        /// counterSmooth formulas; any other value uses the default one.
        /// </summary>
        private void RenderProjectileMagicStationDevouringVoidOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation, int typeIn)
        {
            // Adding here, not in OnRenderFrame, makes each of the five calls advance the clock
            // again.
            counter1 += deltaTime;
            capi.Render.GLDepthMask(false);
            ShaderMagicStationDevouringVoidOuter.Use();
            // Устанавливаем размер для шейдеров
            int frameWidth = capi.Render.FrameWidth;
            int frameHeight = capi.Render.FrameHeight;

            ShaderMagicStationDevouringVoidOuter.Uniform("projectileSize", projectileSize);
            ShaderMagicStationDevouringVoidOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderMagicStationDevouringVoidOuter.Uniform("u_time", counter1);

            ShaderMagicStationDevouringVoidOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderMagicStationDevouringVoidOuter.Uniform("fogMinIn", 0f);
            ShaderMagicStationDevouringVoidOuter.Uniform("fogDensityIn", 0f);
            ShaderMagicStationDevouringVoidOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderMagicStationDevouringVoidOuter.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            ShaderMagicStationDevouringVoidOuter.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderMagicStationDevouringVoidOuter.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderMagicStationDevouringVoidOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            // Counter receives the same value as u_time.
            ShaderMagicStationDevouringVoidOuter.Uniform("counter", counter1);
            // Делаем так чтобы было размывание кольца
            float counterSmooth = 1000 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 100f;
            if (typeIn == 1)
            {
                // typeIn 1 swings from -900 to 1100 over the same slow period, so the value can go
                // negative.
                counterSmooth = 100 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400d) * 1000f;
            }
            if (typeIn == 2)
            {
                // typeIn 2 swings from 0 to 2000, ten times faster, with a period of about 1.5 s.
                counterSmooth = 1000 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 240d) * 1000f;
            }
            ShaderMagicStationDevouringVoidOuter.Uniform("counterSmooth", counterSmooth);

            ShaderMagicStationDevouringVoidOuter.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));
            // This value is only forwarded as riftIndex, so the shader always receives 0.
            int worldOffsetX = 0;
            // Устанавливаем матрицы
            matrixf.Identity();

            float dx = (float)(pos.X + 0.5f - plrPos.X);
            float dy = (float)(pos.Y + 0.5f - plrPos.Y);
            float dz = (float)(pos.Z + 0.5f - plrPos.Z);
            matrixf.Translate(dx, dy, dz);

            // This is the same billboard step as the inner pass: the camera translation is kept
            // and the rotation is replaced by identity.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);
            matrixf.Values[0] = 1f; matrixf.Values[1] = 0f; matrixf.Values[2] = 0f;
            matrixf.Values[4] = 0f; matrixf.Values[5] = 1f; matrixf.Values[6] = 0f;
            matrixf.Values[8] = 0f; matrixf.Values[9] = 0f; matrixf.Values[10] = 1f;

            Random rnd = capi.World.Rand;
            Vec3d ydphit = new Vec3d(0, 0, 0 + this.counter1 * 0.05f);
            // The sign sets the spin direction; at counter1 = 10, true gives -0.5 rad and false
            // gives +0.5 rad.
            if (rotation == true)
            {
                ydphit = new Vec3d(0, 0, 0 + this.counter1 * -0.05f);
            }
            else
            {
                ydphit = new Vec3d(0, 0, 0 + this.counter1 * 0.05f);
            }
            // X and Y stay zero, so only the Z rotation has an effect. Because it follows the
            // billboard step, the quad spins in the screen plane.
            matrixf.RotateX((float)ydphit.X);
            matrixf.RotateY((float)ydphit.Y);
            matrixf.RotateZ((float)ydphit.Z);

            float scale = 1f;
            matrixf.Scale(scale, scale, scale);

            ShaderMagicStationDevouringVoidOuter.UniformMatrix("modelViewMatrix", matrixf.Values);
            ShaderMagicStationDevouringVoidOuter.Uniform("worldPos", new Vec4f(dx, dy, dz, 0f));
            // riftIndex is set after the matrices but before drawing, so the draw call uses every
            // uniform set above.
            ShaderMagicStationDevouringVoidOuter.Uniform("riftIndex", worldOffsetX);

            capi.Render.RenderMesh(meshref);

            // The program is stopped and depth writes are restored so the next pass, or the
            // caller's shader, starts from the same state.
            ShaderMagicStationDevouringVoidOuter.Stop();
            capi.Render.GLDepthMask(true);
        }
    }
}
