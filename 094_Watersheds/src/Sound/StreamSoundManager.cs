using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
using Watersheds.Config;

namespace Watersheds.Sound
{
    /// <summary>
    /// Manages active LoadedSound instances for stream ambient sounds.
    /// Applies low-pass filtering and volume-based distance attenuation
    /// for smooth falloff over the configured range.
    /// </summary>
    public static class StreamSoundManager
    {
        /// <summary>Info about a tracked stream sound.</summary>
        public class StreamSoundInfo
        {
            public ILoadedSound Sound { get; set; }
            public AmbientSound AmbientSound { get; set; }
            public float BaseVolume { get; set; }
        }

        /// <summary>Currently active stream sounds, keyed by AmbientSound.</summary>
        private static readonly Dictionary<AmbientSound, StreamSoundInfo> ActiveStreamSounds = new();

        /// <summary>Reusable buffer to avoid per-tick allocation.</summary>
        private static readonly List<AmbientSound> staleKeys = new();

        /// <summary>Initialize the manager and register tick listener.</summary>
        public static void Initialize(ICoreClientAPI api)
        {
            // Repeat calls after the first are ignored, so only one tick listener is ever
            // registered until Dispose clears the flag.
            if (initialized || api == null) return;

            clientApi = api;
            // Every 250 ms, all tracked sounds have their filtering and distance volume
            // recomputed.
            api.Event.RegisterGameTickListener(_ => UpdateSounds(), 250);

            initialized = true;
        }

        /// <summary>
        /// Register a stream sound after it is loaded.
        /// </summary>
        public static void RegisterStreamSound(AmbientSound ambientSound, ILoadedSound sound)
        {
            if (ambientSound == null || sound == null || sound.IsDisposed) return;
            // Without a stream sound config section nothing is tracked, and UpdateSounds makes the
            // same check.
            if (WatershedsConfigAccess.InstanceOrNull?.StreamSound == null) return;

            // BaseVolume holds the unattenuated VolumeMul at registration; attenuation always
            // scales this value, never the already faded VolumeMul.
            var info = new StreamSoundInfo
            {
                Sound = sound,
                AmbientSound = ambientSound,
                BaseVolume = ambientSound.VolumeMul
            };
            // Registering the same AmbientSound again replaces its entry rather than adding a
            // duplicate.
            ActiveStreamSounds[ambientSound] = info;

            // Set initial low-pass filtering.
            float lowPassFactor = Math.Max(
                WatershedsConfigAccess.STREAM_SOUND_LOWPASS_BASE,
                WatershedsConfigAccess.STREAM_SOUND_LOWPASS_MINIMUM
            );
            // Indoor dampening is not applied here, so a new sound starts at the base filter until
            // the next tick.
            sound.SetLowPassfiltering(lowPassFactor);

            // Set initial volume based on distance.
            ApplyDistanceAttenuation(info);
        }

        /// <summary>Update the base volume for a stream sound.</summary>
        public static void UpdateBaseVolume(AmbientSound ambientSound, float baseVolume)
        {
            if (ambientSound == null) return;

            if (ActiveStreamSounds.TryGetValue(ambientSound, out var info))
            {
                info.BaseVolume = baseVolume;
                ApplyDistanceAttenuation(info);
            }
        }

        /// <summary>
        /// Prune stale sounds that are no longer active.
        /// </summary>
        public static void PruneSounds(ICollection<AmbientSound> liveSounds)
        {
            if (ActiveStreamSounds.Count == 0) return;
            staleKeys.Clear();
            foreach (var key in ActiveStreamSounds.Keys)
            {
                // A null live set counts as empty and drops every tracked sound.
                if (liveSounds == null || !liveSounds.Contains(key))
                    staleKeys.Add(key);
            }
            // Keys are collected first and removed afterwards because a Dictionary cannot be
            // modified while it is being enumerated.
            foreach (var key in staleKeys)
                ActiveStreamSounds.Remove(key);
        }

