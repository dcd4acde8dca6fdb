/*
 * Names thaumic foundry core power states; incomplete is 0, and synthesis is last at 3.
 */
namespace dravolor.src.system.enums
{
    public enum EThaumicFoundryCorePowerStatus
    {
        incomplete,
        inert,
        idle,
        synthesis
    }
}
