/*
 * Sets the engine's night-vision shader strength from the player's status effects at the Before
 * stage of each frame. Blindness forces the strength to 0 and night vision sets it to 0.4, with
 * blindness winning when both are active. With neither effect active, a strength this renderer set is reset to 0.
 * Dispose unregisters the renderer once.
 */
using System;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace dravolor.src.client.renderer.overlay;

public class NightVisionOverlayRendererRM
    : IRenderer, IDisposable
{
    public static string NAME { get; } = "NightVisionOverlayRendererRM";

    private readonly ICoreClientAPI capi;
    private readonly StatusEffectsRM StatusEffects = new();
    private bool rendererRegistered;
    private bool nightVisionApplied;

    public double RenderOrder => 0.01;
    public int RenderRange => 1;

    public NightVisionOverlayRendererRM(ICoreClientAPI capi)
    {
        this.capi = capi;
        this.capi.Event.RegisterRenderer(this, EnumRenderStage.Before, NAME);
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

        // The check for blindness comes first so that it overrides night vision.
        if (blind)
        {
            capi.Render.ShaderUniforms.NightVisionStrength = 0f;
            return;
        }

        // Without night vision, a strength this renderer set earlier is cleared here.
        if (!nightVision)
        {
            if (nightVisionApplied)
            {
                capi.Render.ShaderUniforms.NightVisionStrength = 0f;
                nightVisionApplied = false;
            }
            return;
        }

        capi.Render.ShaderUniforms.NightVisionStrength = 0.4f;
        nightVisionApplied = true;
    }

    public void Dispose()
    {
        UnregisterRenderer();
    }

    private void UnregisterRenderer()
    {
        if (!rendererRegistered)
        {
            return;
        }
        capi.Event.UnregisterRenderer(this, EnumRenderStage.Before);
        rendererRegistered = false;
    }
}
