/*
 * Draws a distortion overlay for the local player by rendering camera-facing quads that sample the
 * finished scene. The constructor registers the instance as an AfterBlit renderer, so it starts
 * drawing as soon as it is created. Each frame, OnRenderFrame checks its gates, advances the
 * shared counter, pauses whatever shader is active, and calls Sickness (third person) or
 * SicknessFP (first person) once per quad. It then resumes the earlier shader. Both drawing
 * methods rebuild the shared matrixf from identity on every call, and Dispose unregisters the
 * renderer once, guarded by rendererRegistered.
 */
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.overlay;

public class RustSicknessOverlayRenderer : IRenderer
{
    /// <summary>
    /// The mesh and shader are read from the registry on every access, so they may be null until it
    /// has loaded them; both drawing methods check for this and skip the draw.
    /// </summary>
    MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
    IShaderProgram ShaderRustSicknessOverlay1 => ModSystemShaderRegistryRM.ShaderRustSicknessOverlay1;
    public static string NAME { get; } = "RustSicknessOverlayRenderer";
    protected static readonly Random Rnd = new();
    private readonly ICoreClientAPI capi;
    public ParticleSystemRM ParticlesRM;
    Matrixf matrixf;
    readonly NormalizedSimplexNoise noiseGenerator;
    /// <summary>
    /// Time value passed to the shader as "counter". It grows by frame time and by occasional
    /// random jumps, and is never reset.
    /// </summary>
    float counter;
    /// <summary>
    /// Guards UnregisterRenderer so that repeated Dispose calls unregister only once.
    /// </summary>
    bool rendererRegistered;
    public double RenderOrder => 1.2;
    public int RenderRange => 1;
    private readonly StatusEffectsRM StatusEffects = new();

    public RustSicknessOverlayRenderer(ICoreClientAPI capi)
    {
        this.capi = capi;
        matrixf = new Matrixf();
        // Registration happens here, so Dispose must be called to stop drawing.
        this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;

        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();

        noiseGenerator = NormalizedSimplexNoise.FromDefaultOctaves(4, 1f, 0.9, 123);
    }

    public void Dispose() => UnregisterRenderer();

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (!capi.PlayerReadyFired)
        {
            return;
        }
        // While paused, frame time is zeroed so counter does not advance from it, though the
        // random jump below can still add to it.
        if (capi.IsGamePaused)
        {
            deltaTime = 0;
        }
        if (capi.World.Player.Entity.AnimManager.HeadController == null)
        {
            return;
        }
        if (!StatusEffects.IsEffectActive(capi.World.Player.Entity, ESpellNames.rustsickness.ToString()))
        {
            return;
        }

        if (StatusEffects.IsEffectActive(capi.World.Player.Entity, ESpellNames.blind.ToString()))
        {
            return;
        }

