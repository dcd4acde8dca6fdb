/*
 * Lists the linked essence providers. none is 0, then neutral, light and dark take 1 to 3, the
 * same order as EEssenceAttunement.
 */
namespace dravolor.src.system.enums
{
    public enum ELinkedEssenceProvider
    {
        none,
        neutral,
        light,
        dark,
    } // Close enum ELinkedEssenceProvider
} // Close namespace dravolor.src.system.enums
