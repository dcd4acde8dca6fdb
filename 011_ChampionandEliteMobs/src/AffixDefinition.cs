namespace Champion_and_Elite_Mobs;

/// <summary>
/// ParseAliases defaults to null, not an empty array, so readers must handle null.
/// </summary>
public sealed record AffixDefinition(
    MonsterAffix Affix,
    string DisplayName,
    float SpeedMultiplier,
    float OutgoingDamageMultiplier,
    float IncomingDamageMultiplier,
    float StabilityDamageMultiplier,
    string[]? ParseAliases = null);
