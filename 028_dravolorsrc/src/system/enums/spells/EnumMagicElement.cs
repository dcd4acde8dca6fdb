/*
 * Lists magic elements: rust plus eight others, bounded by none and unknown markers.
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
        arcane,


    }
}
