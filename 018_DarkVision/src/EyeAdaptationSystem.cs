using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace DarkVision;

/// <summary>
/// Holds the current dark adaptation (0 = none, 1 = full) and desaturation, moving each frame
/// toward a target computed from light levels and equipment.
/// </summary>
public class EyeAdaptationSystem
{
    private DarkVisionConfig config;
    public float currentAdaptation;
    private float targetAdaptation;

    // Night vision mask transition state
    private float nightVisionTransitionTimer = 0;
    private float NIGHT_VISION_TRANSITION_TIME = 2.0f;
    private bool wasWearingNightVision = false;

    // Desaturation state
    private float currentDesaturation = 0;

    // Smoothed sun light level (EMA smoothing to prevent underground flickering from raycast hits)
    private float currentSmoothedSunLight = 0f;

    public long LastUpdateMs { get; set; } = 0; // Tracked for gating tick loops on server time instead of uncapped deltaTime

    public float CurrentAdaptation => currentAdaptation;
    public float TargetAdaptation => targetAdaptation;

    public EyeAdaptationSystem(DarkVisionConfig config)
    {
        this.config = config;
    }

    public void UpdateConfig(DarkVisionConfig newConfig)
    {
        config = newConfig;
    }

    public void Update(EntityPlayer player, LightDetectionSystem lightDetection, float deltaTime)
    {
        // Must run before the early return for night vision so the timestamp advances every frame.
        LastUpdateMs = player.World.ElapsedMilliseconds; // Tracked for gating tick loops on server time instead of uncapped deltaTime

        // 1. Get light levels
        float rawLightLevel = lightDetection.GetPlayerLightLevel(player);
        float rawSunLight = lightDetection.GetPlayerSunLight(player);

        // Smooth only OnlySunLight (leaving BlockLight raw to preserve raycast validation for desert torches etc.)
        // Light raycast searches block-by-block; when one block in the search area is transparent (hole, window),
        // sun light jumps dramatically causing adaptation flicker
        // Smoothing prevents this by averaging sun light over ~0.25s window: λ ≈ 4.0 means 63% of new value in 0.25s
        const float SUN_LIGHT_SMOOTHING_RATE = 4.0f;
        // Frame-rate independent exponential smoothing: at 60 fps (dt≈0.0167) each frame moves
        // about 6.5% of the remaining gap.
        currentSmoothedSunLight += (rawSunLight - currentSmoothedSunLight) * (1f - System.MathF.Exp(-SUN_LIGHT_SMOOTHING_RATE * deltaTime));

        // Export smoothed sun light for client rendering (indoor intensity calculation in ColorGradingModSystem)
        // This prevents rendering flicker when raycast hits cause rawSunLight to jump while smoothedLightLevel stays stable
        DarkVisionMod.SmoothedSunLight = currentSmoothedSunLight;

        // Store effective light level for dynamic light distance calculation
        float effectiveLightLevel = rawLightLevel;
        float unadaptationMultiplier = 1.0f;

        // 2. Calculate base adaptation
        targetAdaptation = CalculateTargetAdaptation(rawLightLevel);

        // 2.5. Apply light raycast multiplier
        float rawLightRaycast = 0;
        float lightRaycastDistance = -1;
        if (config.EnableRaycastDetection)
        {
            var raycastResult = lightDetection.GetLookTargetLight(player, LastUpdateMs);
            rawLightRaycast = raycastResult.MaxLight;
            lightRaycastDistance = raycastResult.Distance;

            if (rawLightRaycast > 0)
            {
                // The brighter of ambient light and looked-at light drives the target.
                effectiveLightLevel = System.Math.Max(rawLightLevel, rawLightRaycast);
                targetAdaptation = CalculateTargetAdaptation(effectiveLightLevel);

                // Calculate distance-based de-adaptation multiplier for RAW raycast contribution
                // Light sources at or above MinUnadaptationBrightnessLevel cause faster de-adaptation based on distance
                if (lightRaycastDistance >= 0 && rawLightRaycast >= config.MinUnadaptationBrightnessLevel)
                {
                    // Set only from the raycast; ambient-only darkness keeps multiplier 1.
                    unadaptationMultiplier = CalculateDistanceMultiplier(lightRaycastDistance);
                    if (rawLightLevel >= config.MinUnadaptationBrightnessLevel)
                    {
                        // Bright surroundings keep at least the normal de-adaptation rate.
                        unadaptationMultiplier = System.Math.Max(unadaptationMultiplier, 1.0f);
                    }
                }
            }
        }

        // 3. Check for light source penalty (held lights and wearable lights)
        float heldLightPenalty = lightDetection.GetHeldLightSourcePenalty(player);
        float wearableLightPenalty = lightDetection.GetWearableLightSourcePenalty(player);
        float lightSourcePenalty = System.Math.Max(heldLightPenalty, wearableLightPenalty);

        // 4. Apply Night Vision Mask overrides
        if (lightDetection.IsWearingNightVisionMask(player))
        {
            // First frame of night vision mask, start transition
            if (!wasWearingNightVision)
            {
                nightVisionTransitionTimer = 0;
            }
            wasWearingNightVision = true;

            // Transition towards zero
            nightVisionTransitionTimer += deltaTime;

            if (nightVisionTransitionTimer < NIGHT_VISION_TRANSITION_TIME)
            {
                // Gradually approach zero
                float deAdaptRate = currentAdaptation / NIGHT_VISION_TRANSITION_TIME;
                // Rate is taken from the current value each frame, so the decline is exponential
                // rather than reaching zero within the 2 s; the else branch then forces 0.
                currentAdaptation = System.Math.Max(0, currentAdaptation - deAdaptRate * deltaTime);
            }
            else
            {
                // Transition complete, force full vision
                currentAdaptation = 0;
            }

            targetAdaptation = 0;
            DarkVisionMod.DesaturationStrength = 0f; // No desaturation with night vision mask
            // Early return: the light source cap, sky check, adaptation update and desaturation
            // smoothing are skipped, so currentDesaturation stays as it was when the mask was put
            // on.
            return; // Skip normal adaptation logic
        }
        else
        {
            // Not wearing night vision mask
            wasWearingNightVision = false;
            nightVisionTransitionTimer = 0;
        }

        // 5. Apply light source cap if holding or wearing
        if (lightSourcePenalty > 0)
        {
            targetAdaptation = System.Math.Min(targetAdaptation, config.LightSourceAdaptationCap);
        }

        // 6. Apply sky check cap
        if (config.EnableSkyCheck && !lightDetection.CheckSkyAccess(player).HasSkyAccess)
        {
            // Applied after the light source cap, so no sky access forces target 0 even when
            // holding a light.
            targetAdaptation = 0;
        }

        // 7. Update adaptation level
        UpdateAdaptation(targetAdaptation, deltaTime, effectiveLightLevel, lightSourcePenalty, unadaptationMultiplier);

        // 8. Calculate color desaturation using linear interpolation
        float desatRange = config.DesatStartLight - config.DesatEndLight;
        // Based on raw, unsmoothed sun light. Example: start 8, end 2, sun 5 gives 1 - 3/6 = 0.5.
        // With a non-positive range it becomes a hard step at DesatEndLight.
        float target_desaturation = desatRange > 0 ?
            1f - System.Math.Clamp((rawSunLight - config.DesatEndLight) / desatRange, 0f, 1f) :
            (rawSunLight <= config.DesatEndLight ? 1f : 0f);

        // 9. Smooth desaturation transition (eliminates snap when crossing thresholds)
        const float DESAT_TRANSITION_RATE = 0.2f; // Full 0-1 transition takes ~5 seconds
        // Moves toward the target by at most 0.2 per second, without overshooting.
        currentDesaturation = target_desaturation > currentDesaturation
            ? System.Math.Min(currentDesaturation + DESAT_TRANSITION_RATE * deltaTime, target_desaturation)
            : System.Math.Max(currentDesaturation - DESAT_TRANSITION_RATE * deltaTime, target_desaturation);

        DarkVisionMod.DesaturationStrength = currentDesaturation * config.MaxDesaturationStrength;
    }

