/*
 * Lists the magic station power states, with the same names and values member for member as the
 * gateway and oculus core enums, and incomplete at 0 as the default. They are distinct types, so
 * moving a value between them takes an explicit cast.
 */
namespace dravolor.src.system.enums
{
    public enum EMagicStationPowerStatus
    {
        incomplete,
        off,
        on,
        onrequiresessenceneutral,
        onrequiresessencelight,
        onrequiresessencedark,
        onrequiresessenceanything,
    } // Close enum EMagicStationPowerStatus
} // Close namespace dravolor.src.system.enums
