/*
 * Names magic station power states, with the same seven members, in the same order, as the gateway
 * core.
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
        onrequiresessenceanything
    }
}