    /// <summary>
    /// Same piecewise curve as DynamicLightSystem's copy; keep both in step.
    /// </summary>
    private float CalculateDistanceMultiplier(float distance)
    {
        // Note: Only called for raycast light (direct block illumination), not player light

        // Distance-based de-adaptation: closer sources de-adapt faster
        // CloseRangeMultiplier at very close range, 0 beyond max distance

        // Beyond max distance → no penalty
        if (distance >= config.RaycastMaxDistance)
        {
            return 0f;
        }

        // Linear interpolation between 1.0 (CloseRangeStart) and 0 (RaycastMaxDistance)
        if (distance >= config.CloseRangeStart)
        {
            // Interpolate between CloseRangeStart and RaycastMaxDistance
            // At distance=CloseRangeStart, penalty=1.0
            // At distance=RaycastMaxDistance, penalty=0
            float rangeRange = config.RaycastMaxDistance - config.CloseRangeStart;
            if (rangeRange <= 0f)
            {
                return 0f;
            }
            float multiplier = (config.RaycastMaxDistance - distance) / rangeRange;
            return System.Math.Clamp(multiplier, 0f, 1f);
        }

        // Very close (distance < CloseRangeEnd) → maximum penalty
        if (distance <= config.CloseRangeEnd)
        {
            return config.CloseRangeMultiplier;
        }

        // Between CloseRangeEnd and CloseRangeStart → interpolate to close-range multiplier
        // At distance = CloseRangeStart → penalty=1.0
        // At distance = CloseRangeEnd → penalty=CloseRangeMultiplier
        float range = config.CloseRangeStart - config.CloseRangeEnd;
        float closeMultiplier = (config.CloseRangeStart - distance) / range;
        return 1.0f + (closeMultiplier * (config.CloseRangeMultiplier - 1.0f));
    }

