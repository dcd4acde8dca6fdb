/*
 * Lists the rift activity levels, from calm 0 to apocalyptic 4, so numeric comparison follows the
 * declared order.
 */
namespace dravolor.src.system.enums
{
    public enum ERiftActivityPatterns
    {
        calm,
        low,
        medium,
        high,
        apocalyptic,
    } // Close enum ERiftActivityPatterns
} // Close namespace dravolor.src.system.enums
