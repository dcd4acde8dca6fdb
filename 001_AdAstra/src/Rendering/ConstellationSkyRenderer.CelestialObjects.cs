/*
 * Turns sky object definitions into sky directions and screen pixels, then draws them along with a
 * time-sampled path tracker. ResolveCelestialEquatorialCoordinates picks right ascension and
 * declination for one moment from the object's motion model. ResolveCelestialWorldDirection turns
 * those into an hour angle and a world direction, except for beacon objects, which use map
 * geometry. TryProjectCelestialSpriteCenter and RenderCelestialObject then place a point out from
 * the player and project it with the caller's view and projection matrices.
 * EnumerateObjectsForPhase decides which objects each render phase draws, and in what order; all
 * of this reads capi, ConfigLoader and modSystem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AdAstra.Celestial;
using AdAstra.Config;
using OpenTK.Mathematics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AdAstra.Rendering;

public partial class ConstellationSkyRenderer : IRenderer, IDisposable
{
/// <summary>
/// Samples the object's position at evenly spaced times behind and ahead of now. Past samples
/// become fading squares, future samples become a connected line with a marker at its far end.
/// persistentSelection only switches colors and sizes.
/// </summary>
private void RenderProjectedCelestialPathTracker(
VisibleCelestialObject celestialObject,
SkyFrame skyFrame,
double observerLatitudeRad,
double playerX,
double playerY,
double playerZ,
double[] viewMat,
double[] projMat,
float pastHours,
float futureHours,
int sampleCount,
bool persistentSelection)
{
var calendar = capi.World?.Calendar;
// Without a calendar there is no time to offset from, so nothing is drawn.
if (calendar == null)
{
return;
}

// At least four intervals, so each side has at least five samples. Negative spans become zero,
// which skips that side entirely.
sampleCount = Math.Max(4, sampleCount);
pastHours = Math.Max(0f, pastHours);
futureHours = Math.Max(0f, futureHours);
var currentTotalDays = calendar.TotalDays;
var pastSamples = new List<(float pixelX, float pixelY)>();
var futureSamples = new List<(float pixelX, float pixelY)>();

// Example: pastHours 12 and sampleCount 4 give offsets of 0, 3, 6, 9 and 12 hours, i.e. 0.125 days
// per step. Index 0 samples the current moment on both sides. Samples whose projection fails are
// dropped, so neighbouring points close up over the gap.
for (int i = 0; i <= sampleCount; i++)
{
    if (pastHours > 0f)
    {
        var pastHoursOffset = (pastHours * i) / sampleCount;
        if (TryProjectCelestialAtTotalDays(celestialObject, skyFrame, observerLatitudeRad, playerX, playerY, playerZ, currentTotalDays - pastHoursOffset / 24d, viewMat, projMat, out var sampleX, out var sampleY))
        {
            pastSamples.Add((sampleX, sampleY));
        }
    }

    if (futureHours > 0f)
    {
        var futureHoursOffset = (futureHours * i) / sampleCount;
        if (TryProjectCelestialAtTotalDays(celestialObject, skyFrame, observerLatitudeRad, playerX, playerY, playerZ, currentTotalDays + futureHoursOffset / 24d, viewMat, projMat, out var sampleX, out var sampleY))
        {
            futureSamples.Add((sampleX, sampleY));
        }
    }
}

// Past samples are stored from now backwards, so later indices lie further back and are drawn
// smaller and fainter: alpha runs 0.8 to 0.2 and size shrinks by 2 px across the list.
for (int i = 0; i < pastSamples.Count; i++)
{
    var alpha = pastSamples.Count <= 1 ? 1f : 0.2f + 0.6f * (pastSamples.Count - 1 - i) / (pastSamples.Count - 1f);
    var color = ColorToArgb(persistentSelection ? new Vec4f(1f, 0.72f, 0.35f, alpha) : new Vec4f(1f, 0.45f, 0.7f, alpha));
    // The Math.Max(1, ...) keeps a single-sample list from dividing by zero. That lone sample gets
    // the base size of 3 or 4 px.
    var size = (persistentSelection ? 4f : 3f) + 2f * (pastSamples.Count - 1 - i) / Math.Max(1, pastSamples.Count - 1);
    capi.Render.RenderRectangle(pastSamples[i].pixelX - size * 0.5f, pastSamples[i].pixelY - size * 0.5f, 0f, size, size, color);
}

// Segments start at index 1, so one future sample draws no line, only the head marker. Alpha rises
// from 0.35 at now to 0.9 at the far end.
for (int i = 1; i < futureSamples.Count; i++)
{
    var alpha = futureSamples.Count <= 1 ? 1f : 0.35f + 0.55f * i / (futureSamples.Count - 1f);
    var color = ColorToArgb(persistentSelection ? new Vec4f(1f, 0.9f, 0.45f, alpha) : new Vec4f(0.45f, 0.9f, 1f, alpha));
    RenderScreenLine(futureSamples[i - 1].pixelX, futureSamples[i - 1].pixelY, futureSamples[i].pixelX, futureSamples[i].pixelY, persistentSelection ? 3f : 2f, color);
}

if (futureSamples.Count > 0)
{
    // The last future sample that projected successfully, i.e. the latest time that reached the
    // screen.
    var futureHead = futureSamples[^1];
    var markerColor = persistentSelection ? new Vec4f(1f, 0.98f, 0.6f, 0.98f) : new Vec4f(0.65f, 1f, 1f, 0.95f);
    capi.Render.RenderRectangle(futureHead.pixelX - 3f, futureHead.pixelY - 3f, 0f, 6f, 6f, ColorToArgb(markerColor));
}
}
/// <summary>
/// Sidereal time is recomputed for the sampled moment, so the sky's daily turn shows in the path.
/// The observer latitude stays as passed.
/// </summary>
private bool TryProjectCelestialAtTotalDays(VisibleCelestialObject celestialObject, SkyFrame skyFrame, double observerLatitudeRad, double playerX, double playerY, double playerZ, double totalDays, double[] viewMat, double[] projMat, out float pixelX, out float pixelY)
{
var resolvedSiderealRad = ResolveLocalSiderealRadians(playerX, totalDays);
return TryProjectCelestialSpriteCenter(celestialObject, skyFrame, observerLatitudeRad, resolvedSiderealRad, playerX, playerY, playerZ, totalDays, viewMat, projMat, out pixelX, out pixelY);
}
/// <summary>
/// Uses the calendar's current time, or day 0 when there is no calendar.
/// </summary>
private bool TryProjectCelestialSpriteCenter(VisibleCelestialObject celestialObject, SkyFrame skyFrame, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, double[] viewMat, double[] projMat, out float pixelX, out float pixelY)
=> TryProjectCelestialSpriteCenter(celestialObject, skyFrame, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, capi.World?.Calendar?.TotalDays ?? 0d, viewMat, projMat, out pixelX, out pixelY);

private bool TryProjectCelestialSpriteCenter(VisibleCelestialObject celestialObject, SkyFrame skyFrame, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, double totalDays, double[] viewMat, double[] projMat, out float pixelX, out float pixelY)
{
pixelX = 0f;
pixelY = 0f;

ResolveCelestialEquatorialCoordinates(celestialObject, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, totalDays, out _, out _);
ResolveCelestialWorldDirection(celestialObject, skyFrame, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, totalDays, out var worldX, out var worldY, out var worldZ);

var definition = celestialObject.Definition;
var layer = ResolveDisplayLayer(definition);
// Layer distance times the definition multiplier, with the multiplier floored at 0.1 and the
// result at 1. Example: a layer distance of 100 with multiplier 0.05 gives 100 × 0.1 = 10.
var placementDistance = Math.Max(1f, ResolvePlacementDistanceForLayer(layer) * Math.Max(0.1f, definition.PlacementDistanceMultiplier));
var cx = playerX + worldX * placementDistance;
// Lowers the point by the player's height above sea level divided by 10,000. Standing 200 blocks
// above sea level gives 0.02.
var seaLevelHeightOffset = (playerY - capi.World.SeaLevel) / 10_000.0;
var cy = playerY + worldY * placementDistance - seaLevelHeightOffset;
var cz = playerZ + worldZ * placementDistance;
return ProjectWorldToScreen(cx, cy, cz, viewMat, projMat, capi.Render.FrameWidth, capi.Render.FrameHeight, out pixelX, out pixelY);
}
/// <summary>
/// Draws the line as thickness-sized squares spaced about 2 px apart. Example: length 10 gives 5
/// steps and 6 squares at t = 0, 0.2, …, 1. A zero-length line still draws two squares at the same
/// point.
/// </summary>
private void RenderScreenLine(float x1, float y1, float x2, float y2, float thickness, int color)
{
var dx = x2 - x1;
var dy = y2 - y1;
var length = MathF.Sqrt(dx * dx + dy * dy);
var steps = Math.Max(1, (int)MathF.Ceiling(length / 2f));
for (int step = 0; step <= steps; step++)
{
    var t = step / (float)steps;
    var x = x1 + dx * t;
    var y = y1 + dy * t;
    capi.Render.RenderRectangle(x - thickness * 0.5f, y - thickness * 0.5f, 0f, thickness, thickness, color);
}
}
private float ResolveProjectedCelestialMarkerSize(VisibleCelestialObject celestialObject)
{
var definition = celestialObject.Definition;
var baseSize = ResolveCelestialObjectAngularSizeDegrees(definition);
// The marker is never smaller than 8 px, whatever the angular size and multiplier.
return Math.Max(8f, baseSize * ConfigLoader.Config.ProjectedCelestialOverlaySizeMultiplier);
}

/// <summary>
/// Lays the matrix out row by row, M11 through M44.
/// </summary>
private static float[] Matrix4ToArray(Matrix4 matrix)
{
return new[]
{
    matrix.M11, matrix.M12, matrix.M13, matrix.M14,
    matrix.M21, matrix.M22, matrix.M23, matrix.M24,
    matrix.M31, matrix.M32, matrix.M33, matrix.M34,
    matrix.M41, matrix.M42, matrix.M43, matrix.M44
};
}

/// <summary>
/// Uses the calendar's current time, or day 0 when there is no calendar.
/// </summary>
private void ResolveCelestialEquatorialCoordinates(VisibleCelestialObject celestialObject, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, out double rightAscensionRad, out double declinationRad)
=> ResolveCelestialEquatorialCoordinates(celestialObject, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, capi.World?.Calendar?.TotalDays ?? 0d, out rightAscensionRad, out declinationRad);

/// <summary>
/// Picks one branch by motion model, and each branch returns. Orbital branches whose period is zero
/// or less fall through to the fixed right ascension and declination at the end.
/// </summary>
private void ResolveCelestialEquatorialCoordinates(VisibleCelestialObject celestialObject, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, double totalDays, out double rightAscensionRad, out double declinationRad)
{
var definition = celestialObject.Definition;
// Starts from the game's own moon position as a direction, converts it to equatorial coordinates
// and then adds an extra right-ascension phase and an optional declination wobble.
if (definition.MotionModel == CelestialMotionModel.VanillaMoonRelative && capi.World?.Calendar != null)
{
    var calendar = (IGameCalendar)capi.World.Calendar;
    var position = calendar.GetMoonPosition(new Vec3d(playerX, playerY, playerZ), totalDays);
    WorldDirectionToEquatorial(position.X, position.Y, position.Z, observerLatitudeRad, localSiderealRad, out var baseRightAscensionHours, out var baseDeclinationDegrees);

    // One full turn per in-game month, with a month never shorter than 1 day.
    double monthAngle = (totalDays / Math.Max(1, calendar.DaysPerMonth)) * Math.PI * 2d;
    // A velocity multiplier of 1 adds no right-ascension motion. A multiplier of 3 adds two extra
    // full turns per month on top of the game's moon. Values below 1 count as 1.
    double raPhase = monthAngle * Math.Max(0d, definition.OrbitalVelocityMultiplier - 1f) + definition.OrbitalPhaseOffsetDegrees * GameMath.DEG2RAD;
    rightAscensionRad = NormalizeRadians(baseRightAscensionHours * 15d * GameMath.DEG2RAD + raPhase);

    var declinationDegrees = baseDeclinationDegrees;
    // The wobble is a sine of amplitude OrbitalDeclinationOffsetDegrees. It is skipped when that
    // amplitude is effectively zero.
    if (Math.Abs(definition.OrbitalDeclinationOffsetDegrees) > 0.0001f)
    {
        var driftPhase = monthAngle * Math.Max(0d, definition.OrbitalVelocityMultiplier) + definition.OrbitalPhaseOffsetDegrees * GameMath.DEG2RAD;
        declinationDegrees += definition.OrbitalDeclinationOffsetDegrees * Math.Sin(driftPhase);
    }

    // Clamped just short of ±90° so later trigonometry never sits exactly on a pole.
    declinationRad = GameMath.Clamp((float)declinationDegrees, -89.999f, 89.999f) * GameMath.DEG2RAD;
    return;
}

// The angle grows linearly with time and is fed to EclipticToEquatorial as an ecliptic longitude.
// Example: a period of 365 days at totalDays 91.25 gives a quarter turn, π/2, plus the phase
// offset. The period is floored at 1 day.
if (definition.MotionModel == CelestialMotionModel.SolarOrbital && definition.SolarOrbitalPeriodDays > 0f)
{
    var periodDays = Math.Max(1d, definition.SolarOrbitalPeriodDays);
    var meanAnomaly = 2d * Math.PI * totalDays / periodDays
        + definition.OrbitalPhaseOffsetDegrees * GameMath.DEG2RAD;
    meanAnomaly = NormalizeRadians(meanAnomaly);

    // Ecliptic longitude — the Sun orbits in the ecliptic plane
    EclipticToEquatorial(meanAnomaly, out rightAscensionRad, out declinationRad);
    return;
}

if (definition.MotionModel == CelestialMotionModel.CometOrbital && definition.CometOrbitalPeriodDays > 0f)
{
    // Only Item1 of the computed comet state is used, as the ecliptic longitude.
    var cometOrbitals = ComputeCometOrbitals(definition, totalDays);
    var trueLon = cometOrbitals.Item1;
    EclipticToEquatorial(trueLon, out rightAscensionRad, out declinationRad);
    return;
}

if (definition.MotionModel == CelestialMotionModel.CometGeocentric && definition.CometOrbitalPeriodDays > 0f)
{
    // This branch writes right ascension and declination directly; the other two outputs are
    // discarded.
    ComputeCometGeocentricState(definition, totalDays, out rightAscensionRad, out declinationRad, out _, out _);
    return;
}

// === EPICYCLE/DEFERENT ORBITAL MOTION ===
// The deferent circle plus an optional epicycle is tilted by the inclination,
// rotated around the ascending node and converted from ecliptic to equatorial.
if (definition.MotionModel == CelestialMotionModel.EpicycleOrbital && definition.DeferentPeriodDays > 0f)
{
    // Both periods are floored at 1 day, and each circle's angle grows linearly with time plus its
    // own phase offset.
    var deferentPeriodDays = Math.Max(1d, definition.DeferentPeriodDays);
    var deferentMeanMotion = 2d * Math.PI * totalDays / deferentPeriodDays
        + definition.DeferentPhaseOffsetDegrees * GameMath.DEG2RAD;

    // Deferent: position on the large circle in the orbital plane
    double deferentLon = deferentMeanMotion;
    double deferentLatCos;
    double deferentLatSin;

    // Epicycle adds a smaller circle on top of the deferent position
    if (definition.EpicyclePeriodDays > 0f)
    {
        var epicyclePeriodDays = Math.Max(1d, definition.EpicyclePeriodDays);
        var epicycleMeanMotion = 2d * Math.PI * totalDays / epicyclePeriodDays
            + definition.EpicyclePhaseOffsetDegrees * GameMath.DEG2RAD;

        var radius = definition.EpicycleRadiusRatio;
        // The epicycle is added as a vector to the unit deferent point. With EpicycleRadiusRatio
        // 0.5 and both angles equal, the sum has length 1.5; with the angles opposite, it has
        // length 0.5.
        deferentLatCos = Math.Cos(deferentLon) + radius * Math.Cos(epicycleMeanMotion);
        deferentLatSin = Math.Sin(deferentLon) + radius * Math.Sin(epicycleMeanMotion);
    }
    else
    {
        deferentLatCos = Math.Cos(deferentLon);
        deferentLatSin = Math.Sin(deferentLon);
    }

    // Apply orbital plane inclination (tilt relative to ecliptic)
    var nodeLonRad = definition.DeferentAscendingNodeDegrees * GameMath.DEG2RAD;
    var inclinationRad = definition.DeferentInclinationDegrees * GameMath.DEG2RAD;

    double nodeCos = Math.Cos(nodeLonRad);
    double nodeSin = Math.Sin(nodeLonRad);
    double inclCos = Math.Cos(inclinationRad);
    double inclSin = Math.Sin(inclinationRad);

    // Rotate: first incline, then rotate around ascending node
    double eclipticLon = deferentLatCos * nodeCos - deferentLatSin * inclCos * nodeSin;
    double eclipticLonBase = deferentLatCos * nodeSin + deferentLatSin * inclCos * nodeCos;
    double eclipticLatBase = deferentLatSin * inclSin;

    // The vector's length ranges from |1 − r| to 1 + r, so latitude divides by it before asin.
    // When r is 1 and the two circles oppose each other, the length can reach zero, and the 1e-10
    // guard then yields latitude 0.
    var eclipticPosition = Math.Sqrt(eclipticLon * eclipticLon + eclipticLonBase * eclipticLonBase + eclipticLatBase * eclipticLatBase);
    var eclipticLonAtmAngle = Math.Atan2(eclipticLonBase, eclipticLon);
    var eclipticLatBaseAsin = eclipticPosition > 1e-10
        ? Math.Asin(eclipticLatBase / eclipticPosition)
        : 0d;

    EclipticToEquatorial(eclipticLonAtmAngle, eclipticLatBaseAsin, out rightAscensionRad, out declinationRad);
    return;
}

// Spawn-anchored: latitude and sidereal time are taken at the world origin on the
// current whole day, so the position does not depend on where the player stands.
if (definition.MotionModel == CelestialMotionModel.SpawnZenithRelative)
{
    // Flooring makes the position step once per whole day. totalDays 12.7 uses day 12.
    var flooredTotalDays = Math.Floor(totalDays);
    var currentObserverLatitudeRad = ResolveObserverLatitudeRadians(0d);
    var currentLocalSiderealRad = ResolveLocalSiderealRadians(0d, flooredTotalDays);

    var raOffsetRad = definition.RightAscensionHours * 15d * GameMath.DEG2RAD;
    var daysSinceWorldStartRad = currentLocalSiderealRad;
    rightAscensionRad = NormalizeRadians(daysSinceWorldStartRad + raOffsetRad);

    // Declination is the latitude resolved for coordinate 0 plus the definition's offset. With
    // both offsets zero, the object has hour angle zero and declination equal to that latitude at
    // the start of each day for an observer there, which is that observer's zenith.
    var declinationDegrees = currentObserverLatitudeRad * GameMath.RAD2DEG + definition.DeclinationDegrees;
    declinationRad = GameMath.Clamp((float)declinationDegrees, -89.999f, 89.999f) * GameMath.DEG2RAD;
    return;
}

if (definition.MotionModel == CelestialMotionModel.BeaconRelative)
{
    // The beacon's latitude comes from its Z anchor and its longitude from its X anchor. The
    // player's east and north differences from it tilt a straight-up vector away from zenith.
    var observerLatitudeForBeaconRad = ResolveObserverLatitudeRadians(definition.AnchorZ);
    var beaconAnchorWorldX = ResolveLongitudeDegrees(definition.AnchorX) * GameMath.DEG2RAD;
    // Normalized so that crossing the longitude wrap does not produce a jump of a full turn.
    var observerEast = NormalizeRadians(ResolveLongitudeDegrees(playerX) * GameMath.DEG2RAD - beaconAnchorWorldX);
    var observerNorth = observerLatitudeRad - observerLatitudeForBeaconRad;
    // East distance is scaled by the cosine of the beacon's latitude, and both differences are
    // negated so the direction leans back toward the anchor.
    double east = -observerEast * Math.Cos(observerLatitudeForBeaconRad);
    double up = 1d;
    double north = -observerNorth;

    Normalize(ref east, ref up, ref north);
    ApplyBeaconLocalOffsets(east, up, north, definition.BeaconAzimuthOffsetDegrees * GameMath.DEG2RAD, definition.BeaconAltitudeOffsetDegrees * GameMath.DEG2RAD, out east, out up, out north);

    // Converted with the player's own latitude and sidereal time. ResolveCelestialWorldDirection
    // does not use this branch, since it takes beacons through ResolveBeaconWorldDirection.
    WorldDirectionToEquatorial(east, up, north, observerLatitudeRad, localSiderealRad, out var beaconRightAscensionHours, out var beaconDeclinationDegrees);
    rightAscensionRad = NormalizeRadians(beaconRightAscensionHours * 15d * GameMath.DEG2RAD);
    declinationRad = GameMath.Clamp((float)beaconDeclinationDegrees, -89.999f, 89.999f) * GameMath.DEG2RAD;
    return;
}

// Fixed catalogue position: hours × 15 gives degrees, so 6 h is 90°.
rightAscensionRad = definition.RightAscensionHours * 15d * GameMath.DEG2RAD;
declinationRad = GameMath.Clamp(definition.DeclinationDegrees, -89.999f, 89.999f) * GameMath.DEG2RAD;
}

private void ResolveCelestialWorldDirection(VisibleCelestialObject celestialObject, SkyFrame skyFrame, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, out double worldX, out double worldY, out double worldZ)
=> ResolveCelestialWorldDirection(celestialObject, skyFrame, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, capi.World?.Calendar?.TotalDays ?? 0d, out worldX, out worldY, out worldZ);

/// <summary>
/// Beacons go straight to a map-based direction. Every other model goes through right ascension,
/// declination and hour angle at totalDays.
/// </summary>
private void ResolveCelestialWorldDirection(VisibleCelestialObject celestialObject, SkyFrame skyFrame, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, double totalDays, out double worldX, out double worldY, out double worldZ)
{
if (celestialObject.Definition.MotionModel == CelestialMotionModel.BeaconRelative)
{
    ResolveBeaconWorldDirection(celestialObject.Definition, playerX, playerZ, out worldX, out worldY, out worldZ);
    return;
}

ResolveCelestialEquatorialCoordinates(celestialObject, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, totalDays, out var rightAscensionRad, out var declinationRad);
// Hour angle is local sidereal time minus right ascension, wrapped. An object with RA equal to LST
// gets hour angle 0.
var hourAngleRad = NormalizeRadians(localSiderealRad - rightAscensionRad);
// In SolarPlane mode the skyFrame basis orients the sky; otherwise the observer latitude does.
if (celestialObject.Definition.MotionModel != CelestialMotionModel.BeaconRelative && ConfigLoader.Config.CelestialNorthAlignment == CelestialNorthAlignmentMode.SolarPlane)
{
    EquatorialToWorldDirection(hourAngleRad, declinationRad, skyFrame, out worldX, out worldY, out worldZ);
    return;
}

EquatorialToWorldDirection(hourAngleRad, declinationRad, observerLatitudeRad, out worldX, out worldY, out worldZ);
}

/// <summary>
/// Points from the player toward the anchor horizontally, lifted by 18% of the larger map
/// dimension. On a 1,024,000-block map that lift is 184,320 blocks, so a nearby anchor appears high
/// and a distant one lower. A map size of 0 makes the lift 1.
/// </summary>
private void ResolveBeaconWorldDirection(CelestialObjectDefinition definition, double playerX, double playerZ, out double worldX, out double worldY, out double worldZ)
{
var mapSizeX = ((IWorldAccessor)capi.World)?.BlockAccessor?.MapSizeX ?? 0;
var mapSizeZ = ((IWorldAccessor)capi.World)?.BlockAccessor?.MapSizeZ ?? 0;
var distance = Math.Max(1d, Math.Max(mapSizeX, mapSizeZ)) * 0.18d;
ResolveBeaconAnchorWorldPosition(definition, out var beaconAnchorWorldX, out var beaconAnchorWorldZ);
worldX = beaconAnchorWorldX - playerX;
worldY = distance;
worldZ = beaconAnchorWorldZ - playerZ;
Normalize(ref worldX, ref worldY, ref worldZ);
var east = worldX;
var up = worldY;
// World Z is flipped to get north for the offset step, then flipped back at the end.
var north = -worldZ;
ApplyBeaconLocalOffsets(east, up, north, definition.BeaconAzimuthOffsetDegrees * GameMath.DEG2RAD, definition.BeaconAltitudeOffsetDegrees * GameMath.DEG2RAD, out east, out up, out north);
worldX = east;
worldY = up;
worldZ = -north;
}

private void ResolveBeaconAnchorWorldPosition(CelestialObjectDefinition definition, out double anchorWorldX, out double anchorWorldZ)
{
// Anchors are offsets from the default spawn, which counts as 0 when unavailable.
anchorWorldX = GetDefaultSpawnX() + definition.AnchorX;
anchorWorldZ = GetDefaultSpawnZ() + definition.AnchorZ;
}

private double GetDefaultSpawnX()
=> ((IWorldAccessor)capi.World)?.DefaultSpawnPosition?.X ?? 0d;

private double GetDefaultSpawnZ()
=> ((IWorldAccessor)capi.World)?.DefaultSpawnPosition?.Z ?? 0d;

/// <summary>
/// Prefers a beacon-relative object coded "beacon-core" (case-insensitive). Otherwise it takes the
/// first beacon-relative object in collection order, or null if there is none.
/// </summary>
private CelestialObjectDefinition? TryGetPrimaryBeaconDefinition()
{
foreach (var candidate in modSystem.CelestialObjects)
{
    if (candidate.MotionModel == CelestialMotionModel.BeaconRelative && string.Equals(candidate.Code, "beacon-core", StringComparison.OrdinalIgnoreCase))
    {
        return candidate;
    }
}

foreach (var candidate in modSystem.CelestialObjects)
{
    if (candidate.MotionModel == CelestialMotionModel.BeaconRelative)
    {
        return candidate;
    }
}

return null;
}

private static Vec4f ResolveDebugSquareColor()
{
// Uses the configured hex color when it parses, otherwise an opaque fallback of (1, 0.25, 1).
if (TryParseHexColor(ConfigLoader.Config.CelestialBillboardDebugSquareColorHex, out var configuredColor))
{
    return configuredColor;
}

return new Vec4f(1f, 0.25f, 1f, 1f);
}

/// <summary>
/// Turns the direction into azimuth, measured from north toward east, and altitude. It adds the
/// offsets and rebuilds a unit vector. Input of any length works because it is normalized first.
/// </summary>
private static void ApplyBeaconLocalOffsets(double east, double up, double north, double azimuthOffsetRad, double altitudeOffsetRad, out double offsetEast, out double offsetUp, out double offsetNorth)
{
Normalize(ref east, ref up, ref north);
// Straight up or down has no meaningful azimuth, so it counts as 0 there.
var baseAzimuthRad = Math.Sqrt(east * east + north * north) <= 1e-6 ? 0d : Math.Atan2(east, north);
var baseAltitudeRad = Math.Asin(GameMath.Clamp(up, -1d, 1d));
var azimuthRad = baseAzimuthRad + azimuthOffsetRad;
// Altitude is clamped just below ±π/2, so a large offset stops near the pole instead of flipping
// over it.
var altitudeRad = GameMath.Clamp((float)(baseAltitudeRad + altitudeOffsetRad), -1.5707788f, 1.5707788f);
var cosAltitude = Math.Cos(altitudeRad);
offsetEast = cosAltitude * Math.Sin(azimuthRad);
offsetNorth = cosAltitude * Math.Cos(azimuthRad);
offsetUp = Math.Sin(altitudeRad);
}

/// <summary>
/// Recovers declination and hour angle from a direction at the given latitude, then right ascension
/// as LST minus hour angle.
/// </summary>
private static void WorldDirectionToEquatorial(double east, double up, double north, double latitudeRad, double localSiderealRad, out double rightAscensionHours, out double declinationDegrees)
{
Normalize(ref east, ref up, ref north);
north = -north;

var sinLatitude = Math.Sin(latitudeRad);
var cosLatitude = Math.Cos(latitudeRad);
// The clamped value is the sine of the declination, despite the variable's name.
var altitude = GameMath.Clamp(up * sinLatitude + north * cosLatitude, -1d, 1d);
var declinationRad = Math.Asin(altitude);
// The floor on cos δ keeps the divisions finite at the celestial poles.
var cosDeclination = Math.Max(1e-6, Math.Cos(declinationRad));
var raSin = -east / cosDeclination;
// At the equator sin φ is nearly zero, so the cosine term is taken from the up component instead
// of dividing by it.
var raCos = Math.Abs(sinLatitude) < 1e-6
    ? up / cosDeclination
    : (altitude * cosLatitude - north) / (cosDeclination * sinLatitude);
var hourAngle = Math.Atan2(raSin, raCos);
var rightAscensionRad = NormalizeRadians(localSiderealRad - hourAngle);

// Radians to hours: π becomes 12 h.
rightAscensionHours = (rightAscensionRad / (Math.PI * 2d)) * 24d;
declinationDegrees = declinationRad * GameMath.RAD2DEG;
}

private void RenderCelestialObject(VisibleCelestialObject celestialObject, float visibilityFactor, SkyFrame skyFrame, double observerLatitudeRad, double localSiderealRad, double playerX, double playerY, double playerZ, double[] viewMat, double[] projMat)
{
var definition = celestialObject.Definition;
ResolveCelestialWorldDirection(celestialObject, skyFrame, observerLatitudeRad, localSiderealRad, playerX, playerY, playerZ, out var worldX, out var worldY, out var worldZ);

// Unlike the tracker, which uses layer distances, this places the point a fixed 10,000 blocks out.
var cx = playerX + worldX * 10_000d;
var cy = playerY + worldY * 10_000d;
var cz = playerZ + worldZ * 10_000d;
if (!ProjectWorldToScreen(cx, cy, cz, viewMat, projMat, capi.Render.FrameWidth, capi.Render.FrameHeight, out var projectedX, out var projectedY))
{
    return;
}

// The angular size in degrees times the config multiplier is used directly as a pixel size, never
// below 1. Example: 0.5° × 40 gives 20 px.
var screenRadius = Math.Max(1f, ResolveCelestialObjectAngularSizeDegrees(definition) * ConfigLoader.Config.ProjectedCelestialOverlaySizeMultiplier);
// Skipped only when the whole sprite lies off-screen, with a margin equal to its size.
if (projectedX < -screenRadius || projectedY < -screenRadius || projectedX > capi.Render.FrameWidth + screenRadius || projectedY > capi.Render.FrameHeight + screenRadius)
{
    return;
}

// Brightness may reach 2, so colors can be doubled before the per-channel clamp.
var brightness = GameMath.Clamp(celestialObject.ApparentBrightness * ConfigLoader.Internal.CelestialObjectBrightnessMultiplier, 0f, 2f);
var color = ResolveCelestialObjectColor(definition, brightness);
// Final alpha is the color's alpha times the visibility factor times the definition's opacity,
// kept within 0..1.
color.A = GameMath.Clamp(color.A * visibilityFactor * definition.Opacity, 0f, 1f);
var textureId = GetTextureId(ResolveCelestialObjectTexturePath(definition));
// A texture id of 0 falls back to a plain colored square.
if (textureId != 0)
{
    capi.Render.Render2DTexture(
        textureId,
        projectedX - screenRadius * 0.5f,
        projectedY - screenRadius * 0.5f,
        screenRadius,
        screenRadius,
        0f,
        color);
}
else
{
    capi.Render.RenderRectangle(projectedX - screenRadius * 0.5f, projectedY - screenRadius * 0.5f, 0f, screenRadius, screenRadius, ColorToArgb(color));
}
}

private static float ResolveCelestialObjectAngularSizeDegrees(CelestialObjectDefinition definition)
{
// A positive explicit size wins. Zero or a negative size falls back to the default for the
// object's type.
if (definition.AngularSize > 0)
{
    return definition.AngularSize;
}

return definition.Type switch
{
    CelestialObjectType.DeepSpaceObject => 0.18f,
    CelestialObjectType.Planet => 0.2f,
    CelestialObjectType.Moon => 0.5f,
    CelestialObjectType.PlanetaryMoon => 0.08f,
    _ => 0.04f
};
}

/// <summary>
/// The BeforeSunMoon phase gets every object not on the Near layer, and every other phase gets only
/// Near objects. So each remaining object belongs to exactly one of the two groups.
/// </summary>
private IEnumerable<VisibleCelestialObject> EnumerateObjectsForPhase(IReadOnlyCollection<VisibleCelestialObject> celestialObjects, CelestialRenderPhase phase)
{
var ordered = new List<VisibleCelestialObject>();
foreach (var celestialObject in celestialObjects)
{
    // Orbital comets and meteor showers are not drawn as generic astronomy objects
    if (celestialObject.Definition.MotionModel == CelestialMotionModel.CometOrbital
        || celestialObject.Definition.Type == CelestialObjectType.MeteorShower)
    {
        continue;
    }

    var layer = ResolveDisplayLayer(celestialObject.Definition);
    if (phase == CelestialRenderPhase.BeforeSunMoon && layer == CelestialDisplayLayer.Near)
    {
        continue;
    }

    if (phase != CelestialRenderPhase.BeforeSunMoon && layer != CelestialDisplayLayer.Near)
    {
        continue;
    }

    ordered.Add(celestialObject);
}

// Drawn from far layers to near, smallest first within a layer, so larger sprites land on top. The
// sort sees the resolved size, so objects that rely on type defaults (0 or less) sort by their
// default size.
ordered.Sort((left, right) =>
{
    var leftLayer = ResolveDisplayLayer(left.Definition);
    var rightLayer = ResolveDisplayLayer(right.Definition);
    var layerOrder = GetLayerSortOrder(leftLayer).CompareTo(GetLayerSortOrder(rightLayer));
    if (layerOrder != 0)
    {
        return layerOrder;
    }

    return ResolveCelestialObjectAngularSizeDegrees(left.Definition).CompareTo(ResolveCelestialObjectAngularSizeDegrees(right.Definition));
});

return ordered;
}

/// <summary>
/// Near, and any other layer, sorts last, so it is drawn on top.
/// </summary>
private static int GetLayerSortOrder(CelestialDisplayLayer layer)
=> layer switch
{
    CelestialDisplayLayer.Stellar => 0,
    CelestialDisplayLayer.Planetary => 1,
    _ => 2
};

/// <summary>
/// An explicit DisplayLayer overrides the type-based default.
/// </summary>
private static CelestialDisplayLayer ResolveDisplayLayer(CelestialObjectDefinition definition)
=> definition.DisplayLayer ?? definition.Type switch
{
    CelestialObjectType.Moon => CelestialDisplayLayer.Near,
    CelestialObjectType.PlanetaryMoon => CelestialDisplayLayer.Near,
    CelestialObjectType.Planet => CelestialDisplayLayer.Planetary,
    _ => CelestialDisplayLayer.Stellar
};

/// <summary>
/// Each configured distance is floored at 4.
/// </summary>
private float ResolvePlacementDistanceForLayer(CelestialDisplayLayer layer)
=> layer switch
{
    CelestialDisplayLayer.Near => Math.Max(4f, ConfigLoader.Internal.NearCelestialPlacementDistance),
    CelestialDisplayLayer.Planetary => Math.Max(4f, ConfigLoader.Internal.PlanetaryCelestialPlacementDistance),
    _ => Math.Max(4f, ConfigLoader.Internal.StellarCelestialPlacementDistance)
};

/// <summary>
/// Chord width 2·d·tan(θ/2). Example: 1° at distance 1000 gives about 17.45. Degrees are clamped to
/// 0.001–45.
/// </summary>
private static float ResolveCelestialWorldSizeFromDegrees(float angularSizeDegrees, float skyDistance)
{
var clampedDegrees = GameMath.Clamp(angularSizeDegrees, 0.001f, 45f);
var halfAngleRad = clampedDegrees * GameMath.DEG2RAD * 0.5f;
return 2f * skyDistance * (float)Math.Tan(halfAngleRad);
}

/// <summary>
/// A blank or whitespace path uses the default star texture.
/// </summary>
private static string ResolveCelestialObjectTexturePath(CelestialObjectDefinition definition)
=> !string.IsNullOrWhiteSpace(definition.TexturePath) ? definition.TexturePath! : ConfigLoader.Internal.DefaultStarTexturePath();

/// <summary>
/// An explicit color has its RGB scaled by brightness, with alpha left unscaled. Otherwise the
/// color comes from the color temperature together with brightness.
/// </summary>
private static Vec4f ResolveCelestialObjectColor(CelestialObjectDefinition definition, float brightness)
{
if (TryResolveExplicitColor(definition, out var resolved))
{
    resolved.R = GameMath.Clamp(resolved.R * brightness, 0f, 1f);
    resolved.G = GameMath.Clamp(resolved.G * brightness, 0f, 1f);
    resolved.B = GameMath.Clamp(resolved.B * brightness, 0f, 1f);
    resolved.A = GameMath.Clamp(resolved.A, 0f, 1f);
    return resolved;
}

return ColorFromKelvin(definition.ColorTemperature, brightness);
}

/// <summary>
/// A hex string is tried first, then individual channels, where a missing channel counts as 1. With
/// neither set, the result is opaque white and false, so the caller uses color temperature instead.
/// </summary>
private static bool TryResolveExplicitColor(CelestialObjectDefinition definition, out Vec4f color)
{
if (TryParseHexColor(definition.ColorHex, out color))
{
    return true;
}

if (definition.ColorRed.HasValue || definition.ColorGreen.HasValue || definition.ColorBlue.HasValue || definition.ColorAlpha.HasValue)
{
    color = new Vec4f(
        NormalizeColorChannel(definition.ColorRed ?? 1f),
        NormalizeColorChannel(definition.ColorGreen ?? 1f),
        NormalizeColorChannel(definition.ColorBlue ?? 1f),
        NormalizeColorChannel(definition.ColorAlpha ?? 1f));
    return true;
}

color = new Vec4f(1f, 1f, 1f, 1f);
return false;
}
}
