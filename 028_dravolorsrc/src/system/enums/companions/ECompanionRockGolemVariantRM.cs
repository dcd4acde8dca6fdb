/*
 * Lists the rock golem variants, with no none member, so the default value 0 is EnchantedStone.
 * The remaining seven run from Astralith 1 to Moonstone 7.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionRockGolemVariantRM
    {
        EnchantedStone,
        Astralith,
        Xegonite,
        Netherite,
        Eldrathium,
        Abysium,
        Bloodstone,
        Moonstone,
    } // Close enum ECompanionRockGolemVariantRM
} // Close namespace dravolor.src.system.enums.companions
