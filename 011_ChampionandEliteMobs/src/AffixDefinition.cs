/*
 * Pairs an affix with a display name, optional parse aliases and stat multipliers that each
 * default to 1, which leaves a value unchanged.
 */
namespace Champion_and_Elite_Mobs;

public sealed record AffixDefinition(
    MonsterAffix Affix,
    string DisplayName,
    float SpeedMultiplier = 1f,
    float DamageMultiplier = 1f,
    float DamageTakenMultiplier = 1f,
    float TemporalBurnFraction = 1f,
    string[]? ParseAliases = null)
{
    /// <summary>
    /// Plain aliases of the constructor values; nothing is computed.
    /// </summary>
    public float OutgoingDamageMultiplier => DamageMultiplier;
    public float IncomingDamageMultiplier => DamageTakenMultiplier;
    public float StabilityDamageMultiplier => TemporalBurnFraction;
}
