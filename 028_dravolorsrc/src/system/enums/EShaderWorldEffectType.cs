/*
 * Lists the world shader effect kinds. Each has an explicit value from 0 to 22, so the numbers
 * stay fixed even if the lines are moved or new members are placed in between.
 */
namespace dravolor.src.system.enums
{
    public enum EShaderWorldEffectType
    {
        SummonCompanion = 0,
        DismissCompanion = 1,
        OpenRift = 2,
        CloseRift = 3,
        RitualComplete = 4,
        AnimusSoulStabilityRestore = 5,
        AnimusDeath = 6,
        AnimusWarriorAbilityCharge = 7,
        AnimusWarriorAbilityCleave = 8,
        AnimusWardenAbilityTaunt = 9,
        AnimusWardenAbilityShieldBash = 10,
        /// <summary>
        /// The nova entries run from SpellNovaRust 11 to SpellNovaArcane 19, in the same element
        /// order as EProjectileShaderType. A nova value is therefore the shader value plus 11; for
        /// example, Frost 6 gives SpellNovaFrost 17.
        /// </summary>
        SpellNovaRust = 11,
        SpellNovaFire = 12,
        SpellNovaWater = 13,
        SpellNovaWind = 14,
        SpellNovaEarth = 15,
        SpellNovaLightning = 16,
        SpellNovaFrost = 17,
        SpellNovaNature = 18,
        SpellNovaArcane = 19,
        SpellPolymorph = 20,
        TeleportDeparture = 21,
        TeleportArrival = 22,
    } // Close enum EShaderWorldEffectType
} // Close namespace dravolor.src.system.enums
