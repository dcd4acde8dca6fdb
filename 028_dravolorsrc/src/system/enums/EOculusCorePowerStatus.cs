/*
 * Lists the oculus core power states, with the same names and values as the gateway core and magic
 * station enums, from incomplete 0 through onrequiresessenceanything 6.
 */
namespace dravolor.src.system.enums
{
    public enum EOculusCorePowerStatus
    {
        incomplete,
        off,
        on,
        onrequiresessenceneutral,
        onrequiresessencelight,
        onrequiresessencedark,
        onrequiresessenceanything,
    } // Close enum EOculusCorePowerStatus
} // Close namespace dravolor.src.system.enums
