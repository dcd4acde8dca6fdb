/*
 * Tints the whole screen while night vision is active and blindness is not. The constructor
 * uploads a quad spanning the clip-space square and registers for AfterBlit. Each frame,
 * OnRenderFrame stops any active shader and RenderColorShift draws the quad with the color-shift
 * shader, which samples the main framebuffer. Finally blocks restore the depth mask and the
 * previous shader even if drawing throws. Dispose unregisters the renderer and frees the quad
 * mesh.
 */
using System;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace dravolor.src.client.renderer.overlay;

public class NightVisionColorShiftOverlayRendererRM
    : IRenderer, IDisposable
{
    public static string NAME { get; } = "NightVisionColorShiftRendererRM";

    private readonly ICoreClientAPI capi;
    private readonly StatusEffectsRM StatusEffects = new();
    private MeshRef fullscreenQuadMesh;
    private bool rendererRegistered;
    private IShaderProgram ShaderColorShift => ModSystemShaderRegistryRM.ShaderNightVisionColorShift1;

    /// <summary>
    /// Ordered at 0.01 within AfterBlit.
    /// </summary>
    public double RenderOrder => 0.01;
    public int RenderRange => 1;

    public NightVisionColorShiftOverlayRendererRM(ICoreClientAPI capi)
    {
        this.capi = capi;
        fullscreenQuadMesh = CreateFullscreenQuad();
        this.capi.Event.RegisterRenderer(this, EnumRenderStage.AfterBlit, NAME);
        rendererRegistered = true;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        EntityPlayer playerEntity = capi.World?.Player?.Entity;
        if (!capi.PlayerReadyFired ||
            playerEntity == null)
        {
            return;
        }

        bool nightVision = StatusEffects.IsEffectActive(playerEntity, ESpellNames.nightvision1.ToString());
        bool blind = StatusEffects.IsEffectActive(playerEntity, ESpellNames.blind.ToString());

        // Blindness takes precedence, so no tint is drawn while it is active.
        if (!nightVision || blind)
        {
            return;
        }

        IShaderProgram prevShader = capi.Render.CurrentActiveShader;
        // Set only when a shader was stopped, so Use is called again only on that one.
        bool shaderActive = false;

        try
        {
            if (prevShader != null)
            {
                prevShader.Stop();
                shaderActive = true;
            }

            RenderColorShift();
        }
        finally
        {
            if (shaderActive)
            {
                prevShader.Use();
            }
        }
    }

    private void RenderColorShift()
    {
        IShaderProgram prog = ShaderColorShift;
        MeshRef quadRef = fullscreenQuadMesh;

        if (prog == null || quadRef == null) return;

        // Ensures Stop is called only on a program that was put in use.
        bool started = false;
        capi.Render.GLDepthMask(false);

        try
        {
            prog.Use();
            started = true;

            // Fixed tint multipliers and a strength of 0.9 sent to the shader.
            Vec3f tintColor = new Vec3f(1.02f, 0.76f, 1.34f);

            prog.BindTexture2D("primaryFb", capi.Render.FrameBuffers[0].ColorTextureIds[0]);
            prog.Uniform("effectStrength", 0.9f);
            prog.Uniform("tintColor", tintColor);

            capi.Render.RenderMesh(quadRef);
        }
        finally
        {
            if (started)
            {
                prog.Stop();
            }
            capi.Render.GLDepthMask(true);
        }
    }

    private MeshRef CreateFullscreenQuad()
    {
        // Capacity for 4 vertices and 6 indices.
        MeshData quad = new(4, 6, false, true, false, false);
        // Corners from -1 to 1 cover the full clip-space square, with UVs running 0 to 1 across it
        // and two triangles, 0-1-2 and 0-2-3.
        quad.xyz = new float[]
        {
            -1f, -1f, 0f,  1f, -1f, 0f,  1f,  1f, 0f,
            -1f,  1f, 0f
        };
        quad.Uv = new float[]
        {
            0f, 0f,
            1f, 0f,
            1f, 1f,
            0f, 1f
        };
        quad.Indices = new int[] { 0, 1, 2, 0, 2, 3 };
        quad.VerticesCount = 4;
        quad.IndicesCount = 6;

        return capi.Render.UploadMesh(quad);
    }

    public void Dispose()
    {
        UnregisterRenderer();
        // The mesh is freed after unregistering and the field is nulled, so RenderColorShift draws
        // nothing afterwards.
        fullscreenQuadMesh?.Dispose();
        fullscreenQuadMesh = null;
    }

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
