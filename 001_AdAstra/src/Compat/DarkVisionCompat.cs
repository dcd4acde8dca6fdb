using System;
using System.Reflection;
using AdAstra.Config;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace AdAstra.Compat;

/// <summary>
/// Conditional integration with DarkVision.
/// When present, its eye-adaptation level drives the nighttime limiting magnitude.
/// </summary>
public static class DarkVisionCompat
{
    /// <summary>
    /// Null means DarkVision is absent or could not be bound; all readers return null then.
    /// </summary>
    private static Func<float> getAdaptation;

    public static bool IsAvailable => getAdaptation != null;

    public static void TryInit(ICoreClientAPI capi)
    {
        try
        {
            var dvApi = capi.ModLoader.GetModSystem("DarkVision.DarkVisionAPI");
            if (dvApi == null) return;

             // Reflect over GetAdaptationLevel so the project builds even if the API shape drifts
             // upstream. Runtime falls back safely to "DarkVision not installed" if this can't be bound.
             var method = dvApi.GetType().GetMethod("GetAdaptationLevel", BindingFlags.Public | BindingFlags.Instance);
             if (method == null)
             {
                  capi.Logger.Warning("[AdAstra] DarkVision found but GetAdaptationLevel not available — compat skipped.");
                  return;
             }

             // A null result reads as 0 adaptation; a non-float return would throw on the cast at
             // call time, not here.
             getAdaptation = () => (float)(method.Invoke(dvApi, null) ?? 0f);
             capi.Logger.Notification("[AdAstra] DarkVision compatibility active — nighttime magnitude driven by eye adaptation.");
        }
        catch (Exception e)
        {
             capi.Logger.Warning("[AdAstra] DarkVision compat init failed: {0}", e.Message);
        }
    }

    /// <summary>Call in mod system Dispose to clear state.</summary>
    public static void Clear()
    {
        getAdaptation = null;
    }

    public static float? GetAdaptationLevel()
    {
        if (getAdaptation == null) return null;
        return Math.Clamp(getAdaptation(), 0f, 1f);
    }

    public static float? GetNighttimeLimitingMagnitude()
    {
        if (getAdaptation == null) return null;

        // Example: adaptation 0.375 gives progress 0.5, 0.5^1.5 ≈ 0.354, limit ≈ 3.8 + 1.48 =
        // 5.28.
        float adaptation = Math.Clamp(GetAdaptationLevel() ?? 0f, 0f, 1f);
        // Full adaptation is reached at an adaptation level of 0.75.
        float eyeAdaptationProgress = Math.Clamp(adaptation / 0.75f, 0f, 1f);
        // Range is 3.8 with no adaptation to 8.0 at full adaptation.
        return 3.8f + MathF.Pow(eyeAdaptationProgress, 1.5f) * 4.2f;
    }
}
