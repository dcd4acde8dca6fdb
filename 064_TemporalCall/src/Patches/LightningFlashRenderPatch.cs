using HarmonyLib;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using TemporalCall;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace TemporalCall.Patches
{
    /// <summary>
    /// Client-side visual changes for LightningFlash:
    /// - If the flash is our brown rift lightning type, slow its render by 10x.
    /// - Color ramp from dark brown towards white over the last part of the effective life.
    /// 
    /// We never touch the base game lightning; only our brown flash is affected.
    /// </summary>
    [HarmonyPatch(typeof(LightningFlash))]
    static class LightningFlashRenderPatch
    {
        // The private color field on LightningFlash, used to tint the main flash mesh.
        private static readonly FieldInfo ColorField =
            typeof(LightningFlash).GetField("color", BindingFlags.NonPublic | BindingFlags.Instance);

        // Type name of our brown flash subtype as defined in RiftActivityWatcher.
        private const string BrownLightningTypeName = "TemporalCall.RiftActivityWatcher+BrownLightningFlash";

        // Per-instance state for our brown flash.
        private sealed class BrownLightningState
        {
            /// <summary>
            /// Accumulated life in seconds at three times tick speed; starts at zero when the state
            /// is first created.
            /// </summary>
            public float LifeSeconds;
        }

        /// <summary>
        /// Keys are held weakly, so each flash's state is dropped once the flash itself is
        /// collected, with no cleanup needed.
        /// </summary>
        private static readonly ConditionalWeakTable<LightningFlash, BrownLightningState> BrownStates =
            new ConditionalWeakTable<LightningFlash, BrownLightningState>();

        // Time scalar used to slow ONLY our brown flashes.
        private const float BrownLightningTimeScale = 0.1f; // 10% speed

        // Brown lightning color ramp (RGBA).
        private const float StartR = 0.9f;
        private const float StartG = 0.9f;
        private const float StartB = 0.9f;
        private const float StartA = 1f;

        private const float EndR = 0.28f;
        private const float EndG = 0.14f;
        private const float EndB = 0.06f;
        private const float EndA = 1f;

        // Visual timing for brown flashes:
        //  - Full draw for first 0.1s
        //  - Next 0.03s: the drawn length winds back down to nothing
        private const float FullDrawSecondsAlive = 0.1f;
        private const float ExtraAliveSeconds = 0.03f;

        // Slow only our brown flash. We do NOT touch the base lightning.
        [HarmonyPatch("Render")]
        [HarmonyPrefix]
        static void SlowBrownLightning(object __instance, ref float dt)
        {
            if (__instance == null) return;
            Type t = __instance.GetType();
            if (t == null) return;

            // Matching by full type name lets this patch run without a compile-time reference to
            // the nested brown flash type; renaming or moving that class silently disables the
            // slowdown.
            if (t.FullName == BrownLightningTypeName)
            {
                // Make the brown flash run in slow motion so its fade is readable.
                dt *= BrownLightningTimeScale;
            }
        }

        // For brown flashes we fully control life/fade/color so the visual duration
        // matches our intended timing, while base lightning uses vanilla logic.
        [HarmonyPatch("GameTick")]
        [HarmonyPrefix]
        static bool LinearBrownLightningTick(object __instance, ref float dt)
        {
            if (__instance == null) return true;
            Type t = __instance.GetType();
            if (t == null || t.FullName != BrownLightningTypeName) return true;

            var flash = (LightningFlash)__instance;
            // Creates the state on the first tick of each brown flash, so life starts at zero for
            // that instance.
            var state = BrownStates.GetOrCreateValue(flash);

            // Advance our own life at three times the tick dt.
            float life = state.LifeSeconds;
            // Life runs at three times tick speed, so the 0.13s effective duration passes in about
            // 0.043s of tick time.
            float scaledDt = dt * 3;
            life += scaledDt;
            state.LifeSeconds = life;

            float extraLinger = ExtraAliveSeconds; // quick wind-down at the end
            // Here 0.1 + 0.03 = 0.13s of scaled life.
            float effectiveDuration = FullDrawSecondsAlive + extraLinger;

            // 1) Color: stay dark brown, then shift towards white near the end of effectiveDuration.
            if (ColorField != null && effectiveDuration > 0f)
            {
                // The ratio is clamped to 0..1, so the color holds at its final value once life
                // passes the effective duration.
                float t01 = life / effectiveDuration;
                if (t01 < 0f) t01 = 0f;
                else if (t01 > 1f) t01 = 1f;

                // Start brightening at 80%, finish at 100%.
                float flickerStart = 0.8f;
                float flickerEnd = 1f;

                float flicker;
                // With 0.13s duration, brightening begins at life 0.104s.
                if (t01 <= flickerStart)
                {
                    flicker = 0f;
                }
                else
                {
                    flicker = (t01 - flickerStart) / (flickerEnd - flickerStart);
                }

                // At flicker 0 the color is the End values and at flicker 1 the Start values. At
                // flicker 0.5, red is 0.28 + 0.62 * 0.5 = 0.59.
                float r = EndR + (StartR - EndR) * flicker;
                float g = EndG + (StartG - EndG) * flicker;
                float b = EndB + (StartB - EndB) * flicker;
                float a = EndA + (StartA - EndA) * flicker;

                Vec4f col = new Vec4f(r, g, b, a);
                ColorField.SetValue(flash, col);
            }

            if (life <= FullDrawSecondsAlive)
            {
                flash.secondsAlive = life;
                flash.Alive = true;
            }
            else if (life <= effectiveDuration)
            {
                // Fraction of the wind-down elapsed. At life 0.115, k = 0.015 / 0.03 = 0.5, so
                // secondsAlive is 0.05.
                float k = (life - FullDrawSecondsAlive) / extraLinger;
                if (k < 0f) k = 0f;
                if (k > 1f) k = 1f;
                
                float sec = FullDrawSecondsAlive * (1f - k);
                if (sec < 0f)
                {
                    sec = 0f;
                }
                flash.secondsAlive = sec;
                flash.Alive = true;
            }
            else
            {
                // Clearing Alive ends the flash, since the original GameTick is skipped for this
                // type.
                flash.secondsAlive = 0f;
                flash.Alive = false;
            }

            // Skip original GameTick so our timing is fully authoritative for brown flashes.
            return false;
        }

        // Force the secondary glow to use a pulsing dark rim whose amount shifts
        // from one end of the rift to the other over the life of a brown flash.
        [HarmonyPatch(typeof(LightningFlash), "Render")]
        [HarmonyPostfix]
        static void ForceDarkPulsingGlowForBrownLightning(object __instance)
        {
            try
            {
                if (__instance == null) return;
                Type t = __instance.GetType();
                if (t == null || t.FullName != BrownLightningTypeName) return;

                var flash = (LightningFlash)__instance;
                var lights = flash.pointLights;
                var pts = flash.points;

                if (lights == null || lights.Length == 0 || pts == null || pts.Count == 0) return;

                int n = pts.Count;

                // Phase along the rift: 0 = start, 1 = finish.
                double phase = GameMath.Clamp(flash.secondsAlive * 10f, 0f, 1f);

                // Focal index slides from one end to the other as phase goes 0 -> 1.
                int focalIndexFloat = (int)(phase * n) - 1;
                if (focalIndexFloat < 0 || focalIndexFloat >= n)
                {
                    // Outside the range: let all lights go dark.
                    for (int i = 0; i < lights.Length; i++)
                    {
                        var pl = lights[i];
                        if (pl != null) pl.Color.Set(0f, 0f, 0f);
                    }
                    return;
                }

                // Counts from the far end, so the focal point moves from the last point toward the
                // first.
                int focalIndex = (n - 1) - focalIndexFloat;

                if (focalIndex < 0 || focalIndex >= n)
                {
                    for (int i = 0; i < lights.Length; i++)
                    {
                        var pl = lights[i];
                        if (pl != null) pl.Color.Set(0f, 0f, 0f);
                    }
                    return;
                }

                var fp = pts[focalIndex];
                double dx = fp.X;
                double dz = fp.Z;
                // Only horizontal distance is used, measured from the flash origin with X and Z,
                // ignoring height.
                float dist = (float)System.Math.Sqrt(dx * dx + dz * dz);

                // Normalise against the far rim of this rift at this moment.
                float maxRadius = 0f;
                for (int i = 0; i < n; i++)
                {
                    var p = pts[i];
                    float r = (float)System.Math.Sqrt(p.X * p.X + p.Z * p.Z);
                    if (r > maxRadius) maxRadius = r;
                }

                // Guards the division below when every point sits on the vertical axis.
                if (maxRadius <= 0.0001f)
                {
                    for (int i = 0; i < lights.Length; i++)
                    {
                        var pl = lights[i];
                        if (pl != null) pl.Color.Set(0f, 0f, 0f);
                    }
                    return;
                }

                float norm = dist / maxRadius; // 0 at center, 1 at far rim
                if (norm < 0f) norm = 0f;
                if (norm > 1f) norm = 1f;

                // Square it so it falls off near the center.
                norm *= norm;

                // Squared norm at or below 0.02, which is unsquared distance at or below about
                // 0.14 of the rim, turns the glow off instead of leaving a faint tint.
                if (norm <= 0.02f)
                {
                    for (int i = 0; i < lights.Length; i++)
                    {
                        var pl = lights[i];
                        if (pl != null) pl.Color.Set(0f, 0f, 0f);
                    }
                    return;
                }

                float baseStrength = 25f;
                float peak = baseStrength * norm;
                // RGB at 10%, 20% and 30% of the peak gives a dim brown-toned rim. At norm 1 that
                // is 2.5, 5 and 7.5.
                float mid = peak * 0.1f;
                float low = peak * 0.2f;
                float vlow = peak * 0.3f;

                for (int i = 0; i < lights.Length; i++)
                {
                    var pl = lights[i];
                    if (pl == null) continue;
                    // The first point light is kept at full weight and the rest at 60%.
                    float weight = (i == 0) ? 1.0f : 0.6f;
                    pl.Color.Set(mid * weight, low * weight, vlow * weight);
                }
            }
            catch
            {
                // Visual only: never let this throw and disturb the native lightning path.
            }
        }
    }
}
