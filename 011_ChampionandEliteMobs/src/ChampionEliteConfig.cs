using System;
using System.Globalization;
using System.IO;
using System.Text;
using Vintagestory.API.Common;

namespace Champion_and_Elite_Mobs;

/// <summary>
/// Central, server-side tuning knobs for Champion &amp; Elite Mobs.
/// Written to the ModConfig folder as a descriptive JSON file so the
/// file carries its own documentation alongside the values server owners can edit.
/// </summary>
public sealed class ChampionEliteConfig
{
    /// <summary>
    /// When true (the recommended default), <c>/cemspawn</c> and <c>/cemstresstest</c> require the
    /// <c>controlserver</c> admin privilege. Set to false if you want plain players to be able to use them.
    /// </summary>
    public bool CommandsRequireAdmin { get; init; } = true;

    /// <summary>When true, treasure drifters can spawn naturally.</summary>
    public bool TreasureDrifterSpawningEnabled { get; init; } = true;
    /// <summary>Chance for an eligible natural drifter spawn to become a treasure drifter. 0.01 means 1%.</summary>
    public float TreasureChance { get; init; } = 0.01f;
    /// <summary>Flat max-health bonus added to treasure drifters .</summary>
    public float TreasureFlatHealthBonus { get; init; } = 12f;
    /// <summary>Treasure drifters can only naturally spawn this many blocks below sea level.</summary>
    public float TreasureSpawnDepthBelowSeaLevel { get; init; } = 30f;
    /// <summary>Chance for a treasure drifter death to roll optional firearm-related loot if supported item mods are present.</summary>
    public float TreasureOptionalGunsDropChance { get; init; } = 0.50f;
    /// <summary>Chance for a treasure drifter death to drop one broken broken armor piece from available item pools.</summary>
    public float TreasureBrokenArmorDropChance { get; init; } = 0.50f;
    /// <summary>Chance for a treasure drifter death to drop the treasure bag.</summary>
    public float TreasureBagDropChance { get; init; } = 0.05f;

    /// <summary>Chance for an eligible hostile rust creature to become a champion. 0.15 means 15%.</summary>
    public float ChampionChance { get; init; } = 0.15f;
    /// <summary>Chance for an eligible hostile rust creature to become a unique.</summary>
    public float UniqueChance { get; init; } = 0.03f;

    /// <summary>Flat max-health bonus added to champions.</summary>
    public float ChampionFlatHealthBonus { get; init; } = 4f;
    /// <summary>Flat max-health bonus added to uniques.</summary>
    public float UniqueFlatHealthBonus { get; init; } = 8f;
    /// <summary>Flat max-health bonus added to minions spawned by uniques.</summary>
    public float MinionFlatHealthBonus { get; init; } = 2f;
    /// <summary>Number of matching minions a unique attempts to spawn once.</summary>
    public int UniqueMinionCount { get; init; } = 2;
    /// <summary>How much unique minion tint is lightened. Higher value means closer to white.</summary>
    public float MinionTintLightenFactor { get; init; } = 0.65f;

    /// <summary>Extra Fast movement multiplier for mobs without a specific override.</summary>
    public float ExtraFastDefaultSpeedMultiplier { get; init; } = 1.50f;
    /// <summary>Extra Fast movement multiplier for locusts.</summary>
    public float ExtraFastLocustSpeedMultiplier { get; init; } = 1.30f;
    /// <summary>Extra Fast movement multiplier for bowtorns.</summary>
    public float ExtraFastBowtornSpeedMultiplier { get; init; } = 1.40f;
    /// <summary>Extra Fast movement multiplier for shivers.</summary>
    public float ExtraFastShiverSpeedMultiplier { get; init; } = 1.375f;

