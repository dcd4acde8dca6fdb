using System.Linq;

namespace Watersheds.WorldGen.Terrain.Erosion;

/// <summary>
/// Represents layered erosion diagnostics over a base filter.
/// </summary>
/// <param name="InitialFadeTarget">If this filter is faded, this is the height multiplier. Otherwise, 1.</param>
/// <param name="SlopeMagnitude">A quantisation of absolute slope, normalised to the range [0, 1].</param>
/// <param name="SlopeFrequencyScale">The geometric scale of slope affecting erosion, outside valleys and drainage basins. This influences hillslope width.</param>
/// <param name="Octaves">All octaves of erosion.</param>
public readonly record struct ErosionDiagnostics (float InitialFadeTarget, float SlopeMagnitude, float SlopeFrequencyScale, float InitialCombiMask, float InitialRidgeMapCombiMask, float FinalRidgeMapFadeTarget, float FinalRidgeMapCombiMask, float FinalRidgeMap, float FinalAbsoluteHeight, OctaveDiagnostic[] Octaves);
/// <summary>
/// Represents a single octave of gully erosion.
/// </summary>
/// <param name="Octave">The octave number.</param>
/// <param name="Frequency">The frequency of the gullies.</param>
/// <param name="Amplitude">The amplitude of the gullies.</param>
/// <param name="ErosionSpaceX">Position on the gully grid.</param>
/// <param name="ErosionSpaceZ">Position on the gully grid.</param>
/// <param name="FlowDirectionX">Unit vector of overall flow direction at this point.</param>
/// <param name="FlowDirectionZ">Unit vector of overall flow direction at this point.</param>
/// <param name="FlowLength">Length of the flow line through this point, if any.</param>
/// <param name="CosineHeight">Height from the cosine texture.</param>
/// <param name="SineSlopeX">X component of the sine slope texture.</param>
/// <param name="SineSlopeZ">Z component of the sine slope texture.</param>
/// <param name="GullySlopeX">X component of the gully slope.</param>
/// <param name="GullySlopeZ">Z component of the gully slope.</param>
/// <param name="RawGullyHeight">Gully height before rounding.</param>
/// <param name="RoundedHeight">Gully height from rounding across V-shaped gullies.</param>
/// <param name="FadeTargetBefore">Gully fade multiplier before this octave.</param>
/// <param name="CombiMaskBefore">Combination mask before this octave.</param>
/// <param name="FadedGullyHeight">Gully height after fading by the previous combination mask.</param>
/// <param name="Sloping">The sloping rate of the gullies here.</param>
/// <param name="NewMask">The new mask generated for the next octave.</param>
/// <param name="SoftenedExistingMask">The softened nearest neighbours of the mask from the last octave.</param>
/// <param name="CombiMaskAfter">The combination mask after this octave.</param>
/// <param name="RidgeMapCombiMaskBefore">Masking targeting creation of the ridgemap, before this octave.</param>
/// <param name="NewRidgeMapMask">New masking targeting creation of the ridgemap.</param>
public readonly record struct OctaveDiagnostic(
    int Octave,
    float Frequency,
    float Amplitude,
    float ErosionSpaceX,
    float ErosionSpaceZ,
    float FlowDirectionX,
    float FlowDirectionZ,
    float FlowLength,
    float CosineHeight,
    float SineSlopeX,
    float SineSlopeZ,
    float GullySlopeX,
    float GullySlopeZ,
    float RawGullyHeight,
    float RoundedHeight,
    float FadeTargetBefore,
    float CombiMaskBefore,
    float FadedGullyHeight,
    float Sloping,
    float NewMask,
    float SoftenedExistingMask,
    float CombiMaskAfter,
    float RidgeMapCombiMaskBefore,
    float NewRidgeMapMask);
