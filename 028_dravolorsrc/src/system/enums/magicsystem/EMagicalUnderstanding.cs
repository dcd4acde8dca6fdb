/*
 * Lists the magical understanding names as one flat run from Clear 0 to Fortune 53, grouped by the
 * section comments inside the enum. The group comments add no values, so a group's range is known
 * only by counting its members. For example, Projection starts at 20 and Protection at 38.
 */
namespace dravolor.src.system.enums.magicsystem
{
    public enum EMagicalUnderstanding
    {
        Clear,
        // Elementals
        Temporal,
        Fire,
        Water,
        Wind,
        Earth,
        Lightning,
        Frost,
        Nature,
        Arcane,
        /// <summary>
        /// Each of the nine elements, from Temporal 1 to Arcane 9, has a Mastery member exactly 9
        /// higher; for example, Fire 2 pairs with FireMastery 11. ElementalMastery follows at 19.
        /// </summary>
        TemporalMastery,
        FireMastery,
        WaterMastery,
        WindMastery,
        EarthMastery,
        LightningMastery,
        FrostMastery,
        NatureMastery,
        ArcaneMastery,
        ElementalMastery,
        // Projection
        Projection,
        Emanation,
        Expansion,
        Concentration,
        Combustion,
        Direction,
        // Motion
        Motion,
        Force,
        Gravity,
        Space,
        // Harvest
        Harvest,
        Growth,
        Animal,
        // Devotion
        Body,
        Sustenance,
        Mind,
        Life,
        Death,
        // Protection
        Protection,
        Restoration,
        Decay,
        // Constructs
        Manifestation,
        Animation,
        Binding,
        // Hermetics
        Transference,
        Transformation,
        Duplication,
        Preservation,
        Concealment,
        Illumination,
        // Mechanics
        Mechanism,
        Repair,
        // Arms
        Weapon,
        // Affluence
        Fortune,
    } // Close enum EMagicalUnderstanding
} // Close namespace dravolor.src.system.enums.magicsystem