    /// <summary>Fallback Giantism size multiplier for mobs without a specific override.</summary>
    public float GiantismSizeMultiplier { get; init; } = 2f;
    /// <summary>Giantism size/collision/selection multiplier for drifters.</summary>
    public float GiantismDrifterSizeMultiplier { get; init; } = 2f;
    /// <summary>Giantism size/collision/selection multiplier for locusts.</summary>
    public float GiantismLocustSizeMultiplier { get; init; } = 1.8f;
    /// <summary>Giantism size/collision/selection multiplier for shivers.</summary>
    public float GiantismShiverSizeMultiplier { get; init; } = 1.75f;
    /// <summary>Giantism size/collision/selection multiplier for bowtorns.</summary>
    public float GiantismBowtornSizeMultiplier { get; init; } = 1.6f;
    /// <summary>Giantism size/collision/selection multiplier for bells.</summary>
    public float GiantismBellSizeMultiplier { get; init; } = 1.8f;
    /// <summary>How much melee reach scales.</summary>
    public float GiantismReachScalePerSizeDelta { get; init; } = 0.85f;
    /// <summary>Flat touch-distance bonus added to giant mobs.</summary>
    public float GiantismExtraTouchDistance { get; init; } = 0.7f;
    /// <summary>Flat melee AI attack-range bonus added to giant mobs.</summary>
    public float GiantismExtraAttackRange { get; init; } = 0.6f;
    /// <summary>Flat max-health bonus added when a mob has Giantism.</summary>
    public float GiantismFlatHealthBonus { get; init; } = 4f;

    /// <summary>KnockbackStrength on each hit.</summary>
    public float KnockbackExtraDistanceBlocks { get; init; } = 4f;
    /// <summary>Rust Rot affix applies this much total damage on each hit.</summary>
    public float RustRotTotalDamage { get; init; } = 3f;
    /// <summary>Rust Rot damage is spread over this many seconds.</summary>
    public int RustRotDurationSeconds { get; init; } = 9;
    /// <summary>Rust Rot damage is divided into this many DOT ticks.</summary>
    public int RustRotTicksPerDuration { get; init; } = 9;

    /// <summary>Defiant adds this much weapon resistance for each type.</summary>
    public float DefiantResistanceByWeaponType { get; init; } = 1f;

    /// <summary>
    /// Temporal Burn removes temporal stability equal to final player health damage times this value.
    /// 1.5 means 2 health damage burns 3 temporal stability damage.
    /// </summary>
    public float TemporalBurnStabilityDamageMultiplier { get; init; } = 1.5f;

    /// <summary>
    /// The old key is still accepted so existing configs do not crash, but the value is
    /// intentionally ignored now that Temporal Burn is hit based.
    /// </summary>
    [Obsolete("Use TemporalBurnStabilityDamageMultiplier. Kept only so old configs load without errors.")]
    public float? TemporalBurnFraction { get; init; }

    /// <summary>
    /// When true and C&amp;N Jewelry (canjewelry) is installed, champion and unique mobs can drop gemstones.
    /// </summary>
    public bool CanJewelryCompatEnabled { get; init; } = true;

    /// <summary>Drop chance for a T1 (chipped/small) gem from base and deep champion/unique mobs.</summary>
    public float CanJewelryBaseDeepT1Chance { get; init; } = 0.18f;
    /// <summary>Drop chance for a T1 gem from tainted and corrupt champion/unique mobs.</summary>
    public float CanJewelryTaintedCorruptT1Chance { get; init; } = 0.18f;
    /// <summary>Drop chance for a T2 (flawed/medium) gem from tainted and corrupt champion/unique mobs.</summary>
    public float CanJewelryTaintedCorruptT2Chance { get; init; } = 0.07f;
    /// <summary>Drop chance for a T2 gem from nightmare and final tier champion/unique mobs.</summary>
    public float CanJewelryNightmareFinalT2Chance { get; init; } = 0.12f;
    /// <summary>Drop chance for a T3 (normal/large) gem from nightmare and final tier champion/unique mobs.</summary>
    public float CanJewelryNightmareFinalT3Chance { get; init; } = 0.05f;

