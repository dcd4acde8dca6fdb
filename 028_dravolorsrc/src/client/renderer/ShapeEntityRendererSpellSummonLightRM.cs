/*
 * Draws an orb for an entity as a camera-facing quad, using two custom shader programs in several
 * layered passes of different size and colour during the AfterBlit stage. The constructor
 * registers the renderer and hooks shape reloads. Each frame, OnRenderFrame stops whatever shader
 * is active, runs the passes and then reactivates that shader. All passes share the counter,
 * counter2 and matrixf fields, so each pass advances the animation time and spin from where the
 * previous pass left them. When the entity is no longer alive, or on Dispose, the renderer
 * unregisters itself; a flag makes sure this happens only once.
 */
using dravolor.src.common.particle;
using dravolor.src.system.modsystems;
using System;
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.client.renderer
{
    /// <summary>
    /// The opaque pass is overridden to draw nothing, so every visible result comes from this
    /// class's own IRenderer registration.
    /// </summary>
    public class ShapeEntityRendererSpellSummonLightRM : EntityShapeRenderer, IRenderer, IDisposable
    {

        /// <summary>
        /// Name passed along with the AfterBlit registration in the constructor.
        /// </summary>
        public static string NAME { get; } = "ShapeEntityRendererSpellSummonLightRM";

        public ParticleSystemRM? ParticlesRM;

        /// <summary>
        /// Reused by every pass, and each pass resets it to identity first, so no transform carries
        /// over from one pass to the next.
        /// </summary>
        private Matrixf matrixf;

        /// <summary>
        /// Shader time, sent as both u_time and counter. Each pass advances it and wraps it into
        /// [0, 200π).
        /// </summary>
        private float counter = 0;
        /// <summary>
        /// Spin angle in radians about the Z axis. Each pass adds deltaTime and then deltaTime * 4,
        /// and wraps it at 200π.
        /// </summary>
        private float counter2 = 0;

        /// <summary>
        /// Lets UnregisterRenderer run its body once, although both entity death and Dispose call
        /// it.
        /// </summary>
        private bool rendererRegistered = false;

        private int cnt = 0;

        #region Local Variables, Structs & Enums
        /// <summary>
        /// Base size that each pass multiplies. With 3, the passes get 9, 10.5, 8.25 and 16.5.
        /// </summary>
        private float Size { get; set; }
        /// <summary>
        /// Added only to the Y translation of the model-view matrix, which lifts the quad above the
        /// entity's position.
        /// </summary>
        private double PosOffsetY { get; set; }
        #endregion
        #region External Objects & Properties
        /// <summary>
        /// Quad mesh shared through the shader registry. While it is null, both pass methods return
        /// without drawing.
        /// </summary>
        private MeshRef MeshRef =>
        ModSystemShaderRegistryRM.SharedProjectileQuadMesh;

        private IShaderProgram ShaderEntitySpellSummonLight1 =>
        ModSystemShaderRegistryRM.ShaderEntitySpellSummonLight1;
        private IShaderProgram ShaderEntitySpellSummonLight2 =>
        ModSystemShaderRegistryRM.ShaderEntitySpellSummonLight2;
        #endregion
        #region Constructor
        /// <summary>
        /// Registration happens right away, so frames can arrive as soon as construction ends. The
        /// ReloadShapes subscription made here is removed again in Dispose.
        /// </summary>
        public ShapeEntityRendererSpellSummonLightRM(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            capi = api;
            matrixf = new Matrixf();
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
            rendererRegistered = true;
            api.Event.ReloadShapes += entity.MarkShapeModified;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            Size = 3;
            PosOffsetY = 0.25;
        }

        /// <summary>
        /// RenderOrder and RenderRange fulfil IRenderer for the AfterBlit registration.
        /// </summary>
        public double RenderOrder => 0.40;

        public int RenderRange => 100;

        /// <summary>
        /// Each pass calls Use on its own program, so the shader active at entry is stopped before
        /// the passes and reactivated afterwards. Other renderers in the same stage then find it
        /// bound again.
        /// </summary>
        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Skips the frame before the player is ready, while the game is paused, and while the
            // player's head controller is still null.
            if (!capi.PlayerReadyFired) return;
            if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;
            var camPos = capi.World.Player.Entity.CameraPos;
            EntityPos plrPos = new EntityPos(camPos.X, camPos.Y, camPos.Z);
            // A dead entity unregisters the renderer and draws nothing. This return comes before
            // any shader is stopped, so nothing has to be restored.
            if (!entity.Alive) { UnregisterRenderer(); return; }
            IShaderProgram? defaultShader = capi.Render.CurrentActiveShader; if (defaultShader != null) defaultShader.Stop();
            Vec3f grayscale = new Vec3f(255, 255, 255);
            Vec3f red = new Vec3f(0, 0, 0);
            Vec3f white = new Vec3f(3.92f, 3.93f, 3.94f);
            Vec3f orange = new Vec3f(3f, 3.6f, 3.9f);
            Vec3f orangeDark = new Vec3f(2f, 2.6f, 2.9f);
            Vec3f orangeBright = new Vec3f(2.7f, 1.92f, 0.1f);
            Vec3f orangeBrightDimmer = new Vec3f(1.7f, 0.92f, 0.1f);
            Vec3f orangeBrightest = new Vec3f(0.7f, 0.52f, 0.1f);
            Vec3f orangeBrightestDimmer = new Vec3f(0.4f, 0.12f, 0.025f);
            Vec3f yellow = new Vec3f(4, 4, 0);
            Vec3f orange2 = new Vec3f(3.4f, 3.4f, 0);
            Vec3f toyoOrange = new Vec3f(4, 3, 0);
            Vec3f toyoOrangeDim = new Vec3f(3.9f, 3.8f, 0);
            Vec3f toyoOrangeBright = new Vec3f(3.7f, 2.92f, 0.1f);
            Vec3f bluePurple = new Vec3f(3f, 3.6f, 2.9f);
            Vec3f purple = new Vec3f(2.5f, 0, 2);
            Vec3f pinkishRed = new Vec3f(255, 0, 0);
            Vec3f blue = new Vec3f(3f, 1.6f, 1.9f);
            Vec3f lightWhite = new Vec3f(0.3f, 0.2f, 0.1f);
            Vec3f white2 = new Vec3f(3.9f, 2.92f, 3.81f);
            Vec3f blueBright = new Vec3f(3f, 2.6f, 2.9f);
            Vec3f blueBrightest = new Vec3f(0.35f, 0.22f, 2.1f);
            Vec3f blueTeal = new Vec3f(0, 3.6f, 2.9f);
            Vec3f greenLight = new Vec3f(1f, 3.6f, 1.9f);
            Vec3f greenDarkish = new Vec3f(1f, 5.6f, 1.9f);
            Vec3f green = new Vec3f(1, 0.6f, 3.9f);
            Vec3f greenTealMedium = new Vec3f(1, 3.6f, 3.9f);
            Vec3f greenTealSlim = new Vec3f(0.1f, 3.6f, 3.9f);
            Vec3f greenTealSlimBright = new Vec3f(1, 3.8f, 3.9f);
            Vec3f greenTealDull = new Vec3f(0.1f, 3.9f, 3.95f);
            Vec3f gray = new Vec3f(1, 1.6f, 2.9f);
            Vec3f gray2 = new Vec3f(2, 1.6f, 2.9f);
            Vec3f blueStrong = new Vec3f(2, 0, 2.9f);
            Vec3f black = new Vec3f(0.6f, 0, 0.9f);
            Vec3f blackDim = new Vec3f(0.2f, 0, 0.5f);
            Vec3f darkPurple = new Vec3f(2.5f, 0, 2.8f);


            // Passes run only for entity codes whose path contains "-none"; other codes draw
            // nothing. The order is two passes with the second program, then two with the first.
            if (this.entity.Code.Path.Contains("-none"))
            {
                RenderProjectileEnergyBallFaded(Size * 3f, grayscale, deltaTime, plrPos, false);
                RenderProjectileEnergyBallFaded(Size * 3.5f, greenTealMedium, deltaTime, plrPos, false);
                RenderProjectileEnergyBall(Size * 2.75f, green, deltaTime, plrPos, false);

                RenderProjectileEnergyBall(Size * 5.5f, orange, deltaTime, plrPos, false);
            }
            // If no shader was active at entry, none is reactivated.
            if (defaultShader == null) return; defaultShader.Use();
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Unregisters first, then unsubscribes from ReloadShapes, then hands over to the base
        /// cleanup.
        /// </summary>
        public override void Dispose()
        {
            UnregisterRenderer();
            capi.Event.ReloadShapes -= entity.MarkShapeModified;
            base.Dispose();
        }
        #endregion
        #region DoRender3D
        /// <summary>
        /// Empty override, so the base class draws no opaque shape.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass) { }
        #endregion
        #region Rope Fire
        /// <summary>
        /// Draws one quad with the first program at the given size and colour, then spawns
        /// particles when the player is within 40 blocks.
        /// </summary>
        private void RenderProjectileEnergyBall(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            IShaderProgram shader = ShaderEntitySpellSummonLight1;
            MeshRef mesh = MeshRef;
            if (shader == null || mesh == null) return;
            // Together with the step at the end of the method, each call moves counter forward by
            // 2 * deltaTime plus any random jump. Four passes therefore add 8 * deltaTime per
            // frame.
            counter += deltaTime;
            counter2 += deltaTime;
            // On about 1.2% of calls, time jumps forward by a random amount in [0, 20).
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            // Depth writes are off while the quad draws, so it writes nothing to the depth buffer.
            // They are turned back on at the end of the method.
            capi.Render.GLDepthMask(false);
            shader.Use();
            int fWidth = capi.Render.FrameWidth;
            int fHeight = capi.Render.FrameHeight;
            shader.Uniform("projectileSize", projectileSize);
            shader.Uniform("projectilePrimaryColor", rgbcolorVec);
            shader.Uniform("u_time", counter);
            shader.Uniform("rgbaFogIn", capi.Render.FogColor);
            shader.Uniform("fogMinIn", 0f);
            shader.Uniform("fogDensityIn", 0f);
            shader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            shader.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            // Binds the colour and depth textures of the first framebuffer to texture units 0 and
            // 1, so the shader can sample them.
            shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            shader.Uniform("counter", counter);
            // Swings slowly between 190 and 210, driven by in-world time.
            float counterSmooth = 200 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 10;
            shader.Uniform("counterSmooth", counterSmooth);
            // Reciprocal of the frame size, for example 1/1920 at a width of 1920.
            shader.Uniform("invFrameSize", new Vec2f(1f / fWidth, 1f / fHeight));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();

            // Position relative to the player, to match the camera matrix with the origin at the
            // player that is applied next.
            float x = (float)(entity.Pos.X - plrPos.X);
            float y = (float)(entity.Pos.Y - plrPos.Y);
            float z = (float)(entity.Pos.Z - plrPos.Z);

            matrixf.Translate(x, y + PosOffsetY, z);
            // Combines the relative translation with the camera matrix.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper-left 3x3 with identity removes the camera rotation and keeps
            // the translation, so the quad always faces the camera.
            matrixf.Values[0] = 1; matrixf.Values[1] = 0; matrixf.Values[2] = 0;
            matrixf.Values[4] = 0; matrixf.Values[5] = 1; matrixf.Values[6] = 0;
            matrixf.Values[8] = 0; matrixf.Values[9] = 0; matrixf.Values[10] = 1;

            // Adds 4 * deltaTime on top of the earlier + deltaTime, so the angle grows by 5 *
            // deltaTime per call; at deltaTime 0.016 that is 0.08 rad. 200π is a whole number of
            // turns, so wrapping there causes no visible jump in angle.
            counter2 = GameMath.Mod(counter2 + deltaTime * 4, (float)Math.PI * 200);
            Random rand = capi.World.Rand;

            // Only the Z rotation is non-zero, so the quad spins within its camera-facing plane.
            Vec3d rot = new Vec3d(0, 0, 0 + (counter2 * 1));



            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z); float sVal = 1.0f;

            matrixf.Scale(sVal, sVal, sVal);

            // The matrix now holds translation, camera-facing and spin, in that order of
            // application.
            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            shader.Uniform("worldPos", new Vec4f(x, y, z, 0.0f));
            shader.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(mesh);

            int particleFXDistance = 40;
            // Compares squared distances to avoid a square root: 40 blocks gives 1600.
            bool particleFXEnabled = x * x + y * y + z * z < particleFXDistance * particleFXDistance;
            if (particleFXEnabled)
            {
                // Particles appear in the one-block cube that runs from the entity position to +1
                // on each axis.
                Vec3d particleRiftMid = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d particleRiftMid2 = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                // Velocities lie within ±0.125 per axis, with a life length of 5 and no gravity.
                // The scale works out to (0.0625 + r * 0.25) / 2, which lies in [0.03125,
                // 0.15625).
                capi.World.SpawnParticles(
                    0.1f,
                    ColorUtil.ColorFromRgba(10, 35, 58, 128), 
                    particleRiftMid, 
                    particleRiftMid2, 
                    new Vec3f(-0.125f,-0.125f,-0.125f), 
                    new Vec3f(0.125f,0.125f,0.125f), 
                    5f,
                    0f,
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2,
                    EnumParticleModel.Quad,
                    null
                    );
            }

            // Second increment of the call; this is the value later passes and frames start from.
            counter = GameMath.Mod(counter + deltaTime, (float)Math.PI * 200);
            shader.Stop();
            capi.Render.GLDepthMask(true);
        }
        /// <summary>
        /// Same steps as RenderProjectileEnergyBall, but with the second program. Both methods
        /// share counter, counter2 and matrixf, so a change to the timing or the matrix in one must
        /// be matched in the other to keep the layers aligned.
        /// </summary>
        private void RenderProjectileEnergyBallFaded(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
        {
            // Uses the second program, so these layers can shade differently from those of the
            // first.
            IShaderProgram shader = ShaderEntitySpellSummonLight2;
            MeshRef mesh = MeshRef;
            if (shader == null || mesh == null) return;
            counter += deltaTime;
            counter2 += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
            {
                counter += 20f * (float)capi.World.Rand.NextDouble();
            }
            capi.Render.GLDepthMask(false);
            shader.Use();
            int fWidth = capi.Render.FrameWidth;
            int fHeight = capi.Render.FrameHeight;
            shader.Uniform("projectileSize", projectileSize);
            shader.Uniform("projectilePrimaryColor", rgbcolorVec);
            shader.Uniform("u_time", counter);
            shader.Uniform("rgbaFogIn", capi.Render.FogColor);
            shader.Uniform("fogMinIn", 0f);
            shader.Uniform("fogDensityIn", 0f);
            shader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            shader.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));
            shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0], 0);
            shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
            shader.Uniform("counter", counter);
            float counterSmooth = 200 + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 10;
            shader.Uniform("counterSmooth", counterSmooth);
            shader.Uniform("invFrameSize", new Vec2f(1f / fWidth, 1f / fHeight));
            int riftIndex = 0;
            cnt = (cnt + 1) % 3;
            matrixf.Identity();
           
            float x = (float)(entity.Pos.X - plrPos.X);
            float y = (float)(entity.Pos.Y - plrPos.Y);
            float z = (float)(entity.Pos.Z - plrPos.Z);

            // Same translation as the other pass, so all layers share one centre.
            matrixf.Translate(x, y + PosOffsetY, z);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            matrixf.Values[0] = 1; matrixf.Values[1] = 0; matrixf.Values[2] = 0;
            matrixf.Values[4] = 0; matrixf.Values[5] = 1; matrixf.Values[6] = 0;
            matrixf.Values[8] = 0; matrixf.Values[9] = 0; matrixf.Values[10] = 1;

            counter2 = GameMath.Mod(counter2 + deltaTime * 4, (float)Math.PI * 200);
            Random rand = capi.World.Rand;

            Vec3d rot = new Vec3d(0, 0, 0 + (counter2 * 1));



            matrixf.RotateX((float)rot.X);
            matrixf.RotateY((float)rot.Y);
            matrixf.RotateZ((float)rot.Z); float sVal = 1.0f;

            matrixf.Scale(sVal, sVal, sVal);

            shader.UniformMatrix("modelViewMatrix", matrixf.Values);
            shader.Uniform("worldPos", new Vec4f(x, y, z, 0.0f));
            shader.Uniform("riftIndex", riftIndex);
            capi.Render.RenderMesh(mesh);

            int particleFXDistance = 40;
            bool particleFXEnabled = x * x + y * y + z * z < particleFXDistance * particleFXDistance;
            if (particleFXEnabled)
            {
                Vec3d particleRiftMid = new Vec3d(entity.Pos.XYZ.X, entity.Pos.XYZ.Y, entity.Pos.XYZ.Z);
                Vec3d particleRiftMid2 = new Vec3d(entity.Pos.XYZ.X + 1, entity.Pos.XYZ.Y + 1, entity.Pos.XYZ.Z + 1);
                capi.World.SpawnParticles(
                    0.1f,
                    ColorUtil.ColorFromRgba(10, 35, 58, 128),
                    particleRiftMid,
                    particleRiftMid2,
                    new Vec3f(-0.125f, -0.125f, -0.125f),
                    new Vec3f(0.125f, 0.125f, 0.125f),
                    5f,
                    0f,
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2,
                    EnumParticleModel.Quad,
                    null
                    );
            }

            counter = GameMath.Mod(counter + deltaTime, (float)Math.PI * 200);
            shader.Stop();
            capi.Render.GLDepthMask(true);
        }
        #endregion
        #region Manage Renderer
        /// <summary>
        /// After the first call, the flag makes further calls return at once.
        /// </summary>
        private void UnregisterRenderer()
        {
            if (!rendererRegistered) return;
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            rendererRegistered = false;
        }
        #endregion
        #region General Utilities
        /// <summary>
        /// Scales a 0–255 channel to the range 0 to maxValue. For example, 128 with maxValue 4
        /// gives about 2.01.
        /// </summary>
        private float convertRGBToFloat(int rgbValue, float maxValue)
        {
            return rgbValue / 255f * maxValue;
        }
        #endregion
    }
}
