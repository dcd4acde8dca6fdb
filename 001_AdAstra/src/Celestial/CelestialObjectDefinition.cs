/*
 * Describes one sky object as a set of settable properties, most with defaults, so an entry only
 * needs to set the values that differ from them. Identity, type, motion model and sky coordinates
 * sit next to separate groups of settings for comets, meteor showers, deferent-and-epicycle orbits
 * and star clusters. The one computed member, SightingPriority, ranks the object from its Type and
 * Generated flag.
 */
using Vintagestory.API.MathTools;

namespace AdAstra.Celestial;

public class CelestialObjectDefinition
{
    public string Code { get; set; } = string.Empty;
    public string NameLangKey { get; set; } = string.Empty;
    /// <summary>
    /// Type is one of the two inputs to SightingPriority; the other is Generated.
    /// </summary>
    public CelestialObjectType Type { get; set; }
    public CelestialMotionModel MotionModel { get; set; }
    public float RightAscensionHours { get; set; } = 0f;
    public float DeclinationDegrees { get; set; } = 0f;
    public float OrbitalPhaseOffsetDegrees { get; set; } = 0f;
    // Static shift in declination degrees applied before projection. Mirrors
    // OrbitalPhaseOffsetDegrees for the y axis.
    public float OrbitalDeclinationOffsetDegrees { get; set; } = 0f;
    public float OrbitalVelocityMultiplier { get; set; } = 1f;
    /// <summary>
    /// Neither period has an initializer, so both stay 0 unless set.
    /// </summary>
    public float SolarOrbitalPeriodDays { get; set; }
    public float CometOrbitalPeriodDays { get; set; }
    public float CometEccentricity { get; set; } = 0.98f;
    public float CometMaxTailLengthDegrees { get; set; } = 5f;
    public float CometTailWidthRatio { get; set; } = 0.12f;
    public float CometPerihelionEclipticLongitudeDegrees { get; set; } = 0f;
    public float CometPerihelionDay { get; set; } = 0f;
    /// <summary>
    /// Peak, perihelion and perigee days default to 0, and the visible-before and visible-after
    /// counts have no initializer, so they are 0 too.
    /// </summary>
    public float CometPeakDay { get; set; } = 0f;
    public float CometDaysVisibleBefore { get; set; }
    public float CometDaysVisibleAfter { get; set; }
    public float CometPerigeeDay { get; set; }
    public float CometPerigeeDriftRaHoursPerDay { get; set; }
    public float CometPerigeeDriftDecDegPerDay { get; set; }
    public float CometApogeeMagnitude { get; set; } = 8.0f;
    public int CometParticleCount { get; set; } = 100;
    public float CometParticleLifetimeSeconds { get; set; } = 22f;
    public float CometParticleAngularSizeDegrees { get; set; } = 0.6f;
    /// <summary>
    /// Texture paths use the domain:path asset form, here in the adastra domain.
    /// </summary>
    public string CometParticleTexturePath { get; set; } = "adastra:environment/comet-particle";
    public string CometHeadTexturePath { get; set; } = "adastra:environment/comet-head";
    public float MeteorShowerPeakDay { get; set; } = 0f;
    public float MeteorShowerHalfWidthDays { get; set; } = 7f;
    public float MeteorShowerPeakRate { get; set; } = 20f;
    public float MeteorStreakLengthDegrees { get; set; } = 3f;
    public float MeteorStreakSpeedDegreesPerSecond { get; set; } = 20f;
    public float MeteorStreakFadeSeconds { get; set; } = 1.5f;
    public float MeteorSpreadRadiusDegrees { get; set; } = 60f;
    /// <summary>
    /// Both periods default to 0, unlike EpicycleRadiusRatio, which starts at 0.3.
    /// </summary>
    public float DeferentPeriodDays { get; set; } = 0f;
    public float EpicyclePeriodDays { get; set; } = 0f;
    public float EpicycleRadiusRatio { get; set; } = 0.3f;
    // Orbital plane orientation for the deferent. Inclination tilts the circle off
    // the standard ecliptic plane (in degrees); AscendingNodeDegrees rotates the
    // tilt's direction. Both zero = standard ecliptic behaviour.
    public float DeferentInclinationDegrees { get; set; } = 0f;
    public float DeferentAscendingNodeDegrees { get; set; } = 0f;
    // Per-body phase parameters, in degrees, both default 0. Offset a body's deferent
    // position and its epicycle so bodies sharing an orbit plane don't coincide.
    public float DeferentPhaseOffsetDegrees { get; set; } = 0f;
    public float EpicyclePhaseOffsetDegrees { get; set; } = 0f;
    public float Magnitude { get; set; } = 1f;
    public float ColorTemperature { get; set; } = 5500f;
    /// <summary>
    /// ColorHex starts empty, and the channel properties are nullable, so an absent channel reads
    /// as null rather than 0 and stays distinct from an explicit zero.
    /// </summary>
    public string ColorHex { get; set; } = string.Empty;
    public float? ColorRed { get; set; }
    public float? ColorGreen { get; set; }
    public float? ColorBlue { get; set; }
    public float? ColorAlpha { get; set; }
    /// <summary>
    /// Null when no layer is given, which is distinct from every enum value.
    /// </summary>
    public CelestialDisplayLayer? DisplayLayer { get; set; }
    public string TexturePath { get; set; } = string.Empty;
    public float AngularSize { get; set; }
    public float PlacementDistanceMultiplier { get; set; } = 1f;
    public float Opacity { get; set; } = 1f;
    /// <summary>
    /// The anchor coordinates are doubles, unlike the float angles around them, and both default to
    /// 0.
    /// </summary>
    public double AnchorX { get; set; }
    public double AnchorZ { get; set; }
    public float BeaconAzimuthOffsetDegrees { get; set; }
    public float BeaconAltitudeOffsetDegrees { get; set; }
    // Brightness boost while the object is near the sun. Zero (default) = no boost.
    public float SunProximityFadeBoost { get; set; } = 0f;
    /// <summary>
    /// Cluster defaults are 8 stars within 0.5 degrees, magnitudes around 4.5 with a spread of 1.5,
    /// and colour temperatures around 9000 with a spread of 1500.
    /// </summary>
    public float ClusterRadiusDegrees { get; set; } = 0.5f;
    public int ClusterStarCount { get; set; } = 8;
    public float ClusterStarMagnitudeAvg { get; set; } = 4.5f;
    public float ClusterStarMagnitudeSpread { get; set; } = 1.5f;
    public float ClusterStarColorTempBase { get; set; } = 9000f;
    public float ClusterStarColorTempSpread { get; set; } = 1500f;
    /// <summary>
    /// Within this class it only affects SightingPriority, and only for the Star type.
    /// </summary>
    public bool Generated { get; set; }
    /// <summary>
    /// Recomputed on every read. The arms are tested in order, so the guarded Star arm must stay
    /// above the plain Star arm. A star with Generated false gets 40, the same as planets, while a
    /// generated star falls through to 20. Any type not listed gets 0.
    /// </summary>
    public int SightingPriority => Type switch
    {
        CelestialObjectType.Comet => 60,
        CelestialObjectType.Moon => 50,
        CelestialObjectType.Planet => 40,
        CelestialObjectType.Star when !Generated => 40,
        CelestialObjectType.PlanetaryMoon => 30,
        CelestialObjectType.Star => 20,
        CelestialObjectType.DeepSpaceObject => 10,
        _ => 0,
    };
}
