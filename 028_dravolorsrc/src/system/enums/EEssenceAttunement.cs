/*
 * Lists the essence attunements, with none as the zero default ahead of neutral 1, light 2 and
 * dark 3.
 */
namespace dravolor.src.system.enums
{
    public enum EEssenceAttunement
    {
        none,
        neutral,
        light,
        dark,
    } // Close enum EEssenceAttunement
} // Close namespace dravolor.src.system.enums
