using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace DarkVision;

public class DarkVisionRenderer : IRenderer
{
    public double RenderOrder => 0.01;
    public int RenderRange => 1;

    private ICoreClientAPI capi;
    private MeshRef meshRef;
    private IShaderProgram shader;
    private IShaderProgram streaksShader;

    private float smoothedLag = 0f;
    private float smoothedBrightness = 0f;

    // Streaks blur — one directional blur shader (darkvision_streaksblur) driven
    // through three shared ping-pong FBOs for every direction.
    private IShaderProgram streaksBlurShader;
    private FrameBufferRef[] streaksFbos = new FrameBufferRef[3]; // seed target plus ping-pong scratch
    private FrameBufferRef streaksCompositeFbo; // accumulates the three directions additively
    private FrameBufferRef streaksSeedFbo;      // holds the seed for compositing
    private int fboWidth, fboHeight;
    private const int NUM_PASSES = 4; // progressive doubling passes: stride = 2^passIndex = 2→4→8→16

    private DarkVisionConfig config;

    public DarkVisionRenderer(ICoreClientAPI capi, DarkVisionConfig config)
    {
        this.capi = capi;
        this.config = config;
        
        // Create fullscreen triangle mesh
        var mesh = CreateFullscreenTriangle();
        meshRef = capi.Render.UploadMesh(mesh);
    }
/// <summary>
/// Updates the stored configuration reference so the renderer uses new settings on
/// the next frame without being re-registered.
/// </summary>
public void UpdateConfig(DarkVisionConfig Config)
{
    this.config = Config;
}

private MeshData CreateFullscreenTriangle()
{
    // The three vertices (−1,−1), (−1,3) and (3,−1) form one triangle that covers the whole [−1,1]
    // clip square. The parts outside are clipped, so a single draw covers the screen.
    MeshData data = new MeshData(3, 1, false, false, true, false)
    {
        xyz = new float[]
        {
            -1f,  -1f,  0f,
            -1f,   3f,  0f,
             3f,  -1f,  0f
        },
        Indices = new int[] { 0, 1, 2 },
        IndicesCount = 3,
        VerticesCount = 3
    };

    return data;
}

    /// <summary>
    /// Creates a single-color-attachment off-screen FBO at the given resolution.
    /// Each call creates its own GL texture via GenTexture.
    /// Uses RGBA16F to preserve HDR values accumulated by the additive blending passes.
    /// </summary>
    private FrameBufferRef CreateFbo(string name, int width, int height)
    {
        RawTexture colorTex = new RawTexture
        {
            Width = width,
            Height = height,
            PixelFormat = EnumTexturePixelFormat.Rgba,
            PixelInternalFormat = EnumTextureInternalFormat.Rgba16f,
            MinFilter = EnumTextureFilter.Linear,
            MagFilter = EnumTextureFilter.Linear,
            WrapS = EnumTextureWrap.ClampToEdge,
            WrapT = EnumTextureWrap.ClampToEdge
        };
        // Each FBO gets its own texture, which is why Dispose deletes ColorTextureIds[0]
        // explicitly before destroying the framebuffer.
        capi.Render.GenTexture(colorTex);

        FramebufferAttrs attrs = new FramebufferAttrs(name, width, height);
        attrs.Attachments = new[]
        {
            new FramebufferAttrsAttachment
            {
                AttachmentType = EnumFramebufferAttachment.ColorAttachment0,
                Texture = colorTex
            }
        };
        return capi.Render.CreateFrameBuffer(attrs);
    }

