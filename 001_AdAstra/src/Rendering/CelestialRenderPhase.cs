/*
 * Names two render phases, before and after the sun and moon, valued zero and one.
 */
namespace AdAstra.Rendering;

public enum CelestialRenderPhase
{
    BeforeSunMoon = 0,
    AfterSunMoon = 1
}
