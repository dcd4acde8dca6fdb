using System;
using Watersheds.Config;

namespace Watersheds.WorldGen.Terrain.Erosion;

/// <summary>
/// CPU implementation of the multi-octave procedural erosion filter for terrain height generation.
///
/// The filter composes multiple stripe-noise octaves, with rounding and slope sensitivity,
/// producing eroded mountain and valley terrain with branching drainage patterns that act
/// as a noisy ridge map.
///
/// Pipeline (per call):
///   1) Compute height fade target from target height relative to valley and peak altitudes.
///   2) Shift the fade target on flat terrain and fade the erosion strength out on steep terrain.
///   3) Compute the initial erosion strength and ridge map weight from the slope magnitude.
///   4) Run the octaves: each evaluates stripe noise along the branched slope direction,
///      applies rounding and blends it into the fade target.
///   5) Each octave's gully slopes feed into the next via the branching mechanism.
///   6) Final absolute height remaps the eroded fade target to the actual height range.
///
/// All constants are centralized in WatershedsConfigAccess for easy tweaking.
/// </summary>
public static class TerrainErosionFilter
{
    /// <summary>
    /// Lightweight output of the erosion filter for a single position.
    /// </summary>
    public readonly record struct ErosionResult(float RidgeMap, float AbsoluteHeight);

