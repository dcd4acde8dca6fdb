/*
 * The tier part of a runestone-tier item code ("runicscroll-tier1").
 */
namespace dravolor.src.system.enums
{
    public enum EDravoLorBlocksRunestones
    {
        tier1,
        tier3
    }
}
