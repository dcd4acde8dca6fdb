/*
 * Lists the hand choices: Right 0 as the default, Left 1 and Both 2.
 */
namespace dravolor.src.system.enums
{
    public enum EnumHandRM
    {
        Right,
        Left,
        Both,
    } // Close enum EnumHandRM
} // Close namespace dravolor.src.system.enums
