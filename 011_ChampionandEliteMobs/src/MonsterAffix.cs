/*
 * Lists the affix kinds that AffixDefinition records identify.
 */
namespace Champion_and_Elite_Mobs;

public enum MonsterAffix
{
    Swift,
    Brutal,
    Warded,
    Soulpiercer,
    Berserk,
    Gilded,
    Volatile,
    Fearsome,
    Plaguebearer,
    Hexbound,
    Bloodthirsting,
    Scorching,
    Icewreathed,
    Stormwreathed,
    Verdant,
    Serrated,
    Arcane,
    Prismatic,
    Tempest,
    Frostbite,
    /// <summary>
    /// The four Wake members sit last; the integer values follow declaration order, so reordering
    /// members changes them.
    /// </summary>
    ScorchingWake,
    FrostbiteWake,
    StormWake,
    VolatileWake
}
