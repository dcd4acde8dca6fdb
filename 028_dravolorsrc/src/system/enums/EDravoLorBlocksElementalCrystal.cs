/*
 * The element part of an elemental crystal's code ("elementalcrystals-water-small-up").
 */
namespace dravolor.src.system.enums
{
    public enum EDravoLorBlocksElementalCrystal
    {
        arcane,
        earth,
        fire,
        frost,
        lightning,
        nature,
        water,
        wind
    }
}