    /// <summary>
    /// Evaluates the multi-octave erosion filter at a single world position.
    ///
    /// It runs the full multi-step erosion pipeline: height fade target, slope calculation,
    /// fade strength protection, initial erosion strength, and successive octave composition.
    ///
    /// Each octave: the stripe noise is sampled with the gully slopes of the prior octave
    /// offsetting the slope direction. This creates the branching drainage pattern.
    /// The branching strength controls how strongly each octave's direction is bent.
    ///
    /// Config parameters (see WatershedsConfigAccess):
    ///   EROSION_WAVE_MIN_FREQUENCY             — floor for stripe frequency on flat terrain
    ///   FULL_EROSION_WAVE_FREQUENCY_AT_THIS_STEEPNESS — slope magnitude for full frequency
    ///   STEEPNESS_EFFECT_ON_EROSION_WAVE_FREQUENCY    — how strongly terrain affects frequency
    ///   GULLY_FADE_SLOPE_THRESHOLD             — slope magnitude that zeros gully fade
    ///   GULLY_FADE_ON_FLAT_SLOPES              — gully fade intensity on flat terrain
    ///   STEEP_SLOPE_FADE_START/END             — slope range over which erosion fades out
    ///   EROSION_RIDGE_ROUNDING/GULLY_ROUNDING  — rounding for ridge vs gully regions
    ///   EROSION_BOUNDARY_ROUNDING_*            — rounding scale for initial and successive octaves
    ///   EROSION_BRANCH_STRENGTH                — how strongly gullies branch (bend direction)
    ///   EROSION_SLOPE_SENSITIVITY_*            — erosion strength response to slope magnitude
    ///   RIDGE_MAP_SENSITIVITY_*                — ridge map response to slope magnitude
    ///   EROSION_DETAIL                         — power_inv exponent for erosion strength
    ///   EROSION_LACUNARITY                     — frequency divisor per octave
    ///   EROSION_CELL_FREQUENCY                 — base sampling frequency of the first octave
    ///   EROSION_OCTAVE_COUNT                   — number of octaves
    /// </summary>
    public static ErosionResult Evaluate(
        float worldX, float worldZ,
        float height,
        float valleyAltitude, float peakAltitude,
        float pretendSlopeX, float pretendSlopeZ)
    {
        // Step 1: Compute preliminary fade target from height (before slope adjustment).
        float fadeTarget = CalculateFadeTarget(height, valleyAltitude, peakAltitude);

        // Step 2: Adjust slope vector for low-slope regions.
        // Low slopes (< 0.15) are blended toward a default drain direction to ensure
        // drainage even on flat terrain.
        float slopeX = pretendSlopeZ;
        // The pretend slope is turned a quarter turn, (x, z) to (z, -x), so the stripes follow the
        // perpendicular of the incoming slope. For example, a slope of (1, 0) becomes (0, -1).
        float slopeZ = -pretendSlopeX;

        // Turning the vector keeps its length, so this magnitude equals slopeMag below. It is
        // taken from the turned copy before any blending.
        float peakSlopeMag = MathF.Sqrt(slopeX * slopeX + slopeZ * slopeZ);
        if (peakSlopeMag < 0.15f)
        {
            // This blend is linear in the magnitude. At magnitude 0 the slope becomes exactly
            // (0.3, -0.3), about 0.42 long, which gives flat ground a fixed drain direction. At
            // 0.15 the slope is left as it is, so there is no jump at the threshold.
            float fadeT = peakSlopeMag / 0.15f;
            slopeX = slopeX * fadeT + 0.3f * (1f - fadeT);
            slopeZ = slopeZ * fadeT + -0.3f * (1f - fadeT);
        }

        // Step 2b: Compute erosion wave frequency from slope magnitude.
        // Steep terrain drives full frequency; flat terrain drops toward
        // the minimum frequency.
        float slopeMag = MathF.Sqrt(pretendSlopeX * pretendSlopeX + pretendSlopeZ * pretendSlopeZ);
        float normalizedSlope = Math.Clamp(slopeMag / WatershedsConfigAccess.FULL_EROSION_WAVE_FREQUENCY_AT_THIS_STEEPNESS, 0f, 1f);
        float erosionFrequency = Lerp(WatershedsConfigAccess.EROSION_WAVE_MIN_FREQUENCY, 1f, normalizedSlope);
        // With a STEEPNESS_EFFECT of 0 the frequency is always 1, and with 1 the slope-driven
        // value is used in full. For example, a minimum of 0.5 and a normalizedSlope of 0.4 give
        // 0.7, and an effect of 0.5 turns that into 0.85.
        erosionFrequency = Lerp(1f, erosionFrequency, WatershedsConfigAccess.STEEPNESS_EFFECT_ON_EROSION_WAVE_FREQUENCY);

        // Step 2c: Shift the fade target on flat terrain.
        // Flat terrain has low slope magnitude, which increases gullyFade.
        float gullySlopeMag = slopeMag;
        // gullyFade is 1 at zero slope and falls linearly to 0 at GULLY_FADE_SLOPE_THRESHOLD and
        // above.
        float gullyFade = 1f - Math.Clamp(gullySlopeMag / WatershedsConfigAccess.GULLY_FADE_SLOPE_THRESHOLD, 0f, 1f);
        // The clamp keeps fadeTarget in [-1, 1]. ApplyRounding's blend weight and the final height
        // remap both read it on that scale.
        fadeTarget = Math.Clamp(fadeTarget + gullyFade * WatershedsConfigAccess.GULLY_FADE_ON_FLAT_SLOPES, -1f, 1f);

        // Step 2d: Fade erosion out on steep terrain.
        float peakSlopeFade;
        {
            float fadeRange = WatershedsConfigAccess.STEEP_SLOPE_FADE_END - WatershedsConfigAccess.STEEP_SLOPE_FADE_START;
            // The guard avoids dividing by a range that is zero or near zero. Ranges at or below
            // 0.001 fall through to the step form.
            if (fadeRange > 0.001f)
            {
                float fadeT = Math.Clamp((slopeMag - WatershedsConfigAccess.STEEP_SLOPE_FADE_START) / fadeRange, 0f, 1f);
                peakSlopeFade = (float)(1f - fadeT); // 1 on flat, 0 on steep
            }
            else
            {
                // Degenerate range (start >= end): treat as step function.
                peakSlopeFade = (float)(slopeMag <= WatershedsConfigAccess.STEEP_SLOPE_FADE_START ? 1.0 : 0.0);
            }
        }

        // Step 3: INITIAL OCTAVE — own rounding parameters (NOT reduced per octave).
        float rounding = Lerp(
            WatershedsConfigAccess.EROSION_GULLY_ROUNDING,
            WatershedsConfigAccess.EROSION_RIDGE_ROUNDING,
            Math.Clamp(fadeTarget + 0.5f, 0f, 1f)
        ) * WatershedsConfigAccess.EROSION_BOUNDARY_ROUNDING_INITIAL_OCTAVE;

        // EaseIn lowers the slope response by half the smoothing, and EaseOut clamps the result
        // into [0, 1]. Multiplying by peakSlopeFade drives the strength to 0 on steep faces, so
        // the first blend then leaves fadeTarget unchanged.
        float erosionStrength = EaseOut(
            EaseIn(slopeMag * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE, rounding * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE)
        ) * peakSlopeFade;

        // eroded starts in [0, 1]. It only shrinks across octaves, because each octave multiplies
        // it by an EaseOut value in [0, 1].
        float eroded = EaseOut(slopeMag * WatershedsConfigAccess.RIDGE_MAP_SENSITIVITY_INITIAL_OCTAVE) * peakSlopeFade;

        float gullySlopeX = 0f;
        float gullySlopeZ = 0f;
        float srcX = fadeTarget;
        float erosionAmplitude = 1f;
        float currentFrequency = WatershedsConfigAccess.EROSION_CELL_FREQUENCY;
        float currentRounding = 1f;

        for (int octave = 0; octave < WatershedsConfigAccess.EROSION_OCTAVE_COUNT; octave++)
        {
            // The previous octave's gully slope is turned a quarter turn and added, which bends
            // this octave's stripe direction. In the first octave the gully slope is zero, so the
            // direction is the base slope alone.
            float branchX = slopeX + gullySlopeZ * WatershedsConfigAccess.EROSION_BRANCH_STRENGTH;
            float branchZ = slopeZ + -gullySlopeX * WatershedsConfigAccess.EROSION_BRANCH_STRENGTH;

            float branchMag = MathF.Sqrt(branchX * branchX + branchZ * branchZ);
            // Vectors of length 0.001 or less are left as they are, which avoids dividing by near
            // zero. Such a direction can be shorter than unit length.
            if (branchMag > 0.001f)
            {
                branchX /= branchMag;
                branchZ /= branchMag;
            }

            // The sampling frequency is divided by EROSION_LACUNARITY after every octave. For
            // example, a lacunarity of 2 and a start of 0.01 give 0.01, then 0.005, then 0.0025.
            float swpX = worldX * currentFrequency;
            float swpZ = worldZ * currentFrequency;

            ErosionStripeGenerator.StripeResult stripeResult = ErosionStripeGenerator.Evaluate(
                swpX, swpZ, branchX, branchZ, erosionFrequency);

            float waveHeight = stripeResult.CosineHeight;

            // Rounding is weighted by the fadeTarget this octave started with, not by the blended
            // value computed next.
            float roundHeight = ApplyRounding(waveHeight, fadeTarget, WatershedsConfigAccess.EROSION_RIDGE_ROUNDING, WatershedsConfigAccess.EROSION_GULLY_ROUNDING);

            // A strength of 0 keeps fadeTarget, and a strength of 1 replaces it with the rounded
            // wave. Values between mix the two linearly.
            float blendedWaveHeight = Lerp(fadeTarget, roundHeight, erosionStrength);

            gullySlopeX = stripeResult.GullySlopeX;
            gullySlopeZ = stripeResult.GullySlopeZ;

            // fadeTarget must be overwritten only after it has been used for rounding and blending
            // above. Each octave then refines the previous octave's output.
            fadeTarget = blendedWaveHeight;

            float sineSlopeMag = MathF.Sqrt(
                stripeResult.SineSlopeX * stripeResult.SineSlopeX +
                stripeResult.SineSlopeZ * stripeResult.SineSlopeZ
            );

            // Successive octaves scale rounding by the accumulated boundary rounding.
            float localRounding = Lerp(
                WatershedsConfigAccess.EROSION_GULLY_ROUNDING,
                WatershedsConfigAccess.EROSION_RIDGE_ROUNDING,
                Math.Clamp(stripeResult.CosineHeight + 0.5f, 0f, 1f)
            ) * erosionAmplitude;

            // localRounding shrinks each octave because erosionAmplitude is multiplied by
            // EROSION_BOUNDARY_ROUNDING_SUCCESSIVE_OCTAVES, so later octaves get less smoothing.
            float answer = EaseOut(EaseIn(sineSlopeMag * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_SUCCESSIVE_OCTAVES, localRounding * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_SUCCESSIVE_OCTAVES));

            // A strong earlier octave gives later octaves more room to erode. For example, a
            // strength of 0.5 with a detail of 2 gives 1 - 0.25 = 0.75.
            float powInvDetail = PowInv(erosionStrength, WatershedsConfigAccess.EROSION_DETAIL);
            float nextErosionStrength = powInvDetail * answer;

            float erosionSensitivity = EaseOut(sineSlopeMag * WatershedsConfigAccess.RIDGE_MAP_SENSITIVITY_SUCCESSIVE_OCTAVES);

            // The blend uses eroded before it is scaled on the next line. Swapping the two lines
            // would weaken every octave's share in the ridge map.
            srcX = Lerp(srcX, stripeResult.CosineHeight, eroded);
            eroded *= erosionSensitivity;

            erosionStrength = nextErosionStrength;
            erosionAmplitude *= WatershedsConfigAccess.EROSION_BOUNDARY_ROUNDING_SUCCESSIVE_OCTAVES;
            currentFrequency *= 1f / WatershedsConfigAccess.EROSION_LACUNARITY;
            currentRounding *= WatershedsConfigAccess.EROSION_LACUNARITY;
        }

        // The factor (1 - eroded) scales the ridge map down by whatever weight is still unspent.
        // For example, srcX 0.6 and eroded 0.2 give 0.48.
        float ridgeMap = srcX * (1f - eroded);
        // This maps fadeTarget from [-1, 1] back onto the valley-to-peak range. For example,
        // valley 60, peak 140 and fadeTarget 0 give 100.
        float absoluteHeight = valleyAltitude + (fadeTarget + 1f) * 0.5f
                             * (peakAltitude - valleyAltitude);

        return new ErosionResult(ridgeMap, absoluteHeight);
    }

