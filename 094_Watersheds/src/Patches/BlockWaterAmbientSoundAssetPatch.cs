using Vintagestory.Client.NoObf;

namespace Watersheds.Patches;

/// <summary>Recognises the ambient sounds of stream water: the creek sound and the mod's own stream sound.</summary>
public static class BlockWaterAmbientSoundAssetPatch
{
    public static bool IsStreamSound(AmbientSound sound)
    {
        string loc = sound?.AssetLoc;
        return loc != null && (loc.Contains("creek") || loc.StartsWith("watersheds:"));
    }
}
