/*
 * Draws the same camera-facing overlay quads as the blind overlay, but for the watched attribute
 * "entitybehavior-debuff-rustsickness-timer_rm". It draws only while the blind timer is not
 * positive and the client setting instabilityWavingStrength is above 0.5. The constructor
 * registers for AfterBlit, uploads one quad, subscribes LoadShader to reloads and also calls it
 * once right away. Dispose unregisters, unsubscribes and frees the mesh. OnRenderFrame checks its
 * gates, advances counter and passes the setting value into four Sickness or six SicknessFP calls.
 * Each call binds overlayShaderProg, sets its uniforms, places the shared matrixf as a billboard
 * and draws.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.overlay
{
    public partial class RustSicknessOverlayRenderer : IRenderer, IDisposable
    {
        protected static readonly Random Rnd = new();
        private readonly ICoreClientAPI capi;
        public IShaderProgram overlayShaderProg;
        private readonly NormalizedSimplexNoise noiseGenerator;


        /// <summary>
        /// Grows by unpaused frame time plus random jumps, and is sent as the shader's "counter"
        /// uniform.
        /// </summary>
        private float counter;


        /// <summary>
        /// One matrix is shared by all draws, and each draw resets it with Identity before use.
        /// </summary>
        private Matrixf matrixf;
        private MeshRef meshref;
        /// <summary>
        /// Has the same order value, 1.2, as the blind overlay.
        /// </summary>
        public double RenderOrder => 1.2;

        public int RenderRange => 1;

        public RustSicknessOverlayRenderer(ICoreClientAPI capi)
        {
            this.capi = capi;
            noiseGenerator = NormalizedSimplexNoise.FromDefaultOctaves(4, 1.0, 0.9, 123L);
            // Registers for AfterBlit under its own name, and Dispose removes it from the same
            // stage.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "debuffrustsickness");
            var mesh = QuadMeshUtil.GetQuad();
            // The quad mesh is uploaded once here and released in Dispose.
            meshref = capi.Render.UploadMesh(mesh);
            matrixf = new Matrixf();
            capi.Event.ReloadShader += LoadShader;
            // Calling LoadShader right after subscribing covers the period before any reload event
            // fires.
            LoadShader();
        }

        public void Dispose()
        {
            // Stops rendering and reload callbacks before the mesh is disposed.
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            capi.Event.ReloadShader -= LoadShader;
            meshref?.Dispose();
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Player-dependent gates follow, so the method waits for the player-ready event.
            if (!capi.PlayerReadyFired)
                return;

            // While paused, deltaTime is zero, so counter changes only through the random jump.
            if (capi.IsGamePaused) deltaTime = 0f;
            if (capi.World.Player.Entity.AnimManager.HeadController == null) return;

            // Requires the rust sickness timer attribute to exist and, below, to be nonzero.
            if (!capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm"))
                return;

            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm"))
                if (capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm", 0) == 0)
                    return;
            
            // A positive blind timer suppresses this overlay, so only the blind overlay draws
            // while both debuffs are active.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-blind-timer_rm"))
                if (capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-debuff-blind-timer_rm", 0) > 0)
                    return;

            var num = capi.InWorldEllapsedMilliseconds / 1000f;
            var pos = capi.World.Player.Entity.Pos;
            // Counter advances before the setting check below, so it keeps growing even while the
            // setting hides the overlay.
            counter += deltaTime;
            if (capi.World.Rand.NextDouble() < 0.012)
                counter += 20f * (float)capi.World.Rand.NextDouble();
            // added the instability wave slider to the visual effect settings
            var instabilityWavingStrength = capi.Settings.Float.Get("instabilityWavingStrength", 0f);
            // A strength at or below 0.5 draws nothing, and this includes the default 0 when the
            // setting is absent. A value of 0.6 passes.
            if (instabilityWavingStrength <= 0.5f) return;
            // First person uses six quads: sizes 15, 5 and 2, each at ±0.1 from eye height.
            if (capi.World.Player.CameraMode == EnumCameraMode.FirstPerson)
            {
                SicknessFP(deltaTime, 15f, 0.1, instabilityWavingStrength);
                SicknessFP(deltaTime, 15f, -0.1, instabilityWavingStrength);
                SicknessFP(deltaTime, 5f, 0.1, instabilityWavingStrength);
                SicknessFP(deltaTime, 5f, -0.1, instabilityWavingStrength);
                SicknessFP(deltaTime, 2f, 0.1, instabilityWavingStrength);
                SicknessFP(deltaTime, 2f, -0.1, instabilityWavingStrength);
            }
            else
            {
                // Third person uses two size-55 quads at ±0.1, then sizes 10 and 2 at eye height.
                Sickness(deltaTime, 55f, -0.1, instabilityWavingStrength);
                Sickness(deltaTime, 55f, 0.1, instabilityWavingStrength);
                Sickness(deltaTime, 10f, 0.0, instabilityWavingStrength);
                Sickness(deltaTime, 2f, 0.0, instabilityWavingStrength);
            }
        }

        /// <summary>
        /// Draws one billboard quad of scale sizeIn, 1.5 units ahead along the camera yaw and
        /// offset vertically by eyeoffsetIn, and takes the setting value as its last argument.
        /// </summary>
        private void Sickness(float deltaTime, float sizeIn, double eyeoffsetIn, float instabilityWavingStrengthIn)
        {
            var baseColor = 250;
            var primaryColor = new Vec3f();
            // Converts the packed four-channel color into 0..1 RGB floats for
            // "projectilePrimaryColor".
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(baseColor, 90, 170, 240), ref primaryColor);

            var currentShader = capi.Render.CurrentActiveShader;
            // Pauses whatever shader is active so the overlay program can run, then resumes it
            // after the draw.
            currentShader?.Stop();

            // Depth writes are off while drawing, so the quads do not mask each other.
            capi.Render.GLDepthMask(false);
            overlayShaderProg.Use();
            overlayShaderProg.Uniform("projectilePrimaryColor", primaryColor);
            overlayShaderProg.Uniform("u_time", 0f);
            overlayShaderProg.Uniform("rgbaFogIn", capi.Render.FogColor);
            overlayShaderProg.Uniform("fogMinIn", 0f);
            overlayShaderProg.Uniform("fogDensityIn", 0f);
            overlayShaderProg.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            overlayShaderProg.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // Binds the scene color to the default texture unit and the scene depth to unit 1 for
            // sampling in the shader.
            overlayShaderProg.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            overlayShaderProg.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            overlayShaderProg.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            var frameWidth = capi.Render.FrameWidth;
            var frameHeight = capi.Render.FrameHeight;
            overlayShaderProg.Uniform("counter", counter);
            // Oscillates from -800 to 1200 over about 151 s. For example, 0 ms gives 200.
            var num3 =
                200.0f + ((float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 1000f);
            overlayShaderProg.Uniform("counterSmooth", num3);
            // Sends one pixel's size in texture units, such as 1/1280 and 1/720 for a 1280 by 720
            // frame.
            overlayShaderProg.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            var index = 0;
            var random = new Random();
            var riftSizeX = 0.0f;
            var riftSizeZ = 0.0f;
            var riftDistanceMin = 1.5f;
            var riftDistanceMax = 0.0f;
            // The zero ranges cancel the random values, leaving num5 = 0 and num6 = 1.5.
            var num5 = riftSizeX + (float)random.NextDouble() * riftSizeZ;
            var num6 = riftDistanceMin + (float)random.NextDouble() * riftDistanceMax;
            var num7 =
                capi.World.Player.CameraYaw + Math.Atan2(num5,
                    num6);
            // With num5 at 0, the angle equals the camera yaw and the distance equals 1.5.
            var num8 = Math.Sqrt((num5 * num5) + (num6 * num6));
            matrixf.Identity();

            // At yaw π, the centre is (eye.X, eye.Y + offset, eye.Z - 1.5).
            var num9 = (float)(capi.World.Player.Entity.LocalEyePos.X + (Math.Sin(num7) * num8));
            var num10 = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
            var num11 = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(num7) * num8);
            matrixf.Translate(num9, num10, num11);
            // Combines the translation with the camera matrix to give the model-view transform.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Replacing the 3×3 rotation with identity keeps the quad facing the camera at the
            // translated spot.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;
            var num12 = sizeIn;
            // Scales uniformly by sizeIn after the rotation reset, so the quad stays square.
            matrixf.Scale(num12, num12, num12);
            overlayShaderProg.UniformMatrix("modelViewMatrix", matrixf.Values);
            overlayShaderProg.Uniform("worldPos",
                new Vec4f(num9, num10, num11, 1f));
            overlayShaderProg.Uniform("riftIndex", index);

            // The quad is drawn with the uniforms set above and depth writes disabled.
            capi.Render.RenderMesh(meshref);


            // Restores the caller's shader, then depth writes, reversing the setup.
            overlayShaderProg.Stop();
            currentShader?.Use();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Performs the same steps as Sickness and is used only when the camera is in first person.
        /// </summary>
        private void SicknessFP(float deltaTime, float sizeIn, double eyeoffsetIn, float instabilityWavingStrengthIn)
        {
            var baseColor = 250;
            var primaryColor = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(baseColor, 90, 170, 240), ref primaryColor);

            var currentShader = capi.Render.CurrentActiveShader;
            // The previous shader is stopped now and resumed after the quad is drawn.
            currentShader?.Stop();

            capi.Render.GLDepthMask(false);
            overlayShaderProg.Use();
            overlayShaderProg.Uniform("projectilePrimaryColor", primaryColor);
            overlayShaderProg.Uniform("u_time", 0f);
            overlayShaderProg.Uniform("rgbaFogIn", capi.Render.FogColor);
            overlayShaderProg.Uniform("fogMinIn", 0f);
            overlayShaderProg.Uniform("fogDensityIn", 0f);
            overlayShaderProg.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            overlayShaderProg.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            overlayShaderProg.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            overlayShaderProg.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            overlayShaderProg.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            var frameWidth = capi.Render.FrameWidth;
            var frameHeight = capi.Render.FrameHeight;
            overlayShaderProg.Uniform("counter", counter);
            var num3 =
                200.0f + ((float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 1000f);
            overlayShaderProg.Uniform("counterSmooth", num3);
            overlayShaderProg.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            var index = 0;
            var random = new Random();
            var riftSizeX = 0.0f;
            var riftSizeZ = 0.0f;
            var riftDistanceMin = 1.5f;
            var riftDistanceMax = 0.0f;
            // The random terms are multiplied by zero, so the quad always sits 1.5 units ahead
            // along the yaw.
            var num5 = riftSizeX + (float)random.NextDouble() * riftSizeZ;
            var num6 = riftDistanceMin + (float)random.NextDouble() * riftDistanceMax;
            var num7 = capi.World.Player.CameraYaw + Math.Atan2(num5, num6);
            var num8 = Math.Sqrt((num5 * num5) + (num6 * num6));
            matrixf.Identity();

            var num9 = (float)(capi.World.Player.Entity.LocalEyePos.X + (Math.Sin(num7) * num8));
            var num10 = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
            var num11 = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(num7) * num8);
            matrixf.Translate(num9, num10, num11);
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Cancels the camera rotation so the first-person quads face the viewer.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;
            var num12 = sizeIn;
            // First-person scales are 15, 5 and 2.
            matrixf.Scale(num12, num12, num12);
            overlayShaderProg.UniformMatrix("modelViewMatrix", matrixf.Values);
            overlayShaderProg.Uniform("worldPos",
                new Vec4f(num9, num10, num11, 1f));
            overlayShaderProg.Uniform("riftIndex", index);
            capi.Render.RenderMesh(meshref);


            // Leaves the shader and depth-write state as they were before this draw.
            overlayShaderProg.Stop();
            currentShader?.Use();
            capi.Render.GLDepthMask(true);
        }
    }
}