    private float CalculateTargetAdaptation(float lightLevel)
    {
        // If bright enough, no adaptation needed (full vision)
        if (lightLevel >= config.MinUnadaptationBrightnessLevel)
        {
            return 0f;
        }

        // If dark enough, full adaptation
        if (lightLevel <= config.MinBrightnessLevel)
        {
            // Dark side is linear: MinBrightnessLevel 4 and light 1 give 0.75; level 0 or below
            // always gives 1.
            if (config.MinBrightnessLevel <= 0f)
            {
                return 1f;
            }
            // Linear interpolation between 0 and MinBrightnessLevel
            return System.Math.Clamp(1f - (lightLevel / config.MinBrightnessLevel), 0f, 1f);
        }

        // In transition zone, maintain current adaptation
        return currentAdaptation;
    }

    private void UpdateAdaptation(float targetValue, float deltaTime, float effectiveLightLevel, float lightSourcePenalty, float unadaptationMultiplier)
    {
        if (targetValue > currentAdaptation)
        {
            // Adapting to darkness
            AdaptToDarkness(targetValue, deltaTime);
        }
        else if (targetValue < currentAdaptation)
        {
            // De-adapting from light
            DeadaptToLight(targetValue, deltaTime, effectiveLightLevel, lightSourcePenalty, unadaptationMultiplier);
        }
    }

