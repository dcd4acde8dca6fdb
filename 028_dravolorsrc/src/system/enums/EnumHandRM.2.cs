/*
 * Names which hand is used; fixed values give Right 0, Left 1, Both 2.
 */
namespace dravolor.src.system.enums
{
    public enum EnumHandRM
    {
        Right = 0,
        Left = 1,
        Both = 2
    }
}
