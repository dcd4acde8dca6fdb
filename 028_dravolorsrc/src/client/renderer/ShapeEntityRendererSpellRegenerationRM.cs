/*
 * Draws a shrinking, spinning energy-ball effect on an entity during the
 * order-independent-transparency (OIT) render stage, and also spawns sparkle particles when the
 * camera is near. The constructor registers the renderer, uploads one quad and hooks shader and
 * shape reload events. Each OnRenderFrame stops whichever shader is active, shrinks Size, draws
 * the quad twice through RenderProjectileEnergyBallRust (a smaller inner ball and a
 * counter-rotating outer ball), then reactivates the saved shader. Once the entity dies, the
 * renderer unregisters itself, and Dispose undoes the event hooks and frees the mesh.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    public partial class ShapeEntityRendererSpellRegenerationRM : EntityShapeRenderer, IRenderer
    {
        /// <summary>
        /// Single quad uploaded once; every ball draw reuses it, and Dispose frees it.
        /// </summary>
        MeshRef meshref;
        /// <summary>
        /// Shader time value: advanced by deltaTime twice per draw call, given random jumps, and
        /// wrapped to 0..200π.
        /// </summary>
        float counter;
        /// <summary>
        /// Rotation angle: advanced by 5 × deltaTime per draw call and wrapped to 0..200π.
        /// </summary>
        float counter2;
        int cnt;
        /// <summary>
        /// Model-view matrix, reset with Identity and rebuilt on every draw instead of being
        /// reallocated.
        /// </summary>
        Matrixf matrixf;
        public static string NAME => "ShapeEntityRendererSpellRegenerationRM";
        /// <summary>
        /// Outer ball size. The constructor sets it to 10, and OnRenderFrame shrinks it every
        /// frame.
        /// </summary>
        private float Size { get; set; }
        public IShaderProgram ShaderEnergyBallRust { get; private set; }
        private double PosOffsetY { get; set; }
        private float SizeIncrease { get; set; }
        private float MaxSizeIncrease { get; set; }
        private float SizeIncreaseModifier { get; set; }

        public double RenderOrder => 0.4;
        public int RenderRange => 100;
        public ShapeEntityRendererSpellRegenerationRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            // Overwritten by the 10f assignment two lines below, so the ball starts at size 10.
            Size = 1.5f;
            this.PosOffsetY = 0.25;
            this.Size = 10f;
            this.MaxSizeIncrease = 0.3f;
            this.SizeIncreaseModifier = 0.12f;
            capi = api;

            // From here on, the engine calls OnRenderFrame in the OIT stage until the renderer
            // unregisters itself.
            api.Event.RegisterRenderer(this, EnumRenderStage.OIT, "spellregenerationrenderer");

            MeshData meshdata = QuadMeshUtil.GetQuad();
            meshref = capi.Render.UploadMesh(meshdata);
            matrixf = new Matrixf();

            // LoadShaderRust runs once right away and again on every shader reload.
            this.capi.Event.ReloadShader += LoadShaderRust;
            LoadShaderRust();

            api.Event.ReloadShapes += entity.MarkShapeModified;
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            var camPos = this.capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            if (!this.entity.Alive)
            {
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);
                return;
            }
            // Whichever shader is active gets stopped here and reactivated at the end of the
            // frame, so the ball shader does not leave the engine's shader state changed.
            IShaderProgram currentActiveShader = this.capi.Render.CurrentActiveShader;
            currentActiveShader?.Stop();

            Vec3f white = new Vec3f(255, 255, 255);
            Vec3f black = new Vec3f(0, 0, 0);
            Vec3f blueRgbVec = new Vec3f(3.92f, 3.93f, 3.94f);
            Vec3f blueRgbVec2 = new Vec3f(3.00f, 3.6f, 3.90f);
            Vec3f navyRgbVec = new Vec3f(2.00f, 2.6f, 2.90f);
            Vec3f navyRgbVec2 = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f orangeRgbVec = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f orangeRgbVec2 = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f orangeRgbVec3 = new Vec3f(0.4f, 0.12f, 0.025f);
            Vec3f orangeDarkRgbVec = new Vec3f(4.0f, 4.0f, 0.0f);
            Vec3f orangeDarkRgbVec2 = new Vec3f(3.4f, 3.4f, 0);
            Vec3f redDarkRgbVec = new Vec3f(4f, 3f, 0f);
            Vec3f redDarkRgbVec2 = new Vec3f(3.9f, 3.8f, 0f);
            Vec3f yellowRgbVec = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f yellowRgbVec2 = new Vec3f(3f, 3.6f, 2.9f);
            Vec3f yellowRgbVec3 = new Vec3f(2.5f, 0.0f, 2f);
            Vec3f redRgbVec = new Vec3f(255f, 0f, 0f);
            Vec3f eletricBlueRgbVec = new Vec3f(3f, 1.6f, 1.9f);
            Vec3f alertRgbVec = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f whiteRgbVec = new Vec3f(3.90f, 2.92f, 3.81f);
            Vec3f greenRgbVec = new Vec3f(3.0f, 2.6f, 2.9f);
            Vec3f purpleRgbVec = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f lightGreenRgbVec = new Vec3f(0, 3.6f, 2.9f);
            Vec3f redRgbVec2 = new Vec3f(1, 3.6f, 1.9f);
            Vec3f redRgbVec3 = new Vec3f(1, 5.6f, 1.9f);
            Vec3f orangeRgbVec4 = new Vec3f(1, .6f, 3.9f);
            Vec3f orangeRgbVec5 = new Vec3f(1, 3.6f, 3.9f);
            Vec3f orangeRgbVec6 = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f orangeRgbVec7 = new Vec3f(1, 3.8f, 3.9f);
            Vec3f orangeRgbVec8 = new Vec3f(.1f, 3.9f, 3.95f);
            Vec3f orangeRgbVec9 = new Vec3f(1, 1.6f, 2.9f);
            Vec3f redRgbVec4 = new Vec3f(2, 1.6f, 2.9f);
            Vec3f yellowRgbVec4 = new Vec3f(2, 0f, 2.9f);
            Vec3f yellowRgbVec5 = new Vec3f(.6f, 0f, .9f);
            Vec3f yellowRgbVec6 = new Vec3f(.2f, 0f, .5f);
            Vec3f yellowRgbVec7 = new Vec3f(2.5f, .0f, 2.8f);

            // Each frame, Size shrinks by 12% (it is multiplied by 0.88) while it is at least 0.3.
            // Starting from 10, the sizes go 8.8, 7.744, and so on. After 28 frames Size is about
            // 0.279 and stops changing. SizeIncrease counts these shrinks.
            if (Size >= MaxSizeIncrease)
            {
                Size = Size - (SizeIncreaseModifier * Size);
                SizeIncrease = SizeIncrease + 1;
            }

            int aR = 250; int aG = 000; int aB = 000; int aA = 000;

            int r1 = 000; int g1 = 150; int b1 = 100;
            int r2 = 000; int g2 = 200; int b2 = 100;

            Vec3f mainColor = new Vec3f();
            Vec3f core1 = new Vec3f();
            Vec3f core2 = new Vec3f();

            // The integer channels are packed with ToRgba and then unpacked into float vectors.
            // core1 colours the inner ball and core2 the outer one.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(aR, aG, aB, aA), ref mainColor);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(aR, r1, g1, b1), ref core1);
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(aR, r2, g2, b2), ref core2);

            // The inner ball is drawn at 0.75 × Size with a positive spin, then the outer ball at
            // full Size with rotation=true, which reverses the spin direction.
            RenderProjectileEnergyBallRust(Size * 0.75f, core1, deltaTime, plrPos, false);
            RenderProjectileEnergyBallRust(Size, core2, deltaTime, plrPos, true);
            float dx = (float)(this.entity.Pos.XYZ.X + 0.5f - plrPos.X);
            float dy = (float)(this.entity.Pos.XYZ.Y + 0.5f - plrPos.Y);
            float dz = (float)(this.entity.Pos.XYZ.Z + 0.5f - plrPos.Z);
            // The squared distance from the camera to the entity position (with a 0.5 offset on
            // each axis) must be under 1600, which means within 40 blocks, before particles spawn.
            if (dx * dx + dy * dy + dz * dz < 1600f)
            {
                // The alpha is random in 80..127, since the upper bound of Next is exclusive.
                int opaque = this.capi.World.Rand.Next(80, 128);
                // posX and velocity hold the same coordinates, so both position arguments of
                // SpawnParticles name one point.
                Vec3d posX = new Vec3d(this.entity.Pos.XYZ.X, this.entity.Pos.XYZ.Y, this.entity.Pos.XYZ.Z);
                Vec3d velocity = new Vec3d(this.entity.Pos.XYZ.X, this.entity.Pos.XYZ.Y, this.entity.Pos.XYZ.Z);
                // The particle scale is (0.0625 + r × 0.25) / 2 for random r in [0,1), which gives
                // roughly 0.031 to 0.156.
                this.capi.World.SpawnParticles(0.02f, ColorUtil.ColorFromRgba(b1, g1, r1, opaque), posX, velocity, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)this.capi.World.Rand.NextDouble() * 0.25f) / 2f, EnumParticleModel.Quad);
                this.capi.World.SpawnParticles(0.03f, ColorUtil.ColorFromRgba(255, 255, 255, opaque), posX, velocity, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 5f, 0f, (0.0625f + (float)this.capi.World.Rand.NextDouble() * 0.25f) / 2f, EnumParticleModel.Quad);
            }
            // If no shader was active before this frame, there is nothing to restore.
            if (currentActiveShader == null)
            {
                return;
            }
            currentActiveShader.Use();
        }

        public override void Dispose()
        {
            this.capi.Event.ReloadShader -= LoadShaderRust;
            this.capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
            MeshRef meshRef = this.meshref;
            // When meshref is null, the method returns before UnregisterRenderer and the mesh
            // Dispose.
            if (meshRef == null)
            {
                return;
            }
            this.capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);
            meshRef.Dispose();
        }

        /// <summary>
        /// Empty override, so no opaque geometry is drawn for this entity through this renderer.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
        }

        /// <summary>
        /// Draws the quad once with the ball shader as a camera-facing billboard at the entity,
        /// offset up by PosOffsetY. OnRenderFrame calls this twice per frame, so the counters
        /// advance twice per frame as well.
        /// </summary>
        private void RenderProjectileEnergyBallRust(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            if (!this.entity.Alive)
            {
                this.capi.Event.UnregisterRenderer(this, EnumRenderStage.OIT);
                return;
            }
            this.counter += deltaTime;
            this.counter2 += deltaTime;
            // On about 1.2% of calls, counter jumps ahead by up to 20. The wrap near the end of
            // the method brings it back into range.
            if (this.capi.World.Rand.NextDouble() < 0.012)
            {
                this.counter += 20f * (float)this.capi.World.Rand.NextDouble();
            }

            // Depth writes are turned off so the transparent quad does not hide things behind it.
            // They are turned back on after drawing.
            this.capi.Render.GLDepthMask(false);
            this.ShaderEnergyBallRust.Use();

            int frameWidth = this.capi.Render.FrameWidth;
            int frameHeight = this.capi.Render.FrameHeight;

            this.ShaderEnergyBallRust.Uniform("projectileSize", projectileSize);
            this.ShaderEnergyBallRust.Uniform("projectilePrimaryColor", rgbcolorVec);
            this.ShaderEnergyBallRust.Uniform("u_time", this.counter);
            this.ShaderEnergyBallRust.Uniform("rgbaFogIn", this.capi.Render.FogColor);
            this.ShaderEnergyBallRust.Uniform("fogMinIn", 0f);
            this.ShaderEnergyBallRust.Uniform("fogDensityIn", 0f);
            this.ShaderEnergyBallRust.Uniform("rgbaAmbientIn", this.capi.Render.AmbientColor);
            this.ShaderEnergyBallRust.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // The main framebuffer's colour and depth textures are bound to units 0 and 1 for the
            // shader to sample.
            this.ShaderEnergyBallRust.BindTexture2D("primaryFb", this.capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            this.ShaderEnergyBallRust.BindTexture2D("depthTex", this.capi.Render.FrameBuffers[0].DepthTextureId, 1);
            this.ShaderEnergyBallRust.UniformMatrix("projectionMatrix", this.capi.Render.CurrentProjectionMatrix);
            this.ShaderEnergyBallRust.Uniform("counter", counter);
            // Oscillates between -800 and 1200 over about 15 seconds, which is 2400 × 2π
            // milliseconds of in-world time.
            float sinusoidal = (float)(200f + GameMath.Sin(this.capi.InWorldEllapsedMilliseconds / 2400.0) * 1000.0);
            this.ShaderEnergyBallRust.Uniform("counterSmooth", sinusoidal);
            this.ShaderEnergyBallRust.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            int riftIndex = 0;
            this.cnt = (this.cnt + 1) % 3;
            this.matrixf.Identity();
            float dx0 = (float)(this.entity.Pos.X - plrPos.X);
            float dy0 = (float)(this.entity.Pos.Y - plrPos.Y);
            float dz0 = (float)(this.entity.Pos.Z - plrPos.Z);
            // The translation is relative to the camera. Y is raised by PosOffsetY (0.25), but the
            // worldPos uniform below leaves it out.
            this.matrixf.Translate(dx0, dy0 + this.PosOffsetY, dz0);
            this.matrixf.ReverseMul(this.capi.Render.CameraMatrixOriginf);
            // These nine entries are the rotation block of the column-major 4×4 matrix. Resetting
            // them to identity cancels the camera rotation, so the quad always faces the viewer.
            this.matrixf.Values[0] = 1f;
            this.matrixf.Values[1] = 0f;
            this.matrixf.Values[2] = 0f;
            this.matrixf.Values[4] = 0f;
            this.matrixf.Values[5] = 1f;
            this.matrixf.Values[6] = 0f;
            this.matrixf.Values[8] = 0f;
            this.matrixf.Values[9] = 0f;
            this.matrixf.Values[10] = 1f;
            // 628.31854 is 200π, so the angle wraps after 100 full turns, keeping float precision
            // while staying continuous.
            this.counter2 = GameMath.Mod(this.counter2 + deltaTime * 4f, 628.31854f);
            Random rand = this.capi.World.Rand;
            Vec3d eulerAngles = new Vec3d(0f, 0f, 0f + this.counter2 * 1f);

            if (rotation)
            {
                eulerAngles = new Vec3d(0f, 0f, 0f + this.counter2 * -1f);
            }
            else
            {
                eulerAngles = new Vec3d(0f, 0f, 0f + this.counter2 * 1f);
            }

            // Only Z rotation is non-zero, so the quad spins within its camera-facing plane.
            this.matrixf.RotateX((float)eulerAngles.X);
            this.matrixf.RotateY((float)eulerAngles.Y);
            this.matrixf.RotateZ((float)eulerAngles.Z);

            float scale = 1f;
            this.matrixf.Scale(scale, scale, scale);

            this.ShaderEnergyBallRust.UniformMatrix("modelViewMatrix", this.matrixf.Values);
            this.ShaderEnergyBallRust.Uniform("worldPos", new Vec4f(dx0, dy0, dz0, 0f));
            this.ShaderEnergyBallRust.Uniform("riftIndex", riftIndex);
            this.capi.Render.RenderMesh(this.meshref);

            // Wrapped by the same 200π as counter2.
            this.counter = GameMath.Mod(this.counter + deltaTime, 628.31854f);
            this.ShaderEnergyBallRust.Stop();
            this.capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Scales a 0..255 channel to 0..maxValue. For example, 128 with maxValue 4 gives about
        /// 2.008.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return (float)((rgbValue / 255f * maxValue));
        }
    }
}
