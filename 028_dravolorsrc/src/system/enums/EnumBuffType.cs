/*
 * Lists the buff kinds, with none as the zero default, then buff 1 and debuff 2.
 */
namespace dravolor.src.system.enums
{
    public enum EnumBuffType
    {
        none,
        buff,
        debuff,
    } // Close enum EnumBuffType
} // Close namespace dravolor.src.system.enums
