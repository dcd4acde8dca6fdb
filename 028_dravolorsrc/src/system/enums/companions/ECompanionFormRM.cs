/*
 * Lists the companion forms: None is 0 and the default, then Skeleton 1, Treant 2 and RockGolem 3.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionFormRM
    {
        None,
        Skeleton,
        Treant,
        RockGolem,
    } // Close enum ECompanionFormRM
} // Close namespace dravolor.src.system.enums.companions
