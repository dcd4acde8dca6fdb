using System.Collections.Generic;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Watersheds.Sound;

namespace Watersheds.Patches
{
    [HarmonyPatch(typeof(SystemPlayerSounds))]
    public static class SystemPlayerSoundsPatches
    {
        /// <summary>
        /// Postfix for SystemPlayerSounds.OnAmbientSoundScan.
        /// 
        /// This is called after the game builds its list of ambient sounds. We iterate
        /// through the new sounds and register any stream sounds with our volume manager,
        /// storing their base volume multipliers so we can modulate them.
        /// </summary>
        [HarmonyPatch("OnAmbientSoundScan")]
        [HarmonyPostfix]
        public static void OnAmbientSoundScan_Postfix(
            SystemPlayerSounds __instance,
            List<AmbientSound> newAmbientSounds,
            Dictionary<AmbientSound, AmbientSound> ___ambientSounds,  // Private field injected by Harmony
            ClientMain ___game)                                        // Private field injected by Harmony
        {
            // Any exception inside the postfix is swallowed so the game's ambient scan still
            // finishes.
            try
            {
                // Initialize the sound manager if needed
                if (___game?.api != null)
                {
                    // Runs on every scan, so Initialize must tolerate repeat calls with the same
                    // api.
                    StreamSoundManager.Initialize(___game.api);
                }

                // Process each new ambient sound from this scan
                foreach (var sound in newAmbientSounds)
                {
                    // Is it one of our overridden ambient sounds for stream blocks?
                    if (!BlockWaterAmbientSoundAssetPatch.IsStreamSound(sound))
                    {
                        // Non-stream ambient sounds are left untouched and never enter the volume
                        // manager.
                        continue;
                    }

                    // After the game builds sounds, the AmbientSound.Sound field
                    // contains the loaded sound. We look up the stored AmbientSound
                    // and register it with the global manager for dynamic volume control.
                    if (___ambientSounds.TryGetValue(sound, out var storedSound))
                    {
                        // The stored entry, not the scanned one, holds the loaded Sound, so
                        // registration uses the stored instance as its key.
                        var ambientSound = storedSound;
                        if (ambientSound.Sound == null)
                        {
                            // A stored sound whose Sound is still null cannot have its volume
                            // modulated yet; it is skipped and can register on a later scan.
                            continue;
                        }

                        // The game's VolumeMul is recorded as the base before registering fades
                        // it, so later modulation scales from the game's value rather than
                        // compounding on itself.
                        float gameVolume = ambientSound.VolumeMul;
                        StreamSoundManager.RegisterStreamSound(ambientSound, ambientSound.Sound);
                        StreamSoundManager.UpdateBaseVolume(ambientSound, gameVolume);
                    }
                }

                // Drop entries for sounds that are no longer in the ambient set.
                StreamSoundManager.PruneSounds(___ambientSounds.Keys);
            }
            catch
            {
                // Best-effort hook.  A crash here must not abort the ambient scan.
            }
        }
    }
}
