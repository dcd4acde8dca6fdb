/*
 * The tier part of a tool block's code.
 */
namespace dravolor.src.system.enums
{
    public enum EDravoLorBlocksTools
    {
        tier1,
        tier2,
        tier3
    }
}
