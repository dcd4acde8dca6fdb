/*
 * The mod's asset domain, the first part of every item and block code the recipes build.
 */
namespace dravolor.src.system.enums
{
    public static class DravoLorConstants
    {
        public const string MODID = "dravolor";
    }
}
