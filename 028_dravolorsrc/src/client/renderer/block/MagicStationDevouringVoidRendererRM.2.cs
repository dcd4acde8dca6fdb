/*
 * Draws a layered dark effect over a devouring void station block while its block entity reports
 * essence generation, and spawns rune particles when CurrentUpgradeRunes is also set. On
 * construction it registers for the AfterBlit stage, uploads a single quad, loads both shader
 * programs and hooks their load methods to ReloadShader. OnRenderFrame runs the same guards each
 * frame, stops the current shader, issues nine quad draws mixing the inner and outer programs,
 * then restores the previous shader. All draws share one Matrixf, and only the outer draws advance
 * the shared counter1 timer. Dispose releases the registration, mesh, event handlers and programs.
 */
using dravolor.src.common.block.station;
using dravolor.src.common.blockentity.station;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.block;

public partial class MagicStationDevouringVoidRendererRM : IRenderer
{
    public static string NAME { get; } = "MagicStationDevouringVoidRendererRM";

    private ICoreClientAPI capi;

    public IShaderProgram? ShaderMagicStationDevouringVoidInner { get; private set; }
    public IShaderProgram? ShaderMagicStationDevouringVoidOuter { get; private set; }

    private BlockPos pos;
    private MeshRef? meshref;
    /// <summary>
    /// Scratch matrix reset to identity at the start of every draw's transform, so each layer's
    /// placement is independent of earlier layers.
    /// </summary>
    private Matrixf matrixf;
    /// <summary>
    /// Grows by deltaTime on each outer draw. Two outer draws happen per frame, so it rises by
    /// twice the frame time; at 60 fps that is about 0.033 per frame.
    /// </summary>
    private float counter1;

    /// <summary>
    /// Stored so Dispose unregisters from the stage used at registration.
    /// </summary>
    EnumRenderStage renderstage { get; set; }

    /// <summary>
    /// Position among renderers of the same stage; lower values run earlier.
    /// </summary>
    public double RenderOrder { get { return 0.05; } }
    public int RenderRange { get { return 100; } }

    public MagicStationDevouringVoidRendererRM(ICoreClientAPI capi, BlockPos pos)
    {
        this.capi = capi;
        this.pos = pos;

        renderstage = EnumRenderStage.AfterBlit;
        this.capi.Event.RegisterRenderer(this, renderstage, "magicstationdevouringvoidrenderer");
        // One quad is shared by all nine layers, which differ only in uniforms and matrix.
        MeshData meshData = QuadMeshUtil.GetQuad();
        meshref = capi.Render.UploadMesh(meshData);
        matrixf = new Matrixf();

        // Both programs are rebuilt after a shader reload; Dispose removes these handlers.
        capi.Event.ReloadShader += LoadShaderMagicStationDevouringVoidInner;
        capi.Event.ReloadShader += LoadShaderMagicStationDevouringVoidOuter;
        LoadShaderMagicStationDevouringVoidInner();
        // Runs immediately so both programs are assigned before the first frame is drawn.
        LoadShaderMagicStationDevouringVoidOuter();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // Each early return happens before any shader is stopped, so skipped frames leave the GL
        // program state untouched.
        if (meshref == null)
        {
            return;
        }
        if (!capi.PlayerReadyFired)
        {
            return;
        }
        // Skips drawing while paused, or while the local player's head controller is null.
        if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null)
        {
            return;
        }

        // Only the position is stored, so if another block type sits there the frame is skipped.
        var block = capi.World.BlockAccessor.GetBlock(pos);

        // If not the block, cancel.
        if (block is not BlockStationDevouringVoidRM blockStationDevouringVoidRM)
        {
            return;
        }

        // Ensure block entity is the right type
        var blockEntity = capi.World.BlockAccessor.GetBlockEntity(pos);
        if (blockEntity is not BlockEntityStationDevouringVoidRM blockEntityStationDevouringVoidRM)
        {
            return;
        }

