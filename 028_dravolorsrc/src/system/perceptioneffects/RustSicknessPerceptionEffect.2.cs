/*
 * Sways the player's camera, head and first-person hands while the watched rust-sickness timer
 * attribute is present and non-zero. Each frame OnBeforeGameRender sets shader uniforms, eases
 * Intensity and derives the phase accum from in-world time. ApplyToFpHand then reuses that phase,
 * which was halved at the end of the frame.
 */
using System;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

using Vintagestory.ServerMods;

namespace dravolor.src.system.perceptioneffects;

public class RustSicknessPerceptionEffect : PerceptionEffect
{
    private float accum;
    private float accum1s;
    private float targetIntensity;

    public RustSicknessPerceptionEffect(ICoreClientAPI capi) : base(capi)
    {
    }

    public override void OnBeforeGameRender(float dt)
    {
        if (!capi.PlayerReadyFired) return;

        if (capi.IsGamePaused || capi.World.Player.Entity.AnimManager.HeadController == null) return;

        // Both checks stop the effect: a missing attribute or a timer of zero leaves the view
        // untouched.
        if (!capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm")) return;

        if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-debuff-rustsickness-timer_rm") && capi.World.Player.Entity.WatchedAttributes.GetInt("entitybehavior-debuff-rustsickness-timer_rm") == 0) return;

        float level = capi.Settings.Float.Get("instabilityWavingStrength");
        // Intensity is reset from the setting every frame, so the easing below only applies within
        // this frame; a setting of 1 gives 0.2.
        Intensity = level * 0.2f;

        // Sepia and extra contrast are applied only for weak waving settings of 0.5 or less.
        if (level <= 0.5f)
        {
            capi.Render.ShaderUniforms.SepiaLevel = 6f;
            capi.Render.ShaderUniforms.ExtraContrastLevel = 1f;
        }
        capi.Render.ShaderUniforms.PerceptionEffectIntensity = Intensity;
        accum1s += dt;
        if (accum1s > 1)
        {
            accum1s = 0f;
            // Before the first full second the target stays 0, so Intensity is pulled down by
            // Intensity·dt/3.
            targetIntensity = 0.2f;
        }
        Intensity += (targetIntensity - Intensity) * dt / 3;


        // The phase is time in units of 3 seconds, wrapped to 0–100, then scaled by π, giving 0 to
        // 100π.
        accum = (float)(capi.InWorldEllapsedMilliseconds / 3000.0 % 100 * Math.PI);

        // A setting of 1 gives 0.2/250 = 0.0008 as the amplitude scale.
        float intensity = Intensity / 250;
        float pitchoffset = (float)(Math.Cos(accum / 1.15) + Math.Cos(accum / 1.35f)) * intensity / 2f;

        capi.World.Player.Entity.Pos.Pitch += pitchoffset;
        // Pitch is added to both entity and mouse so the next mouse update does not undo it.
        capi.Input.MousePitch += pitchoffset;

        capi.Input.MouseYaw += (float)(Math.Sin(accum / 1.1) + Math.Sin(accum / 1.5f) + Math.Sin(accum / 5f) * 0.2f) * intensity;

        if (!capi.Input.MouseGrabbed)
        {
            capi.World.Player.Entity.Pos.Yaw = capi.Input.MouseYaw;
        }

        IHeadController hc = capi.World.Player.Entity.AnimManager.HeadController;
        hc.YawOffset = (float)(Math.Cos(accum / 1.12) + Math.Cos(accum / 1.2f) + Math.Cos(accum / 4f) * 0.2f) * intensity * 60f;
        // Halving the phase slows the head pitch sway and leaves the halved phase for
        // ApplyToFpHand.
        accum /= 2;
        hc.PitchOffset = (float)(Math.Sin(accum / 1.12) + Math.Sin(accum / 1.2f) + Math.Sin(accum / 4f) * 0.2f) * intensity * 30f;
    }

    public override void ApplyToFpHand(Matrixf modelMat)
    {
        float intensity = Intensity / 10f;

        modelMat.Translate(GameMath.Sin(accum) * intensity, GameMath.Sin(accum) * 1.2 * intensity, 0.0);
        modelMat.RotateX(GameMath.Cos(accum * 0.8f) * (intensity));
        modelMat.RotateZ(GameMath.Cos(accum * 1.1f) * (intensity));
    }

    public override void ApplyToTpPlayer(EntityPlayer entityPlr, float[] modelMatrix, float? playerIntensity = null)
    {
        IClientPlayer player = entityPlr.Player as IClientPlayer;
        if (player != null && entityPlr.AnimManager.Animator != null && (player.CameraMode != EnumCameraMode.FirstPerson || player.ImmersiveFpMode))
        {
            return;
        }
    }

    public override void NowActive(float intensity)
    {
        base.NowActive(intensity);
    }
}
