/*
 * Defines three display layers for celestial objects, with explicit values zero to two.
 */
namespace AdAstra.Celestial;

public enum CelestialDisplayLayer
{
    Stellar = 0,
    Planetary = 1,
    Near = 2
}
