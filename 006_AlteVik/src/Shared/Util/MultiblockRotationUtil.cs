/*
 * Holds a fixed set of named MultiblockRotationPreset values and looks them up by code, ignoring
 * case. Each preset is built from its code and three integers; the middle integer is 1 for every
 * preset except multi2X2X2. GetPreset("MULTI2X2") and GetPreset("multi2x2") return the same
 * preset.
 */
namespace AlteVik.Shared.Util;

public static class MultiblockRotationUtil
{
    public static readonly MultiblockRotationPreset multi1X2 =
        new MultiblockRotationPreset("multi1X2", 1, 1, 2);

    public static readonly MultiblockRotationPreset multi1X3 =
        new MultiblockRotationPreset("multi1X3", 1, 1, 3);

    public static readonly MultiblockRotationPreset multi2X2 =
        new MultiblockRotationPreset("multi2X2", 2, 1, 2);

    public static readonly MultiblockRotationPreset multi2X2X2 =
        new MultiblockRotationPreset("multi2X2X2", 2, 2, 2);

    public static readonly MultiblockRotationPreset multi3X1 =
        new MultiblockRotationPreset("multi3X1", 3, 1, 1);

    public static readonly MultiblockRotationPreset multi3X2 =
        new MultiblockRotationPreset("multi3X2", 3, 1, 2);

    public static readonly MultiblockRotationPreset multi3X3 =
        new MultiblockRotationPreset("multi3X3", 3, 1, 3);

    /// <summary>
    /// Static initializers run in textual order, so this dictionary must stay below the preset
    /// fields it reads. Indexer assignment overwrites, so two presets with the same code would
    /// leave only the later one.
    /// </summary>
    private static readonly Dictionary<string, MultiblockRotationPreset> Presets =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [multi1X2.Code] = multi1X2,
            [multi1X3.Code] = multi1X3,
            [multi2X2.Code] = multi2X2,
            [multi2X2X2.Code] = multi2X2X2,
            [multi3X1.Code] = multi3X1,
            [multi3X2.Code] = multi3X2,
            [multi3X3.Code] = multi3X3
        };

    public static bool TryGetPreset(string? code, out MultiblockRotationPreset preset)
    {
        // Null or blank codes are rejected before the lookup, because TryGetValue throws on a null
        // key.
        if (!string.IsNullOrWhiteSpace(code) && Presets.TryGetValue(code, out preset))
        {
            return true;
        }

        // On failure the out value is the default preset, not a fallback entry.
        preset = default;
        return false;
    }

    public static MultiblockRotationPreset GetPreset(string code)
    {
        if (TryGetPreset(code, out var preset))
        {
            return preset;
        }

        // Unknown and blank codes both end here with an ArgumentException naming the code
        // parameter.
        throw new ArgumentException($"Unknown multiblock rotation preset '{code}'.", nameof(code));
    }
}
