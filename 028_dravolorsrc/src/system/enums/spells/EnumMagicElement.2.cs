/*
 * Lists magic elements; none is the zero default, and unknown is a separate member.
 */
namespace dravolor.src.system.enums.spells
{
    public enum EnumMagicElement
    {
        none,
        unknown,
        rust,
        fire,
        water,
        wind,
        earth,
        lightning,
        frost,
        nature,
        arcane
    }
}