    // ── Rounding function ───────────────────────────────────────────────────

    /// <summary>
    /// Applies boundary rounding to a stripe height value.
    ///
    /// Positive values (ridges) use inverse power rounding: 1 - pow(1 - rawHeight, 1 + rounding * 4).
    /// Negative values (gullies) use the same rounding on the mirrored value: -(1 - pow(1 + rawHeight, 1 + rounding * 4)).
    /// The rounding value is interpolated between GULLY_ROUNDING and RIDGE_ROUNDING based on
    /// the normalized fade target.
    ///
    /// At rounding = 0: result equals input (no change).
    /// </summary>
    private static float ApplyRounding(float rawHeight, float fadeTarget, float ridgeRounding, float gullyRounding)
    {
        // When both rounding settings are at or below zero, the input passes through unchanged and
        // the interpolation is skipped.
        if (ridgeRounding <= 0f && gullyRounding <= 0f)
        {
            return rawHeight;
        }

        // Interpolate rounding strength between gully and ridge rounding based on fade target.
        float roundingLerp = Math.Clamp((fadeTarget + 1f) * 0.5f, 0f, 1f);
        float rounding = Lerp(gullyRounding, ridgeRounding, roundingLerp);

        if (rounding <= 0f)
        {
            return rawHeight;
        }

        // A rawHeight of exactly 0 takes the gully branch, which also yields 0.
        if (rawHeight > 0f)
        {
            // Ridge rounding: inverse power pushes peaks outward.
            float clamped = Math.Clamp(rawHeight, 0f, 1f);
            // Inputs above 1 are clamped to 1 first. For example, rounding 0.25 gives an exponent
            // of 2, and a raw value of 0.5 becomes 1 - 0.25 = 0.75.
            float result = 1f - MathF.Pow(1f - clamped, 1f + rounding * 4f);
            rawHeight = result;
        }
        else
        {
            // Gully rounding: same curve mirrored below zero.
            float clamped = Math.Clamp(-rawHeight, 0f, 1f);
            float inverse = 1f - MathF.Pow(1f - clamped, 1f + rounding * 4f);
            // The sign is restored, so gully output stays in [-1, 0].
            rawHeight = -inverse;
        }

        return rawHeight;
    }

