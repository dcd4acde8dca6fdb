/*
 * Draws a glowing effect over a celestial prism station block while its block entity reports
 * essence generation, and spawns rune particles when the entity's CurrentUpgradeRunes flag is also
 * set. The constructor registers the renderer for the AfterBlit stage, uploads one quad mesh,
 * loads both shader programs and subscribes their load methods to ReloadShader. Each frame,
 * OnRenderFrame checks game state, the block and its block entity, then stops the active shader.
 * It draws three camera-facing quads through the outer program at increasing sizes and restores
 * the previous shader. All draws share one Matrixf and the counter1 timer, which each outer draw
 * advances. Dispose undoes the registration, the mesh upload and the event subscriptions.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.block;

public partial class MagicStationCelestialPrismRendererRM : IRenderer
{
    public static string NAME { get; } = "MagicStationCelestialPrismRendererRM";

    private ICoreClientAPI capi;

    public IShaderProgram? ShaderMagicStationCelestialPrismInner { get; private set; }
    public IShaderProgram? ShaderMagicStationCelestialPrismOuter { get; private set; }

    private BlockPos pos;
    private MeshRef? meshref;
    /// <summary>
    /// Reused by every draw: each render method resets it to identity before building its
    /// model-view matrix, so no transform carries over from one layer to the next.
    /// </summary>
    private Matrixf matrixf;
    /// <summary>
    /// Sum of deltaTime added by every outer draw. OnRenderFrame makes three outer draws per frame,
    /// so it grows by three times the frame time, about 0.05 per frame at 60 fps. It feeds u_time,
    /// counter and the spin angle.
    /// </summary>
    private float counter1;

    /// <summary>
    /// Kept so Dispose unregisters from the same stage the constructor registered in.
    /// </summary>
    EnumRenderStage renderstage { get; set; }

    /// <summary>
    /// Sort key among renderers of the same stage; lower values run earlier.
    /// </summary>
    public double RenderOrder { get { return 0.05; } }
    public int RenderRange { get { return 100; } }

    public MagicStationCelestialPrismRendererRM(ICoreClientAPI capi, BlockPos pos)
    {
        this.capi = capi;
        this.pos = pos;

        renderstage = EnumRenderStage.AfterBlit;
        this.capi.Event.RegisterRenderer(this, renderstage, "magicstationcelestialprismrenderer");
        // A single quad serves every layer; size, colour and placement come from uniforms and the
        // model-view matrix.
        MeshData meshData = QuadMeshUtil.GetQuad();
        meshref = capi.Render.UploadMesh(meshData);
        matrixf = new Matrixf();

        // Subscribing to ReloadShader rebuilds both programs after a shader reload; Dispose
        // removes the handlers again.
        capi.Event.ReloadShader += LoadShaderMagicStationCelestialPrismInner;
        capi.Event.ReloadShader += LoadShaderMagicStationCelestialPrismOuter;
        // Called once right away so both programs are assigned before the first frame.
        LoadShaderMagicStationCelestialPrismInner();
        LoadShaderMagicStationCelestialPrismOuter();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // Every guard returns before the active shader is touched, so an early exit leaves the GL
        // program state as it was found.
        if (meshref == null)
        {
            return;
        }
        if (!capi.PlayerReadyFired)
        {
            return;
        }
        // Nothing is drawn while paused, or until the local player's head controller exists.
        if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
        {
            return;
        }

        // The renderer is tied to a position, not to a block instance; while another block
        // occupies that position every frame is skipped.
        var block = capi.World.BlockAccessor.GetBlock(pos);

        // If not the block, cancel.
        if (block is not BlockStationCelestialPrismRM blockStationCelestialPrismRM)
        {
            return;
        }

        // Ensure block entity is the right type
        var blockEntity = capi.World.BlockAccessor.GetBlockEntity(pos);
        if (blockEntity is not BlockEntityStationCelestialPrismRM blockEntityStationCelestialPrismRM)
        {
            return;
        }

        // Check if iut is generating essence
        if (!blockEntityStationCelestialPrismRM.IsGeneratingEssence)
        {
            return;
        }

        // The program that is active when the stage calls in is stopped so this renderer can bind
        // its own, and it is bound again with Use at the end.
        IShaderProgram? prevProg = capi.Render.CurrentActiveShader;
        prevProg?.Stop();

        // These vectors go unchanged into projectilePrimaryColor; components above 1 are not
        // clamped here.
        Vec3f color4Vec3f = new Vec3f(0.0f, 3.6f, 2.9f);
        Vec3f color6Vec3f = new Vec3f(1f, 3.6f, 3.9f);
        Vec3f color7Vec3f = new Vec3f(255f, 255f, 255f);

        var plr = capi.World.Player.Entity;
        var plrPos = plr.Pos;

        // The negative offset shrinks every layer, so the sizes sent are 1.4, 1.65 and 3.65.
        float scale = -0.35f;

        // None of these draws writes depth, so their call order is the order the layers are
        // composited, smallest first. Each call also advances counter1, so the three layers get
        // slightly different spin angles.
        RenderProjectileMagicStationCelestialPrismOuter(1.75f + scale, color7Vec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationCelestialPrismOuter(2f + scale, color6Vec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationCelestialPrismOuter(4f + scale, color4Vec3f, deltaTime, plrPos, true);

        // Offset from the player to the block centre, used here only for the particle range check.
        float distance_x = (float)(pos.X + 0.5f - plrPos.X);
        float distance_y = (float)(pos.Y + 0.5f - plrPos.Y);
        float distance_z = (float)(pos.Z + 0.5f - plrPos.Z);

        // Rune Particles //
        if (blockEntityStationCelestialPrismRM.CurrentUpgradeRunes)
        {
            // Squared distance avoids a square root: particles appear only within 40 blocks. For
            // example, an offset of (30, 0, 30) gives 1800, which is not below 1600, so nothing
            // spawns.
            if (distance_x * distance_x + distance_y * distance_y + distance_z * distance_z < 40 * 40)
            {
                // Alpha is picked from 80 to 127 each frame, because the upper bound of Next is
                // exclusive.
                int ColorParticleTransparency = capi.World.Rand.Next(80, 128);

                // maxPosVec3d holds the block's lower corner and minPosVec3d the corner one block
                // higher on each axis; together they span the block's cube as the spawn area.
                Vec3d maxPosVec3d = new Vec3d(pos.X, pos.Y, pos.Z);
                Vec3d minPosVec3d = new Vec3d(pos.X + 1f, pos.Y + 1f, pos.Z + 1f);

                // Velocity per axis ranges from -0.125 to 0.125 and gravity is off. The size works
                // out between 0.03125 and 0.15625 from the random term.
                capi.World.SpawnParticles(
                    0.02f, // Quantity of particles
                    ColorUtil.ColorFromRgba(140, 140, 1, ColorParticleTransparency), // Color of the Particle
                    maxPosVec3d, // The starting position of the Particle
                    minPosVec3d, // The Ending position of the Particle
                    new Vec3f(-0.5f / 4f, -0.5f / 4f, -0.5f / 4f), // minVelocity/Speed of the Particle
                    new Vec3f(0.5f / 4f, 0.5f / 4f, 0.5f / 4f), // maxVelocity/Speed of the Particle
                    5f, // Lifetime of the Particle
                    0.0f, // Gravity effect
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f, // Scale of the Particle
                    EnumParticleModel.Quad
                );

                // A second, slightly larger quantity in white, with the same alpha, spawn box,
                // motion and size rules.
                capi.World.SpawnParticles(
                    0.03f,
                    ColorUtil.ColorFromRgba(255, 255, 255, ColorParticleTransparency),
                    maxPosVec3d,
                    minPosVec3d,
                    new Vec3f(-0.5f / 4f, -0.5f / 4f, -0.5f / 4f),
                    new Vec3f(0.5f / 4f, 0.5f / 4f, 0.5f / 4f), 5f,
                    0.0f,
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f,
                    EnumParticleModel.Quad
                );
            }
        }

        // Rebinds the program stopped above; if none was active, nothing is rebound.
        prevProg?.Use();
    }

    /// <summary>
    /// Unregisters, frees the mesh and shaders, and removes the ReloadShader subscriptions.
    /// </summary>
    public void Dispose()
    {
        capi.Event.UnregisterRenderer(this, renderstage);
        meshref?.Dispose();
        capi.Event.ReloadShader -= LoadShaderMagicStationCelestialPrismInner;
        capi.Event.ReloadShader -= LoadShaderMagicStationCelestialPrismOuter;
        ShaderMagicStationCelestialPrismInner?.Dispose();
        ShaderMagicStationCelestialPrismOuter?.Dispose();
    }

    /// <summary>
    /// Draws one camera-facing quad through the inner program. Its time uniforms are fixed at zero,
    /// so it neither spins nor reads counter1; only counterSmooth varies with in-world time.
    /// </summary>
    private void RenderProjectileMagicStationCelestialPrismInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        if (meshref == null || matrixf == null)
        {
            return;
        }

        // Depth writes are off so the quad leaves the depth buffer unchanged; they are re-enabled
        // before returning.
        capi.Render.GLDepthMask(false);

        // Requires the inner program to have been assigned by its load method; a null value throws
        // here.
        ShaderMagicStationCelestialPrismInner!.Use();

        int screenWidth = capi.Render.FrameWidth;
        int screenHeight = capi.Render.FrameHeight;
        ShaderMagicStationCelestialPrismInner.Uniform("projectileSize", projectileSize);
        ShaderMagicStationCelestialPrismInner.Uniform("projectilePrimaryColor", rgbcolorVec);
        ShaderMagicStationCelestialPrismInner.Uniform("u_time", 0f);

        ShaderMagicStationCelestialPrismInner.Uniform("rgbaFogIn", capi.Render.FogColor);
        ShaderMagicStationCelestialPrismInner.Uniform("fogMinIn", 0f);
        ShaderMagicStationCelestialPrismInner.Uniform("fogDensityIn", 0f);
        ShaderMagicStationCelestialPrismInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        ShaderMagicStationCelestialPrismInner.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

        // The primary framebuffer's colour texture goes on unit 0 and its depth texture on unit 1,
        // so the shader can sample the scene behind the quad.
        ShaderMagicStationCelestialPrismInner.BindTexture2D(
            "primaryFb",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0],
            0
        );

        ShaderMagicStationCelestialPrismInner.BindTexture2D(
            "depthTex",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId,
            1
        );
        ShaderMagicStationCelestialPrismInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        ShaderMagicStationCelestialPrismInner.Uniform("counter", 0f);
        // In-world milliseconds over 24 give a sine period of about 151 ms, swinging the value
        // between 10 and 30.
        float counterSmooth = 20f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24.0) * 10.0);
        ShaderMagicStationCelestialPrismInner.Uniform("counterSmooth", counterSmooth);
        // Reciprocal frame size; a 1920×1080 frame gives about (0.00052, 0.00093).
        ShaderMagicStationCelestialPrismInner.Uniform("invFrameSize", new Vec2f(1f / screenWidth, 1f / screenHeight));

        matrixf.Identity();
        float distance_x = (float)(pos.X + 0.5f - plrPos.X);
        float distance_y = (float)(pos.Y + 0.5f - plrPos.Y);
        float distance_z = (float)(pos.Z + 0.5f - plrPos.Z);
        matrixf.Translate(distance_x, distance_y, distance_z);
        // Premultiplying by the camera matrix turns the block-centre offset into view space.
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        // Overwriting the upper-left 3×3 with identity drops the camera's rotation but keeps the
        // view-space translation, so the quad always faces the screen.
        matrixf.Values[0] = 1;
        matrixf.Values[1] = 0;
        matrixf.Values[2] = 0;
        matrixf.Values[4] = 0;
        matrixf.Values[5] = 1;
        matrixf.Values[6] = 0;
        matrixf.Values[8] = 0;
        matrixf.Values[9] = 0;
        matrixf.Values[10] = 1;

        matrixf.Scale(1.0f, 1.0f, 1.0f);

        ShaderMagicStationCelestialPrismInner.UniformMatrix("modelViewMatrix", matrixf.Values);
        ShaderMagicStationCelestialPrismInner.Uniform("worldPos", new Vec4f(distance_x, distance_y, distance_z, 0));

        capi.Render.RenderMesh(meshref);

        ShaderMagicStationCelestialPrismInner.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Draws one camera-facing quad through the outer program, spinning in the screen plane by an
    /// angle that grows with counter1. The time uniforms take the same counter1 value.
    /// </summary>
    private void RenderProjectileMagicStationCelestialPrismOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        // Advanced before use, so each call within a frame sees a later time than the call before
        // it.
        counter1 += deltaTime;

        capi.Render.GLDepthMask(false);

        ShaderMagicStationCelestialPrismOuter!.Use();

        int screenWidth = capi.Render.FrameWidth;
        int screenHeight = capi.Render.FrameHeight;
        ShaderMagicStationCelestialPrismOuter.Uniform("projectileSize", projectileSize);
        ShaderMagicStationCelestialPrismOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
        ShaderMagicStationCelestialPrismOuter.Uniform("u_time", counter1);

        ShaderMagicStationCelestialPrismOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
        ShaderMagicStationCelestialPrismOuter.Uniform("fogMinIn", 0f);
        ShaderMagicStationCelestialPrismOuter.Uniform("fogDensityIn", 0f);
        ShaderMagicStationCelestialPrismOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        ShaderMagicStationCelestialPrismOuter.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

        ShaderMagicStationCelestialPrismOuter.BindTexture2D(
            "primaryFb",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0],
            0
        );

        ShaderMagicStationCelestialPrismOuter.BindTexture2D(
            "depthTex",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId,
            1
        );
        ShaderMagicStationCelestialPrismOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        ShaderMagicStationCelestialPrismOuter.Uniform("counter", counter1);
        // The period is 2400·2π ms, roughly 15 s, and the value ranges from 900 to 1100.
        float counterSmooth = 1000f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100.0);
        ShaderMagicStationCelestialPrismOuter.Uniform("counterSmooth", counterSmooth);
        ShaderMagicStationCelestialPrismOuter.Uniform("invFrameSize", new Vec2f(1f / screenWidth, 1f / screenHeight));

        int riftIndex = 0;

        // Calculate Orientation/Rotation
        matrixf.Identity();
        float distance_x = (float)(pos.X + 0.5f - plrPos.X);
        float distance_y = (float)(pos.Y + 0.5f - plrPos.Y);
        float distance_z = (float)(pos.Z + 0.5f - plrPos.Z);
        matrixf.Translate(distance_x, distance_y, distance_z);
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        matrixf.Values[0] = 1;
        matrixf.Values[1] = 0;
        matrixf.Values[2] = 0;
        matrixf.Values[4] = 0;
        matrixf.Values[5] = 1;
        matrixf.Values[6] = 0;
        matrixf.Values[8] = 0;
        matrixf.Values[9] = 0;
        matrixf.Values[10] = 1;

        // Only the Z component is non-zero, so the quad turns within the screen plane. With
        // rotation true and counter1 = 20, the angle is -1 radian.
        Vec3d vec3d;

        if (rotation)
        {
            vec3d = new Vec3d(0.0, 0.0, 0f + counter1 * -0.05f);
        }
        else
        {
            vec3d = new Vec3d(0.0, 0.0, 0f + counter1 * 0.05f);
        }

        // Apply rotation to the matrix
        matrixf.RotateX((float)vec3d.X);
        matrixf.RotateY((float)vec3d.Y);
        matrixf.RotateZ((float)vec3d.Z);

        matrixf.Scale(1.0f, 1.0f, 1.0f);

        ShaderMagicStationCelestialPrismOuter.UniformMatrix("modelViewMatrix", matrixf.Values);
        ShaderMagicStationCelestialPrismOuter.Uniform("worldPos", new Vec4f(distance_x, distance_y, distance_z, 0));
        // This renderer always sends 0.
        ShaderMagicStationCelestialPrismOuter.Uniform("riftIndex", riftIndex);

        capi.Render.RenderMesh(meshref);

        ShaderMagicStationCelestialPrismOuter.Stop();
        capi.Render.GLDepthMask(true);
    }
}
