/*
 * Offers two celestial north alignment modes, valued zero and one.
 */
namespace AdAstra.Config;

public enum CelestialNorthAlignmentMode
{
    SolarPlane = 0,
    TrueNorth = 1
}