    /// <summary>Maximum gems dropped per kill. When 1, only the highest-tier successful roll drops.</summary>
    public int CanJewelryMaxGemDropsPerMob { get; init; } = 1;

    /// <summary>
    /// Shared fallback instance. SetActive hands it out again when given null, so Active is never
    /// null.
    /// </summary>
    public static ChampionEliteConfig Default { get; } = new();

    /// <summary>The in-effect configuration. Stays at the defaults until <see cref="SetActive"/> is called.</summary>
    public static ChampionEliteConfig Active { get; private set; } = Default;

    /// <summary>
    /// A null config falls back to Default, so readers of Active never need a null check. The
    /// instance is stored as given, without copying or validation.
    /// </summary>
    public static void SetActive(ChampionEliteConfig config) => Active = config ?? Default;

    /// <summary>
    /// Writes the config to the ModConfig folder as descriptive JSON. Each property is preceded by a
    /// comment line explaining what it does.
    /// </summary>
    public static void WriteDescriptiveConfig(ICoreAPI api, string fileName, ChampionEliteConfig config)
    {
        // Any failure while resolving the folder or writing the file is swallowed, so a read-only
        // or missing ModConfig folder never stops the mod from loading. The caller gets no signal
        // that the file was not written.
        try
        {
            // The file name is joined onto the ModConfig data path. A rooted fileName would
            // replace that folder in Path.Combine.
            string path = Path.Combine(api.GetOrCreateDataPath("ModConfig"), fileName);
            // This overwrites any existing file whole. Edits a server owner made to its comment
            // lines are lost on each write, and only the values survive through the config object
            // passed in.
            File.WriteAllText(path, BuildDescriptiveJson(config));
        }
        catch
        {
            // Best effort: a failed write is ignored.
        }
    }