        // Check if iut is generating essence
        if (!blockEntityStationDevouringVoidRM.IsGeneratingEssence)
        {
            return;
        }

        // The shader active when the stage calls in is stopped here so the renderer's own programs
        // can be bound, and is bound again at the end.
        IShaderProgram? prevProg = capi.Render.CurrentActiveShader;
        prevProg?.Stop();

        // The inner layers receive an all-zero colour vector; the outer layers receive (255, 0, 0)
        // unclamped.
        Vec3f zeroVec3f = new Vec3f(0f, 0f, 0f);
        Vec3f redVec3f = new Vec3f(255f, 0f, 0f);

        var plr = capi.World.Player.Entity;
        var plrPos = plr.Pos;

        // Subtracted from every size, giving 1.92, 1.70, 1.90, 4.74 and 4.50.
        float scale = 0.5f;

        // Depth is not written, so draws are composited strictly in this call order. Identical
        // calls are issued separately, each sending the same uniforms. Only the two outer calls
        // advance counter1, so those two get different spin angles within the frame.
        RenderProjectileMagicStationDevouringVoidInner(2.42f - scale, zeroVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidInner(2.42f - scale, zeroVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidInner(2.42f - scale, zeroVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidInner(2.20f - scale, zeroVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidOuter(2.40f - scale, redVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidOuter(2.40f - scale, redVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidInner(5.24f - scale, zeroVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidInner(5.00f - scale, zeroVec3f, deltaTime, plrPos, true);
        RenderProjectileMagicStationDevouringVoidInner(5.00f - scale, zeroVec3f, deltaTime, plrPos, true);

        // Block-centre offset from the player, used only for the particle distance check.
        float distance_x = (float)(pos.X + 0.5f - plrPos.X);
        float distance_y = (float)(pos.Y + 0.5f - plrPos.Y);
        float distance_z = (float)(pos.Z + 0.5f - plrPos.Z);

        //// Rune Particles ////
        if (blockEntityStationDevouringVoidRM.CurrentUpgradeRunes)
        {
            // Compares squared distance with 40², so particles show only within 40 blocks. For
            // example, an offset of (20, 10, 30) gives 1400, which passes.
            if (distance_x * distance_x + distance_y * distance_y + distance_z * distance_z < 40 * 40)
            {
                // Alpha is drawn from 80 to 127 each frame; the upper bound of Next is exclusive.
                int ColorParticleTransparency = capi.World.Rand.Next(80, 128);

                // maxPosVec3d is the block's lower corner and minPosVec3d the corner one unit
                // higher on every axis; the two bound the spawn area to the block's cube.
                Vec3d maxPosVec3d = new Vec3d(pos.X, pos.Y, pos.Z);
                Vec3d minPosVec3d = new Vec3d(pos.X + 1f, pos.Y + 1f, pos.Z + 1f);

                // Each velocity axis lies between -0.125 and 0.125 and gravity is zero. The size
                // falls between 0.03125 and 0.15625 depending on the random double.
                capi.World.SpawnParticles(
                    0.02f, // Quantity of particles
                    ColorUtil.ColorFromRgba(1, 1, 140, ColorParticleTransparency), // Color of the Particle
                    maxPosVec3d, // The starting position of the Particle
                    minPosVec3d, // The Ending position of the Particle
                    new Vec3f(-0.5f / 4f, -0.5f / 4f, -0.5f / 4f), // minVelocity/Speed of the Particle
                    new Vec3f(0.5f / 4f, 0.5f / 4f, 0.5f / 4f), // maxVelocity/Speed of the Particle
                    5f, // Lifetime of the Particle
                    0.0f, // Gravity effect
                    (0.0625f + (float)capi.World.Rand.NextDouble() * 0.25f) / 2f, // Scale of the Particle
                    EnumParticleModel.Quad
                );

                // A second, slightly larger quantity with a near-black colour and the same alpha,
                // spawn box, motion and size.
                capi.World.SpawnParticles(
                    0.03f,
                    ColorUtil.ColorFromRgba(1, 1, 1, ColorParticleTransparency),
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

        // Rebinds the program stopped earlier; nothing is rebound if there was none.
        prevProg?.Use();
    }

    /// <summary>
    /// Frees the renderer slot, mesh, shader programs and ReloadShader handlers.
    /// </summary>
    public void Dispose()
    {
        capi.Event.UnregisterRenderer(this, renderstage);
        meshref?.Dispose();
        capi.Event.ReloadShader -= LoadShaderMagicStationDevouringVoidInner;
        capi.Event.ReloadShader -= LoadShaderMagicStationDevouringVoidOuter;
        ShaderMagicStationDevouringVoidInner?.Dispose();
        ShaderMagicStationDevouringVoidOuter?.Dispose();
    }

    /// <summary>
    /// Draws a camera-facing quad through the inner program. Its counter and u_time are fixed at
    /// zero and counter1 is left alone, so this layer does not spin; only counterSmooth changes
    /// over time.
    /// </summary>
    private void RenderProjectileMagicStationDevouringVoidInner(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        if (meshref == null || matrixf == null)
        {
            return;
        }

        // Depth writes are disabled during the draw and restored to true afterwards, so the quad
        // never alters the depth buffer.
        capi.Render.GLDepthMask(false);

        // Assumes the inner program was assigned by its load method; a null value would throw
        // here.
        ShaderMagicStationDevouringVoidInner!.Use();

        int screenWidth = capi.Render.FrameWidth;
        int screenHeight = capi.Render.FrameHeight;
        ShaderMagicStationDevouringVoidInner.Uniform("projectileSize", projectileSize);
        ShaderMagicStationDevouringVoidInner.Uniform("projectilePrimaryColor", rgbcolorVec);
        ShaderMagicStationDevouringVoidInner.Uniform("u_time", 0f);

        ShaderMagicStationDevouringVoidInner.Uniform("rgbaFogIn", capi.Render.FogColor);
        ShaderMagicStationDevouringVoidInner.Uniform("fogMinIn", 0f);
        ShaderMagicStationDevouringVoidInner.Uniform("fogDensityIn", 0f);
        ShaderMagicStationDevouringVoidInner.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        ShaderMagicStationDevouringVoidInner.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

        // Binds the primary framebuffer's colour texture to unit 0 and its depth texture to unit 1
        // for sampling in the shader.
        ShaderMagicStationDevouringVoidInner.BindTexture2D(
            "primaryFb",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0],
            0
        );

        ShaderMagicStationDevouringVoidInner.BindTexture2D(
            "depthTex",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId,
            1
        );
        ShaderMagicStationDevouringVoidInner.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        ShaderMagicStationDevouringVoidInner.Uniform("counter", 0f);
        // Dividing in-world milliseconds by 24 gives a sine period near 151 ms, so the value
        // oscillates between 10 and 30.
        float counterSmooth = 20f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 24.0) * 10.0);
        ShaderMagicStationDevouringVoidInner.Uniform("counterSmooth", counterSmooth);
        // Per-pixel step in texture coordinates; a 1280×720 frame gives about (0.00078, 0.00139).
        ShaderMagicStationDevouringVoidInner.Uniform("invFrameSize", new Vec2f(1f / screenWidth, 1f / screenHeight));

        matrixf.Identity();
        float distance_x = (float)(pos.X + 0.5f - plrPos.X);
        float distance_y = (float)(pos.Y + 0.5f - plrPos.Y);
        float distance_z = (float)(pos.Z + 0.5f - plrPos.Z);
        matrixf.Translate(distance_x, distance_y, distance_z);
        // Premultiplying by the camera matrix brings the block-centre offset into view space.
        matrixf.ReverseMul(capi.Render.CameraMatrixOriginf);

        // Resetting the 3×3 rotation block to identity removes the camera's rotation while keeping
        // its translation, which keeps the quad facing the viewer.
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

        ShaderMagicStationDevouringVoidInner.UniformMatrix("modelViewMatrix", matrixf.Values);
        ShaderMagicStationDevouringVoidInner.Uniform("worldPos", new Vec4f(distance_x, distance_y, distance_z, 0));

        capi.Render.RenderMesh(meshref);

        ShaderMagicStationDevouringVoidInner.Stop();
        capi.Render.GLDepthMask(true);
    }

    /// <summary>
    /// Draws a camera-facing quad through the outer program, spinning it in the screen plane by an
    /// angle proportional to counter1, which also drives the time uniforms.
    /// </summary>
    private void RenderProjectileMagicStationDevouringVoidOuter(float projectileSize, Vec3f rgbcolorVec, float deltaTime, EntityPos plrPos, bool rotation)
    {
        // Incremented first, so the second outer call in a frame sees a larger value than the
        // first.
        counter1 += deltaTime;

        capi.Render.GLDepthMask(false);

        ShaderMagicStationDevouringVoidOuter!.Use();

        int screenWidth = capi.Render.FrameWidth;
        int screenHeight = capi.Render.FrameHeight;
        ShaderMagicStationDevouringVoidOuter.Uniform("projectileSize", projectileSize);
        ShaderMagicStationDevouringVoidOuter.Uniform("projectilePrimaryColor", rgbcolorVec);
        ShaderMagicStationDevouringVoidOuter.Uniform("u_time", counter1);

        ShaderMagicStationDevouringVoidOuter.Uniform("rgbaFogIn", capi.Render.FogColor);
        ShaderMagicStationDevouringVoidOuter.Uniform("fogMinIn", 0f);
        ShaderMagicStationDevouringVoidOuter.Uniform("fogDensityIn", 0f);
        ShaderMagicStationDevouringVoidOuter.Uniform("rgbaAmbientIn", capi.Render.AmbientColor);
        ShaderMagicStationDevouringVoidOuter.Uniform("rgbaLightIn", new Vec4f(1, 1, 1, 1));

        ShaderMagicStationDevouringVoidOuter.BindTexture2D(
            "primaryFb",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].ColorTextureIds[0],
            0
        );

        ShaderMagicStationDevouringVoidOuter.BindTexture2D(
            "depthTex",
            capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary].DepthTextureId,
            1
        );
        ShaderMagicStationDevouringVoidOuter.UniformMatrix("projectionMatrix", capi.Render.CurrentProjectionMatrix);
        ShaderMagicStationDevouringVoidOuter.Uniform("counter", counter1);
        // Sine period of 2400·2π ms, about 15 s, with the value ranging from 900 to 1100.
        float counterSmooth = 1000f + (float)(GameMath.Sin(capi.InWorldEllapsedMilliseconds / 2400.0) * 100.0);
        ShaderMagicStationDevouringVoidOuter.Uniform("counterSmooth", counterSmooth);
        ShaderMagicStationDevouringVoidOuter.Uniform("invFrameSize", new Vec2f(1f / screenWidth, 1f / screenHeight));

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

        // Only Z is non-zero, so the spin stays in the screen plane. For example, counter1 = 10
        // with rotation true gives -0.5 radians, and with rotation false gives +0.5.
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

        ShaderMagicStationDevouringVoidOuter.UniformMatrix("modelViewMatrix", matrixf.Values);
        ShaderMagicStationDevouringVoidOuter.Uniform("worldPos", new Vec4f(distance_x, distance_y, distance_z, 0));
        // Sent as 0 on every call from this renderer.
        ShaderMagicStationDevouringVoidOuter.Uniform("riftIndex", riftIndex);

        capi.Render.RenderMesh(meshref);

        ShaderMagicStationDevouringVoidOuter.Stop();
        capi.Render.GLDepthMask(true);
    }
}
