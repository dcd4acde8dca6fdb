/*
 * Names which part of a runestone a utility block is: bottom, top, or both.
 */
namespace dravolor.src.system.enums
{
    public enum EUtilityBlockType
    {
        RunestoneBottom,
        RunestoneTop,
        RunestoneTopAndBottom
    }
}
