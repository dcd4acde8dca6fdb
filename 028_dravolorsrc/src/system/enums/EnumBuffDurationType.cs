/*
 * Lists the buff duration kinds: none is 0, timed is 1 and infinite is 2.
 */
namespace dravolor.src.system.enums
{
    public enum EnumBuffDurationType
    {
        none,
        timed,
        infinite,
    } // Close enum EnumBuffDurationType
} // Close namespace dravolor.src.system.enums
