/*
 * Draws a stew pot's lid on the client and plays a looping cooking sound. Each frame it asks the
 * block entity whether the lid shows, maps stew temperature to a 0..1 intensity, and starts,
 * adjusts or stops the sound from that value. It then draws the lid with the standard shader,
 * raised or lowered by a small sine bob. The lid mesh is uploaded at construction and retried each
 * frame while missing; Dispose releases both mesh and sound.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace EternalStew
{
    public class EternalStewPotRenderer : IRenderer
    {
        private readonly ICoreClientAPI capi;
        private readonly BlockEntityEternalStewPot be;
        private MultiTextureMeshRef lidRef;
        private ILoadedSound simmerSound;
        private readonly Matrixf modelMat = new Matrixf(); // reusable

        public double RenderOrder => 0.5;
        public int RenderRange => 24;

        public EternalStewPotRenderer(ICoreClientAPI capi, BlockEntityEternalStewPot be)
        {
            this.capi = capi;
            this.be = be;
            RebuildLidMesh();
        }

        public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
        {
            // With no block, the sound is stopped so it cannot keep looping after the pot is gone.
            if (capi == null || be?.Block == null)
            {
                UpdateSound(0f, false);
                return;
            }

            // Mesh upload is retried every frame until the block entity can supply lid mesh data.
            if (lidRef == null)
            {
                RebuildLidMesh();
                if (lidRef == null)
                {
                    UpdateSound(0f, false);
                    return;
                }
            }

            bool showLid = be.ShouldShowLid();

            // Audio gating & volume ramp
            float intensity = CalcIntensity(showLid);
            // Sound plays only while the lid is shown and the stew is warm enough to give positive
            // intensity.
            UpdateSound(intensity, showLid && intensity > 0f);

            if (!showLid) return;

            var playerEntity = capi.World?.Player?.Entity;
            if (playerEntity == null) return;

            IRenderAPI rapi = capi.Render;
            Vec3d cam = playerEntity.CameraPos;

            // simple shader path
            rapi.GlDisableCullFace();
            rapi.GlToggleBlend(true, EnumBlendMode.Standard);

            // The block position is passed so the shader can sample lighting at the pot.
            IStandardShaderProgram prog = rapi.PreparedStandardShader(be.Pos.X, be.Pos.Y, be.Pos.Z);
            prog.DontWarpVertices = 0;
            prog.AddRenderFlags = 0;
            prog.RgbaAmbientIn = rapi.AmbientColor;
            prog.RgbaFogIn = rapi.FogColor;
            prog.FogMinIn = rapi.FogMin;
            prog.FogDensityIn = rapi.FogDensity;
            prog.RgbaTint = ColorUtil.WhiteArgbVec;
            prog.NormalShaded = 1;
            prog.ExtraGodray = 0;                // God-ray off
            prog.SsaoAttn = 0f;                  // SSAO off
            prog.AlphaTest = 0.05f;
            prog.OverlayOpacity = 0f;

            // small bob while simmering
            float bob = ComputeJiggle(intensity);
            // The view matrix puts the camera at the origin, so the model is translated by block
            // position minus camera position.
            prog.ModelMatrix = modelMat.Identity()
                .Translate(be.Pos.X - cam.X, be.Pos.Y - cam.Y, be.Pos.Z - cam.Z)
                .Translate(0, bob, 0)
                .Values;
            prog.ViewMatrix = rapi.CameraMatrixOriginf;
            prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;

            rapi.RenderMultiTextureMesh(lidRef, "tex", 0);

            // The shader is stopped after the draw so the program does not stay bound.
            prog.Stop();
        }

        public void Dispose()
        {
            DisposeMesh();
            if (simmerSound != null)
            {
                simmerSound.Stop();
                simmerSound.Dispose();
                simmerSound = null;
            }
        }

        private void RebuildLidMesh()
        {
            DisposeMesh();
            var md = be?.GetLidMesh();
            if (md == null) return;
            lidRef = capi.Render.UploadMultiTextureMesh(md);
        }
        private void DisposeMesh()
        {
            if (lidRef == null) return;
            lidRef.Dispose();
            lidRef = null;
        }

        // Map food temp into ~0..1 for effects
        private float CalcIntensity(bool showLid)
        {
            var stew = be?.Stew;
            if (stew == null || !showLid) return 0f;

            // Raw stew counts as simmering here, alongside the Simmering state.
            bool simmering = stew.State == EsStewState.Simmering || stew.State == EsStewState.Raw;
            if (!simmering) return 0f;

            // Use stew's temperature
            float temp = stew.CurrentTempF;
            // Ramps from 90 to 125 on the CurrentTempF value: 90 gives 0, 95 gives about 0.14, and
            // 125 or above gives 1.
            float t = GameMath.Clamp((temp - 95f + 5f) / 35f, 0f, 1f);
            return t;
        }

        // Subtle vertical motion while simmering
        private float ComputeJiggle(float intensity)
        {
            if (intensity <= 0f) return 0f;
            // Amplitude runs from 0.0035 at zero intensity to 0.01 at full, and speed from 6 to 12
            // radians per second.
            float amp = 0.0035f + 0.0065f * intensity;
            float spd = 6f + 6f * intensity;
            // Based on in-world elapsed time, so the bob follows game time, not wall-clock time.
            return GameMath.Sin((capi.InWorldEllapsedMilliseconds / 1000f) * spd) * amp;
        }

        private void UpdateSound(float intensity, bool shouldPlay)
        {
            if (!shouldPlay)
            {
                if (simmerSound != null)
                {
                    simmerSound.Stop();
                    simmerSound.Dispose();
                    simmerSound = null;
                }
                return;
            }

            // Intensity 1 would give 1.5, which the clamp cuts to 1.2.
            float vol = GameMath.Clamp(0.5f + intensity, 0f, 1.2f);
            if (vol <= 0f)
            {
                if (simmerSound != null)
                {
                    simmerSound.Stop();
                    simmerSound.Dispose();
                    simmerSound = null;
                }
                return;
            }

            if (capi?.World == null || be == null) return;

            // The loop is created once and reused; if loading fails it stays null, so loading and
            // the log message repeat on later frames.
            if (simmerSound == null)
            {
                var sp = new SoundParams
                {
                    Location = new AssetLocation("game:sounds/effect/cooking"),
                    ShouldLoop = true,
                    Position = be.Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f),
                    DisposeOnFinish = false,
                    Range = 8,
                    ReferenceDistance = 2,
                    Volume = vol
                };
                simmerSound = capi.World.LoadSound(sp);
                if (simmerSound == null)
                {
                    capi?.World?.Logger?.Notification("[EternalStew] simmer sound failed to load");
                    return;
                }
                simmerSound.Start();
            }

            if (simmerSound != null)
            {
                // Volume and position are refreshed every frame, so the loop follows intensity
                // changes.
                simmerSound.SetVolume(vol);
                simmerSound.SetPosition(be.Pos.ToVec3f().Add(0.5f, 0.25f, 0.5f));
            }
        }
    }
}
