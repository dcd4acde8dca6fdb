/*
 * Names linked essence providers; none is 0, so an unset value means no provider.
 */
namespace dravolor.src.system.enums
{
    public enum ELinkedEssenceProvider
    {
        none,
        neutral,
        light,
        dark
    }
}
