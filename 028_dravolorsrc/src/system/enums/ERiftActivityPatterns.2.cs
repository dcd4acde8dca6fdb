/*
 * Names rift activity levels, rising from calm at 0 to apocalyptic at 4.
 */
namespace dravolor.src.system.enums
{
    public enum ERiftActivityPatterns
    {
        calm,
        low,
        medium,
        high,
        apocalyptic
    }
}
