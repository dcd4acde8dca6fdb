/*
 * Names arclight furnace power states; incomplete is 0, which is the enum's default value.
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
