/*
 * Builds domain-qualified Lang codes and asset locations from the collectible's own code domain,
 * falling back to Current when there is none.
 */
using Vintagestory.API.Common;

namespace AlteVik.Shared.Util;

public static class ModAssetDomain
{
    public const string Current = "altevik";
    /// <summary>
    /// Legacy is used here only by GetLegacyAssetLocation.
    /// </summary>
    public const string Legacy = "blushandblacksmith";

    public static string GetDomain(CollectibleObject? collectible)
    {
        var domain = collectible?.Code?.Domain;
        // A null collectible, a null code or a blank domain all give Current. For example,
        // GetLangCode(null, "x") returns "altevik:x".
        return string.IsNullOrWhiteSpace(domain) ? Current : domain;
    }

    public static string GetLangCode(CollectibleObject? collectible, string key)
    {
        return GetDomain(collectible) + ":" + key;
    }

    public static AssetLocation GetAssetLocation(CollectibleObject? collectible, string path)
    {
        return new AssetLocation(GetDomain(collectible) + ":" + path);
    }

    public static AssetLocation GetLegacyAssetLocation(string path)
    {
        return new AssetLocation(Legacy + ":" + path);
    }
}
