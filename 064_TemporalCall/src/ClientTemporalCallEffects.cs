using HarmonyLib;
using System;
using TemporalCall.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace TemporalCall
{
    /// <summary>
    /// Client-only mod system that plays the warning's visuals and music hold as a renderer.
    /// Effects start on the first frame after OnWarning and last Duration seconds, with a fade at
    /// each end.
    /// </summary>
    public class ClientTemporalCallEffects : ModSystem, IRenderer, IDisposable
    {
        ICoreClientAPI capi;
        AmbientModifier fogMod;
        byte effectType;

        private const float Duration = 28f; //Duration of the visual effects in seconds.
        private const float FadeTime = 10f; //Seconds over which the effects fade in and out.

        bool effectActive = false;
        float remainingSeconds = 0f;

        private const float MusicFadeDuration = 5f; //Seconds to fade level music out when Temporal Call effects begin.
        private MusicTrack heldTrack;
        private float heldTrackOldPriority = 1f;
        private bool musicHeld = false;
        private bool awaitingVisualStart = false; // Visual effects start on the next rendered frame.
        private bool fogBound = false;
        // Whether the music-block patch has already been applied.
        private static bool harmonyPatched = false;

        // Music ducking, matching the Rift Tyrant's awareness dampening
        // effect (0.1 volume, fade over the music fade duration, hold while active).
        private const float DuckTargetVolume = 0.1f; // 10% of original volume while ducked.
        private float duckElapsed = 0f;
        private bool levelDuckActive = false;

        // Gets whatever sound is currently playing as the level's music track, by way of
        // the IMusicTrack abstraction, looking up its sound by reflection.
        ILoadedSound GetCurrentMusicSound()
        {
            // Null when there is no client API yet or when no music is playing, and then there is
            // nothing to duck.
            IMusicTrack track = capi?.CurrentMusicTrack;
            if (track == null) return null;

            Type t = track.GetType();

            // Should handle most mods...
            System.Reflection.PropertyInfo prop = t.GetProperty("Sound",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The type is checked before casting, so a track whose "Sound" member is some other
            // type falls through rather than throwing.
            if (prop != null && typeof(ILoadedSound).IsAssignableFrom(prop.PropertyType))
                return (ILoadedSound)prop.GetValue(track);

            // Should handle some mods that aren't quite so sound (ha) about it...
            System.Reflection.FieldInfo field = t.GetField("Sound",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?? t.GetField("sound",
                    System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null && typeof(ILoadedSound).IsAssignableFrom(field.FieldType))
                return (ILoadedSound)field.GetValue(track);

            // Null means no sound could be found, and callers then skip the volume change.
            return null;
        }

        /// <summary>
        /// Runs in the Before stage so that the fog weights and shader uniforms are set before the
        /// world is drawn.
        /// </summary>
        public double RenderOrder => 1;
        public int RenderRange => 99;

        // Started by TemporalCallModSystem, which hands it the warnings; the host does not start it a second time.
        public override bool ShouldLoad(EnumAppSide forSide) => false;

        public override void StartClientSide(ICoreClientAPI api)
        {
            base.StartClientSide(api);
            capi = api;

            TemporalCallConfig.LoadOrCreate(api);

            // Gives us the fog "ingredients".
            fogMod = new AmbientModifier()
            {
                AmbientColor = new Vintagestory.API.MathTools.WeightedFloatArray(new float[] { 0.6f, 0.45f, 0.3f, 1f }, 0f),
                FogColor = new Vintagestory.API.MathTools.WeightedFloatArray(new float[] { 0.6f, 0.45f, 0.3f, 1f }, 0f),
                FogDensity = new Vintagestory.API.MathTools.WeightedFloat(
                    TemporalCallConfig.FogDensityApproaching, 0f
                )
            }.EnsurePopulated();

            // Lights up the fog and the rest of it...
            api.Event.RegisterRenderer(this, EnumRenderStage.Before, "temporalcalleffects");
            // The static flag keeps the patch from being applied twice when the mod system starts
            // again in the same process, for example on rejoining a world.
            if (!harmonyPatched)
            {
                TemporalCallHarmonyBootstrap.EnsurePatched();
                harmonyPatched = true;
            }
        }

        // Starts the warning sequence: holds the level music and queues the visual effects.
        public void OnWarning(WarningPacket pkt)
        {
            // The type is kept so that each frame can pick the Imminent or Approaching strength
            // values.
            effectType = pkt.Type;
            // Only the flags are set here. The render thread then flips the effect on, so a warning
            // that arrives mid-effect restarts the effect on the next frame, keeping the music hold.
            awaitingVisualStart = true;
            remainingSeconds = 0f;
            effectActive = false;

            IMusicTrack track = capi?.CurrentMusicTrack;
            // The duck is reset on every warning. Nothing here turns it back on, so the ramp in
            // OnRenderFrame runs only if something else sets levelDuckActive.
            levelDuckActive = false;
            duckElapsed = 0f;

            // Fades the level music out as soon as the warning arrives...
            track?.FadeOut(MusicFadeDuration, null);

            // And then, holds the level music element until the effects end.
            if (track is MusicTrack mt)
            {
                // Saved so the priority can be restored later. A saved value of zero or less is
                // restored as 1.
                if (!musicHeld || heldTrack != mt) heldTrackOldPriority = mt.Priority;
                heldTrack = mt;
                // Since we're bypassing the music engine's normal rules with the line right above vvvv,
                // we'll manually handle stopping and pausing music ourselves.
                mt.ForceActive = true;
                // Prevents any other regular music from kicking us out.
                mt.Priority = 9999f;
                // This records that ForceActive and Priority were changed, so the end-of-effect
                // block knows to undo them.
                musicHeld = true;
            }
            else
            {
                // Only a MusicTrack has ForceActive and Priority. Other track types are faded but
                // not held.
                musicHeld = false;
                heldTrack = null;
            }

            // Block music until the effects end
            TemporalCallRuntime.BlockMusic = true;
        }

        public void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            if (capi == null) return;

            // The start is deferred to this frame so that fog binding and timers change only on
            // the render thread.
            if (!effectActive && awaitingVisualStart)
            {
                effectActive = true;
                remainingSeconds = Duration;
                awaitingVisualStart = false;
                // fogBound prevents the modifier being added again under the same key when an
                // effect restarts before cleanup.
                if (!fogBound && fogMod != null)
                {
                    capi.Ambient.CurrentModifiers["temporalcalleffects"] = fogMod;
                    fogBound = true;
                }
            }

            if (effectActive)
            {
                // remainingSeconds counts down from Duration. Reaching zero or below runs the
                // cleanup exactly once, because effectActive is cleared there.
                remainingSeconds -= dt;

                // Still winds the music down (to match the Rift Tyrant vibes)
                if (levelDuckActive)
                {
                    duckElapsed += dt;
                    // Example: at 2.5 s into a 5 s fade, ramp is 0.5, eased is 0.5 and vol is 1 -
                    // 0.9*0.5 = 0.55. At 5 s and after, vol stays at 0.1.
                    float ramp = GameMath.Clamp(duckElapsed / MusicFadeDuration, 0f, 1f);
                    float eased = ramp * ramp * (3f - 2f * ramp); //Smoothstep, essentially
                    float vol = 1f + (DuckTargetVolume - 1f) * eased;
                    ILoadedSound duckSnd = GetCurrentMusicSound();
                    // The sound is looked up again every frame because the current track can
                    // change or be disposed while ducking.
                    if (duckSnd != null && !duckSnd.IsDisposed)
                        duckSnd.SetVolume(vol);
                }


                // The cleanup order puts uniforms and shake back to zero before the music hold is
                // released and the block lifted.
                if (remainingSeconds <= 0f)
                {
                    effectActive = false;
                    // Wipe everything...
                    capi.Ambient.CurrentModifiers.Remove("temporalcalleffects");
                    fogBound = false;
                    capi.Render.ShaderUniforms.GlobalWorldWarp = 0f;
                    capi.Render.ShaderUniforms.GlitchStrength = 0f;
                    capi.Render.ShaderUniforms.GlitchWaviness = 0f;
                    // A reduction of 1 clears the whole shake that was added during the effect.
                    capi.World.ReduceCameraShake(1f);
                    // Stops any looping bass that may have been running...
                    capi.ModLoader.GetModSystem<TemporalCallModSystem>(true)
                        .clientFx?.StopLoopingBass();


                    // Restores music track status to where it was before we held it.
                    if (musicHeld && heldTrack != null)
                    {
                        heldTrack.ForceActive = false;
                        // This puts back the priority saved in OnWarning, so other music can take
                        // over again.
                        heldTrack.Priority = heldTrackOldPriority <= 0f ? 1f : heldTrackOldPriority;
                    }
                    heldTrack = null;
                    musicHeld = false;
                    heldTrackOldPriority = 1f;

                    // And then, fade the music volume back to 100%.
                    if (levelDuckActive)
                    {
                        ILoadedSound snd = GetCurrentMusicSound();
                        if (snd != null && !snd.IsDisposed)
                        {
                            // FadeTo can throw on some sound implementations. In that case the
                            // volume is set straight to full, so the music is never left ducked.
                            try { snd.FadeTo(1.0, MusicFadeDuration, _ => { }); }
                            catch { snd.SetVolume(1f); }
                        }
                        levelDuckActive = false;
                    }


                    // This is cleared last, after the held track is released, so that blocked
                    // music is not resumed while the track is still forced active.
                    TemporalCallRuntime.BlockMusic = false;

                }
                else
                {
                    // Example with Duration 28 and FadeTime 10: at 5 s elapsed the weight is 0.5,
                    // from 10 s to 18 s it is 1, and at 24 s (4 s left) it is 0.4.
                    float elapsedTime = Duration - remainingSeconds;

                    float fadeIn = (float)Math.Min(1f, elapsedTime / FadeTime);        //0→1 over FadeTime
                    float fadeOut = (float)Math.Min(1f, remainingSeconds / FadeTime);   //1→0 over FadeTime
                    // The fade-in and fade-out windows do not overlap while Duration is at least
                    // twice FadeTime.
                    float weight = Math.Min(fadeIn, fadeOut);                          //Smaller of the two is used hereafter...

                    float shakeStrength = effectType == (byte)WarningEffectType.Imminent
                        ? TemporalCallConfig.ShakeStrengthImminent
                        : TemporalCallConfig.ShakeStrengthApproaching;

                    // This uses shakeStrength before the funny-mode multipliers below are applied,
                    // so those multipliers change only the waviness.
                    capi.World.SetCameraShake(weight * shakeStrength);

                    float fogDensity = effectType == (byte)WarningEffectType.Imminent
                        ? TemporalCallConfig.FogDensityImminent
                        : TemporalCallConfig.FogDensityApproaching;
                    float worldWarp = effectType == (byte)WarningEffectType.Imminent
                        ? TemporalCallConfig.WorldWarpImminent
                        : TemporalCallConfig.WorldWarpApproaching;
                    float glitchStrength = effectType == (byte)WarningEffectType.Imminent
                        ? TemporalCallConfig.GlitchStrengthImminent
                        : TemporalCallConfig.GlitchStrengthApproaching;
                    float glitchWaviness = effectType == (byte)WarningEffectType.Imminent
                        ? TemporalCallConfig.GlitchWavinessImminent
                        : TemporalCallConfig.GlitchWavinessApproaching;

                    if (TemporalCallConfig.FunnyModeEnabled)
                    {
                        if (effectType == (byte)WarningEffectType.Approaching)
                        {
                            glitchWaviness *= 16;
                            shakeStrength *= 6;
                        }
                        else
                        {
                            glitchWaviness *= 32;
                            shakeStrength *= 12;
                        }
                    }


                    if (fogMod != null)
                    {
                        // The density is set each frame so that an Imminent warning replaces the
                        // Approaching density the modifier was built with.
                        fogMod.FogDensity.Value = fogDensity;
                        fogMod.AmbientColor.Weight = weight;
                        fogMod.FogColor.Weight = weight;
                        fogMod.FogDensity.Weight = weight;
                    }

                    capi.Render.ShaderUniforms.GlobalWorldWarp = weight * worldWarp;
                    capi.Render.ShaderUniforms.GlitchStrength = weight * glitchStrength;
                    capi.Render.ShaderUniforms.GlitchWaviness = weight * glitchWaviness;

                }
            }
        }


    }


}
