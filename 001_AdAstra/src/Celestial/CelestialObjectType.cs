/*
 * Enumerates eight kinds of celestial object, each with an explicit integer value.
 */
namespace AdAstra.Celestial;

public enum CelestialObjectType
{
    Star = 0,
    DeepSpaceObject = 1,
    Planet = 2,
    Moon = 3,
    PlanetaryMoon = 4,
    Comet = 5,
    MeteorShower = 6,
    Cluster = 7
}
