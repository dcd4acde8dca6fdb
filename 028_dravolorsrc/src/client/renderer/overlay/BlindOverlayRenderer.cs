/*
 * Draws a distortion overlay over the player's view while the blind effect is active. The
 * constructor registers it for the AfterBlit stage, and Dispose removes it once. Each frame it
 * waits for a ready player with a head controller, stops any active shader, and advances the
 * shared counter with occasional random jumps. It then draws several camera-facing quads with
 * ShaderBlindOverlay1, sampling the main framebuffer's color and depth. First person uses three
 * sizes, each placed above and below eye height, while other camera modes use larger quads; the
 * previous shader is resumed at the end.
 */
using dravolor.src.client.renderer.spell;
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

public class BlindOverlayRenderer
    : IRenderer, IDisposable
{
    public static string NAME { get; } = "BlindOverlayRenderer";

    private readonly ICoreClientAPI capi;
    private readonly StatusEffectsRM StatusEffects = new();
    public ParticleSystemRM ParticlesRM;

    protected static readonly Random Rnd = new();
    /// <summary>
    /// The quad mesh and the shader both come from the shader registry. When either is null, the
    /// drawing methods return without drawing.
    /// </summary>
    private MeshRef MeshRef => ModSystemShaderRegistryRM.SharedProjectileQuadMesh;
    private readonly Matrixf matrixf;
    private IShaderProgram ShaderBlindOverlay1 => ModSystemShaderRegistryRM.ShaderBlindOverlay1;
    private readonly NormalizedSimplexNoise noiseGenerator;
    /// <summary>
    /// A time value sent to the shader; it grows by frame time plus random jumps and is never
    /// reset.
    /// </summary>
    private float counter;

    /// <summary>
    /// Runs in AfterBlit, ordered by this value among the other renderers of that stage.
    /// </summary>
    public double RenderOrder => 1.2;
    public int RenderRange => 1;

    /// <summary>
    /// Makes UnregisterRenderer act only once.
    /// </summary>
    private bool rendererRegistered;

    public BlindOverlayRenderer(ICoreClientAPI capi)
    {
        this.capi = capi;
        matrixf = new Matrixf();
        this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;
        ParticlesRM = new ParticleSystemRM();
        ParticlesRM.InitEntityParticles();
        noiseGenerator = NormalizedSimplexNoise.FromDefaultOctaves(4, 1.0, 0.9, 123L);
    }

    public void Dispose()
    {
        UnregisterRenderer();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (!capi.PlayerReadyFired)
        {
            return;
        }
        // A zero delta while paused holds the counter steady, but the random jump below is not
        // gated by pause.
        if(capi.IsGamePaused)
        {
            deltaTime = 0f;
        }

        if (capi.World.Player.Entity.AnimManager.HeadController == null)
        {
            return;
        }
        if(!StatusEffects.IsEffectActive(capi.World.Player.Entity, ESpellNames.blind.ToString()))
        {
            return;
        }

        float frametime = capi.InWorldEllapsedMilliseconds / 1000f;
        EntityPos entityPos = capi.World.Player.Entity.Pos;
        // The active shader is stopped so the overlay program can run, then resumed at the end of
        // the frame.
        IShaderProgram activeShader = capi.Render.CurrentActiveShader;
        activeShader?.Stop();
        counter += deltaTime;
        // About 1.2% of frames add a jump of up to 20 to counter; at 60 fps that averages 0.72
        // jumps per second.
        if (capi.World.Rand.NextDouble() < 0.012)
        {
            counter += (float)(20f * capi.World.Rand.NextDouble());
        }

        // First person draws pairs 0.1 block above and below eye height at sizes 15, 5 and 2.
        // Other modes draw a size-55 pair plus eye-level quads of sizes 10 and 2.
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
            Sickness(deltaTime, 55f, -0.1);
            Sickness(deltaTime, 55f, 0.1);

            Sickness(deltaTime, 10f, 0.0);
            Sickness(deltaTime, 2f, 0.0);
        }

        activeShader?.Use();
    }

    /// <summary>
    /// Draws one quad scaled by sizeIn and raised eyeoffsetIn blocks from the eye. Depth writes are
    /// off during the draw so the quad blocks nothing behind it, and they are turned back on
    /// afterwards.
    /// </summary>
    private void Sickness(float deltaTime, float sizeIn, double eyeoffsetIn)
    {
        IShaderProgram prog = ShaderBlindOverlay1;
        MeshRef quadRef = MeshRef;

        if (prog == null || quadRef == null) return;

        // A fixed color passed as projectilePrimaryColor; only its RGB reaches the shader.
        int colorHex = ColorUtil.ToRgba(250, 90, 170, 240);
        Vec3f projectilePrimaryColor = new();
        ColorUtil.ToRGBVec3f(colorHex, ref projectilePrimaryColor);

        capi.Render.GLDepthMask(false);

        prog.Use();
        prog.Uniform("projectilePrimaryColor", projectilePrimaryColor);
        prog.Uniform("u_time", 0f);
        prog.Uniform("rgbaFogIn", capi.Render.FogColor);
        prog.Uniform("fogMinIn", 0f);
        prog.Uniform("fogDensityIn", 0f);
        prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
        // The main framebuffer's color is bound to unit 0 and its depth to unit 1.
        prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
        prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        int frameWidth = capi.Render.FrameWidth;
        int frameHeight = capi.Render.FrameHeight;

        prog.Uniform("counter", counter);
        // A slow wave, 200 + 1000·sin(ms/24000), so counterSmooth swings between -800 and 1200.
        float smoothCounter = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0 * 1.0) * 1000f;
        prog.Uniform("counterSmooth", smoothCounter);
        // The reciprocal frame size, for example 1/1920 by 1/1080, which turns pixel steps into
        // texture coordinates.
        prog.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

        int riftIndex = 0;
        Random random = new Random();
        float minX = 0f;
        float maxX = 0f;
        float minZ = 1.5f;
        float maxZ = 0f;

        // With these bounds, randomX is always 0 and randomZ always 1.5. The angle is therefore
        // the camera yaw and the distance is 1.5, placing the quad 1.5 blocks from the eye along
        // the yaw.
        float randomX = minX + (float)random.NextDouble() * maxX;
        float randomZ = minZ + (float)random.NextDouble() * maxZ;

        double angle = capi.World.Player.CameraYaw + Math.Atan2(randomX, randomZ);
        double distance = Math.Sqrt(randomX * randomX + randomZ * randomZ);

        matrixf.Identity();
        float worldX = (float)(capi.World.Player.Entity.LocalEyePos.X + Math.Sin(angle) * distance);
        float worldY = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
        float worldZ = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(angle) * distance);
        matrixf.Translate(worldX, worldY, worldZ);
        // After the move into view space, the 3x3 rotation block is reset to identity. This keeps
        // only the translation, so the quad faces the camera.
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

        float size = sizeIn;
        matrixf.Scale(size, size, size);

        prog.UniformMatrix("modelViewMatrix", matrixf.Values);
        prog.Uniform("worldPos", new Vec4f(worldX, worldY, worldZ, 1f));
        prog.Uniform("riftIndex", riftIndex);

        capi.Render.RenderMesh(quadRef);
        prog.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Runs the same steps as Sickness and is used only in first-person mode.
    /// </summary>
    private void SicknessFP(float deltaTime, float sizeIn, double eyeoffsetIn)
    {
        IShaderProgram prog = ShaderBlindOverlay1;
        MeshRef quadRef = MeshRef;

        if (prog == null || quadRef == null) return;

        int colorHex = ColorUtil.ToRgba(250, 90, 170, 240);
        Vec3f projectilePrimaryColor = new();
        ColorUtil.ToRGBVec3f(colorHex, ref projectilePrimaryColor);

        capi.Render.GLDepthMask(false);

        prog.Use();
        prog.Uniform("projectilePrimaryColor", projectilePrimaryColor);
        prog.Uniform("u_time", 0f);
        prog.Uniform("rgbaFogIn", capi.Render.FogColor);
        prog.Uniform("fogMinIn", 0f);
        prog.Uniform("fogDensityIn", 0f);
        prog.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        prog.Uniform("rgbaLightIn", new Vec4f(1f, 1f, 1f, 1f));
        prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
        prog.BindTexture2D("depthTex", capi.Render.FrameBuffers[0].DepthTextureId, 1);
        prog.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);

        int frameWidth = capi.Render.FrameWidth;
        int frameHeight = capi.Render.FrameHeight;

        prog.Uniform("counter", counter);
        float smoothCounter = 200f + (float)GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24000.0 * 1.0) * 1000f;
        prog.Uniform("counterSmooth", smoothCounter);
        prog.Uniform("invFrameSize", new Vec2f(1f / frameWidth, 1f / frameHeight));

        int riftIndex = 0;
        Random random = new Random();
        float minX = 0f;
        float maxX = 0f;
        float minZ = 1.5f;
        float maxZ = 0f;

        float randomX = minX + (float)random.NextDouble() * maxX;
        float randomZ = minZ + (float)random.NextDouble() * maxZ;

        double angle = capi.World.Player.CameraYaw + Math.Atan2(randomX, randomZ);
        double distance = Math.Sqrt(randomX * randomX + randomZ * randomZ);

        matrixf.Identity();
        float worldX = (float)(capi.World.Player.Entity.LocalEyePos.X + Math.Sin(angle) * distance);
        float worldY = (float)(capi.World.Player.Entity.LocalEyePos.Y + eyeoffsetIn);
        float worldZ = (float)(capi.World.Player.Entity.LocalEyePos.Z + Math.Cos(angle) * distance);
        matrixf.Translate(worldX, worldY, worldZ);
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

        float size = sizeIn;
        matrixf.Scale(size, size, size);

        prog.UniformMatrix("modelViewMatrix", matrixf.Values);
        prog.Uniform("worldPos", new Vec4f(worldX, worldY, worldZ, 1f));
        prog.Uniform("riftIndex", riftIndex);

        capi.Render.RenderMesh(quadRef);
        prog.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Any call after the first returns at once.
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
