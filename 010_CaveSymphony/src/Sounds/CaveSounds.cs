/*
 * Drives one looping ambient hum whose volume follows a target passed in on each UpdateAmbient
 * call, easing toward it and stopping the loop once it falls to a near-silent level. StartLoop
 * picks which hum to play, reusing the previous pick when a new loop begins soon after the last
 * one. FadeOutCurrentHum and StartHumFadeIn skip the easing and use the sound's own fades instead.
 * All methods share ambientSound and vol, so a null ambientSound means no loop is playing, and the
 * next positive target starts one.
 */
using System;
using System.Collections.Generic;
using CaveSymphony.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace CaveSymphony.Sounds
{
    public class CaveSounds
    {
        private readonly ICoreClientAPI api;
        private ILoadedSound ambientSound;
        private const float STOP_THRESHOLD = 0.01f; 
        private readonly List<AssetLocation> hums = new List<AssetLocation>();
        int? lastIdx = null;
        long lastExit = -1;
        float vol = 0f;

        public CaveSounds(ICoreClientAPI api)
        {
            this.api = api;
            foreach (var path in CavesystemsConfig.HumAssetPaths)
                hums.Add(new AssetLocation("cavesymphony", path));
        }

        public void UpdateAmbient(float target, float dt)
        {
            // If loading fails, ambientSound stays null and the start is tried again on the next
            // call with a positive target.
            if (target > 0 && ambientSound == null) StartLoop();

            float tau = target > vol ? CavesystemsConfig.FadeInTime : CavesystemsConfig.FadeOutTime;
            // Easing step: with dt 0.05 and tau 2, a is 0.025, so vol moves from 0 toward a target
            // of 1 by 0.025. A zero tau with positive dt gives infinity, which the cap turns into
            // an immediate jump.
            float a = dt / tau;
            if (a > 1) a = 1;
            vol += (target - vol) * a;
            vol = Math.Clamp(vol, 0, CavesystemsConfig.MaxVolume);


            if (ambientSound != null)
            {
                // A loop started earlier in the same call is torn down here while vol is still at
                // or below the threshold. It restarts on later calls as vol grows.
                if (vol <= STOP_THRESHOLD)
                {
                    if (CavesystemsConfig.EnableLogging)
                        api.Logger.Debug("[CaveSound] Volume ≤ threshold → stopping loop");

                    ambientSound.Stop();
                    ambientSound.Dispose();
                    ambientSound = null;
                }
                else
                {
                    ambientSound.SetVolume(vol);
                    if (CavesystemsConfig.EnableLogging)
                        api.Logger.Debug($"[CaveSound] Volume={vol:0.00}");
                }
            }
        }

        private void StartLoop()
        {
            long now = api.World.ElapsedMilliseconds;
            int idx;
            // The cooldown is measured from the previous StartLoop call, because lastExit is
            // stamped at each start below.
            if (lastIdx.HasValue && now - lastExit < CavesystemsConfig.CooldownMs)
            {
                idx = lastIdx.Value;
                if (CavesystemsConfig.EnableLogging)
                    api.Logger.Debug($"[CaveSound] Cooldown → replaying hum #{idx}");
            }
            else
            {
                idx = api.World.Rand.Next(hums.Count);
                lastIdx = idx;
                if (CavesystemsConfig.EnableLogging)
                    api.Logger.Debug($"[CaveSound] Picked new hum #{idx}");
            }

            lastExit = now;

            var sp = new SoundParams
            {
                Location = hums[idx],
                ShouldLoop = true,
                DisposeOnFinish = false,
                Volume = vol,
                Range = 16,
                SoundType = EnumSoundType.Ambient
            };

            ambientSound = api.World.LoadSound(sp);
            if (ambientSound == null)
            {
                if (CavesystemsConfig.EnableLogging)
                    api.Logger.Warning("[CaveSound] Failed to load hum");
                return;
            }
            if (CavesystemsConfig.EnableLogging)
                api.Logger.Debug("[CaveSound] Starting loop");

            ambientSound.Start();
        }

        public void FadeOutCurrentHum()
        {
            if (ambientSound == null) return;
            var fading = ambientSound;
            ambientSound.FadeOut(8f, snd =>
            {
                // A newer loop may have replaced this one during the 8-second fade, and this check
                // keeps the callback from disposing it.
                if (ambientSound != fading) return;
                snd.Stop();
                snd.Dispose();
                ambientSound = null;
            });
        }


        public void StartHumFadeIn(float fadeInSeconds)
        {
            // Tear down any leftover sound first, so that “vol” goes back to 0
            if (ambientSound != null)
            {
                ambientSound.Stop();
                ambientSound.Dispose();
                ambientSound = null;
                // vol is reset only when a sound existed; otherwise the new loop is created with
                // whatever vol already holds before being set to silence below.
                vol = 0f;
            }

            // Spin up a brand‐new loop (ambientSound is null here, so
            // StartLoop() creates a new one with Volume=vol):
            StartLoop();

            // Immediately fade the new loop in over the specified seconds:
            if (ambientSound != null)
            {
                // Start the fade from silence:
                ambientSound.SetVolume(0f);

                ambientSound.FadeIn(fadeInSeconds, _ => { });
            }
        }
    }
}
