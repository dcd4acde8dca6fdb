/*
 * Lists the gateway core power states. incomplete is 0, so an unset value reads as incomplete, and
 * the four onrequires states follow at 3 to 6.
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
        onrequiresessenceanything,
    } // Close enum EGatewayCorePowerStatus
} // Close namespace dravolor.src.system.enums
