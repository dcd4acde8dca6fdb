/*
 * Draws a glowing, spinning sphere effect for an entity as screen-facing quads in the AfterBlit
 * stage, in place of the regular opaque shape pass. The constructor uploads one quad mesh, loads
 * six shader programs and hooks the shader and shape reload events, and Dispose undoes those
 * registrations. Each frame, OnRenderFrame stops whatever shader is active, draws layered quads
 * through the faded and smooth helpers when the entity code path contains "-none", then
 * reactivates the previous shader. Both helpers share counter, counter2 and matrixf, so every draw
 * in a frame advances the animation time that the next draw sees.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellSummonLightRM : EntityShapeRenderer, IRenderer, IDisposable
    {
        /// <summary>
        /// Single quad uploaded in the constructor and reused by every draw; Dispose treats a null
        /// value as nothing to clean up.
        /// </summary>
        private MeshRef? meshref;

        /// <summary>
        /// Scratch model-view matrix, reset to identity at the start of every draw call.
        /// </summary>
        private Matrixf matrixf;

        /// <summary>
        /// Animation time sent as u_time and counter. Each draw call raises it by deltaTime twice,
        /// with an occasional random jump, and wraps it into [0, 628.31854).
        /// </summary>
        private float counter = 0f;

        /// <summary>
        /// Spin angle in radians for the quad's Z rotation. Each draw call raises it by deltaTime
        /// and then by deltaTime*4, wrapped into the same range. At deltaTime 0.016 that is 0.08
        /// per draw, or 0.32 per frame over four draws.
        /// </summary>
        private float counter2 = 0f;

        /// <summary>
        /// Steps through 0, 1, 2, advancing once per draw call.
        /// </summary>
        private int cnt = 0;

        /// <summary>
        /// Base size that OnRenderFrame multiplies per layer: with 3 the layers get 9, 10.5, 8.25
        /// and 16.5.
        /// </summary>
        private float Size { get; set; } = 3F;

        /// <summary>
        /// Assigned by the LoadShader methods at construction and on every shader reload; only the
        /// Smooth and SmoothFaded programs are drawn with in this class.
        /// </summary>
        public IShaderProgram? ShaderEnergyBallRust { get; private set; }
        public IShaderProgram? ShaderEnergyBallSmooth { get; private set; }
        public IShaderProgram? ShaderEnergyBallSmoothBubble { get; private set; }
        public IShaderProgram? ShaderEnergyBallSmoothFaded { get; private set; }
        public IShaderProgram? ShaderEnergyBallSpike { get; private set; }
        public IShaderProgram? ShaderEnergyBallSpikeElectric { get; private set; }

        /// <summary>
        /// Added to the relative Y offset so the quad's center sits 0.25 blocks above the entity
        /// position.
        /// </summary>
        private double PosOffsetY { get; set; } = 0.25;

        public static string NAME { get; } = "ShapeEntityRendererSpellSummonLightRM";

        /// <summary>
        /// Values reported to the client through IRenderer when this object is registered as a
        /// renderer.
        /// </summary>
        public double RenderOrder => 0.4;

        public int RenderRange => 100;

        /// <summary>
        /// Registers for AfterBlit before anything else so frames start arriving once construction
        /// ends. Shaders load here so the first frame has programs. The reload subscriptions
        /// recompile shaders on a shader reload and mark the entity shape modified on a shape
        /// reload; Dispose removes each of them.
        /// </summary>
        public ShapeEntityRendererSpellSummonLightRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            capi = api;
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "riftrenderer");
            MeshData quad = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(quad);
            matrixf = new Matrixf();
            LoadShaderRust();
            LoadShaderSmooth();
            LoadShaderSmoothBubble();
            LoadShaderSmoothFaded();
            LoadShaderSpike();
            LoadShaderSpikeElectric();

            api.Event.ReloadShapes += entity.MarkShapeModified;

            api.Event.ReloadShader += LoadShaderRust;
            api.Event.ReloadShader += LoadShaderSmooth;
            api.Event.ReloadShader += LoadShaderSmoothBubble;
            api.Event.ReloadShader += LoadShaderSmoothFaded;
            api.Event.ReloadShader += LoadShaderSpike;
            api.Event.ReloadShader += LoadShaderSpikeElectric;

        }
        /// <summary>
        /// The player's position is read before the alive check. A dead entity unregisters this
        /// renderer and returns before any shader state is touched.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            EntityPos playerPos = this.capi.World.Player.Entity.Pos;
            if (!this.entity.Alive)
            {
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            // The helpers switch to their own programs, so the caller's shader is stopped here and
            // reactivated at the end of the frame.
            IShaderProgram? curShader = capi.Render.CurrentActiveShader;
            curShader?.Stop();

            // RGB vectors passed as projectilePrimaryColor; components above 1 act as multipliers.
            // Only white, white2_d4, gold_d3 and gold are drawn below.
            Vec3f white = new Vec3f(255, 255, 255);
            Vec3f black = new Vec3f(0, 0, 0);

            Vec3f white2 = new Vec3f(3.92f, 3.93f, 3.94f);
            Vec3f gold = new Vec3f(3f, 3.6f, 3.9f);
            Vec3f gold_black = new Vec3f(2f, 2.6f, 2.9f);
            Vec3f orange = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f orange_dark = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f orange_black = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f red_black = new Vec3f(0.4f, 0.12f, 0.025f);

            Vec3f white2_b = new Vec3f(4f, 4f, 0f);
            Vec3f gold_b = new Vec3f(3.4f, 3.4f, 0f);
            Vec3f gold_black_b = new Vec3f(4f, 3f, 0f);
            Vec3f orange_b = new Vec3f(3.9f, 3.8f, 0f);
            Vec3f orange_dark_b = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f orange_black_b = new Vec3f(3f, 3.6f, 2.9f);
            Vec3f red_black_b = new Vec3f(2.5f, 0f, 2f);

            Vec3f red_black_c = new Vec3f(255, 0, 0);
            Vec3f gold_black_c = new Vec3f(3f, 1.6f, 1.9f);
            Vec3f orange_c = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f orange_dark_c = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f orange_black_c = new Vec3f(3f, 2.6f, 2.9f);
            Vec3f red_black_c2 = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f red_black_c3 = new Vec3f(0f, 3.6f, 2.9f);

            Vec3f white2_d = new Vec3f(1f, 1.6f, 2.9f);
            Vec3f gold_d = new Vec3f(2f, 1.6f, 2.9f);
            Vec3f gold_black_d = new Vec3f(2f, 0f, 2.9f);
            Vec3f orange_d = new Vec3f(0.6f, 0f, 0.9f);
            Vec3f orange_dark_d = new Vec3f(0.2f, 0f, 0.5f);
            Vec3f orange_black_d = new Vec3f(2.5f, 0f, 2.8f);
            Vec3f red_black_d = new Vec3f(1f, 3.6f, 1.9f);

            Vec3f white2_d3 = new Vec3f(1f, 5.6f, 1.9f);
            Vec3f gold_d3 = new Vec3f(1f, 0.6f, 3.9f);

            Vec3f white2_d4 = new Vec3f(1f, 3.6f, 3.9f);
            Vec3f gold_d4 = new Vec3f(0.1f, 3.6f, 3.9f);

            Vec3f white2_d5 = new Vec3f(1f, 3.8f, 3.9f);
            Vec3f gold_d5 = new Vec3f(0.1f, 3.9f, 3.95f);
            // Draw order is two faded layers and then two smooth ones, each with its own size
            // multiplier. Every call advances the shared counters, so the layers animate slightly
            // out of step.
            if (entity.Code.Path.Contains("-none"))
            {
                RenderProjectileEnergyBallFaded(Size * 3, white, deltaTime, playerPos, false);
                RenderProjectileEnergyBallFaded(Size * 3.5f, white2_d4, deltaTime, playerPos, false);
                RenderProjectileEnergyBall(Size * 2.75f, gold_d3, deltaTime, playerPos, false);
                RenderProjectileEnergyBall(Size * 5.5f, gold, deltaTime, playerPos, false);
            }
            curShader?.Use();
        }
        /// <summary>
        /// If no mesh was uploaded it returns at once and removes no registrations. Otherwise it
        /// unregisters the renderer, frees the quad and removes every event handler the constructor
        /// added before calling the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            MeshRef? meshrefor = this.meshref;
            if (meshrefor == null)
            {
                return;
            }
            this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            meshrefor.Dispose();
            capi.Event.ReloadShader -= LoadShaderRust;
            capi.Event.ReloadShader -= LoadShaderSmooth;
            capi.Event.ReloadShader -= LoadShaderSmoothBubble;
            capi.Event.ReloadShader -= LoadShaderSmoothFaded;
            capi.Event.ReloadShader -= LoadShaderSpike;
            capi.Event.ReloadShader -= LoadShaderSpikeElectric;
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
        }

        /// <summary>
        /// Left empty so the inherited shape renderer draws nothing in the opaque pass; the entity
        /// shows only through the AfterBlit quads.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
        }

        /// <summary>
        /// Draws one billboard quad with the smooth shader at the given size and color, and spawns
        /// nearby particles. The rotation parameter is not read.
        /// </summary>
        private void RenderProjectileEnergyBall(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            // With probability 0.012 per call, counter jumps ahead by up to 20 on top of its
            // regular advance.
            this.counter += deltaTime;
            this.counter2 += deltaTime;
            if (this.capi.World.Rand.NextDouble() < 0.012)
            {
                this.counter += 20f * (float)this.capi.World.Rand.NextDouble();
            }

            // Depth writes stay off while the translucent quad is drawn so it does not block later
            // draws. They are turned back on at the end.
            this.capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmooth.Use();

            int frameWidth = this.capi.Render.FrameWidth;
            int frameHeight = this.capi.Render.FrameHeight;
            ShaderEnergyBallSmooth.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmooth.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmooth.Uniform("u_time", counter);
            ShaderEnergyBallSmooth.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmooth.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmooth.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmooth.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmooth.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // Binds the primary framebuffer's color and depth textures to units 0 and 1 so the
            // shader can sample the scene behind the quad.
            ShaderEnergyBallSmooth.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmooth.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmooth.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSmooth.Uniform("counter", this.counter);
            // Swings between 190 and 210 with in-world time. Because the sine argument is
            // milliseconds/24000, one full cycle takes about 150.8 seconds.
            float smoothCounter = 200f + (float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000.0) * 10f;
            ShaderEnergyBallSmooth.Uniform("counterSmooth", smoothCounter);
            // Reciprocal frame size, e.g. 1920x1080 gives (0.000521, 0.000926), for turning pixel
            // coordinates into texture coordinates.
            ShaderEnergyBallSmooth.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));

            int i = 0;
            cnt = (this.cnt + 1) % 3;
            this.matrixf.Identity();
            // The offset from the player is computed in doubles before narrowing to float, so
            // large world coordinates do not lose precision.
            float num = (float)(entity.Pos.X - plrPos.X);
            float num2 = (float)(entity.Pos.Y - plrPos.Y);
            float num3 = (float)(entity.Pos.Z - plrPos.Z);
            this.matrixf.Translate((double)num, num2 + this.PosOffsetY, (double)num3);
            // After the camera transform is applied, the upper-left 3x3 is overwritten with
            // identity. This drops the camera rotation but keeps the translation, so the quad
            // always faces the screen.
            this.matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
            this.matrixf.Values[0] = 1f;
            this.matrixf.Values[1] = 0f;
            this.matrixf.Values[2] = 0f;
            this.matrixf.Values[4] = 0f;
            this.matrixf.Values[5] = 1f;
            this.matrixf.Values[6] = 0f;
            this.matrixf.Values[8] = 0f;
            this.matrixf.Values[9] = 0f;
            this.matrixf.Values[10] = 1f;
            this.counter2 = GameMath.Mod(this.counter2 + deltaTime * 4, 628.31854f);
            Random rand = this.capi.World.Rand;
            // Only the Z angle is nonzero, so the quad spins in the screen plane.
            Vec3d vec = new Vec3d(0, 0, 0f + (this.counter2 * 1));
            this.matrixf.RotateX((float)vec.X);
            this.matrixf.RotateY((float)vec.Y);
            this.matrixf.RotateZ((float)vec.Z);
            // The matrix scale stays 1; the visible size comes from the projectileSize uniform.
            float num4 = 1f;
            this.matrixf.Scale(num4, num4, num4);

            this.ShaderEnergyBallSmooth.UniformMatrix("modelViewMatrix", this.matrixf.Values);

            // Sends the same relative offset without PosOffsetY; riftIndex is always 0 here.
            ShaderEnergyBallSmooth.Uniform("worldPos", new Vec4f(num, num2, num3, 0f));
            ShaderEnergyBallSmooth.Uniform("riftIndex", i);

            this.capi.Render.RenderMesh(this.meshref);

            // Compares squared distance with 1600 to skip a square root. An offset of (30, 20, 10)
            // gives 1400, so particles spawn.
            if (num * num + num2 * num2 + num3 * num3 < 40f * 40f)
            {
                Vec3d pos = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d pos2 = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                // Spawns within a one-block cube from the entity position toward +X+Y+Z, with
                // velocity between -0.125 and 0.125 on each axis, life 5 and no gravity. The scale
                // falls in [0.03125, 0.15625).
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), pos, pos2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad, null);
            }

            // Second advance of counter in this call, wrapped so the float value stays bounded.
            this.counter = GameMath.Mod(this.counter + deltaTime, 628.31854f);
            ShaderEnergyBallSmooth.Stop();
            this.capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Same steps as RenderProjectileEnergyBall but using the faded program. Because both
        /// helpers share the counters, four draws per frame advance counter by about 8*deltaTime
        /// and counter2 by 20*deltaTime.
        /// </summary>
        private void RenderProjectileEnergyBallFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!entity.Alive)
            {
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
                return;
            }
            this.counter += deltaTime;
            this.counter2 += deltaTime;
            if (this.capi.World.Rand.NextDouble() < 0.012)
            {
                this.counter += 20f * (float)this.capi.World.Rand.NextDouble();
            }

            this.capi.Render.GLDepthMask(false);
            ShaderEnergyBallSmoothFaded.Use();

            int frameWidth = this.capi.Render.FrameWidth;
            int frameHeight = this.capi.Render.FrameHeight;
            ShaderEnergyBallSmoothFaded.Uniform("projectileSize", projectileSize);
            ShaderEnergyBallSmoothFaded.Uniform("projectilePrimaryColor", rgbcolorVec);
            ShaderEnergyBallSmoothFaded.Uniform("u_time", counter);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaFogIn", capi.Render.FogColor);
            ShaderEnergyBallSmoothFaded.Uniform("fogMinIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("fogDensityIn", 0f);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            ShaderEnergyBallSmoothFaded.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            ShaderEnergyBallSmoothFaded.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            ShaderEnergyBallSmoothFaded.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            ShaderEnergyBallSmoothFaded.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
            ShaderEnergyBallSmoothFaded.Uniform("counter", this.counter);
            float smoothCounter = 200f + (float)GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 24000.0) * 10f;
            ShaderEnergyBallSmoothFaded.Uniform("counterSmooth", smoothCounter);
            ShaderEnergyBallSmoothFaded.Uniform("invFrameSize", new Vec2f(1f / (float)frameWidth, 1f / (float)frameHeight));

            int i = 0;
            cnt = (this.cnt + 1) % 3;
            this.matrixf.Identity();
            float num = (float)(entity.Pos.X - plrPos.X);
            float num2 = (float)(entity.Pos.Y - plrPos.Y);
            float num3 = (float)(entity.Pos.Z - plrPos.Z);
            this.matrixf.Translate((double)num, num2 + this.PosOffsetY, (double)num3);
            this.matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
            this.matrixf.Values[0] = 1f;
            this.matrixf.Values[1] = 0f;
            this.matrixf.Values[2] = 0f;
            this.matrixf.Values[4] = 0f;
            this.matrixf.Values[5] = 1f;
            this.matrixf.Values[6] = 0f;
            this.matrixf.Values[8] = 0f;
            this.matrixf.Values[9] = 0f;
            this.matrixf.Values[10] = 1f;
            this.counter2 = GameMath.Mod(this.counter2 + deltaTime * 4, 628.31854f);
            Random rand = this.capi.World.Rand;
            Vec3d vec = new Vec3d(0, 0, 0f + (this.counter2 * 1));
            this.matrixf.RotateX((float)vec.X);
            this.matrixf.RotateY((float)vec.Y);
            this.matrixf.RotateZ((float)vec.Z);
            float num4 = 1f;
            this.matrixf.Scale(num4, num4, num4);

            this.ShaderEnergyBallSmoothFaded.UniformMatrix("modelViewMatrix", this.matrixf.Values);

            ShaderEnergyBallSmoothFaded.Uniform("worldPos", new Vec4f(num, num2, num3, 0f));
            ShaderEnergyBallSmoothFaded.Uniform("riftIndex", i);

            this.capi.Render.RenderMesh(this.meshref);

            if (num * num + num2 * num2 + num3 * num3 < 40f * 40f)
            {
                Vec3d pos = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d pos2 = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(0.1f, ColorUtil.ColorFromRgba(10, 35, 58, 128), pos, pos2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5, 0, (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2, EnumParticleModel.Quad, null);
            }

            this.counter = GameMath.Mod(this.counter + deltaTime, 628.31854f);
            ShaderEnergyBallSmoothFaded.Stop();
            this.capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Maps a 0–255 channel onto 0..maxValue, e.g. 128 with maxValue 4 gives about 2.008.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((float)rgbValue / 255 * maxValue);
        }
    }
}
