/*
 * The last part of an elemental crystal's code: its "up" or "normal" variant.
 */
namespace dravolor.src.system.enums
{
    public enum EDravoLorItemAnimateOption
    {
        normal,
        up
    }
}
