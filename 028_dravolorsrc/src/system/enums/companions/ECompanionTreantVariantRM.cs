/*
 * Lists the treant variants, with no none member, so the default value 0 is Aged. The twelve
 * others run from Birch 1 to Purpleheart 12.
 */
namespace dravolor.src.system.enums.companions
{
    public enum ECompanionTreantVariantRM
    {
        Aged,
        Birch,
        Oak,
        Maple,
        Pine,
        Acacia,
        Kapok,
        BaldCypress,
        Larch,
        Redwood,
        Ebony,
        Walnut,
        Purpleheart,
    } // Close enum ECompanionTreantVariantRM
} // Close namespace dravolor.src.system.enums.companions
