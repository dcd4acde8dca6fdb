namespace AdAstra.Config;

public class InternalConfig
{
    public float NearCelestialPlacementDistance { get; set; } = 20f;
    public float PlanetaryCelestialPlacementDistance { get; set; } = 28f;
    public float StellarCelestialPlacementDistance { get; set; } = 40f;
    /// <summary>
    /// Order matters: PickStarTexturePath indexes by hash modulo length, so reordering or resizing
    /// this list changes which sprite each star gets.
    /// </summary>
    public string[] StarTexturePaths { get; set; } = new[]
    {
        "adastra:environment/star-1",
        "adastra:environment/star-2",
        "adastra:environment/star-3",
        "adastra:environment/star-4",
        "adastra:environment/star-5",
    };
    public float StarBasePixelSize { get; set; } = 12.5f;
    public float StarGlowSizeRange { get; set; } = 1.5f;
    public float StarGlowMaxAlpha { get; set; } = 0.35f;
    public float DiskResolutionThresholdDegrees { get; set; } = 0.1f;
    public float AtlasHighlightBloomScale { get; set; } = 2.0f;
    public float ConstellationSpreadScale { get; set; } = 1.0f;
    public float ConstellationStarColorTempJitter { get; set; } = 1200f;
    /// <summary>
    /// Salts change the random streams; editing one reshuffles that layer in every world.
    /// </summary>
    public string GeneratedStarSeedSalt { get; set; } = "adastra-default-starfield";
    public float GeneratedStarMinMagnitude { get; set; } = -0.5f;
    public float GeneratedStarMaxMagnitude { get; set; } = 7.0f;
    public float GeneratedStarBiasMagnitude { get; set; } = 3.5f;
    public float GeneratedStarBiasHalfWidth { get; set; } = 0.5f;
    public float GeneratedStarBiasRatio { get; set; } = 0.6f;
    public float GeneratedStarMinOpacity { get; set; } = 0.75f;
    public float GeneratedStarMaxOpacity { get; set; } = 1.0f;
    public bool EnableCelestialObjects { get; set; } = true;
    /// <summary>
    /// Domain used to resolve {CelestialObjectPath} via the asset manager. Pointed at "adastra:"
    /// by default.
    /// </summary>
    public string CelestialObjectDomain { get; set; } = "adastra";
    /// <summary>Asset-manager path (no domain prefix) under which per-object JSON definitions live.</summary>
    public string CelestialObjectPath { get; set; } = "config/celestialobjects/";
    public bool EnableDynamicConstellations { get; set; } = true;
    /// <summary>
    /// Domain used to resolve {ConstellationPath}. Pointed at "adastra:" by default.
    /// </summary>
    public string ConstellationDomain { get; set; } = "adastra";
    /// <summary>Asset-manager path (no domain prefix) under which per-constellation JSON definitions live.</summary>
    public string ConstellationPath { get; set; } = "config/constellations/";
    public float CelestialObjectBrightnessMultiplier { get; set; } = 6.5f;
    public float ConstellationStarBrightnessMultiplier { get; set; } = 1.1f;
    public float ConstellationStarMagnitudeOffset { get; set; } = 0.5f;
    public float SunAngleTwilightInfluence { get; set; } = 0.35f;
    public float SkyDarknessLerpSpeed { get; set; } = 2.0f;
    public float SkyMagnitudeFadeWidth { get; set; } = 0.5f;
    public float SkyReferenceDarkMpsas { get; set; } = 22.0f;
    public float SkyBortleMpsasPerClass { get; set; } = 0.56f;
    public float SkyDaytimeMpsasAtZenith { get; set; } = 5.0f;
    public float SkyTwilightMpsasMidpoint { get; set; } = 12.0f;
    public float SkyNearSunMpsasReduction { get; set; } = 4.0f;
    public float SkyNearSunAngleRangeDegrees { get; set; } = 30.0f;
    public bool EnableGeneratedMeteorShowers { get; set; } = true;
    public int GeneratedSkyShowerCount { get; set; } = 5;
    public bool EnableConstellationMeteorShowers { get; set; } = true;
    public string GeneratedMeteorShowerSeedSalt { get; set; } = "adastra-meteor-showers";
    public float GeneratedSkyShowerMinRate { get; set; } = 10f;
    public float GeneratedSkyShowerMaxRate { get; set; } = 40f;
    public float ConstellationShowerMinRate { get; set; } = 8f;
    public float ConstellationShowerMaxRate { get; set; } = 20f;
    public int MilkyWayBlobCount { get; set; } = 160;
    public float MilkyWayBlobAngularSizeDegrees { get; set; } = 22f;
    public float MilkyWayBlobMagnitude { get; set; } = 7.0f;
    public string[] MilkyWayBlobTexturePaths { get; set; } = new[]
    {
        "adastra:environment/galaxy-brushes/Shape",
        "adastra:environment/galaxy-brushes/Shape2",
        "adastra:environment/galaxy-brushes/Shape3",
    };
    public string MilkyWayBlobSeedSalt { get; set; } = "adastra-milkyway";
    /// <summary>
    /// Each entry adds a patch; unset fields take DeepSkyPatchConfig defaults such as Magnitude
    /// 5.5.
    /// </summary>
    public DeepSkyPatchConfig[] DeepSkyPatches { get; set; } = new[]
    {
        new DeepSkyPatchConfig
        {
            SeedSalt = "adastra-galaxy-andromeda",
            BlobCount = 40,
            SpreadDegrees = 14f,
            Opacity = 0.025f,
            TintR = 0.78f,
            TintG = 0.85f,
            TintB = 1f,
        },
        new DeepSkyPatchConfig
        {
            SeedSalt = "adastra-nebula-crimson",
            BlobCount = 28,
            SpreadDegrees = 9f,
            Opacity = 0.02f,
            TintR = 1f,
            TintG = 0.7f,
            TintB = 0.65f,
        },
    };

    /// <summary>Returns the first configured star sprite, falling back to the bundled default.</summary>
    public string DefaultStarTexturePath() =>
        StarTexturePaths is { Length: > 0 } ? StarTexturePaths[0] : "adastra:environment/star";

    /// <summary>
    /// Deterministically picks a sprite from the configured star pool using a stable per-object hash.
    /// Empty pool falls back to the bundled default. Same hash always maps to the same sprite so a
    /// given object looks identical across reloads and worlds.
    /// </summary>
    public string PickStarTexturePath(int stableHash)
    {
        // Covers both a null array and an empty one from a hand-edited file.
        if (StarTexturePaths is not { Length: > 0 })
        {
            return "adastra:environment/star";
        }
        // Masking the sign bit keeps the index non-negative for negative hashes, e.g. -1 &
        // 0x7FFFFFFF = 2147483647, then % 5 = 2.
        var idx = (stableHash & 0x7FFFFFFF) % StarTexturePaths.Length;
        return StarTexturePaths[idx];
    }
}
