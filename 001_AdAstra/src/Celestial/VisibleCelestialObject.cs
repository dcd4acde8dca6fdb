namespace AdAstra.Celestial
{
    /// <summary>
    /// Represents a celestial object currently visible in the sky.
    /// </summary>
    /// <param name="Definition">The underlying celestial object definition</param>
    /// <param name="ApparentBrightness">The calculated visual brightness/intensity</param>
    public readonly record struct VisibleCelestialObject(
        CelestialObjectDefinition Definition,
        float ApparentBrightness);
}
