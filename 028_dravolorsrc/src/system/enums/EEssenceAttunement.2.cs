/*
 * Names essence attunements; none is 0, the default, followed by neutral, light and dark.
 */
namespace dravolor.src.system.enums
{
    public enum EEssenceAttunement
    {
        none,
        neutral,
        light,
        dark
    }
}
