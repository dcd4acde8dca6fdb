/*
 * Furnace power states, valued 0 to 3 in declaration order, from incomplete to essenceinfusion.
 */
namespace dravolor.src.system.enums
{
    public enum EArclightFurnacePowerStatus
    {
        incomplete,
        inert,
        idle,
        essenceinfusion
    }
}
