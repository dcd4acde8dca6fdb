/*
 * Lists the thaumic foundry core states, with incomplete at 0 as the default, then inert 1, idle 2
 * and synthesis 3.
 */
namespace dravolor.src.system.enums
{
    public enum EThaumicFoundryCorePowerStatus
    {
        incomplete,
        inert,
        idle,
        synthesis,
    } // Close enum EThaumicFoundryCorePowerStatus
} // Close namespace dravolor.src.system.enums
