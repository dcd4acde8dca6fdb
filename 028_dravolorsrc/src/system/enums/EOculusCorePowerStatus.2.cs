/*
 * Names oculus core power states; incomplete is 0, and the on states that require essence come
 * last.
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
        onrequiresessenceanything
    }
}