    /// <summary>
    /// Builds JSON text by hand with a // comment line before each key. Strict JSON parsers reject
    /// those comments, so whatever reads the file back must accept comments. Keys come from nameof,
    /// so renaming a property renames its key in the file.
    /// </summary>
    private static string BuildDescriptiveJson(ChampionEliteConfig config)
    {
        var sb = new StringBuilder();
        // Every Append call writes one comment line and one key line, indented two spaces, in the
        // order the calls appear here.
        sb.AppendLine("{");

        // These descriptions repeat the XML doc comments on the properties. A change to one should
        // be made to the other too, because the file text comes only from these strings.
        Append(sb, "When true, /cemspawn and /cemstresstest require the controlserver privilege. Set false to allow any player to run them.", nameof(CommandsRequireAdmin), config.CommandsRequireAdmin);

        Append(sb, "Allows treasure drifters to spawn naturally.", nameof(TreasureDrifterSpawningEnabled), config.TreasureDrifterSpawningEnabled);
        Append(sb, "Chance for an eligible natural drifter spawn to become a treasure drifter. 0.01 means 1%.", nameof(TreasureChance), config.TreasureChance);
        Append(sb, "Flat max-health bonus added to treasure drifters .", nameof(TreasureFlatHealthBonus), config.TreasureFlatHealthBonus);
        Append(sb, "Treasure drifters can only naturally spawn this many blocks below sea level.", nameof(TreasureSpawnDepthBelowSeaLevel), config.TreasureSpawnDepthBelowSeaLevel);
        Append(sb, "Chance for a treasure drifter death to roll optional firearm-related loot if supported item mods are present.", nameof(TreasureOptionalGunsDropChance), config.TreasureOptionalGunsDropChance);
        Append(sb, "Chance for a treasure drifter death to drop one broken broken armor piece from available item pools.", nameof(TreasureBrokenArmorDropChance), config.TreasureBrokenArmorDropChance);
        Append(sb, "Chance for a treasure drifter death to drop the treasure bag.", nameof(TreasureBagDropChance), config.TreasureBagDropChance);

        Append(sb, "Chance for an eligible hostile rust creature to become a champion. 0.15 means 15%.", nameof(ChampionChance), config.ChampionChance);
        Append(sb, "Chance for an eligible hostile rust creature to become a unique.", nameof(UniqueChance), config.UniqueChance);

        Append(sb, "Flat max-health bonus added to champions.", nameof(ChampionFlatHealthBonus), config.ChampionFlatHealthBonus);
        Append(sb, "Flat max-health bonus added to uniques.", nameof(UniqueFlatHealthBonus), config.UniqueFlatHealthBonus);
        Append(sb, "Flat max-health bonus added to minions spawned by uniques.", nameof(MinionFlatHealthBonus), config.MinionFlatHealthBonus);
        Append(sb, "Number of matching minions a unique attempts to spawn once.", nameof(UniqueMinionCount), config.UniqueMinionCount);
        Append(sb, "How much unique minion tint is lightened. Higher value means closer to white.", nameof(MinionTintLightenFactor), config.MinionTintLightenFactor);

        Append(sb, "Extra Fast movement multiplier for mobs without a specific override.", nameof(ExtraFastDefaultSpeedMultiplier), config.ExtraFastDefaultSpeedMultiplier);
        Append(sb, "Extra Fast movement multiplier for locusts.", nameof(ExtraFastLocustSpeedMultiplier), config.ExtraFastLocustSpeedMultiplier);
        Append(sb, "Extra Fast movement multiplier for bowtorns.", nameof(ExtraFastBowtornSpeedMultiplier), config.ExtraFastBowtornSpeedMultiplier);
        Append(sb, "Extra Fast movement multiplier for shivers.", nameof(ExtraFastShiverSpeedMultiplier), config.ExtraFastShiverSpeedMultiplier);

        Append(sb, "Fallback Giantism size multiplier for mobs without a specific override.", nameof(GiantismSizeMultiplier), config.GiantismSizeMultiplier);
        Append(sb, "Giantism size/collision/selection multiplier for drifters.", nameof(GiantismDrifterSizeMultiplier), config.GiantismDrifterSizeMultiplier);
        Append(sb, "Giantism size/collision/selection multiplier for locusts.", nameof(GiantismLocustSizeMultiplier), config.GiantismLocustSizeMultiplier);
        Append(sb, "Giantism size/collision/selection multiplier for shivers.", nameof(GiantismShiverSizeMultiplier), config.GiantismShiverSizeMultiplier);
        Append(sb, "Giantism size/collision/selection multiplier for bowtorns.", nameof(GiantismBowtornSizeMultiplier), config.GiantismBowtornSizeMultiplier);
        Append(sb, "Giantism size/collision/selection multiplier for bells.", nameof(GiantismBellSizeMultiplier), config.GiantismBellSizeMultiplier);
        Append(sb, "How much melee reach scales.", nameof(GiantismReachScalePerSizeDelta), config.GiantismReachScalePerSizeDelta);
        Append(sb, "Flat touch-distance bonus added to giant mobs.", nameof(GiantismExtraTouchDistance), config.GiantismExtraTouchDistance);
        Append(sb, "Flat melee AI attack-range bonus added to giant mobs.", nameof(GiantismExtraAttackRange), config.GiantismExtraAttackRange);
        Append(sb, "Flat max-health bonus added when a mob has Giantism.", nameof(GiantismFlatHealthBonus), config.GiantismFlatHealthBonus);

        Append(sb, "KnockbackStrength on each hit.", nameof(KnockbackExtraDistanceBlocks), config.KnockbackExtraDistanceBlocks);
        Append(sb, "Rust Rot affix applies this much total damage on each hit.", nameof(RustRotTotalDamage), config.RustRotTotalDamage);
        Append(sb, "Rust Rot damage is spread over this many seconds.", nameof(RustRotDurationSeconds), config.RustRotDurationSeconds);
        Append(sb, "Rust Rot damage is divided into this many DOT ticks.", nameof(RustRotTicksPerDuration), config.RustRotTicksPerDuration);

        Append(sb, "Defiant adds this much weapon resistance for each type.", nameof(DefiantResistanceByWeaponType), config.DefiantResistanceByWeaponType);
        // TemporalBurnFraction is never written, so the file offers only the newer key. Old files
        // that still hold it load, but its value has no effect.
        Append(sb, "Temporal Burn removes temporal stability equal to final player health damage times this value. 1.5 means 2 health damage burns 3 temporal stability damage.", nameof(TemporalBurnStabilityDamageMultiplier), config.TemporalBurnStabilityDamageMultiplier);

        Append(sb, "When true and C&N Jewelry (canjewelry) is installed, champion and unique mobs can drop gemstones.", nameof(CanJewelryCompatEnabled), config.CanJewelryCompatEnabled);
        Append(sb, "Drop chance for a T1 (chipped/small) gem from base and deep champion/unique mobs.", nameof(CanJewelryBaseDeepT1Chance), config.CanJewelryBaseDeepT1Chance);
        Append(sb, "Drop chance for a T1 gem from tainted and corrupt champion/unique mobs.", nameof(CanJewelryTaintedCorruptT1Chance), config.CanJewelryTaintedCorruptT1Chance);
        Append(sb, "Drop chance for a T2 (flawed/medium) gem from tainted and corrupt champion/unique mobs.", nameof(CanJewelryTaintedCorruptT2Chance), config.CanJewelryTaintedCorruptT2Chance);
        Append(sb, "Drop chance for a T2 gem from nightmare and final tier champion/unique mobs.", nameof(CanJewelryNightmareFinalT2Chance), config.CanJewelryNightmareFinalT2Chance);
        Append(sb, "Drop chance for a T3 (normal/large) gem from nightmare and final tier champion/unique mobs.", nameof(CanJewelryNightmareFinalT3Chance), config.CanJewelryNightmareFinalT3Chance);
        // Only the last entry passes trailingComma: false. Appending a new entry after this one
        // means moving that flag, or the output ends with a trailing comma before the closing
        // brace, or has a missing comma between keys.
        Append(sb, "Maximum gems dropped per kill. When 1, only the highest-tier successful roll drops.", nameof(CanJewelryMaxGemDropsPerMob), config.CanJewelryMaxGemDropsPerMob, trailingComma: false);

        sb.AppendLine("}");
        return sb.ToString();
    }