    private static float PowInv(float t, float power)
    {
        float clamped = Math.Clamp(t, 0f, 1f);
        // A power of 1 returns the clamped input unchanged. For example, t 0.5 with power 3 gives
        // 0.875.
        return 1f - MathF.Pow(1f - clamped, power);
    }

    // ── Ease functions ──────────────────────────────────────────────────────

    /// <summary>
    /// Ease-out curve on the clamped input.
    /// Formula: 1 - (1 - t)^2. Used for slope sensitivity to soften the
    /// erosion response on steep terrain faces.
    /// </summary>
    private static float EaseOut(float t)
    {
        float clamped = Math.Clamp(t, 0f, 1f);
        float anti = 1f - clamped;
        // The result is always in [0, 1]. For example, an input of 0.5 gives 0.75.
        return 1f - anti * anti;
    }

    /// <summary>
    /// Ease-in smoothstep interpolation.
    ///
    /// When t >= smoothing, the quadratic extension is skipped
    /// entirely and we simply subtract half the smoothing amount. Below that,
    /// the quadratic 0.5 * t^2 / smoothing joins the linear region smoothly.
    ///
    /// When smoothing is 0, the function is a no-op.
    /// </summary>
    private static float EaseIn(float t, float smoothing)
    {
        // At t equal to smoothing both branches give smoothing / 2 with the same slope, so the
        // curve joins without a kink. A t below zero takes the quadratic branch whenever smoothing
        // is positive. For example, smoothing 0.4 and t 0.2 give 0.05.
        if (smoothing <= 0f || t >= smoothing)
        {
            return t - 0.5f * smoothing;
        }

        return 0.5f * t * t / smoothing;
    }

