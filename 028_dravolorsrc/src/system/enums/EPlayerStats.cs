/*
 * Lists the player stat names with implicit values and no none member, so the default value 0 is
 * healingeffectivness. Casing varies between members, as with walkspeed beside rangedWeaponsAcc,
 * so a case-sensitive name match must use each name exactly as written.
 */
namespace dravolor.src.system.enums
{
    public enum EPlayerStats
    {
        healingeffectivness,
        maxhealthExtraPoints,
        walkspeed,
        hungerrate,
        rangedWeaponsAcc,
        rangedWeaponsSpeed,
        rangedWeaponsDamage,
        meleeWeaponsDamage,
        mechanicalsDamage,
        animalLootDropRate,
        forageDropRate,
        wildCropDropRate,
        vesselContentsDropRate,
        oreDropRate,
        rustyGearDropRate,
        miningSpeedMul,
        animalSeekingRange,
        armorDurabilityLoss,
        armorWalkSpeedAffectedness,
        bowDrawingStrength,
        wholeVesselLootChance,
        temporalGearTLRepairCost,
        animalHarvestingTime,
        gliderLiftMax,
        gliderSpeedMax,
        jumpHeightMul,
    } // Close enum EPlayerStats
} // Close namespace dravolor.src.system.enums
