/*
 * Holds the player-facing settings that ConfigLoader reads from and stores to adastra.json, with
 * Description text and Range bounds attached to each entry as metadata. ConfigLoader keeps the
 * live instance in a static property. When ConfigLib is present, that same instance is handed to
 * ConfigLib and disk hot reload stops. Hot reload compares the System.Text.Json output of the old
 * and new instances. The dev-only properties at the end carry that serializer's JsonIgnore, so a
 * change to them alone is never detected as a change.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using DataAnnotationsRange = System.ComponentModel.DataAnnotations.RangeAttribute;

namespace AdAstra.Config;

public class ModConfig
{
    /// <summary>
    /// LoadConfig compares this with the mod's version using an ordinal string match. On a mismatch
    /// it rewrites the value, sets ConfigOutdated and stores the file. A newly created file starts
    /// at the current version.
    /// </summary>
    [Description("Internal — last mod version that wrote this file. Don't edit.")]
    public string ConfigVersion { get; set; } = string.Empty;

    /// <summary>
    /// Only the version stamp in LoadConfig sets this to true; nothing in the loader clears it.
    /// </summary>
    [Description("Set to true on mod update. Flip back to false once you've reviewed your settings; no behaviour effect.")]
    public bool ConfigOutdated { get; set; } = false;

    /// <summary>
    /// With DarkVision active, the limiting magnitude is 3.8 plus 4.2 times progress to the power
    /// 1.5. Progress is the adaptation level divided by 0.75, capped at 1. Adaptation 0 gives 3.8,
    /// 0.375 gives about 5.28, and 0.75 or more gives 8.0.
    /// </summary>
    [Description("Sky darkness class. 1 = pristine dark sky, 9 = inner-city light pollution. 0 = ignore (use NakedEyeMagnitudeLimit directly). Overridden by DarkVision if installed.")]
    [DataAnnotationsRange(0, 9)] public int BortleClass { get; set; } = 4;

    [Description("Naked-eye limiting magnitude when BortleClass = 0 and DarkVision is inactive.")]
    [DataAnnotationsRange(3.0f, 9.0f)] public float NakedEyeMagnitudeLimit { get; set; } = 6.0f;

    [Description("Zoomed (sextant/telescope) limiting magnitude.")]
    [DataAnnotationsRange(6.0f, 16.0f)] public float MaxZoomedMagnitudeLimit { get; set; } = 12.5f;

    [Description("Rotational offset applied to the entire sky in degrees. Useful for matching a custom world orientation.")]
    [DataAnnotationsRange(0.0f, 360.0f)] public float SkyboxRotationPhaseOffsetDegrees { get; set; } = 0.0f;

    [Description("Day-of-year offset for the vernal equinox (controls seasonal sky alignment).")]
    [DataAnnotationsRange(0.0f, 365.0f)] public float EquinoxDayOfYear { get; set; } = 0.0f;

    [Description("How to orient celestial north relative to the world. 0 = follow solar plane (recommended), 1 = world Y axis.")]
    public CelestialNorthAlignmentMode CelestialNorthAlignment { get; set; } = CelestialNorthAlignmentMode.SolarPlane;

    [Description("Master toggle for the celestial billboard layer (stars, planets, comets).")]
    public bool EnableCelestialBillboardLayer { get; set; } = true;

    [Description("Global scale multiplier applied to every celestial billboard.")]
    [DataAnnotationsRange(0.5f, 4.0f)] public float CelestialBillboardSizeMultiplier { get; set; } = 2.0f;

    [Description("Toggle for the seed-driven generated starfield (in addition to authored stars).")]
    public bool EnableGeneratedStarfield { get; set; } = true;

    [Description("How many generated stars to scatter across the sky.")]
    [DataAnnotationsRange(0, 5000)] public int GeneratedStarCount { get; set; } = 1200;

    [Description("Toggle for the milky way layer + deep-sky patches.")]
    public bool EnableMilkyWayLayer { get; set; } = true;

    [Description("Opacity of milky way blobs. Higher = more visible band.")]
    [DataAnnotationsRange(0.0f, 0.5f)] public float MilkyWayBlobOpacity { get; set; } = 0.07f;

    [Description("Strength of atmospheric reddening near the horizon. 0 = no atmosphere effect, 1 = realistic, 2 = exaggerated.")]
    [DataAnnotationsRange(0.0f, 2.0f)] public float AtmosphericScatterStrength { get; set; } = 1.0f;

    [Description("Number of procedurally-generated minor constellations seeded by world. Each is a 3-5 star asterism.")]
    [DataAnnotationsRange(0, 50)] public int ProceduralMinorConstellationCount { get; set; } = 10;

    // --- Dev-only knobs: excluded from System.Text.Json serialization. Intended
    // for debugging and local experiments. Regular config entries live above this block.

    [JsonIgnore] public bool EnableProjectedCelestialOverlay { get; set; } = false;
    [JsonIgnore] public float ProjectedCelestialOverlaySizeMultiplier { get; set; } = 1.5f;
    [JsonIgnore] public bool CelestialBillboardDebugSquares { get; set; } = false;
    [JsonIgnore] public float CelestialBillboardDebugSquareSize { get; set; } = 42f;
    /// <summary>
    /// The colour is written as a hex string with a leading #.
    /// </summary>
    [JsonIgnore] public string CelestialBillboardDebugSquareColorHex { get; set; } = "#ff40ff";
    [JsonIgnore] public bool IgnoreCelestialDayFadeForDebug { get; set; } = false;
    [JsonIgnore] public bool RenderConstellationsInDayForDebug { get; set; } = false;
    [JsonIgnore] public bool RenderConstellationLinesDebug { get; set; } = false;
    [JsonIgnore] public bool RenderEclipticDebug { get; set; } = false;
    [JsonIgnore] public bool RenderCelestialPathDebug { get; set; } = false;
    /// <summary>
    /// The path debug window covers 6 hours back and 12 hours forward with 24 samples for all
    /// objects. For the selected object it widens to 24 hours each way with 96 samples.
    /// </summary>
    [JsonIgnore] public float CelestialPathDebugPastHours { get; set; } = 6f;
    [JsonIgnore] public float CelestialPathDebugFutureHours { get; set; } = 12f;
    [JsonIgnore] public int CelestialPathDebugSamples { get; set; } = 24;
    [JsonIgnore] public float SelectedCelestialPathDebugPastHours { get; set; } = 24f;
    [JsonIgnore] public float SelectedCelestialPathDebugFutureHours { get; set; } = 24f;
    [JsonIgnore] public int SelectedCelestialPathDebugSamples { get; set; } = 96;
}
