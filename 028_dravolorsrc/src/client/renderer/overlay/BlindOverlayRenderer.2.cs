/*
 * Draws a camera-facing shader overlay around the player's eye while the watched attribute
 * "entitybehavior-debuff-blind-timer_rm" holds a nonzero value. The constructor registers the
 * instance for the AfterBlit stage, uploads one quad mesh and subscribes LoadShader to shader
 * reloads, and Dispose undoes all three. Each frame, OnRenderFrame checks its gates, advances the
 * shared counter, then calls SicknessFP six times in first person or Sickness four times
 * otherwise. Each of those calls swaps in overlayShaderProg and sets its uniforms. It then places
 * the shared matrixf as a scaled billboard 1.5 units ahead along the camera yaw, draws the quad,
 * and restores the previous shader and depth mask.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.overlay
{
    public partial class BlindOverlayRenderer : IRenderer, IDisposable
    {
        protected static readonly Random Rnd = new();
        private readonly ICoreClientAPI capi;
        public IShaderProgram overlayShaderProg;
        private readonly NormalizedSimplexNoise noiseGenerator;


        /// <summary>
        /// Accumulates unpaused frame time plus occasional random jumps, and is sent to the shader
        /// as "counter" on every draw so the effect moves over time.
        /// </summary>
        private float counter;


        /// <summary>
        /// Shared by every draw call, and each call resets it with Identity before building its own
        /// transform, so two draws must not build it at the same time.
        /// </summary>
        private Matrixf matrixf;
        private MeshRef meshref;
        /// <summary>
        /// Starts at 5 and is lowered in every draw call by the blind timer value times deltaTime.
        /// </summary>
        private float venomCounter;

        /// <summary>
        /// Uses the same order value, 1.2, as the rust sickness overlay.
        /// </summary>
        public double RenderOrder => 1.2;

        public int RenderRange => 1;

        public BlindOverlayRenderer(ICoreClientAPI capi)
        {
            this.capi = capi;
            // Set here, before any frame runs, so the per-draw decrements start from 5.
            venomCounter = 5f;
            noiseGenerator = NormalizedSimplexNoise.FromDefaultOctaves(4, 1.0, 0.9, 123L);
            // Registering under AfterBlit makes this draw after the scene is blitted, and Dispose
            // unregisters the same stage.
            capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, "debuffblind");
            var mesh = QuadMeshUtil.GetQuad();
            // The quad is uploaded once and reused for every draw, and Dispose frees it.
            meshref = capi.Render.UploadMesh(mesh);
            matrixf = new Matrixf();
            // LoadShader runs on every shader reload. Sickness and SicknessFP use
            // overlayShaderProg without a null check, so it has to be set before a frame gets past
            // the gates in OnRenderFrame.
            capi.Event.ReloadShader += LoadShader;
        }


        public void Dispose()
        {
            // Unregisters the stage and unsubscribes the reload handler before freeing the mesh,
            // so neither can reach the disposed mesh afterwards.
            capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
            capi.Event.ReloadShader -= LoadShader;
            meshref?.Dispose();
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // Nothing is drawn until the client has fired its player-ready event, because the
            // gates below read the player entity.
            if (!capi.PlayerReadyFired)
                return;

            // A paused game passes zero time, so counter and venomCounter stop changing while the
            // quads still draw.
            if (capi.IsGamePaused) deltaTime = 0f;
            if (capi.World.Player.Entity.AnimManager.HeadController == null) return;

            // The overlay is drawn only while the blind timer attribute exists and, below, holds a
            // nonzero value.
            if (!capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-blind-timer_rm"))
                return;

            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-blind-timer_rm"))
                if (capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-debuff-blind-timer_rm", 0) == 0)
                    return;


            var num = capi.InWorldEllapsedMilliseconds / 1000f;
            var pos = capi.World.Player.Entity.Pos;
            // Frame time is added before the random jump, so the shader sees both in the same
            // frame.
            counter += deltaTime;
            // Each frame has a 1.2% chance of an extra jump between 0 and 20. For example, a draw
            // of 0.5 adds 10.
            if (capi.World.Rand.NextDouble() < 0.012)
                counter += 20f * (float)capi.World.Rand.NextDouble();
            // First person draws three quad sizes (15, 5 and 2), each once at 0.1 above and once
            // at 0.1 below the eye. Larger quads are drawn first.
            if (capi.World.Player.CameraMode == EnumCameraMode.FirstPerson)
            {
                SicknessFP(deltaTime, 15f, 0.1);
                SicknessFP(deltaTime, 15f, -0.1);
                SicknessFP(deltaTime, 5f, 0.1);
                SicknessFP(deltaTime, 5f, -0.1);
                SicknessFP(deltaTime, 2f, 0.1);
                SicknessFP(deltaTime, 2f, -0.1);
            }
            else
            {
                // Other camera modes draw two size-55 quads at ±0.1, then sizes 10 and 2 at eye
                // height, for four draws in total.
                Sickness(deltaTime, 55f, -0.1);
                Sickness(deltaTime, 55f, 0.1);
                Sickness(deltaTime, 10f, 0.0);
                Sickness(deltaTime, 2f, 0.0);
            }
        }

        /// <summary>
        /// Draws one overlay quad, scaled by sizeIn and raised by eyeoffsetIn, 1.5 units in front
        /// of the eye along the camera yaw. It leaves the active shader and the depth mask as it
        /// found them.
        /// </summary>
        private void Sickness(float deltaTime, float sizeIn, double eyeoffsetIn)
        {
            var baseColor = 250;
            var primaryColor = new Vec3f();
            // Packs the four channel values into one color int, then unpacks it into 0..1 RGB
            // floats for the shader's primary color.
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(baseColor, 90, 170, 240), ref primaryColor);

            var currentShader = capi.Render.CurrentActiveShader;
            // The active shader is stopped here and restored at the end, so the renderer that was
            // drawing can carry on with its own program.
            currentShader?.Stop();

            // With depth writes off, the stacked quads neither hide one another nor later geometry
            // through the depth buffer. Depth writes are turned back on at the end.
            capi.Render.GLDepthMask(false);
            overlayShaderProg.Use();
            overlayShaderProg.Uniform("projectilePrimaryColor", primaryColor);
            overlayShaderProg.Uniform("u_time", 0f);
            overlayShaderProg.Uniform("rgbaFogIn", capi.Render.FogColor);
            overlayShaderProg.Uniform("fogMinIn", 0f);
            overlayShaderProg.Uniform("fogDensityIn", 0f);
            overlayShaderProg.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
            overlayShaderProg.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
            // The scene's color texture goes to the default unit, and its depth texture to unit 1,
            // so the shader can sample both.
            overlayShaderProg.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            overlayShaderProg.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
            overlayShaderProg.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

            var frameWidth = capi.Render.FrameWidth;
            var frameHeight = capi.Render.FrameHeight;
            overlayShaderProg.Uniform("counter", counter);
            // Swings between -800 and 1200 with a period of about 151 seconds. At 0 ms it is 200,
            // and at about 37.7 s it reaches its peak of 1200.
            var num3 =
                200.0f + ((float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 1000f);
            overlayShaderProg.Uniform("counterSmooth", num3);
            // For a 1920 by 1080 frame this is about (0.000521, 0.000926), the size of one pixel
            // in texture coordinates.
            overlayShaderProg.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

            var index = 0;
            var random = new Random();
            var riftSizeX = 0.0f;
            var riftSizeZ = 0.0f;
            var riftDistanceMin = 1.5f;
            var riftDistanceMax = 0.0f;
            // Both random draws are multiplied by zero, so num5 is always 0 and num6 is always
            // 1.5.
            var num5 = riftSizeX + (float)random.NextDouble() * riftSizeZ;
            var num6 = riftDistanceMin + (float)random.NextDouble() * riftDistanceMax;
            // Atan2(0, 1.5) is 0, so the angle is the camera yaw itself. The distance num8 is 1.5.
            var num7 =
                capi.World.Player.CameraYaw + Math.Atan2(num5,
                    num6);
            var num8 = Math.Sqrt((num5 * num5) + (num6 * num6));
            matrixf.Identity();

            // At yaw 0 the quad centre is (eye.X, eye.Y + offset, eye.Z + 1.5). At yaw π/2 it is
            // (eye.X + 1.5, eye.Y + offset, eye.Z).
            var num9 = (float)(capi.World.Player.Entity.LocalEyePos.X + (Math.Sin(num7) * num8));
            var num10 = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
            var num11 = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(num7) * num8);
            matrixf.Translate(num9, num10, num11);
            // Pre-multiplying by the camera matrix turns the world-space translation into a
            // model-view transform.
            matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

            // Overwriting the upper 3×3 block with identity drops the camera rotation but keeps
            // the translation column, so the quad always faces the viewer.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;
            // With a timer of 10 and a frame of 0.016 s, each call subtracts 0.16. A first-person
            // frame makes six calls, so it subtracts 0.96.
            venomCounter -= capi.World.Player.Entity.WatchedAttributes
                .GetInt("entitybehavior-debuff-blind-timer_rm", 0) * deltaTime;
            var num12 = sizeIn;
            // The uniform scale is applied after the rotation is cleared, so the quad's edge
            // scales by exactly sizeIn, for example 55 in third person.
            matrixf.Scale(num12, num12, num12);
            overlayShaderProg.UniformMatrix("modelViewMatrix", matrixf.Values);
            overlayShaderProg.Uniform("worldPos",
                new Vec4f(num9, num10, num11, 1f));
            overlayShaderProg.Uniform("riftIndex", index);

            // Uses the shader state set above, so every uniform must already be in place by this
            // point.
            capi.Render.RenderMesh(meshref);


            // Stops the overlay program before restoring the caller's shader and depth writes, the
            // reverse of the setup order.
            overlayShaderProg.Stop();
            currentShader?.Use();
            capi.Render.GLDepthMask(true);
        }

        /// <summary>
        /// Performs the same steps as Sickness, and OnRenderFrame calls it only in first-person
        /// camera mode.
        /// </summary>
        private void SicknessFP(float deltaTime, float sizeIn, double eyeoffsetIn)
        {
            var baseColor = 250;
            var primaryColor = new Vec3f();
            ColorUtil.ToRGBVec3f(ColorUtil.ToRgba(baseColor, 90, 170, 240), ref primaryColor);

            // Any active shader is paused here and resumed once the quad is drawn.
            var currentShader = capi.Render.CurrentActiveShader;
            currentShader?.Stop();

            // Depth writes stay off for this quad alone and are re-enabled at the end.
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
            // Produces the same slow sine value as Sickness: 200 at 0 ms, with a range of -800 to
            // 1200.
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
            // Here too the random draws drop out, giving num5 = 0 and num6 = 1.5, so the quad sits
            // 1.5 units ahead along the yaw.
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

            // Clears the camera rotation from the 3×3 block so the quad stays camera-facing.
            matrixf.Values[0] = 1f;
            matrixf.Values[1] = 0f;
            matrixf.Values[2] = 0f;

            matrixf.Values[4] = 0f;
            matrixf.Values[5] = 1f;
            matrixf.Values[6] = 0f;

            matrixf.Values[8] = 0f;
            matrixf.Values[9] = 0f;
            matrixf.Values[10] = 1f;
            // Each of the six first-person calls per frame lowers venomCounter by timer times
            // deltaTime.
            venomCounter -= capi.World.Player.Entity.WatchedAttributes
                .GetInt("entitybehavior-debuff-blind-timer_rm", 0) * deltaTime;
            var num12 = sizeIn;
            // First-person quads are scaled 15, 5 or 2, and are smaller than the third-person 55
            // and 10.
            matrixf.Scale(num12, num12, num12);
            overlayShaderProg.UniformMatrix("modelViewMatrix", matrixf.Values);
            overlayShaderProg.Uniform("worldPos",
                new Vec4f(num9, num10, num11, 1f));
            overlayShaderProg.Uniform("riftIndex", index);
            capi.Render.RenderMesh(meshref);


            // Restores the previous shader and depth writes so later renderers see unchanged
            // state.
            overlayShaderProg.Stop();
            currentShader?.Use();
            capi.Render.GLDepthMask(true);
        }
    }
}
