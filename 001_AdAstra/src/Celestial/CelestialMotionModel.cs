/*
 * Lists eight motion models for celestial objects, each pinned to an explicit integer value.
 */
namespace AdAstra.Celestial;

public enum CelestialMotionModel
{
    Static = 0,
    VanillaMoonRelative = 1,
    SpawnZenithRelative = 2,
    BeaconRelative = 3,
    SolarOrbital = 4,
    CometOrbital = 5,
    CometGeocentric = 6,
    EpicycleOrbital = 7
}