        float elapsedSeconds = capi.InWorldEllapsedMilliseconds / 1000f;
        EntityPos position = capi.World.Player.Entity.Pos;
        counter += deltaTime;
        // On about 1.2% of frames, counter jumps by 0 to 20, so the shader's animation skips
        // abruptly; a roll of 0.5 adds 10.
        if (capi.World.Rand.NextDouble() < 0.012)
        {
            counter += 20f * (float)capi.World.Rand.NextDouble();
        }
        // A missing setting reads as 0, which fails the check below, so nothing is drawn.
        float instabilityWavingStrength = capi.Settings.Float.Get("instabilityWavingStrength", 0f);
        if (instabilityWavingStrength <= 0.5f)
        {
            return;
        }
        // The drawing methods start and stop their own shader, so the shader active before is
        // stopped here and reactivated after the quads, restoring the state other renderers
        // expect.
        IShaderProgram current = capi.Render.CurrentActiveShader;
        current?.Stop();
        if (capi.World.Player.CameraMode == EnumCameraMode.FirstPerson)
        {
            // Six quads in pairs, with sizes 15, 5 and 2, each drawn once 0.1 above and once 0.1
            // below eye height.
            SicknessFP(deltaTime, 15f, 0.1, instabilityWavingStrength);
            SicknessFP(deltaTime, 15f, -0.1, instabilityWavingStrength);
            SicknessFP(deltaTime, 5f, 0.1, instabilityWavingStrength);
            SicknessFP(deltaTime, 5f, -0.1, instabilityWavingStrength);
            SicknessFP(deltaTime, 2f, 0.1, instabilityWavingStrength);
            SicknessFP(deltaTime, 2f, -0.1, instabilityWavingStrength);
        }
        else
        {
            // Third person uses larger quads: a pair of size 55 at 0.1 below and above the eye,
            // then sizes 10 and 2 at eye height.
            Sickness(deltaTime, 55f, -0.1, instabilityWavingStrength);
            Sickness(deltaTime, 55f, 0.1, instabilityWavingStrength);
            Sickness(deltaTime, 10f, 0, instabilityWavingStrength);
            Sickness(deltaTime, 2f, 0, instabilityWavingStrength);
        }
        current?.Use();
    }

    /// <summary>
    /// Draws one screen-facing quad of the shared mesh near the player's eye, scaled by sizeIn and
    /// shifted vertically by eyeoffsetIn, with the overlay shader reading the primary framebuffer's
    /// color and depth. It returns without drawing if the shader or mesh is not available yet.
    /// </summary>
    private void Sickness(float deltaTime, float sizeIn, double eyeoffsetIn, float instabilityWavingStrengthIn)
    {
        IShaderProgram shader = ShaderRustSicknessOverlay1;
        MeshRef mesh = MeshRef;
        if (shader == null || mesh == null)
        {
            return;
        }
        int color = ColorUtil.ToRgba(250, 90, 170, 240);
        Vec3f vec3f = new();
        ColorUtil.ToRGBVec3f(color, ref vec3f);

        // Depth writes stay off for the quad so it does not hide overlapping quads or later
        // passes; they are turned back on after the draw.
        capi.Render.GLDepthMask(false);

        shader.Use();
        shader.Uniform("projectilePrimaryColor", vec3f);
        shader.Uniform("u_time", 0f);
        shader.Uniform("rgbaFogIn", capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0f);
        shader.Uniform("fogDensityIn", 0f);
        shader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        shader.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
        // Units 0 and 1 carry the scene color and depth that the shader samples.
        shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
        shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
        shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        int frameWidth = capi.Render.FrameWidth;
        int frameHeight = capi.Render.FrameHeight;
        shader.Uniform("counter", counter);
        // Slow oscillation: ms/24000 gives a sine period of about 150.8 seconds, so the value
        // swings between -800 and 1200, and equals 200 at 0 ms.
        float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 1000f;
        shader.Uniform("counterSmooth", counterSmooth);
        // The reciprocal frame size lets the shader turn pixel steps into texture coordinates; a
        // width of 1920 gives about 0.00052.
        shader.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

        int riftIndex = 0;

        Random rand = new();

        float x = 0f;
        float x3 = 0f;
        float baseZ = 1.5f;
        float z = 0f;
        // Because x, x3 and z are all zero, x2 is always 0 and z2 always 1.5, so the atan2 term
        // adds nothing to the yaw and the distance is 1.5.
        float x2 = x + (float)rand.NextDouble() * x3;
        float z2 = baseZ + (float)rand.NextDouble() * z;
        double ySize = capi.World.Player.CameraYaw + Math.Atan2(x2, z2);
        double distance = Math.Sqrt(x2 * x2 + z2 * z2);

        matrixf.Identity();
        // Puts the quad 1.5 units from the eye along the camera yaw in the horizontal plane: yaw 0
        // gives +1.5 on Z, and yaw π/2 gives +1.5 on X.
        float posX = (float)(capi.World.Player.Entity.LocalEyePos.X + Math.Sin(ySize) * distance);
        float posY = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
        float posZ = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(ySize) * distance);
        matrixf.Translate(posX, posY, posZ);
        // The camera matrix times the translation gives the model-view; the writes below replace
        // its upper-left 3x3 rotation with identity, so the quad always faces the screen.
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
        float scale = sizeIn;
        // Scaling after the rotation is cleared keeps the quad's on-screen size independent of the
        // camera's orientation.
        matrixf.Scale(scale, scale, scale);

        shader.UniformMatrix("modelViewMatrix", matrixf.Values);
        shader.Uniform("worldPos", new Vec4f(posX, posY, posZ, 1f));
        shader.Uniform("riftIndex", riftIndex);
        capi.Render.RenderMesh(mesh);
        // Stopped here so that OnRenderFrame can reactivate the earlier shader afterwards.
        shader.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Runs the same steps and quad placement as Sickness; only the sizes and offsets passed from
    /// OnRenderFrame differ for the first-person view.
    /// </summary>
    private void SicknessFP(float deltaTime, float sizeIn, double eyeoffsetIn, float instabilityWavingStrengthIn)
    {
        IShaderProgram shader = ShaderRustSicknessOverlay1;
        MeshRef mesh = MeshRef;
        if (shader == null || mesh == null)
        {
            return;
        }
        int color = ColorUtil.ToRgba(250, 90, 170, 240);
        Vec3f vec3f = new();
        ColorUtil.ToRGBVec3f(color, ref vec3f);

        capi.Render.GLDepthMask(false);

        shader.Use();
        shader.Uniform("projectilePrimaryColor", vec3f);
        shader.Uniform("u_time", 0f);
        shader.Uniform("rgbaFogIn", capi.Render.FogColor);
        shader.Uniform("fogMinIn", 0f);
        shader.Uniform("fogDensityIn", 0f);
        shader.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        shader.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
        shader.BindTexture2D("primaryFb", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0], 0);
        shader.BindTexture2D("depthTex", capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId, 1);
        shader.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        int frameWidth = capi.Render.FrameWidth;
        int frameHeight = capi.Render.FrameHeight;
        shader.Uniform("counter", counter);
        float counterSmooth = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0) * 1000f;
        shader.Uniform("counterSmooth", counterSmooth);
        shader.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

        int riftIndex = 0;

        Random rand = new();

        float x = 0f;
        float x3 = 0f;
        float baseZ = 1.5f;
        float z = 0f;
        float x2 = x + (float)rand.NextDouble() * x3;
        float z2 = baseZ + (float)rand.NextDouble() * z;
        double ySize = capi.World.Player.CameraYaw + Math.Atan2(x2, z2);
        double distance = Math.Sqrt(x2 * x2 + z2 * z2);

        matrixf.Identity();
        float posX = (float)(capi.World.Player.Entity.LocalEyePos.X + Math.Sin(ySize) * distance);
        float posY = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
        float posZ = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(ySize) * distance);
        matrixf.Translate(posX, posY, posZ);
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
        float scale = sizeIn;
        matrixf.Scale(scale, scale, scale);

        shader.UniformMatrix("modelViewMatrix", matrixf.Values);
        shader.Uniform("worldPos", new Vec4f(posX, posY, posZ, 1f));
        shader.Uniform("riftIndex", riftIndex);
        capi.Render.RenderMesh(mesh);
        shader.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Removes the AfterBlit registration once and clears the flag, so later calls return early.
    /// </summary>
    private void UnregisterRenderer()
    {
        if (!rendererRegistered)
        {
            return;
        }
        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
        rendererRegistered = false;
    }
}