    /// <summary>
    /// JSON needs lowercase true and false. bool.ToString gives "True" and "False", so the literal
    /// is chosen here instead.
    /// </summary>
    private static void Append(StringBuilder builder, string description, string propertyName, bool value, bool trailingComma = true)
    {
        // The description goes in as is. A line break inside it would push the rest of the text
        // out of the comment and into the JSON body.
        builder.AppendLine($"  // {description}");
        // The property name is not escaped. That holds only because the names come from nameof and
        // contain no quotes or backslashes.
        builder.AppendLine($"  \"{propertyName}\": {(value ? "true" : "false")}{(trailingComma ? "," : string.Empty)}");
    }

    private static void Append(StringBuilder builder, string description, string propertyName, int value, bool trailingComma = true)
    {
        builder.AppendLine($"  // {description}");
        // InvariantCulture keeps the digits free of culture-specific group separators.
        builder.AppendLine($"  \"{propertyName}\": {value.ToString(CultureInfo.InvariantCulture)}{(trailingComma ? "," : string.Empty)}");
    }

    private static void Append(StringBuilder builder, string description, string propertyName, float value, bool trailingComma = true)
    {
        builder.AppendLine($"  // {description}");
        // "R" writes the shortest text that reads back as the same float. For example, 1.375 is
        // written as 1.375, 0.50 as 0.5, and 2 as 2. Very small values such as 0.00049 are kept,
        // possibly in exponent form. InvariantCulture keeps the decimal point a dot, as
        // JSON requires, on servers that use a comma locale.
        builder.AppendLine($"  \"{propertyName}\": {value.ToString("R", CultureInfo.InvariantCulture)}{(trailingComma ? "," : string.Empty)}");
    }
}
