/*
 * Converts catalog sky coordinates into world-space directions for the constellation renderer, and
 * models how dark the sky is and which objects can be seen. Right ascension and declination, or
 * ecliptic longitude and latitude run through the axial tilt, become directions through either a
 * latitude-based horizontal projection or a SkyFrame basis. The hour angle comes from the local
 * sidereal angle, which combines calendar time, the detected or configured equinox day and the
 * observer's longitude. The pick methods resolve latitude, sidereal angle and frame once per call,
 * then compare each visible object's direction with the view vector by dot product. Darkness
 * smoothing, magnitude fading, atmospheric tinting and texture lookups share instance state such
 * as smoothedSkyDarkness, textureIdByPath, cachedVanillaEquinoxDay and axialTiltRad.
 */
using System;
using System.Collections.Generic;
using AdAstra.Celestial;
using AdAstra.Config;
using AdAstra.Constellations;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace AdAstra.Rendering
{
    public partial class ConstellationSkyRenderer : IRenderer, IDisposable
    {
        /// <summary>
        /// Finds the day of the year when the noon sun crosses from the side facing away from the
        /// pole onto the pole's side. It samples the sun at noon of evenly spaced days through the
        /// current year and watches the sign of dot(sun, pole). Only a negative-to-non-negative
        /// change counts, so the opposite crossing is ignored. Only the sign matters for finding
        /// the crossing, so the pole need not be unit length for that.
        /// </summary>
        private bool TryDetectVanillaEquinoxDay(double playerX, double playerY, double playerZ, double poleX, double poleY, double poleZ, out double equinoxDay)
        {
            equinoxDay = 0d;

            // Without a calendar the method reports failure and leaves equinoxDay at 0.
            var calendar = capi.World?.Calendar;
            if (calendar == null)
                return false;

            double daysPerYear = calendar.DaysPerYear;
            // Converts 12 hours into a fraction of a day, so each sample lands at noon. For
            // example, a 24-hour day gives 0.5.
            double noonOffset = 12d / calendar.HoursPerDay;
            // Start of the current year in total days. For example, TotalDays 100 with 84 days per
            // year gives 84.
            double yearStart = Math.Floor(calendar.TotalDays / daysPerYear) * daysPerYear;
            var playerPos = new Vec3d(playerX, playerY, playerZ);

            // Takes about ten samples per day, clamped to 120..1440. For example, 12 days gives
            // 120, 84 days gives 840, and 365 days is capped at 1440.
            int sampleCount = Math.Min(1440, Math.Max(120, (int)(daysPerYear * 10d)));
            double previousDot = double.NaN;
            double previousDayOffset = 0d;

            // The loop bound is inclusive, so the last sample falls on dayOffset == daysPerYear.
            // This lets a crossing in the final interval still be found.
            for (int i = 0; i <= sampleCount; i++)
            {
                double dayOffset = (i / (double)sampleCount) * daysPerYear;
                Vec3f sunPos = calendar.GetSunPosition(playerPos, yearStart + dayOffset + noonOffset);
                double sunX = sunPos.X;
                double sunY = sunPos.Y;
                double sunZ = sunPos.Z;
                // A near-zero sun vector has no direction. Resetting previousDot stops the next
                // sample from interpolating across the gap.
                if (!Normalize(ref sunX, ref sunY, ref sunZ))
                {
                    previousDot = double.NaN;
                    continue;
                }

                double dot = Dot(sunX, sunY, sunZ, poleX, poleY, poleZ);
                if (!double.IsNaN(previousDot) && previousDot < 0d && dot >= 0d)
                {
                    // Linear interpolation finds where the dot product reaches zero. For example,
                    // previousDot -0.02 and dot 0.06 give t = 0.25.
                    double t = previousDot != dot ? (-previousDot / (dot - previousDot)) : 0.5d;
                    // For example, offsets 20.0 and 20.1 with t 0.25 give day 20.025. The modulo
                    // maps a crossing at exactly daysPerYear back to 0.
                    equinoxDay = (previousDayOffset + (dayOffset - previousDayOffset) * t) % daysPerYear;
                    return true;
                }

                previousDot = dot;
                previousDayOffset = dayOffset;
            }

            // Reached when no crossing occurs within one sampled year, for example if the sun
            // never moves onto the pole's side.
            return false;
        }

        /// <summary>
        /// Three world-space direction vectors used as a basis for placing equatorial coordinates:
        /// the celestial pole, the equator at hour angle 0, and the direction that hour angle +90°
        /// rotates toward.
        /// </summary>
        private readonly struct SkyFrame
        {
            public SkyFrame(
                double poleX,
                double poleY,
                double poleZ,
                double equatorX,
                double equatorY,
                double equatorZ,
                double westX,
                double westY,
                double westZ)
            {
                PoleX = poleX;
                PoleY = poleY;
                PoleZ = poleZ;
                EquatorX = equatorX;
                EquatorY = equatorY;
                EquatorZ = equatorZ;
                WestX = westX;
                WestY = westY;
                WestZ = westZ;
            }

            public double PoleX { get; }
            public double PoleY { get; }
            public double PoleZ { get; }
            public double EquatorX { get; }
            public double EquatorY { get; }
            public double EquatorZ { get; }
            public double WestX { get; }
            public double WestY { get; }
            public double WestZ { get; }
        }

        /// <summary>
        /// Per-blob data for the Milky Way layer. The position is in equatorial radians; a
        /// brightness multiplier, an RGB tint and a texture index complete it.
        /// </summary>
        private struct MilkyWayBlob
        {
            public float RaRad;
            public float DecRad;
            public float BrightnessScale;
            public float TintR;
            public float TintG;
            public float TintB;
            public int TextureIdx;
        }

        /// <summary>
        /// Returns false only when both coordinates are null. If just one is missing,
        /// GetValueOrDefault makes that one 0.
        /// </summary>
        private static bool TryResolveEquatorial(
            ConstellationStarNode star,
            out double rightAscensionRad,
            out double declinationRad)
        {
            rightAscensionRad = 0;
            declinationRad = 0;

            if (star.RightAscensionHours == null && star.DeclinationDegrees == null)
                return false;

            double rightAscensionHours = star.RightAscensionHours.GetValueOrDefault();
            double declinationDegrees = star.DeclinationDegrees.GetValueOrDefault();

            // One hour of right ascension is 15°. For example, 6 h becomes 90°, or π/2 rad.
            rightAscensionRad = rightAscensionHours * 15d * GameMath.DEG2RAD;
            // Declination is clamped to ±89° before conversion, so a catalog value of 90 becomes
            // 89. The float cast limits the result to single precision.
            declinationRad = GameMath.Clamp((float)declinationDegrees, -89f, 89f) * GameMath.DEG2RAD;
            return true;
        }

        /// <summary>
        /// Horizontal-coordinate version that uses only latitude. Since it rotates a unit vector,
        /// the result is unit length.
        /// </summary>
        private static void EquatorialToWorldDirection(
            double hourAngleRad,
            double declinationRad,
            double latitudeRad,
            out double worldX,
            out double worldY,
            out double worldZ)
        {
            double sinDec = Math.Sin(declinationRad);
            double cosDec = Math.Cos(declinationRad);
            double sinLat = Math.Sin(latitudeRad);
            double cosLat = Math.Cos(latitudeRad);
            double sinHa = Math.Sin(hourAngleRad);
            double cosHa = Math.Cos(hourAngleRad);

            // Horizontal projection:
            // x = -cos(dec) * sin(ha)
            // y = sin(dec) * cos(lat) - cos(dec) * sin(lat) * cos(ha)
            // z = sin(dec) * sin(lat) + cos(dec) * cos(lat) * cos(ha)
            //
            // World axes: world X = x, world Y = z, world Z = -y.
            double civilianX = -cosDec * sinHa;
            double civilianY = sinDec * cosLat - cosDec * sinLat * cosHa;
            double civilianZ = sinDec * sinLat + cosDec * cosLat * cosHa;

            // For example, dec == lat at hour angle 0 gives civilian (0, 0, 1), which is world up
            // (0, 1, 0). Hour angle π/2 at dec 0 gives world (-1, 0, 0).
            worldX = civilianX;
            worldY = civilianZ;
            worldZ = -civilianY;
        }

        /// <summary>
        /// SkyFrame version. Declination mixes toward the pole and hour angle sweeps between
        /// Equator and West. Hour angle 0 with dec 0 returns the Equator vector, +π/2 returns West,
        /// and dec π/2 returns the pole. The result is unit length only if the frame vectors are
        /// orthonormal.
        /// </summary>
        private static void EquatorialToWorldDirection(
            double hourAngleRad,
            double declinationRad,
            SkyFrame frame,
            out double worldX,
            out double worldY,
            out double worldZ)
        {
            double sinDec = Math.Sin(declinationRad);
            double cosDec = Math.Cos(declinationRad);
            double sinHa = Math.Sin(hourAngleRad);
            double cosHa = Math.Cos(hourAngleRad);

            worldX = sinDec * frame.PoleX + cosDec * (cosHa * frame.EquatorX + sinHa * frame.WestX);
            worldY = sinDec * frame.PoleY + cosDec * (cosHa * frame.EquatorY + sinHa * frame.WestY);
            worldZ = sinDec * frame.PoleZ + cosDec * (cosHa * frame.EquatorZ + sinHa * frame.WestZ);
        }

        private static double Dot(double ax, double ay, double az, double bx, double by, double bz)
        {
            return ax * bx + ay * by + az * bz;
        }

        /// <summary>
        /// Right-handed cross product a × b, returned through out parameters.
        /// </summary>
        private static void Cross(
            double ax,
            double ay,
            double az,
            double bx,
            double by,
            double bz,
            out double x,
            out double y,
            out double z)
        {
            x = ay * bz - az * by;
            y = az * bx - ax * bz;
            z = ax * by - ay * bx;
        }

        /// <summary>
        /// Removes the component of the vector along the axis, in place, and does not renormalize.
        /// The removal is exact only for a unit axis. For example, (1, 1, 0) with axis (0, 1, 0)
        /// becomes (1, 0, 0).
        /// </summary>
        private static void ProjectPerpendicularToAxis(ref double x, ref double y, ref double z, double axisX, double axisY, double axisZ)
        {
            double projection = Dot(x, y, z, axisX, axisY, axisZ);
            x -= axisX * projection;
            y -= axisY * projection;
            z -= axisZ * projection;
        }

        private static bool Normalize(ref double x, ref double y, ref double z)
        {
            double magnitude = Math.Sqrt(x * x + y * y + z * z);
            // Vectors of length 1e-6 or less are treated as having no direction. The components
            // are then left unchanged and the caller gets false.
            if (magnitude <= 1e-6)
                return false;

            x /= magnitude;
            y /= magnitude;
            z /= magnitude;
            return true;
        }

        /// <summary>
        /// Normalizes the given vector in-place.
        /// </summary>
        private static void Normalize(Vec3f vector)
        {
            double x = vector.X;
            double y = vector.Y;
            double z = vector.Z;
            // A near-zero vector fails normalization and is left unmodified. Nonzero vectors are
            // written back as floats.
            if (Normalize(ref x, ref y, ref z))
            {
                vector.X = (float)x;
                vector.Y = (float)y;
                vector.Z = (float)z;
            }
        }

        /// <summary>
        /// Azimuth is exported as X from the horizontal solver. In Vintage Story coordinates,
        /// 0° is world -Z (the fixed marker/south direction) and X increases clockwise, so the
        /// native azimuth is already clockwise from south and matches the default level sextant.
        /// </summary>
        private static double ResolveAzimuthRadians(float xValue)
        {
            // The C# remainder keeps the sign, so the result is not forced positive. For example,
            // 400 gives 40°, but -30 stays -30° (about -0.524 rad).
            return xValue % 360d * GameMath.DEG2RAD;
        }

        private static double ResolveAltitudeRadians(float yValue)
        {
            // Altitude is limited to ±89° before conversion, like declination.
            return GameMath.Clamp(yValue, -89f, 89f) * (double)GameMath.DEG2RAD;
        }

        private double ResolveObserverLatitudeRadians(double worldZ)
        {
            // In SolarPlane mode, the latitude cached from the solar plane replaces the
            // position-based one, but only once that cache has a value.
            if (ConfigLoader.Config.CelestialNorthAlignment == CelestialNorthAlignmentMode.SolarPlane && cachedSolarLatitudeRad != null)
                return cachedSolarLatitudeRad.Value;

            return Celestial.RelativeSkyCoordinates.ResolveRelativeLatitudeRadians(capi.World, worldZ);
        }

        private double ResolveLocalSiderealRadians(double worldX)
        {
            return ResolveLocalSiderealRadians(worldX, capi.World.Calendar.TotalDays);
        }

        /// <summary>
        /// Returns the angle, in radians, that each object's RA is subtracted from to get its hour
        /// angle. The result is not wrapped to a range, so callers pass the difference through
        /// NormalizeRadians.
        /// </summary>
        private double ResolveLocalSiderealRadians(double worldX, double totalDays)
        {
            var calendar = capi.World.Calendar;
            double daysPerYear = calendar.DaysPerYear;
            // A nonzero configured equinox day wins. A configured 0 means the detected vanilla day
            // is used, or 0 if none has been cached.
            double equinoxDay = ConfigLoader.Config.EquinoxDayOfYear != 0
                ? ConfigLoader.Config.EquinoxDayOfYear
                : (cachedVanillaEquinoxDay ?? 0d);

            double totalDaysMod = totalDays % daysPerYear;
            // Brings negative totals into [0, daysPerYear).
            if (totalDaysMod < 0d) totalDaysMod += daysPerYear;

            double yearsSinceEquinox = (totalDaysMod - equinoxDay) / daysPerYear;
            // The fractional part stays in [0, 1) even before the equinox. For example, day 10
            // with equinox 20 and 84 days per year gives -0.119, which becomes 0.881.
            double yearFraction = yearsSinceEquinox - Math.Floor(yearsSinceEquinox);

            double longitudeDegrees = ResolveLongitudeDegrees(worldX);
            double totalHours = totalDays * calendar.HoursPerDay;
            // Hour of the current day. For example, totalDays 21.5 with 24-hour days gives 516
            // total hours and hourOfDay 12.
            double hourOfDay = totalHours - Math.Floor(totalHours / calendar.HoursPerDay) * calendar.HoursPerDay;
            // Longitude shifts local time by one hour per 15°.
            double localApparentHours = hourOfDay + (longitudeDegrees / 15d);

            // Worked example: 84-day year, equinox 0, totalDays 21.5, longitude 0, no offset. The
            // year fraction 0.256 gives 92.1°, the noon term is 0, and the result is about 1.608
            // rad. Local midnight would add 180°.
            return (yearFraction * 360d + (12d - localApparentHours) * 15d + ConfigLoader.Config.SkyboxRotationPhaseOffsetDegrees) * GameMath.DEG2RAD;
        }

        private double ResolveLongitudeDegrees(double worldX)
        {
            return Celestial.RelativeSkyCoordinates.ResolveRelativeLongitudeDegrees(capi.World, worldX);
        }

        /// <summary>
        /// Reads the public EarthAxialTilt field of the survival mod system by reflection. If the
        /// system is absent, the field is missing or its value is not a float, it logs a warning
        /// and returns the fallback constant. On success it logs the tilt in both radians and
        /// degrees.
        /// </summary>
        private static double ResolveBuiltInAxialTiltRadians(ICoreClientAPI capi)
        {
            var survivalCoreSystem = capi.ModLoader.GetModSystem("Vintagestory.GameContent.SurvivalCoreSystem");
            if (survivalCoreSystem == null)
            {
                capi.Logger.Warning("[AdAstra] Could not find SurvivalCoreSystem; using fallback axial tilt.");
                return EarthAxialTiltFallbackRadians;
            }

            var field = survivalCoreSystem.GetType().GetField("EarthAxialTilt");
            object? value = field?.GetValue(survivalCoreSystem);
            if (value is float tilt)
            {
                capi.Logger.Notification(
                    "[AdAstra] Using Vintage Story axial tilt: {0:0.0000} rad / {1:0.00} degrees.",
                    tilt,
                    tilt / GameMath.DEG2RAD);
                return tilt;
            }

            capi.Logger.Warning("[AdAstra] Could not read SurvivalCoreSystem.EarthAxialTilt; using fallback axial tilt.");
            return EarthAxialTiltFallbackRadians;
        }

        /// <summary>
        /// Treats the point as lying on the ecliptic, with latitude 0.
        /// </summary>
        private void EclipticToEquatorial(double eclipticLongitudeRad, out double rightAscensionRad, out double declinationRad)
        {
            EclipticToEquatorial(eclipticLongitudeRad, 0, out rightAscensionRad, out declinationRad);
        }

        /// <summary>
        /// Rotates ecliptic coordinates about the equinox direction by axialTiltRad. For example,
        /// with β = 0 and λ = 90°, RA is 90° and the declination equals the tilt; λ = 0 maps to RA
        /// 0, dec 0.
        /// </summary>
        private void EclipticToEquatorial(double eclipticLongitudeRad, double eclipticLatitudeRad, out double rightAscensionRad, out double declinationRad)
        {
            double sinLambda = Math.Sin(eclipticLongitudeRad);
            double cosLambda = Math.Cos(eclipticLongitudeRad);

            // Transform with the shared axial tilt.
            double sinBeta = Math.Sin(eclipticLatitudeRad);
            double cosBeta = Math.Cos(eclipticLatitudeRad);
            double cosTilt = Math.Cos(axialTiltRad);
            double sinTilt = Math.Sin(axialTiltRad);

            double sin = sinBeta * cosTilt + cosBeta * sinTilt * sinLambda;
            // Atan2 already returns a value in [-π, π]; NormalizeRadians leaves that range as is.
            rightAscensionRad = NormalizeRadians(Math.Atan2(sinLambda * cosTilt * cosBeta - sinBeta * sinTilt, cosLambda * cosBeta));
            // The declination is clamped just inside ±π/2 after a float cast.
            declinationRad = GameMath.Clamp((float)Math.Asin(sin), -1.5707788f, 1.5707788f);
        }

        /// <summary>
        /// Wraps an angle into [-π, π]. For example, 7 gives 0.717, 4 gives -2.283 and -4 gives
        /// 2.283. Exactly ±π is returned unchanged.
        /// </summary>
        private static double NormalizeRadians(double radians)
        {
            double value = radians % (Math.PI * 2d);
            if (value > Math.PI) return value - Math.PI * 2d;
            if (value < -Math.PI) return value + Math.PI * 2d;
            return value;
        }

        /// <summary>
        /// Both matrices are read as column-major 4×4 arrays with translation at indices 12–14, and
        /// the world point's w is taken as 1. Clip Z is never computed because only X, Y and W are
        /// needed. On failure both outputs stay 0.
        /// </summary>
        private static bool ProjectWorldToScreen(double worldX, double worldY, double worldZ, double[] viewMat, double[] projMat, float frameWidth, float frameHeight, out float screenX, out float screenY)
        {
            screenX = 0;
            screenY = 0;

            double viewX = viewMat[0] * worldX + viewMat[4] * worldY + viewMat[8] * worldZ + viewMat[12];
            double viewY = viewMat[1] * worldX + viewMat[5] * worldY + viewMat[9] * worldZ + viewMat[13];
            double viewZ = viewMat[2] * worldX + viewMat[6] * worldY + viewMat[10] * worldZ + viewMat[14];
            double viewW = viewMat[3] * worldX + viewMat[7] * worldY + viewMat[11] * worldZ + viewMat[15];

            double clipX = projMat[0] * viewX + projMat[4] * viewY + projMat[8] * viewZ + projMat[12] * viewW;
            double clipY = projMat[1] * viewX + projMat[5] * viewY + projMat[9] * viewZ + projMat[13] * viewW;
            double clipW = projMat[3] * viewX + projMat[7] * viewY + projMat[11] * viewZ + projMat[15] * viewW;
            // Points with w at or below almost zero are behind the camera, or so close to the eye
            // plane that dividing would blow up, so they are rejected.
            if (clipW <= 0.00001d)
                return false;

            double ndcX = clipX / clipW;
            double ndcY = clipY / clipW;
            // Accepts a 20% margin beyond the [-1, 1] NDC range, so points just off-screen still
            // project.
            if (ndcX < -1.2d || ndcX > 1.2d || ndcY < -1.2d || ndcY > 1.2d)
                return false;

            screenX = (float)((ndcX * 0.5d + 0.5d) * frameWidth);
            // Screen Y grows downward. For example, NDC (0, 0) in a 1920×1080 frame gives (960,
            // 540), and NDC (1, 1) gives (1920, 0).
            screenY = (float)((1.0d - (ndcY * 0.5d + 0.5d)) * frameHeight);
            return true;
        }

        /// <summary>
        /// A blank StarTexturePath uses the default path. A custom path that resolves to 0 gets one
        /// retry with the default, and 0 is returned only if that fails too.
        /// </summary>
        private int GetTextureId(ConstellationDefinition definition)
        {
            string path = string.IsNullOrWhiteSpace(definition.StarTexturePath)
                                ? ConfigLoader.Internal.DefaultStarTexturePath()
                                : definition.StarTexturePath;

            int textureId = GetTextureId(path);
            if (textureId == 0 && !string.IsNullOrWhiteSpace(definition.StarTexturePath))
            {
                textureId = GetTextureId(ConfigLoader.Internal.DefaultStarTexturePath());
            }

            return textureId;
        }

        private int GetTextureId(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return 0;
            // The cache also holds failures as 0 (stored below), so a missing path is not tried
            // again on every call.
            if (textureIdByPath.TryGetValue(path, out int cached))
                return cached;

            // Each set records a path on first use, which limits each log message to once per
            // path.
            if (loggedTexturePaths.Add(path))
            {
                capi.Logger.Notification("[AdAstra] Resolving star texture path: {0}", path);
            }

            foreach (var candidate in ExpandTextureCandidates(path))
            {
                try
                {
                    // Load exceptions are caught so the next candidate form can be tried. A
                    // success is cached under both the requested path and the candidate that
                    // worked.
                    int textureId = capi.Render.GetOrLoadTexture(new AssetLocation(candidate));
                    if (textureId != 0)
                    {
                        textureIdByPath[path] = textureId;
                        textureIdByPath[candidate] = textureId;
                        return textureId;
                    }
                }
                catch (Exception)
                {
                    // Try the next candidate form.
                }
            }

            textureIdByPath[path] = 0;
            if (missingTexturePaths.Add(path))
            {
                capi.Logger.Warning("No star texture candidates resolved for '{0}'. Falling back to outline rendering.", path);
            }

            return 0;
        }

        /// <summary>
        /// Mutable state of one meteor streak: head position and travel direction in world space,
        /// angular speed and length in radians, and age against its maximum. The colour defaults to
        /// opaque white and the shower code to an empty string.
        /// </summary>
        private sealed class ActiveMeteorStreak
        {
            public double HeadX;
            public double HeadY;
            public double HeadZ;
            public double TravelX;
            public double TravelY;
            public double TravelZ;
            public float AngularSpeedRad;
            public float LengthRad;
            public float Age;
            public float MaxAge;
            public Vec4f Color = new(1f, 1f, 1f, 1f);
            public string ShowerCode = string.Empty;
        }

        /// <summary>
        /// Per-particle parameters for a comet tail: offset along and across the tail, a size
        /// jitter, a twinkle phase and a lifetime.
        /// </summary>
        private sealed class ActiveCometParticle
        {
            public float DistanceAlongTail;
            public float PerpDirection;
            public float PerpScale;
            public float SizeJitter;
            public float TwinklePhase;
            public float Lifetime;
        }

        private void UpdateSmoothedSkyDarkness(float deltaTime, float targetDarkness)
        {
            // A negative value marks "not yet set", so the first call snaps straight to the
            // target.
            if (smoothedSkyDarkness < 0f)
            {
                smoothedSkyDarkness = targetDarkness;
                return;
            }

            float lerpSpeed = ConfigLoader.Internal.SkyDarknessLerpSpeed;
            // A lerp speed of 0 or less turns smoothing off.
            if (lerpSpeed <= 0f)
            {
                smoothedSkyDarkness = targetDarkness;
                return;
            }

            // The blend factor is clamped to 1, so a long frame snaps to the target rather than
            // overshooting. For example, speed 2 with dt 0.05 moves 0.2 toward 1.0, ending at
            // 0.28.
            smoothedSkyDarkness = GameMath.Lerp(
                smoothedSkyDarkness,
                targetDarkness,
                GameMath.Clamp(lerpSpeed * deltaTime, 0f, 1f)
            );
        }

        /// <summary>
        /// Maps sun elevation to sky darkness: 0 at or above the horizon, 1 at -18° or lower, and a
        /// smoothstep in between. For example, -9° gives 0.5 and -4.5° gives 0.156.
        /// </summary>
        private static float GetSkyDarknessFromSunElevation(float sunElevationDeg)
        {
            if (sunElevationDeg >= 0f)
            {
                return 0f;
            }

            if (sunElevationDeg <= -18f)
            {
                return 1f;
            }

            return SmoothStep(0f, 18f, -sunElevationDeg);
        }

        /// <summary>Angle in degrees between the given direction and the sun direction.</summary>
        private static float ComputeSunAngleDeg(double worldX, double worldY, double worldZ, Vec3f sunDir)
        {
            // The dot product is clamped so rounding cannot push Acos outside its domain. The
            // constant converts radians to degrees. Both vectors are treated as unit length.
            float cos = (float)Math.Clamp(worldX * sunDir.X + worldY * sunDir.Y + worldZ * sunDir.Z, -1.0, 1.0);
            return MathF.Acos(cos) * 57.2957764f;
        }

        /// <summary>Approximate sky surface brightness (mag/arcsec²) from sky darkness, sun angle and Bortle class.</summary>
        private static float ComputeSkyMpsas(float skyDarkness, float sunAngleDeg)
        {
            var internalCfg = ConfigLoader.Internal;
            // The Bortle class is clamped to 0..9. Classes 0 and 1 both use the dark reference,
            // and each class above 1 lowers it by the per-class amount; class 4, for example,
            // subtracts three steps.
            int bc = Math.Clamp(ConfigLoader.Config.BortleClass, 0, 9);
            float refMpsas =
                bc > 0 ? internalCfg.SkyReferenceDarkMpsas - (bc - 1) * internalCfg.SkyBortleMpsasPerClass : internalCfg.SkyReferenceDarkMpsas;

            float mpsasBase;
            // Darkness 0.7 splits two linear ramps. Below it, the value runs from the daytime
            // zenith to the twilight midpoint; above it, from the midpoint to the Bortle
            // reference. For example, darkness 0.85 lands halfway between midpoint and reference.
            if (skyDarkness >= 0.7f)
            {
                float t = (skyDarkness - 0.7f) / 0.3f;
                mpsasBase = GameMath.Lerp(internalCfg.SkyTwilightMpsasMidpoint, refMpsas, t);
            }
            else
            {
                float t = skyDarkness / 0.7f;
                mpsasBase = GameMath.Lerp(internalCfg.SkyDaytimeMpsasAtZenith, internalCfg.SkyTwilightMpsasMidpoint, t);
            }

            // near is 1 toward the sun and 0 beyond the configured range. Max(1, …) keeps the
            // divisor from being zero. The term is scaled by 1 - darkness, so it vanishes at full
            // night.
            float near = 1f - Math.Clamp(sunAngleDeg / Math.Max(1f, internalCfg.SkyNearSunAngleRangeDegrees), 0f, 1f);
            float nightFactor = 1f - skyDarkness;
            mpsasBase -= near * nightFactor * internalCfg.SkyNearSunMpsasReduction;

            return mpsasBase;
        }

        private static float ComputeSkyMagOffset(float skyDarkness, float sunAngleDeg)
        {
            float mpsasSky = ComputeSkyMpsas(skyDarkness, sunAngleDeg);
            // How many magnitudes brighter than the dark reference the sky is, floored at 0. Under
            // a Bortle class above 1 this stays positive even at full night.
            return Math.Max(0f, ConfigLoader.Internal.SkyReferenceDarkMpsas - mpsasSky);
        }

        /// <summary>
        /// Returns 0..1 visibility. A larger magnitude is fainter, and the sky offset makes objects
        /// fainter still. For example, threshold 6, object 4 and offset 1 give deltaMag 1; with a
        /// fade width of 0.5 that is fully visible, while deltaMag 0 gives 0.5.
        /// </summary>
        private static float ResolveMagnitudeVisibility(float skyDarkness, float sunAngleDeg, float objectMagnitude)
        {
            float skyMagOffset = ComputeSkyMagOffset(skyDarkness, sunAngleDeg);
            float visibleMag = objectMagnitude + skyMagOffset;
            float deltaMag = ResolveInstrumentVisibilityThreshold() - visibleMag;
            return SmoothStep(-ConfigLoader.Internal.SkyMagnitudeFadeWidth, ConfigLoader.Internal.SkyMagnitudeFadeWidth, deltaMag);
        }

        public (VisibleCelestialObject? nearest, double angleDegrees) FindNearestVisibleInDirection(
            double viewX, double viewY, double viewZ,
            double playerX, double playerY, double playerZ)
        {
            if (capi?.World?.Calendar == null)
            {
                // 360° signals that no object was found. The same value is returned when the list
                // is empty.
                return (null, 360d);
            }

            double latitudeRad = ResolveObserverLatitudeRadians(playerZ);
            double localSiderealRad = ResolveLocalSiderealRadians(playerX);
            SkyFrame frame = ResolveSkyFrame(latitudeRad, playerX, playerY, playerZ);
            IReadOnlyCollection<VisibleCelestialObject> objects = modSystem.GetVisibleCelestialObjectsNow(capi);

            VisibleCelestialObject? nearest = null;
            // Starting below -1 lets any object win, even one directly behind the view. The dot is
            // treated as a cosine, assuming unit vectors.
            double bestDot = -2.0;

            foreach (var obj in objects)
            {
                ResolveCelestialWorldDirection(
                    obj,
                    frame,
                    latitudeRad,
                    localSiderealRad,
                    playerX,
                    playerY,
                    playerZ,
                    out double dx,
                    out double dy,
                    out double dz);

                double dot = viewX * dx + viewY * dy + viewZ * dz;
                if (dot > bestDot)
                {
                    bestDot = dot;
                    nearest = obj;
                }
            }

            double angleDeg = nearest == null ? 360d : Math.Acos(Math.Clamp(bestDot, -1.0, 1.0)) * (180.0 / Math.PI);
            return (nearest, angleDeg);
        }

        /// <summary>
        /// Find the nearest <b>named</b> (non-generated) visible celestial object to the given view
        /// direction. Used by the sextant's target-lock HUD so it doesn't lock onto filler stars
        /// nobody cares about. Returns the object's definition (so the caller can resolve its
        /// display name via the lang key) plus the cosine of the angle to the view axis.
        /// Cosine returned in [-1, 1]; caller interprets via Math.Acos and configured FOV angle.
        /// </summary>
        public (CelestialObjectDefinition? nearest, double bestDot) FindNearestNamedInDirection(
            double viewX, double viewY, double viewZ,
            double playerX, double playerY, double playerZ)
        {
            if (capi?.World?.Calendar == null)
            {
                return (null, -1.0);
            }

            double latitudeRad = ResolveObserverLatitudeRadians(playerZ);
            double localSiderealRad = ResolveLocalSiderealRadians(playerX);
            SkyFrame frame = ResolveSkyFrame(latitudeRad, playerX, playerY, playerZ);
            IReadOnlyCollection<VisibleCelestialObject> objects = modSystem.GetVisibleCelestialObjectsNow(capi);

            CelestialObjectDefinition? nearest = null;
            // Starting at -1 with a strict > means an object exactly opposite the view is never
            // chosen. With no named objects the method returns (null, -1).
            double bestDot = -1.0;

            foreach (var obj in objects)
            {
                // Skip generated filler stars and any object without a name (shouldn't normally
                // happen since named ones always ship a name lang key, but belt & suspenders).
                if (obj.Definition.Generated || string.IsNullOrWhiteSpace(obj.Definition.NameLangKey))
                    continue;

                ResolveCelestialWorldDirection(
                    obj,
                    frame,
                    latitudeRad,
                    localSiderealRad,
                    playerX,
                    playerY,
                    playerZ,
                    out double dx,
                    out double dy,
                    out double dz);

                double dot = viewX * dx + viewY * dy + viewZ * dz;
                if (dot > bestDot)
                {
                    bestDot = dot;
                    nearest = obj.Definition;
                }
            }

            return (nearest, bestDot);
        }

        /// <summary>
        /// Field-guide hunt: within 10° of the view direction, resolve the nearest named visible
        /// object or star of a visible constellation, whichever dot-products higher.
        /// Only if neither is found does it fall back to the nearest unnamed generated object.
        /// </summary>
        public (ConstellationDefinition? nearestConstellation, CelestialObjectDefinition? nearestObject) FindNearestAtlasTargetInDirection(
            Vec3f view,
            double playerX, double playerY, double playerZ)
        {
            if (capi?.World?.Calendar == null)
            {
                return (null, null);
            }

            // cos 10° ≈ 0.985 is the acceptance cone. Only targets with a dot product above it
            // count.
            double minAccept = Math.Cos(10d * (Math.PI / 180.0));
            double latitudeRad = ResolveObserverLatitudeRadians(playerZ);
            double localSiderealRad = ResolveLocalSiderealRadians(playerX);
            SkyFrame frame = ResolveSkyFrame(latitudeRad, playerX, playerY, playerZ);

            ConstellationDefinition? nearestC = null;
            CelestialObjectDefinition? nearestO = null;
            // Constellation stars and named objects share one best score, so a later object
            // replaces an earlier star only if it is strictly closer. Each replacement clears the
            // other slot, so at most one result is non-null.
            double bestDot = minAccept;

            foreach (var vis in modSystem.GetVisibleConstellationsNow(capi))
            {
                foreach (var star in vis.Definition.Stars)
                {
                    // Stars with neither coordinate are skipped. The hour angle is the sidereal
                    // angle minus RA, wrapped to [-π, π].
                    if (!TryResolveEquatorial(star, out double ra, out double dec)) continue;
                    EquatorialToWorldDirection(
                        NormalizeRadians(localSiderealRad - ra),
                        dec,
                        frame,
                        out double wx,
                        out double wy,
                        out double wz);
                    double d = view.X * wx + view.Y * wy + view.Z * wz;
                    if (d > bestDot)
                    {
                        bestDot = d;
                        nearestC = vis.Definition;
                        nearestO = null;
                    }
                }
            }

            foreach (var obj in modSystem.GetVisibleCelestialObjectsNow(capi))
            {
                if (obj.Definition.Generated || string.IsNullOrWhiteSpace(obj.Definition.NameLangKey)) continue;
                ResolveCelestialWorldDirection(
                    obj,
                    frame,
                    latitudeRad,
                    localSiderealRad,
                    playerX,
                    playerY,
                    playerZ,
                    out double dx,
                    out double dy,
                    out double dz);
                double d = view.X * dx + view.Y * dy + view.Z * dz;
                if (d > bestDot)
                {
                    bestDot = d;
                    nearestO = obj.Definition;
                    nearestC = null;
                }
            }

            // Generated objects are considered only when no named target fell inside the cone, and
            // they must also lie within 10°.
            if (nearestC == null && nearestO == null)
            {
                double bestGen = minAccept;
                CelestialObjectDefinition? genBest = null;
                foreach (var obj in modSystem.GetVisibleCelestialObjectsNow(capi))
                {
                    if (!obj.Definition.Generated) continue;
                    ResolveCelestialWorldDirection(
                        obj,
                        frame,
                        latitudeRad,
                        localSiderealRad,
                        playerX,
                        playerY,
                        playerZ,
                        out double dx,
                        out double dy,
                        out double dz);
                    double d = view.X * dx + view.Y * dy + view.Z * dz;
                    if (d > bestGen)
                    {
                        bestGen = d;
                        genBest = obj.Definition;
                    }
                }
                nearestO = genBest;
            }

            return (nearestC, nearestO);
        }

        private static Vec4f ApplyAtmosphericScatter(
            Vec4f color,
            double worldY,
            float localDarkness,
            float strength)
        {
            if (strength <= 0f) return color;

            // Directions at or above world Y 0.4 are left alone, and at or below the horizon the
            // effect is full. For example, worldY 0.2 gives 0.5.
            float upwardness = 1f - GameMath.Clamp((float)worldY * 2.5f, 0f, 1f);
            if (upwardness < 0.005f) return color;

            float targetR, targetG, targetB;
            float denseT;

            // At darkness below 0.45 the target goes from daytime blue to orange. Between 0.45 and
            // 0.75 it holds orange and fades out, and from 0.75 the colour is returned unchanged.
            // For example, darkness 0.225 gives t 0.5, a target of about (0.77, 0.63, 0.54) and
            // denseT 0.85 × strength.
            if (localDarkness < 0.45f)
            {
                float t = localDarkness / 0.45f;
                targetR = GameMath.Lerp(0.53f, 1.0f, t);
                targetG = GameMath.Lerp(0.81f, 0.45f, t);
                targetB = GameMath.Lerp(0.98f, 0.10f, t);
                denseT = (1f - t * 0.3f) * strength;
            }
            else if (localDarkness < 0.75f)
            {
                float t = (localDarkness - 0.45f) / 0.30f;
                targetR = 1.0f;
                targetG = 0.45f;
                targetB = 0.10f;
                denseT = (1f - t) * strength;
            }
            else return color;

            // Blends under 0.005 are skipped, and any blend is capped at 65% of the target.
            float finalT = denseT * upwardness;
            if (finalT < 0.005f) return color;

            color.R = GameMath.Lerp(color.R, targetR, finalT * 0.65f);
            color.G = GameMath.Lerp(color.G, targetG, finalT * 0.65f);
            color.B = GameMath.Lerp(color.B, targetB, finalT * 0.65f);

            return color;
        }

        private static float AdjustDarknessForSunAngle(
            float globalDarkness,
            double worldX,
            double worldY,
            double worldZ,
            Vec3f sunDir)
        {
            float cosAngleFromSun = (float)(worldX * sunDir.X + worldY * sunDir.Y + worldZ * sunDir.Z);
            // Equals 1 at darkness 0.5 and falls to 0 at 0 and 1, so the sun's direction matters
            // most mid-twilight.
            float peakTwilight = 1f - Math.Abs(globalDarkness * 2f - 1f);
            // Looking toward the sun (cos > 0) lowers darkness, and looking away raises it. For
            // example, darkness 0.5, influence 0.2 and cos -1 give 0.7; the result is clamped to
            // 0..1.
            float boost = -cosAngleFromSun *
                          ConfigLoader.Internal.SunAngleTwilightInfluence *
                          peakTwilight;
            return GameMath.Clamp(globalDarkness + boost, 0f, 1f);
        }

        private Vec3f ComputeNormalizedSunDirection(double playerX, double playerY, double playerZ)
        {
            var sunPos = capi.World.Calendar.GetSunPosition(new Vec3d(playerX, playerY, playerZ), capi.World.Calendar.TotalDays);
            float len = sunPos.Length();
            // A near-zero sun vector becomes (0, 0, 0), so dot products against it come out 0.
            return len > 1e-6f ? new Vec3f(sunPos.X / len, sunPos.Y / len, sunPos.Z / len) : new Vec3f(0f, 0f, 0f);
        }

        private static float SmoothStep(float edge0, float edge1, float value)
        {
            // When the edges are equal or reversed this becomes a hard step at edge1.
            if (edge1 <= edge0)
            {
                return value >= edge1 ? 1f : 0f;
            }

            float t = GameMath.Clamp((value - edge0) / (edge1 - edge0), 0f, 1f);
            // Cubic Hermite curve 3t² − 2t³. For example, t 0.25 gives 0.156.
            return t * t * (3f - 2f * t);
        }

        private static Vec4f ColorFromKelvin(float kelvin, float brightness)
        {
            // The temperature is clamped to 1000–40000 K and scaled by 1/100 for the piecewise
            // fit. For example, 6600 K gives 66, which takes the first branch.
            float tempKelvin = GameMath.Clamp(kelvin, 1000f, 40000f) / 100f;
            float r;
            float g;
            float b;

            if (tempKelvin <= 66f)
            {
                r = 255f;
                // At 66 the green fit is about 255.6 and blue about 252.5, so 6600 K comes out
                // nearly white once clamped.
                g = 99.4708f * (float)Math.Log(tempKelvin) - 161.11957f;
                b = tempKelvin <= 19f
                    ? 0f
                    : 138.51773f * (float)Math.Log(tempKelvin - 10f) - 305.0448f;
            }
            else
            {
                r = 329.69873f * (float)Math.Pow(tempKelvin - 60f, -0.1332047592f);
                g = 288.12216f * (float)Math.Pow(tempKelvin - 60f, -0.0755148456f);
                b = 255f;
            }

            float rn = GameMath.Clamp(r / 255f * brightness, 0f, 1f);
            float gn = GameMath.Clamp(g / 255f * brightness, 0f, 1f);
            float bn = GameMath.Clamp(b / 255f * brightness, 0f, 1f);
            // Brightness scales RGB before clamping. Alpha has a floor of 0.3, so brightness 0
            // still gives alpha 0.3.
            float an = GameMath.Clamp(0.3f + brightness * 0.7f, 0f, 1f);

            return new Vec4f(rn, gn, bn, an);
        }

        private int GetDebugTextureId()
        {
            // Only a nonzero id is cached. While loading keeps failing, every call retries all the
            // candidates.
            if (debugTextureId != 0) return debugTextureId;

            foreach (var candidate in ExpandTextureCandidates(ConfigLoader.Internal.DefaultStarTexturePath()))
            {
                try
                {
                    debugTextureId = capi.Render.GetOrLoadTexture(new AssetLocation(candidate));
                    if (debugTextureId != 0) return debugTextureId;
                }
                catch
                {
                    // Keep trying alternate candidate forms before falling back to outlines.
                }
            }
            return 0;
        }

        /// <summary>
        /// Lazily yields up to three forms in order: the resolved load path, the original if it
        /// differs, and the original without ".png" if that differs from the load path. For
        /// example, "game:stars/star.png" yields "game:textures/stars/star.png",
        /// "game:stars/star.png" and "game:stars/star".
        /// </summary>
        private static IEnumerable<string> ExpandTextureCandidates(string path)
        {
            string loadPath = ResolveTextureLoadPath(path);
            yield return loadPath;
            if (!string.Equals(loadPath, path, StringComparison.OrdinalIgnoreCase))
                yield return path;
            if (path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                string withoutExtension = path[..^4];
                if (!string.Equals(withoutExtension, loadPath, StringComparison.OrdinalIgnoreCase))
                    yield return withoutExtension;
            }
        }

        /// <summary>
        /// Only paths with a domain prefix are rewritten, split at the first colon; anything else
        /// is returned as is. The asset part gains a "textures/" prefix and a ".png" suffix when
        /// they are missing.
        /// </summary>
        private static string ResolveTextureLoadPath(string path)
        {
            string normalized = path;
            int colonIndex = normalized.IndexOf(':');
            if (colonIndex < 0)
                return normalized;

            string domain = normalized[..colonIndex];
            string assetPath = normalized[(colonIndex + 1)..];
            if (!assetPath.StartsWith("textures/", StringComparison.OrdinalIgnoreCase))
                assetPath = "textures/" + assetPath;
            if (!assetPath.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                assetPath += ".png";
            return domain + ":" + assetPath;
        }

        /// <summary>
        /// Packs the clamped channels into a 32-bit ARGB value. Truncation maps 0.999 to 254, and
        /// alpha of 0.5 or more sets the sign bit, so the int is negative.
        /// </summary>
        private static int ColorToArgb(Vec4f color)
        {
            int a = (int)(GameMath.Clamp(color.A, 0f, 1f) * 255f);
            int r = (int)(GameMath.Clamp(color.R, 0f, 1f) * 255f);
            int g = (int)(GameMath.Clamp(color.G, 0f, 1f) * 255f);
            int b = (int)(GameMath.Clamp(color.B, 0f, 1f) * 255f);
            return (a << 24) | (r << 16) | (g << 8) | b;
        }
    }
}
