using HarmonyLib;

namespace Watersheds.Patches;

/// <summary>
/// Compatibility with the RealisticBiomeGeneration add-on: it is only detected; nothing of it needs
/// patching, so initialising succeeds when the add-on is present.
/// </summary>
public static class RealisticBiomeGenerationCompatibility
{
    public static bool IsInitialized { get; private set; }

    public static bool Initialize(Harmony harmony)
    {
        IsInitialized = AccessTools.TypeByName("RealisticBiomeGeneration.RealisticBiomeGenerationModSystem") != null;
        return IsInitialized;
    }

    public static void Reset() => IsInitialized = false;
}
