/*
 * Names gateway core power states: incomplete, off, on, and the on states that each require a kind
 * of essence.
 */
namespace dravolor.src.system.enums
{
    public enum EGatewayCorePowerStatus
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
