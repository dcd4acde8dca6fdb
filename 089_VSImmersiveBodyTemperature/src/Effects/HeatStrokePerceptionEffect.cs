/*
 * Client-side heat stroke effect: each frame, unless the game is paused, it reads a strength value
 * synced in the player's watched attributes and passes it to NowActive. It then drives shader
 * uniforms and sways the camera and head from the base class's Intensity. The early return only
 * skips frames where both the synced strength and Intensity are zero or less.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace VS_ImmersiveBodyTemperature.Effects;

public class HeatStrokePerceptionEffect : PerceptionEffect {

    private NormalizedSimplexNoise _noiseGen;
    
    public HeatStrokePerceptionEffect(ICoreClientAPI capi) : base(capi) {
        // A fixed seed of 456 makes the noise sequence the same on every run.
        _noiseGen = NormalizedSimplexNoise.FromDefaultOctaves(3, 2, 0.75, 456L);
    }

    public override void OnBeforeGameRender(float deltaTime) {

        if (capi.IsGamePaused) return;

        float strength = capi.World.Player.Entity.WatchedAttributes.GetFloat("heatstrokeEffectStrength", 0);
        if (strength <= 0 && Intensity <= 0) return;

        NowActive(strength);

        HandleShader();
        HandleMotion();
    }

    private void HandleMotion() {
        
        if (capi.World.Player.Entity.AnimManager.HeadController == null) return;
        
        // Elapsed milliseconds divided by 3000 wrap at 100 and are scaled by pi, so the cycle
        // spans 0 to 100π and repeats every 300 s. For example, 150000 ms gives 50π.
        float moveCycle = (float)(capi.InWorldEllapsedMilliseconds / 3000.0 % 100 * Math.PI);
        // Turns Intensity into a small per-frame angle step; an Intensity of 0.5 gives 0.0005.
        float moveStrength = Intensity / 1000f;

        float pitchMove = (float)((Math.Cos(moveCycle / 1.15) + Math.Cos(moveCycle / 1.35)) * moveStrength / 2.0);
        // The same offset goes to the entity pitch and the mouse pitch, so both move by an equal
        // amount.
        capi.World.Player.Entity.Pos.Pitch += pitchMove;
        capi.Input.MousePitch += pitchMove;
            
        capi.Input.MouseYaw += (float)(
            Math.Sin(moveCycle / 3f) + 
            Math.Sin(moveCycle / 4f) + 
            Math.Sin(moveCycle / 8.0) * 0.2
        ) * moveStrength;

        IHeadController headController = capi.World.Player.Entity.AnimManager.HeadController;

        float randomness = (float)_noiseGen.Noise(capi.InWorldEllapsedMilliseconds, Intensity);

        float pitchCycle = (float)(capi.InWorldEllapsedMilliseconds / 2000.0 % (2 * Math.PI));
        // The offsets are added each frame and scaled by the noise sample, so the head sway varies
        // irregularly.
        headController.PitchOffset += (float)Math.Cos(90 - pitchCycle) * moveStrength * 2 * randomness;

        float yawCycle = (float)(capi.InWorldEllapsedMilliseconds / 3000.0 % (2 * Math.PI));
        headController.YawOffset += (float)Math.Sin(yawCycle) * moveStrength * randomness * 1.5f;
    }

    private void HandleShader() {

        // Doubling before clamping makes each uniform reach 1 at Intensity 0.5; an Intensity of
        // 0.3 gives 0.6.
        capi.Render.ShaderUniforms.ExtraBloom = GameMath.Clamp(Intensity * 2.0f, 0.0f, 1.0f);
        capi.Render.ShaderUniforms.SunlightExtraBrightness = GameMath.Clamp(Intensity * 2.0f, 0.0f, 1.0f);

        capi.Render.ShaderUniforms.PerceptionEffectIntensity = GameMath.Clamp(Intensity * 2f, 0.0f, 1.0f);
        capi.Render.ShaderUniforms.AmbientBloomLevelAdd[3] = GameMath.Clamp(Intensity, 0.0f, 1.0f);
    }

    public override void NowActive(float intensity) {
        base.NowActive(intensity);
        // After the base update, marks this effect's id as the active perception effect for the
        // shaders.
        capi.Render.ShaderUniforms.PerceptionEffectId = PerceptionEffectId;
    }
}
