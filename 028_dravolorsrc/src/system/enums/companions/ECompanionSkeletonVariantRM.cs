/*
 * Lists the skeleton variants, from Plain 0 as the default through Golden 3.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionSkeletonVariantRM
    {
        Plain,
        Crimson,
        Blackened,
        Golden
    } // Close enum ECompanionSkeletonVariantRM
} // Close namespace dravolor.src.system.enums.companions
