/*
 * Lists the runestone placement kinds, with no none member, so RunestoneBottom is 0 and the
 * default.
 */
namespace dravolor.src.system.enums
{
    public enum EUtilityBlockType
    {
        RunestoneBottom,
        RunestoneTop,
        RunestoneTopAndBottom,
    } // Close enum EUtilityBlockType
} // Close namespace dravolor.src.system.enums