    /// <summary>
    /// Allocates all off-screen FBOs at half the screen resolution (three streak
    /// FBOs + one composite + one seed). Called after shader programs are loaded.
    /// </summary>
    private bool CreateStreaksFbo()
    {
        try
        {
            // Half-resolution is enough for blur/twinkle and halves VRAM use versus full-res.
            FrameBufferRef primary = capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary];
            // Integer division truncates odd sizes. For example 1921×1081 gives 960×540.
            fboWidth  = primary.Width  / 2;
            fboHeight = primary.Height / 2;

            // Progressive-doubling chain: seed target plus ping-pong scratch.
            for (int i = 0; i < 3; i++)
            {
                streaksFbos[i] = CreateFbo($"darkvision_streaks_{i}", fboWidth, fboHeight);
                // On a partial failure, FBOs created so far are kept. Dispose frees any that are
                // non-null.
                if (streaksFbos[i] == null) return false;
            }
            streaksCompositeFbo = CreateFbo("darkvision_streaks_composite", fboWidth, fboHeight);
            if (streaksCompositeFbo == null) return false;
            streaksSeedFbo = CreateFbo("darkvision_streaks_seed", fboWidth, fboHeight);
            if (streaksSeedFbo == null) return false;

            // The seed FBO has no meaningful prior content; clear it so the first
            // read of it in the streaks pipeline doesn't see driver-initialised garbage.
            capi.Render.ClearFrameBuffer(streaksSeedFbo, new float[] { 0f, 0f, 0f, 0f }, false, true);

            return true;
        }
        catch (Exception ex)
        {
            capi.Logger.Error("[DarkVision] Failed to create FBO: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Draws the fullscreen triangle with a bound shader and stops it afterwards,
    /// without restoring the previously active shader — callers are responsible for that if needed.
    /// Disables depth test and blending for the duration of the draw and restores them.
    /// </summary>
    private void RunFullscreenPass(IShaderProgram prog, Action bindUniforms)
    {
        // Uniforms are bound after Use, because they apply to the program that is in use.
        prog.Use();
        bindUniforms();
        capi.Render.GLDisableDepthTest();
        capi.Render.GlToggleBlend(false);
        capi.Render.RenderMesh(meshRef);
        // Restores blending and depth test to enabled unconditionally, not to their prior state.
        capi.Render.GlToggleBlend(true);
        capi.Render.GLEnableDepthTest();
        prog.Stop();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // Only the desaturation shader is required. The streak chain has its own null checks
        // below, so it is skipped when its resources are missing.
        if (meshRef == null || shader == null) return;

        // ── Exposure smoothing ────────────────────────────────────────────────
        // Frame-rate-independent exponential decay: 1 - e^(-lambda*dt).
        // lambda=15 ≈ 66 ms time constant.
        smoothedLag += (DarkVisionMod.Lag - smoothedLag) * (1f - MathF.Exp(-deltaTime * 15f));

        // Brightness uses a faster time constant (lambda=60 ≈ 16 ms).
        smoothedBrightness += (DarkVisionMod.CurrentMinUnlitBright - smoothedBrightness) * (1f - MathF.Exp(-deltaTime * 60f));
        // Publishes the smoothed value back to DarkVisionMod for other code to read.
        DarkVisionMod.SmoothedMinUnlitBright = smoothedBrightness;

        // 1 = full night, 0 = full day — used by the streaks pass.
        float sunLight = 1f - Math.Clamp(DarkVisionMod.SmoothedSunLight / 8f, 0f, 1f);

        // The desaturation shader runs as an overlay pass over the finished frame,
        // so it needs the scene colour and depth as separate textures.
        FrameBufferRef primaryFb = capi.Render.FrameBuffers[(int)EnumFrameBuffer.Primary];
        int sceneTexId = primaryFb.ColorTextureIds[0];
        int depthTexId = primaryFb.DepthTextureId;

        // Second colour attachment of the Transparent FBO.
        int transparentTexId = capi.Render.FrameBuffers[(int)EnumFrameBuffer.Transparent].ColorTextureIds[1];

        // Snapshot the currently bound shader program before RunFullscreenPass swaps
        // control, so it can be restored at the end of this frame.
        IShaderProgram previousShader = capi.Render.CurrentActiveShader;
        // Stopped before the passes so our programs can run, then re-used at the end of the frame.
        if (previousShader != null)
        {
            previousShader.Stop();
        }

        // Desaturation pass over the finished frame.
        RunFullscreenPass(shader, () =>
        {
            shader.BindTexture2D("primaryScene", sceneTexId, 0);
            shader.BindTexture2D("depthTex", depthTexId, 1);
            // ForcedLag overrides the smoothed value only for this uniform. smoothedLag keeps
            // tracking Lag meanwhile, so removing the override does not cause a jump.
            shader.Uniform("exposureLag", DarkVisionMod.ForcedLag ?? smoothedLag);
            shader.Uniform("exposureMult", DarkVisionMod.ExposureMultiplier);
        });

        // ── Multi-pass ping-pong star pass ─────────────────────────────────────
        // The chain is seeded from the captured glow texture in DarkVisionMod.
        if (streaksBlurShader != null && streaksShader != null && streaksFbos[0] != null && streaksCompositeFbo != null && streaksSeedFbo != null
            && DarkVisionMod.CapturedGlowTexId > 0)
        {
            FrameBufferRef origFb = capi.Render.CurrentFrameBuffer;
            capi.Render.GLDisableDepthTest();
            capi.Render.GlToggleBlend(false);



            // --- Seed pass: capture downsampled glow source into streaksFbos[0] ---
            capi.Render.CurrentFrameBuffer = streaksFbos[0];
            capi.Render.GlViewport(0, 0, fboWidth, fboHeight);
            capi.Render.ClearFrameBuffer(streaksFbos[0], new float[] { 0f, 0f, 0f, 0f }, false, true);

            streaksBlurShader.Use();
            streaksBlurShader.BindTexture2D("prevTex", DarkVisionMod.CapturedGlowTexId, 0);
            streaksBlurShader.BindTexture2D("glowTex", DarkVisionMod.CapturedGlowTexId, 1);
            
            // Silhouette tap inputs: Primary scene colour and depth texture
            streaksBlurShader.BindTexture2D("primaryScene", sceneTexId, 2);
            streaksBlurShader.BindTexture2D("depthTex", depthTexId, 3);

            // Seed map is seedFbo's color[0] from the previous frame.
            streaksBlurShader.BindTexture2D("seedPrevTex", streaksSeedFbo.ColorTextureIds[0], 4);
            streaksBlurShader.BindTexture2D("transparentTex", transparentTexId, 5);

            streaksBlurShader.Uniform("passIndex", 0);  // seed
            streaksBlurShader.Uniform("dirIndex",  0);
            streaksBlurShader.Uniform("stride",    0f);
            streaksBlurShader.Uniform("streaksLength",    config.StreaksLength);
            streaksBlurShader.Uniform("streaksIntensity", config.StreaksIntensity);
            streaksBlurShader.Uniform("sunLight",  sunLight);
            
            capi.Render.RenderMesh(meshRef);
            streaksBlurShader.Stop();

            // Copy the seed from streaksFbos[0] into streaksSeedFbo with a
            // pass-through draw (passIndex = -1) instead of a framebuffer blit.
            capi.Render.CurrentFrameBuffer = streaksSeedFbo;
            capi.Render.GlViewport(0, 0, fboWidth, fboHeight);
            capi.Render.GlToggleBlend(false);

            streaksBlurShader.Use();
            streaksBlurShader.BindTexture2D("prevTex", streaksFbos[0].ColorTextureIds[0], 0);
            streaksBlurShader.Uniform("passIndex", -1);  // passthrough extractor
            // Set to 1 so the copy does not scale the seed, which the seed pass has already
            // weighted.
            streaksBlurShader.Uniform("streaksIntensity", 1.0f);
            capi.Render.RenderMesh(meshRef);
            streaksBlurShader.Stop();

            // Reset composite target once per frame.
            capi.Render.CurrentFrameBuffer = streaksCompositeFbo;
            capi.Render.GlViewport(0, 0, fboWidth, fboHeight);
            // Cleared once per frame and outside the direction loop, so the three directions add
            // up in this FBO. Clearing inside the loop would keep only the last direction.
            capi.Render.ClearFrameBuffer(streaksCompositeFbo, new float[] { 0f, 0f, 0f, 0f }, false, true);
            capi.Render.GlViewport(0, 0, fboWidth, fboHeight);

            for (int dir = 0; dir < 3; dir++)
            {
                // --- Progressive-doubling passes (strictly ping-pong) ---
                // Every pass reads from a different FBO than it writes to, since
                // reading and writing the same FBO in one draw is undefined in GL.
                float stride = 2f;
                // Reset for every direction, so each of the three directions starts from the same
                // seed with strides 2, 4, 8, 16 rather than continuing the previous direction's
                // chain.
                int writeFb = 0; // seed wrote streaksFbos[0]
                
                for (int passIdx = 1; passIdx <= NUM_PASSES; passIdx++)
                {
                    int readFb  = writeFb;
                    // Alternates 2,1,2,1 and never picks 0, so the seed in streaksFbos[0] survives
                    // every pass and each direction can restart from it. With NUM_PASSES = 4 the
                    // reads go 0→2, 2→1, 1→2, 2→1, and the final result lands in FBO 1.
                    writeFb     = (passIdx % 2) + 1; // 2,1,2,1… — pass1 → FBO2, pass2 → FBO1, …
                    capi.Render.CurrentFrameBuffer = streaksFbos[writeFb];
                    capi.Render.ClearFrameBuffer(streaksFbos[writeFb], new float[] { 0f, 0f, 0f, 0f }, false, true);

                    capi.Render.GlToggleBlend(false);
                    streaksBlurShader.Use();
                    streaksBlurShader.BindTexture2D("prevTex", streaksFbos[readFb].ColorTextureIds[0], 0);
                    streaksBlurShader.Uniform("passIndex", passIdx);
                    streaksBlurShader.Uniform("dirIndex",  dir);
                    streaksBlurShader.Uniform("stride",    stride);
                    streaksBlurShader.Uniform("streaksLength",    config.StreaksLength);
                    streaksBlurShader.Uniform("streaksIntensity", config.StreaksIntensity);
                    streaksBlurShader.Uniform("sunLight",  sunLight);
                    capi.Render.RenderMesh(meshRef);
                    streaksBlurShader.Stop();
                    stride *= 2f;
                }

                // writeFb now holds the final pass of this direction. Additive-composite
                // it onto the composite FBO that accumulates across all three directions.
                capi.Render.CurrentFrameBuffer = streaksCompositeFbo;
                capi.Render.GlViewport(0, 0, fboWidth, fboHeight);
                // Glow blending makes this an additive draw onto the composite, which RGBA16F can
                // hold above 1.0.
                capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);
                streaksShader.Use();
                streaksShader.BindTexture2D("streakTex", streaksFbos[writeFb].ColorTextureIds[0], 0);
                // Each direction is added unscaled. The configured intensity is applied once, in
                // the final composite.
                streaksShader.Uniform("streaksIntensity", 1.0f);
                capi.Render.RenderMesh(meshRef);
                streaksShader.Stop();
            }

            capi.Render.CurrentFrameBuffer = origFb;
            // The streak passes left a half-resolution viewport set, so restore the full frame
            // size before drawing onto the original framebuffer.
            capi.Render.GlViewport(0, 0, capi.Render.FrameWidth, capi.Render.FrameHeight);
            capi.Render.GlToggleBlend(true, EnumBlendMode.Glow);

            // --- Composite pass: blend the star composite back onto the native screen ---
            streaksShader.Use();
            streaksShader.BindTexture2D("streakTex", streaksCompositeFbo.ColorTextureIds[0], 0);
            // This is the only place config.StreaksIntensity scales the summed directions.
            streaksShader.Uniform("streaksIntensity", config.StreaksIntensity);
            capi.Render.RenderMesh(meshRef);
            streaksShader.Stop();

            capi.Render.GlToggleBlend(true);
            capi.Render.GLEnableDepthTest();
        }


        // Restore whatever shader was bound before this renderer ran so later
        // draws aren't shaded with our darkvision program.
        if (previousShader != null)
        {
            previousShader.Use();
        }
    }

    public bool LoadShader()
    {
        try
        {
            shader = LoadShaderProgram("darkvision_desat", "darkvisionfx");
            streaksShader = LoadShaderProgram("darkvision_streaks", "streaks");
            streaksBlurShader = LoadShaderProgram("darkvision_streaksblur", "streaksblur");

            // streaksSeedFbo and streaksFbos[*] are allocated after shaders so their
            // sizes match the current screen. If a shader fails to compile we return
            // false first, so CreateStreaksFbo() only runs on success.

            // Clear both FBOs on every shader reload so the first star/composite
            // frame after a re-compile doesn't read stale GPU memory.
            if (streaksSeedFbo != null)
            {
                capi.Render.ClearFrameBuffer(streaksSeedFbo, new float[] { 0f, 0f, 0f, 0f }, false, true);
            }
            if (streaksFbos[0] != null)
            {
                capi.Render.ClearFrameBuffer(streaksFbos[0], new float[] { 0f, 0f, 0f, 0f }, false, true);
            }

            // Any shader that fails to load leaves its field null, and the result is false. A
            // false result from the first load stops Register from creating FBOs or registering.
            return shader != null && streaksShader != null && streaksBlurShader != null;
        }
        catch (Exception ex)
        {
            capi.Logger.Error("[DarkVision] Error loading shaders: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Loads shaders, allocates the off-screen FBOs, and registers the fullscreen
    /// triangle renderer in the AfterBlit stage so the shaders sample the completed
    /// frame from the Primary FBO. The renderer registers once and runs every frame.
    /// </summary>
    public void Register()
    {
        if (!LoadShader())
        {
            capi.Logger.Error("[DarkVision] Failed to load shaders");
            return;
        }

        // Allocate the off-screen FBOs once, after the shaders compile.
        if (!CreateStreaksFbo())
        {
            capi.Logger.Error("[DarkVision] Failed to create FBO");
        }

        capi.Event.ReloadShader += LoadShader;
        capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, null);
    }

    private IShaderProgram LoadShaderProgram(string programName, string assetName)
    {
        IShaderProgram prog = capi.Shader.NewShaderProgram();
        IShader vsh = capi.Shader.NewShader(EnumShaderType.VertexShader);
        IShader fsh = capi.Shader.NewShader(EnumShaderType.FragmentShader);

        IAsset vsSource = capi.Assets.TryGet(new AssetLocation("darkvision:shaders/" + assetName + ".vsh"));
        IAsset fsSource = capi.Assets.TryGet(new AssetLocation("darkvision:shaders/" + assetName + ".fsh"));

        // Missing assets return null before any compile, and the caller treats null as failure.
        if (vsSource == null || fsSource == null)
        {
            capi.Logger.Error("[DarkVision] Could not find shader files for " + assetName);
            return null;
        }

        vsh.Code = vsSource.ToText();
        fsh.Code = fsSource.ToText();
        prog.VertexShader = vsh;
        prog.FragmentShader = fsh;

        // The program is registered under programName before compiling, so it is registered even
        // if compilation fails.
        capi.Shader.RegisterMemoryShaderProgram(programName, prog);

        if (!prog.Compile())
        {
            capi.Logger.Error("[DarkVision] Shader compilation failed for " + assetName);
            return null;
        }

        return prog;
    }

    public void Dispose()
    {
        shader?.Dispose();
        shader = null;

        streaksShader?.Dispose();
        streaksShader = null;

        streaksBlurShader?.Dispose();
        streaksBlurShader = null;

        if (meshRef != null)
        {
            capi.Render.DeleteMesh(meshRef);
            meshRef = null;
        }

        for (int i = 0; i < 3; i++)
        {
            if (streaksFbos[i] != null)
            {
                // Reads the texture id while the framebuffer ref is still valid, then destroys the
                // framebuffer.
                capi.Render.GLDeleteTexture(streaksFbos[i].ColorTextureIds[0]);
                capi.Render.DestroyFrameBuffer(streaksFbos[i]);
                streaksFbos[i] = null;
            }
        }
        if (streaksCompositeFbo != null)
        {
            capi.Render.GLDeleteTexture(streaksCompositeFbo.ColorTextureIds[0]);
            capi.Render.DestroyFrameBuffer(streaksCompositeFbo);
            streaksCompositeFbo = null;
        }
        if (streaksSeedFbo != null)
        {
            capi.Render.GLDeleteTexture(streaksSeedFbo.ColorTextureIds[0]);
            capi.Render.DestroyFrameBuffer(streaksSeedFbo);
            streaksSeedFbo = null;
        }

        // Detaches from the reload event so LoadShader no longer runs after its resources are
        // gone.
        capi.Event.ReloadShader -= LoadShader;
        capi.Event.UnregisterRenderer(this, EnumRenderStage.AfterBlit);
    }
}