    // ── Height fade target ──────────────────────────────────────────────────

    /// <summary>
    /// Computes the height fade target from the target height relative to the valley and peak altitudes.
    ///
    /// The raw height is normalized to [0,1] across the valley-to-peak altitude range,
    /// then passed through a smoothstep: 3t^2 - 2t^3, and remapped to [-1,1].
    ///
    /// At or below valley_altitude: result = -1
    /// At or above peak_altitude:   result = +1
    /// At mid-height:               result = 0
    /// Degenerate range:            result = 0
    /// </summary>
    private static float CalculateFadeTarget(float height, float valleyAltitude, float peakAltitude)
    {
        float peak = peakAltitude - valleyAltitude;
        // A peak at or barely above the valley gives the midpoint 0, which avoids dividing by a
        // near-zero range.
        if (peak <= 0.001f)
        {
            return 0f;
        }

        float t = Math.Clamp((height - valleyAltitude) / peak, 0f, 1f);
        float t2 = t * t;
        // This is smoothstep, 3t² - 2t³. For example, t 0.25 gives 0.15625, which remaps to
        // -0.6875.
        float t3 = t2 * (3f - 2f * t);

        return t3 * 2f - 1f;
    }

    // ── Diagnostic per-octave capture ───────────────────────────────────────

    /// <summary>
        /// Evaluates the erosion filter and captures per-octave diagnostic intermediates.
        /// Every intermediate step of the computation is recorded so it can be rendered
        /// as a diagnostic map alongside the actual erosion output.
        ///
        /// The returned ridge map and height are identical to Evaluate() — this is not a different
        /// algorithm, just a version that records intermediates at each step.
        /// </summary>
        public static ErosionDiagnostics EvaluateWithDiagnostics(
        float worldX, float worldZ,
        float height,
        float valleyAltitude, float peakAltitude,
        float pretendSlopeX, float pretendSlopeZ)
        {
            float fadeTarget = CalculateFadeTarget(height, valleyAltitude, peakAltitude);
            // This keeps the value from before the flat-terrain shift so the diagnostics can
            // report it.
            float initialFadeTarget = fadeTarget;

            float slopeX = pretendSlopeZ;
            float slopeZ = -pretendSlopeX;

            float peakSlopeMag = MathF.Sqrt(slopeX * slopeX + slopeZ * slopeZ);
            if (peakSlopeMag < 0.15f)
            {
                float fadeT = peakSlopeMag / 0.15f;
                slopeX = slopeX * fadeT + 0.3f * (1f - fadeT);
                slopeZ = slopeZ * fadeT + -0.3f * (1f - fadeT);
            }

            float slopeMag = MathF.Sqrt(pretendSlopeX * pretendSlopeX + pretendSlopeZ * pretendSlopeZ);
            float normalizedSlope = Math.Clamp(slopeMag / WatershedsConfigAccess.FULL_EROSION_WAVE_FREQUENCY_AT_THIS_STEEPNESS, 0f, 1f);
            float erosionFrequency = Lerp(WatershedsConfigAccess.EROSION_WAVE_MIN_FREQUENCY, 1f, normalizedSlope);
            erosionFrequency = Lerp(1f, erosionFrequency, WatershedsConfigAccess.STEEPNESS_EFFECT_ON_EROSION_WAVE_FREQUENCY);

            float gullySlopeMag = slopeMag;
            float gullyFade = 1f - Math.Clamp(gullySlopeMag / WatershedsConfigAccess.GULLY_FADE_SLOPE_THRESHOLD, 0f, 1f);
            fadeTarget = Math.Clamp(fadeTarget + gullyFade * WatershedsConfigAccess.GULLY_FADE_ON_FLAT_SLOPES, -1f, 1f);

            float peakSlopeFade;
            {
                float fadeRange = WatershedsConfigAccess.STEEP_SLOPE_FADE_END - WatershedsConfigAccess.STEEP_SLOPE_FADE_START;
                if (fadeRange > 0.001f)
                {
                    float fadeT = Math.Clamp((slopeMag - WatershedsConfigAccess.STEEP_SLOPE_FADE_START) / fadeRange, 0f, 1f);
                    peakSlopeFade = (float)(1f - fadeT);
                }
                else
                {
                    peakSlopeFade = (float)(slopeMag <= WatershedsConfigAccess.STEEP_SLOPE_FADE_START ? 1.0 : 0.0);
                }
            }

            float rounding = Lerp(
                WatershedsConfigAccess.EROSION_GULLY_ROUNDING,
                WatershedsConfigAccess.EROSION_RIDGE_ROUNDING,
                Math.Clamp(fadeTarget + 0.5f, 0f, 1f)
            ) * WatershedsConfigAccess.EROSION_BOUNDARY_ROUNDING_INITIAL_OCTAVE;

            float erosionStrength = EaseOut(
                EaseIn(slopeMag * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE, rounding * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE)
            ) * peakSlopeFade;

            float eroded = EaseOut(slopeMag * WatershedsConfigAccess.RIDGE_MAP_SENSITIVITY_INITIAL_OCTAVE) * peakSlopeFade;

            float gullySlopeX = 0f;
            float gullySlopeZ = 0f;
            float srcX = fadeTarget;
            float erosionAmplitude = 1f;
            float currentFrequency = WatershedsConfigAccess.EROSION_CELL_FREQUENCY;
            float currentRounding = 1f;

            // The array has one entry per octave, indexed by octave number.
            var octaves = new OctaveDiagnostic[WatershedsConfigAccess.EROSION_OCTAVE_COUNT];

            for (int octave = 0; octave < WatershedsConfigAccess.EROSION_OCTAVE_COUNT; octave++)
            {
                float branchX = slopeX + gullySlopeZ * WatershedsConfigAccess.EROSION_BRANCH_STRENGTH;
                float branchZ = slopeZ + -gullySlopeX * WatershedsConfigAccess.EROSION_BRANCH_STRENGTH;

                float branchMag = MathF.Sqrt(branchX * branchX + branchZ * branchZ);
                if (branchMag > 0.001f)
                {
                    branchX /= branchMag;
                    branchZ /= branchMag;
                }

                float swpX = worldX * currentFrequency;
                float swpZ = worldZ * currentFrequency;

                ErosionStripeGenerator.StripeResult stripeResult = ErosionStripeGenerator.Evaluate(
                    swpX, swpZ, branchX, branchZ, erosionFrequency);

                float waveHeight = stripeResult.CosineHeight;

                float roundedHeight = ApplyRounding(waveHeight, fadeTarget, WatershedsConfigAccess.EROSION_RIDGE_ROUNDING, WatershedsConfigAccess.EROSION_GULLY_ROUNDING);
                float blendedWaveHeight = Lerp(fadeTarget, roundedHeight, erosionStrength);

                float octantSlopeMag = MathF.Sqrt(
                    stripeResult.SineSlopeX * stripeResult.SineSlopeX +
                    stripeResult.SineSlopeZ * stripeResult.SineSlopeZ
                );

                float localRounding = Lerp(
                    WatershedsConfigAccess.EROSION_GULLY_ROUNDING,
                    WatershedsConfigAccess.EROSION_RIDGE_ROUNDING,
                    Math.Clamp(stripeResult.CosineHeight + 0.5f, 0f, 1f)
                ) * erosionAmplitude;

                float answer = EaseOut(EaseIn(octantSlopeMag * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_SUCCESSIVE_OCTAVES, localRounding * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_SUCCESSIVE_OCTAVES));
                float powInvDetail = PowInv(erosionStrength, WatershedsConfigAccess.EROSION_DETAIL);
                float nextErosionStrength = powInvDetail * answer;

                float erosionSensitivity = EaseOut(octantSlopeMag * WatershedsConfigAccess.RIDGE_MAP_SENSITIVITY_SUCCESSIVE_OCTAVES);

                // The entry is written before the end-of-octave updates. Its fadeTarget,
                // erosionStrength and eroded are therefore the values this octave read, not the
                // values passed on.
                octaves[octave] = new OctaveDiagnostic(
                    octave,
                    currentFrequency,
                    currentRounding,
                    swpX,
                    swpZ,
                    branchX,
                    branchZ,
                    branchMag,
                    stripeResult.CosineHeight,
                    stripeResult.SineSlopeX,
                    stripeResult.SineSlopeZ,
                    stripeResult.GullySlopeX,
                    stripeResult.GullySlopeZ,
                    waveHeight,
                    roundedHeight,
                    fadeTarget,
                    erosionStrength,
                    blendedWaveHeight,
                    octantSlopeMag,
                    answer,
                    powInvDetail,
                    nextErosionStrength,
                    eroded,
                    erosionSensitivity
                );

                gullySlopeX = stripeResult.GullySlopeX;
                gullySlopeZ = stripeResult.GullySlopeZ;
                fadeTarget = blendedWaveHeight;
                erosionStrength = nextErosionStrength;

                // The same ordering rule applies here: the blend must use eroded before it is
                // scaled.
                srcX = Lerp(srcX, stripeResult.CosineHeight, eroded);
                eroded *= erosionSensitivity;

                erosionAmplitude *= WatershedsConfigAccess.EROSION_BOUNDARY_ROUNDING_SUCCESSIVE_OCTAVES;
                currentFrequency *= 1f / WatershedsConfigAccess.EROSION_LACUNARITY;
                currentRounding *= WatershedsConfigAccess.EROSION_LACUNARITY;
            }

            float ridgeMap = srcX * (1f - eroded);
            float absoluteHeight = valleyAltitude + (fadeTarget + 1f) * 0.5f
                                 * (peakAltitude - valleyAltitude);

            // These initial-strength entries are recomputed from initialFadeTarget, before the
            // flat-terrain shift, and without peakSlopeFade.
            return new ErosionDiagnostics(
                initialFadeTarget,
                slopeMag,
                erosionFrequency,
                EaseOut(
                    EaseIn(slopeMag * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE,
                           Lerp(WatershedsConfigAccess.EROSION_GULLY_ROUNDING,
                                WatershedsConfigAccess.EROSION_RIDGE_ROUNDING,
                                Math.Clamp(initialFadeTarget + 0.5f, 0f, 1f))
                           * WatershedsConfigAccess.EROSION_BOUNDARY_ROUNDING_INITIAL_OCTAVE
                           * WatershedsConfigAccess.EROSION_SLOPE_SENSITIVITY_INITIAL_OCTAVE)
                ),
                EaseOut(slopeMag * WatershedsConfigAccess.RIDGE_MAP_SENSITIVITY_INITIAL_OCTAVE),
                srcX,
                eroded,
                ridgeMap,
                absoluteHeight,
                octaves
            );
        }

    // ── Utility functions ───────────────────────────────────────────────────

    private static float Lerp(float a, float b, float t)
    {
        // t is not clamped, so values outside [0, 1] extrapolate beyond a and b.
        return a + (b - a) * t;
    }
}
