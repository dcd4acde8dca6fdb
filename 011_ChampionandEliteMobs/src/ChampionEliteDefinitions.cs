/*
 * Holds the fixed champion and unique tint palettes and the affix table, and maps free-text affix
 * names to affix values. TryParseAffix normalizes the input and each candidate name (enum name,
 * display name, aliases) to lowercase letters and digits, then returns the first definition that
 * matches.
 */
using System.Linq;
using Vintagestory.API.MathTools;

namespace Champion_and_Elite_Mobs;

public static class ChampionEliteDefinitions
{
    public static readonly EliteTint[] ChampionTints =
    [
        new("green", new Vec4f(0.36f, 0.90f, 0.36f, 1.0f)),
        new("blue", new Vec4f(0.33f, 0.67f, 1.00f, 1.0f)),
        new("bright red", new Vec4f(1.00f, 0.22f, 0.22f, 1.0f)),
    ];

    public static readonly EliteTint[] UniqueTints =
    [
        new("neon orange", new Vec4f(1.00f, 0.42f, 0.02f, 1.0f)),
        new("vivid magenta", new Vec4f(0.95f, 0.18f, 1.00f, 1.0f)),
    ];

    public static readonly AffixDefinition[] Affixes =
    [
        new(MonsterAffix.ExtraFast, "Extra Fast", SpeedMultiplier: 1.2f, DamageMultiplier: 0.85f),
        new(MonsterAffix.ExtraStrong, "Extra Strong", SpeedMultiplier: 0.90f, DamageMultiplier: 1.33f),
        new(MonsterAffix.StoneSkin, "Stone Skin", SpeedMultiplier: 0.90f, DamageTakenMultiplier: 0.5f),
        new(MonsterAffix.Defiant, "Defiant", ParseAliases: ["Extra Health", "ExtraHealth", "Weapon Resistant"]),
        new(MonsterAffix.TemporalBurn, "Temporal Burn", TemporalBurnFraction: 1.5f),
        new(MonsterAffix.Giantism, "Giantism", SpeedMultiplier: 0.85f, DamageMultiplier: 1.15f),
        new(MonsterAffix.Knockback, "Knockback"),
        new(MonsterAffix.RustRot, "Rust Rot"),
        new(MonsterAffix.Splitting, "Splitting"),
    ];

    /// <summary>
    /// First throws InvalidOperationException when the value has no entry in Affixes, so every
    /// MonsterAffix value passed here needs a row in that table.
    /// </summary>
    public static AffixDefinition GetAffixDefinition(MonsterAffix affix) => Affixes.First(def => def.Affix == affix);

    public static bool TryParseAffix(string raw, out MonsterAffix affix)
    {
        // Null, empty or whitespace input fails without normalizing, and leaves affix at its
        // default value.
        if (string.IsNullOrWhiteSpace(raw))
        {
            affix = default;
            return false;
        }

        string normalizedRaw = NormalizeAffixToken(raw);
        foreach (AffixDefinition definition in Affixes)
        {
            // Example: "extra-fast", "Extra Fast" and "EXTRAFAST" all normalize to "extrafast" and
            // match ExtraFast, while "Weapon Resistant" reaches Defiant through its alias. A null
            // ParseAliases counts as no match.
            if (NormalizeAffixToken(definition.Affix.ToString()) == normalizedRaw
                || NormalizeAffixToken(definition.DisplayName) == normalizedRaw
                || definition.ParseAliases?.Any(alias => NormalizeAffixToken(alias) == normalizedRaw) == true)
            {
                affix = definition.Affix;
                return true;
            }
        }

        affix = default;
        return false;
    }

    private static string NormalizeAffixToken(string value)
        => new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
}