    private void AdaptToDarkness(float targetValue, float deltaTime)
    {
        if (config.AdaptationTime <= 0f)
        {
            currentAdaptation = targetValue;
            return;
        }

        // Any mode other than exactly "ramp" (case-sensitive) uses the linear rate.
        if (config.AdaptationMode == "ramp")
        {
            // Ramp mode: quick adaptation to intermediate level, then slow to full
            float rampTargetLevel = targetValue * (config.RampTargetPercent / 100f);

            if (currentAdaptation < rampTargetLevel)
            {
                // Ramp phase: faster adaptation to reach intermediate level
                // Time to reach (rampTarget * targetValue) should be RampTime seconds
                // Rate = (rampTargetLevel) / RampTime = (rampTarget * targetValue) / RampTime
                float rampStep = rampTargetLevel / config.RampTime;
                currentAdaptation = System.Math.Min(
                    currentAdaptation + (rampStep * deltaTime),
                    System.Math.Min(targetValue, rampTargetLevel)
                );
            }
            else
            {
                // Gradual phase: slower adaptation from intermediate to full
                // Time to reach targetValue should be (AdaptationTime - RampTime) seconds
                float remainingTime = config.AdaptationTime - config.RampTime;
                if (remainingTime > 0)
                {
                    // Computed relative to a full adaptation of 1 rather than targetValue, so
                    // lower targets are reached sooner than AdaptationTime - RampTime.
                    float gradualStep = (1.0f - rampTargetLevel) / remainingTime;
                    currentAdaptation = System.Math.Min(
                        currentAdaptation + (gradualStep * deltaTime),
                        targetValue
                    );
                }
                else
                {
                    currentAdaptation = targetValue;
                }
            }
        }
        else
        {
            // Linear mode: constant adaptation rate
            // Calculate linear adaptation step (0-1 range)
            // Equation: reach 1.0 in AdaptationTime seconds
            // Rate = 1.0 / AdaptationTime
            float linearAdaptationStep = 1.0f / config.AdaptationTime;

            // Apply linear adaptation rate (no dark-level multiplier)
            currentAdaptation = System.Math.Min(
                currentAdaptation + (linearAdaptationStep * deltaTime),
                targetValue
            );
        }
    }

    private void DeadaptToLight(
        float targetValue,
        float deltaTime,
        float effectiveLightLevel,
        float lightSourcePenalty,
        float unadaptationMultiplier)
    {
        float timeToTake;

        // Choose time based on whether holding or wearing a light source
        bool hasLightSourcePenalty = lightSourcePenalty > 0;
        // Holding or wearing a light uses its own time and ignores both the brightness and
        // distance multipliers.
        if (hasLightSourcePenalty)
        {
            timeToTake = config.HeldLightUnadaptationTime;
        }
        else
        {
            timeToTake = config.AdaptationLossTime;
        }

        if (timeToTake <= 0f)
        {
            currentAdaptation = targetValue;
            return;
        }

        // Base de-adaptation rate (will be multiplied by distance when applicable)
        float deAdaptRate = 1.0f / timeToTake;

        // Apply light level scaling if not holding a light source
        if (!hasLightSourcePenalty && effectiveLightLevel > config.MinUnadaptationBrightnessLevel)
        {
            // Normalize light level within the unadaptation zone to get a multiplier from 1.0 to MaxUnadaptationMultiplier
            float lightRange = config.MaxUnadaptationLightLevel - config.MinUnadaptationBrightnessLevel;
            if (lightRange <= 0)
            {
                lightRange = 0.0001f; // Prevent divide by zero if config is weird
            }

            float normalizedLight = (effectiveLightLevel - config.MinUnadaptationBrightnessLevel) / lightRange;
            normalizedLight = System.Math.Clamp(normalizedLight, 0f, 1f);

            // Example: Min 8, Max 14, multiplier 3, light 11 gives normalized 0.5 and rate x2.
            float multiplier = 1.0f + (normalizedLight * (config.MaxUnadaptationMultiplier - 1.0f));
            deAdaptRate *= multiplier;
        }

        // Apply distance multiplier only when not holding a light source
        // (holding lights should always cap adaptation at maximum de-adaptation speed)
        if (!hasLightSourcePenalty)
        {
            // A raycast source beyond RaycastMaxDistance yields 0 here, which halts de-adaptation
            // for that frame, unless the player's own spot is bright.
            deAdaptRate *= unadaptationMultiplier;
        }

        currentAdaptation = System.Math.Max(
            currentAdaptation - (deAdaptRate * deltaTime),
            targetValue
        );
    }

    public void ResetAdaptation()
    {
        currentAdaptation = 0f;
        targetAdaptation = 0f;
        currentDesaturation = 0f;
        nightVisionTransitionTimer = 0;
        wasWearingNightVision = false;
        currentSmoothedSunLight = 0f; // Reset sun light smoothing
    }
}