        /// <summary>Periodic update to adjust low-pass filtering and stale sound cleanup.</summary>
        public static void UpdateSounds()
        {
            if (WatershedsConfigAccess.InstanceOrNull?.StreamSound == null) return;

            // Remove disposed sounds
            staleKeys.Clear();
            foreach (var kvp in ActiveStreamSounds)
            {
                if (kvp.Value.Sound == null || kvp.Value.Sound.IsDisposed)
                    staleKeys.Add(kvp.Key);
            }
            foreach (var key in staleKeys)
                ActiveStreamSounds.Remove(key);

            // Get current weather dampening from global state
            float roomVolumePitchLoss = WeatherSimulationSound.roomVolumePitchLoss;

            float baseLowPass = WatershedsConfigAccess.STREAM_SOUND_LOWPASS_BASE;
            float minLowPass = WatershedsConfigAccess.STREAM_SOUND_LOWPASS_MINIMUM;

            // The remaining entries are known to have a live Sound, since disposed or null ones
            // were removed above.
            foreach (var info in ActiveStreamSounds.Values)
            {
                // Room pitch loss at most halves the base factor; for example a base of 1.0 with a
                // loss of 1.0 gives 0.5.
                float lowPassFactor = baseLowPass * (1f - (roomVolumePitchLoss * 0.5f));
                lowPassFactor = Math.Max(lowPassFactor, minLowPass);
                // The floor of 0.1 applies even if the configured minimum is lower.
                lowPassFactor = Math.Max(lowPassFactor, 0.1f);
                info.Sound.SetLowPassfiltering(lowPassFactor);
                ApplyDistanceAttenuation(info);
            }
        }

        /// <summary>
        /// Apply volume attenuation based on player distance.
        /// Uses smoothstep curve over the configured falloff range.
        /// </summary>
        private static void ApplyDistanceAttenuation(StreamSoundInfo info)
        {
            if (info?.AmbientSound == null) return;

            EntityPos playerPos = clientApi?.World?.Player?.Entity?.Pos;
            if (playerPos == null) return;

            float falloffStart = WatershedsConfigAccess.STREAM_SOUND_DISTANCE_FALLOFF_START;
            float falloffEnd = WatershedsConfigAccess.STREAM_SOUND_DISTANCE_FALLOFF_END;

            // An end at or before the start would make SmoothFalloff divide by zero, so the range
            // is widened to 0.001.
            if (falloffEnd <= falloffStart) falloffEnd = falloffStart + 0.001f;

            // Find shortest distance to any bounding box
            float shortestDist = ShortestDistance(info.AmbientSound, playerPos);

            // A sound with no bounding boxes reports float.MaxValue as its distance and so falls
            // to zero volume.
            float attenuation = SmoothFalloff(shortestDist, falloffStart, falloffEnd);

            // Update the ambient sound's volume
            float newVolume = info.BaseVolume * attenuation;
            // Changes of 0.001 or less are skipped so that an unmoving player does not restart a
            // fade on every tick.
            if (Math.Abs(newVolume - info.AmbientSound.VolumeMul) > 0.001f)
            {
                info.AmbientSound.VolumeMul = newVolume;
                info.AmbientSound.FadeToNewVolumne();
            }
        }

        /// <summary>Find the shortest distance from a point to any bounding box of an AmbientSound.</summary>
        private static float ShortestDistance(AmbientSound ambientSound, EntityPos pos)
        {
            if (ambientSound?.BoundingBoxes == null || ambientSound.BoundingBoxes.Count == 0)
                return float.MaxValue;

            double px = pos.X, py = pos.Y, pz = pos.Z;
            double best = double.MaxValue;

            foreach (var bbox in ambientSound.BoundingBoxes)
            {
                // Clamping the player position into the box gives its nearest point, so a player
                // inside the box is at distance 0.
                double cx = GameMath.Clamp(px, bbox.X1, bbox.X2);
                double cy = GameMath.Clamp(py, bbox.Y1, bbox.Y2);
                double cz = GameMath.Clamp(pz, bbox.Z1, bbox.Z2);

                double dx = cx - px, dy = cy - py, dz = cz - pz;
                double d2 = dx * dx + dy * dy + dz * dz;
                // Squared distances are compared, and only the winner goes through Sqrt.
                if (d2 < best) best = d2;
            }

            return (float)Math.Sqrt(best);
        }

        /// <summary>Smoothstep curve attenuation: 1.0 at or before start, 0.0 at or beyond end.</summary>
        private static float SmoothFalloff(float distance, float start, float end)
        {
            if (distance <= start) return 1f;
            if (distance >= end) return 0f;

            float t = (distance - start) / (end - start);
            // Smoothstep has zero slope at both ends; t = 0.5 gives 0.5, and t = 0.25 gives
            // 0.15625, or a volume of about 0.84.
            float smoothstep = t * t * (3f - 2f * t);
            return 1f - smoothstep;
        }

        /// <summary>Dispose resources.</summary>
        public static void Dispose()
        {
            ActiveStreamSounds.Clear();
            clientApi = null;
            initialized = false;
        }

        private static ICoreClientAPI clientApi;
        private static bool initialized;
    }
}
