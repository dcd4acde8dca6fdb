/*
 * Keeps every object the sky draws and merges them into one list. Authored definitions are parsed
 * from JSON assets during Reload, and cluster definitions are expanded there into individual
 * stars. Runtime beacons are added and removed by map position. A seeded starfield and a set of
 * meteor showers are generated lazily on each GetVisibleObjects call and cached against the world
 * seed and the expected count. Reload must run before authored objects or cluster stars appear,
 * and SetConstellationDefinitions invalidates the shower cache. All randomness is made repeatable
 * by hashing the world seed with a salt string in FoldSeed and using the result as a Random seed.
 */
using AdAstra.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Common;
using AdAstra.Constellations;

namespace AdAstra.Celestial
{
    /// <summary>
    /// Service that manages the celestial objects of the sky.
    /// Loads authored JSON objects from the game assets, generates a deterministic starfield
    /// and meteor showers, and expands clusters into physical star instances.
    /// </summary>
    public class CelestialObjectService
    {
        // --- Constants ---
        const float GeneratedStarMinPixelSize = 4f;
        /// <summary>
        /// The pixel range is converted through LegacyGeneratedStarPixelSizeToAngularDegrees
        /// (×0.03), so 4 px becomes 0.12° and 12 px becomes 0.36° of angular size.
        /// </summary>
        const float GeneratedStarMaxPixelSize = 12f;

        // --- Properties ---
        public IReadOnlyCollection<CelestialObjectDefinition> AuthoredDefinitions
        {
            // Builds a new array on every call, with authored definitions first and runtime
            // beacons after them. Cluster definitions are included as they are, but their expanded
            // stars, the generated starfield and the generated showers are not.
            get
            {
                var allAuthored = authoredByCode.Values;
                var allBeacons = runtimeBeaconsByCode.Values;
                var combined = new CelestialObjectDefinition[allAuthored.Count + allBeacons.Count];
                int i = 0;
                foreach (var d in allAuthored) combined[i++] = d;
                foreach (var d in allBeacons) combined[i++] = d;
                return combined;
            }
        }

        // --- Fields ---
        private readonly ICoreAPI api;
        /// <summary>
        /// Keys compare case-insensitively, so two assets whose codes differ only in letter case
        /// share one entry, and the one read later replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, CelestialObjectDefinition> authoredByCode = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Runtime beacons are kept apart from authored assets so that AuthoredDefinitions can
        /// still report them while Reload wipes both.
        /// </summary>
        private readonly Dictionary<string, CelestialObjectDefinition> runtimeBeaconsByCode = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<CelestialObjectDefinition> generatedStarfield = new();
        /// <summary>
        /// long.MinValue marks the starfield as not yet generated, so the next
        /// EnsureGeneratedStarfield call rebuilds it.
        /// </summary>
        private long generatedForSeed = long.MinValue;
        private readonly List<CelestialObjectDefinition> generatedMeteorShowers = new();
        private long generatedShowersForSeed = long.MinValue;
        /// <summary>
        /// Rebuilt only by ExpandClusters, which only Reload calls, so it does not follow
        /// world-seed changes.
        /// </summary>
        private readonly List<CelestialObjectDefinition> expandedClusterStars = new();
        /// <summary>
        /// Supplies the numeric suffix of runtime beacon codes; Reload resets it to zero.
        /// </summary>
        private int runtimeBeaconSequence;
        private IReadOnlyList<ConstellationDefinition> cachedConstellations = Array.Empty<ConstellationDefinition>();

        /// <summary>
        /// Property names match regardless of case, and enums are read from strings under a
        /// camel-case policy; the true argument also lets integer enum values through.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
        };

        public CelestialObjectService(ICoreAPI api)
        {
            this.api = api;
        }

        /// <summary>
        /// Set constellation definitions so that constellation meteor showers can inherit
        /// their calendar positions from the constellation centroid.  This forces an
        /// immediate re-roll of generated showers (bypassing the seed-cache guard).
        /// </summary>
        public void SetConstellationDefinitions(IReadOnlyList<ConstellationDefinition> constellations)
        {
            // Only the shower cache is invalidated, because the starfield does not depend on
            // constellations. The list is held by reference and is read at the next shower
            // generation.
            cachedConstellations = constellations;
            generatedShowersForSeed = long.MinValue;
        }

        /// <summary>
        /// Reloads all celestial objects from config and assets.
        /// </summary>
        public void Reload()
        {
            // Every cache is dropped, including runtime beacons, so beacons placed before a reload
            // are lost.
            authoredByCode.Clear();
            runtimeBeaconsByCode.Clear();
            generatedStarfield.Clear();
            generatedForSeed = long.MinValue;
            generatedMeteorShowers.Clear();
            generatedShowersForSeed = long.MinValue;
            expandedClusterStars.Clear();
            runtimeBeaconSequence = 0;

            // Returning here leaves authored objects and cluster stars empty, but the starfield
            // and showers use separate config flags and can still be generated by
            // GetVisibleObjects.
            if (!ConfigLoader.Internal.EnableCelestialObjects)
            {
                api.Logger.Notification($"[AdAstra] Celestial objects disabled by config.");
                return;
            }

            var domain = ConfigLoader.Internal.CelestialObjectDomain;
            var path = ConfigLoader.Internal.CelestialObjectPath;
            var foundAssets = api.Assets.GetMany(path, domain);
            api.Logger.Notification("[AdAstra] Found {0} celestial object assets in {1}:{2}", foundAssets.Count, domain, path);

            foreach (var asset in foundAssets)
            {
                CelestialObjectDefinition? definition;
                try
                {
                    // Deserialize returns null for a JSON literal null; IsValid rejects that case
                    // along with definitions that have a blank code.
                    definition = JsonSerializer.Deserialize<CelestialObjectDefinition>(asset.ToText(), JsonOptions);
                }
                catch (Exception ex)
                {
                    api.Logger.Warning(
                        "Could not parse celestial object asset {0}: {1}",
                        asset.Location,
                        ex.Message);
                    // A parse failure skips only this asset; the remaining assets are still
                    // loaded.
                    continue;
                }

                if (!IsValid(definition))
                {
                    api.Logger.Warning("Skipping invalid celestial object asset {0}.", asset.Location);
                    continue;
                }

                // Indexer assignment rather than Add, so a later asset with an already-used code
                // replaces the earlier one instead of throwing.
                authoredByCode[definition.Code] = definition;
            }

            api.Logger.Notification("[AdAstra] Loaded {0} authored celestial objects.", authoredByCode.Count);

            // Expand clusters into stars now that we have their authoretative parameters.
            ExpandClusters();
        }

        /// <summary>
        /// Returns all celestial objects with their apparent brightness, sorted for drawing.
        /// </summary>
        public IReadOnlyCollection<VisibleCelestialObject> GetVisibleObjects(SkyQueryTime skyTime)
        {
            // The generated lists are refreshed before merging so that they match the current
            // world seed and config.
            EnsureGeneratedStarfield();
            EnsureGeneratedMeteorShowers();

            var results = new List<VisibleCelestialObject>();

            // 1. Collect authored objects (non-cluster, since clusters are replaced by their stars).
            foreach (var def in authoredByCode.Values)
            {
                // Clusters are left out because the stars in expandedClusterStars stand in for
                // them.
                if (def.Type == CelestialObjectType.Cluster)
                    continue;

                // Uses the magnitude scale in which a lower magnitude is brighter: magnitude 0
                // gives 1.0, 5 gives 0.01, and −2.5 gives 10.
                var brightness = MagnitudeToLinearBrightness(def.Magnitude);
                results.Add(new VisibleCelestialObject(def, brightness));
            }

            // 2. Add the expanded cluster stars.
            foreach (var star in expandedClusterStars)
            {
                var brightness = MagnitudeToLinearBrightness(star.Magnitude);
                results.Add(new VisibleCelestialObject(star, brightness));
            }

            // 2b. Add runtime beacon stars.
            foreach (var beacon in runtimeBeaconsByCode.Values)
            {
                var brightness = MagnitudeToLinearBrightness(beacon.Magnitude);
                results.Add(new VisibleCelestialObject(beacon, brightness));
            }

            // 3. Add the generated deterministic starfield when enabled.
            foreach (var generatedStar in generatedStarfield)
            {
                var brightness = MagnitudeToLinearBrightness(generatedStar.Magnitude);
                results.Add(new VisibleCelestialObject(generatedStar, brightness));
            }

            // 4. Add generated meteor showers.
            foreach (var shower in generatedMeteorShowers)
            {
                var brightness = MagnitudeToLinearBrightness(shower.Magnitude);
                results.Add(new VisibleCelestialObject(shower, brightness));
            }

            // Sort: generated stars first,
            // then by angular size ascending so larger objects are drawn on top.
            return results
                .OrderBy(entry => entry.Definition.Type == CelestialObjectType.Star && entry.Definition.Generated ? 0 : 1)
                .ThenBy(entry => entry.Definition.AngularSize)
                .ToList();
        }

        /// <summary>
        /// Ensures that generated stars are pre-populated if enabled.
        /// </summary>
        private void EnsureGeneratedStarfield()
        {
            // Clearing the list and resetting the sentinel ensures the starfield is rebuilt from
            // scratch if the option is turned on again.
            if (!ConfigLoader.Config.EnableGeneratedStarfield)
            {
                generatedStarfield.Clear();
                generatedForSeed = long.MinValue;
                return;
            }

            // With no world loaded, seed 0 is used, which gives a fixed starfield.
            var worldSeed = api.World?.Seed ?? 0;
            // The count is compared with the raw config value, so changing the configured star
            // count also triggers regeneration.
            if (generatedForSeed == worldSeed && generatedStarfield.Count == ConfigLoader.Config.GeneratedStarCount)
                return;

            generatedStarfield.Clear();
            generatedForSeed = worldSeed;

            // A negative configured count produces an empty starfield.
            var starCount = Math.Max(0, ConfigLoader.Config.GeneratedStarCount);
            // A salt separate from the meteor-shower salt gives the starfield its own random
            // stream for the same world seed.
            var seed = FoldSeed(worldSeed, ConfigLoader.Internal.GeneratedStarSeedSalt);
            var random = new Random(seed);
            for (var i = 0; i < starCount; i++)
            {
                // Right ascension is uniform over the full 24 h.
                var rightAscensionHours = random.NextDouble() * 24.0;
                // Taking asin of a uniform value in [−1, 1] spreads stars evenly over the sphere's
                // area rather than bunching them at the poles. A draw of 0.5 gives 0°, and a draw
                // of 1 gives 90°.
                var declinationDegrees = Math.Asin((random.NextDouble() * 2.0) - 1.0) * 180.0 / Math.PI;

                var minMag = ConfigLoader.Internal.GeneratedStarMinMagnitude;
                var maxMag = ConfigLoader.Internal.GeneratedStarMaxMagnitude;
                float magnitude;
                // With probability GeneratedStarBiasRatio, the magnitude comes from a narrow band
                // around the bias magnitude instead of the full range.
                if (random.NextDouble() < ConfigLoader.Internal.GeneratedStarBiasRatio)
                {
                    var center = ConfigLoader.Internal.GeneratedStarBiasMagnitude;
                    var halfW = ConfigLoader.Internal.GeneratedStarBiasHalfWidth;
                    var low = center - halfW;
                    var high = center + halfW;
                    // The sum of two uniform draws is triangular, so dividing it by two peaks at
                    // 0.5. For example, with center 5 and half-width 1, magnitudes fall between 4
                    // and 6, most often near 5.
                    var t = (float)random.NextDouble() + (float)random.NextDouble();
                    var tri = t * 0.5f;
                    magnitude = low + tri * (high - low);
                }
                else
                {
                    // Raising the draw to the power 2.5 pushes t toward 0, so results lean toward
                    // maxMag (the faint end). A draw of 0.5 gives t ≈ 0.18.
                    var distributionT = (float)Math.Pow(random.NextDouble(), 2.5);
                    magnitude = Lerp(maxMag, minMag, distributionT);
                }
                // The biased band can reach outside the configured magnitude range, so both
                // branches are clamped into it.
                magnitude = Math.Clamp(magnitude, minMag, maxMag);

                // The floor avoids dividing by zero when the minimum and maximum magnitudes are
                // equal.
                var magRange = Math.Max(0.000001f, maxMag - minMag);
                // The brightest magnitude (minMag) maps to 1 and the faintest to 0.
                var normalizedSize = 1f - ((magnitude - minMag) / magRange);
                // The 0.45 exponent enlarges mid-brightness stars. For example, normalized 0.5
                // becomes 0.73, giving about 9.9 px and roughly 0.30°.
                var angularSize = LegacyGeneratedStarPixelSizeToAngularDegrees(
                    Lerp(GeneratedStarMinPixelSize, GeneratedStarMaxPixelSize, MathF.Pow(normalizedSize, 0.45f)));
                // Opacity follows the same normalized brightness with a gentler 0.7 exponent.
                var opacity = Lerp(
                    ConfigLoader.Internal.GeneratedStarMinOpacity,
                    ConfigLoader.Internal.GeneratedStarMaxOpacity,
                    MathF.Pow(normalizedSize, 0.7f));

                // The order and number of random draws per star, including the two consumed by
                // GenerateStarTemperature, determine every later star. Adding or reordering a draw
                // changes the whole starfield for an existing seed.
                generatedStarfield.Add(new CelestialObjectDefinition
                {
                    Code = $"generated-star-{i:0000}",
                    NameLangKey = string.Empty,
                    Type = CelestialObjectType.Star,
                    RightAscensionHours = (float)rightAscensionHours,
                    DeclinationDegrees = (float)declinationDegrees,
                    Magnitude = magnitude,
                    ColorTemperature = GenerateStarTemperature(random),
                    TexturePath = ConfigLoader.Internal.PickStarTexturePath(HashCode.Combine(seed, i, 32343)),
                    AngularSize = angularSize,
                    Opacity = opacity,
                    Generated = true
                });
            }

            api.Logger.Notification(
                "[AdAstra] Generated {0} deterministic starfield stars for world seed {1}.",
                generatedStarfield.Count,
                worldSeed);
        }

        /// <summary>
        /// Ensures that generated meteor showers are pre-populated if enabled.
        /// Includes both world-level randomized showers and constellation-inherited ones.
        /// </summary>
        private void EnsureGeneratedMeteorShowers()
        {
            // Same reset pattern as the starfield: when disabled, the list is cleared and the
            // sentinel forces a rebuild once the option is enabled again.
            if (!ConfigLoader.Internal.EnableGeneratedMeteorShowers)
            {
                generatedMeteorShowers.Clear();
                generatedShowersForSeed = long.MinValue;
                return;
            }

            var worldSeed = api.World?.Seed ?? 0;
            // Falls back to 384 days when there is no world or calendar.
            var daysPerYear = api.World?.Calendar?.DaysPerYear ?? 384;
            var showerCount = Math.Max(0, ConfigLoader.Internal.GeneratedSkyShowerCount);
            // Constellation showers are expected one per cached constellation, and only while they
            // are enabled.
            var constellationShowerCount = ConfigLoader.Internal.EnableConstellationMeteorShowers
                ? cachedConstellations.Count : 0;
            var totalExpected = showerCount + constellationShowerCount;

            if (generatedShowersForSeed == worldSeed && generatedMeteorShowers.Count == totalExpected)
                return;

            generatedMeteorShowers.Clear();
            generatedShowersForSeed = worldSeed;

            // Uses its own salt so that shower rolls are independent of the starfield rolls.
            var seed = FoldSeed(worldSeed, ConfigLoader.Internal.GeneratedMeteorShowerSeedSalt);
            var random = new Random(seed);

            // --- 1. World-level randomized showers ---
            var minRate = ConfigLoader.Internal.GeneratedSkyShowerMinRate;
            var maxRate = ConfigLoader.Internal.GeneratedSkyShowerMaxRate;

            for (var i = 0; i < showerCount; i++)
            {
                var rightAscensionHours = (float)(random.NextDouble() * 24.0);
                var declinationDegrees = (float)(Math.Asin((random.NextDouble() * 2.0) - 1.0) * 180.0 / Math.PI);

                // Distribute peaks evenly across the calendar year with jitter
                var peakDay = (float)((i + random.NextDouble() * 0.5 + 0.25) / showerCount * daysPerYear);
                // The peak rate is uniform between the configured minimum and maximum.
                var peakRate = (float)(minRate + random.NextDouble() * (maxRate - minRate));
                var halfWidthDays = (float)(3.0 + random.NextDouble() * 4.0);

                // Visual trail shape — deterministic via the same RNG
                var streakLength = (float)(3.0 + random.NextDouble() * 3.0);
                var streakSpeed = (float)(20.0 + random.NextDouble() * 25.0);
                var streakFade = (float)(0.8 + random.NextDouble() * 1.2);
                var spreadRadius = (float)(55.0 + random.NextDouble() * 20.0);

                // Shower magnitude falls in [−1, 1) and color temperature in [5500, 9000) K.
                generatedMeteorShowers.Add(new CelestialObjectDefinition
                {
                    Code = $"generated-shower-{i:0000}",
                    Type = CelestialObjectType.MeteorShower,
                    MotionModel = CelestialMotionModel.Static,
                    RightAscensionHours = rightAscensionHours,
                    DeclinationDegrees = declinationDegrees,
                    MeteorShowerPeakDay = peakDay,
                    MeteorShowerHalfWidthDays = halfWidthDays,
                    MeteorShowerPeakRate = peakRate,
                    MeteorStreakLengthDegrees = streakLength,
                    MeteorStreakSpeedDegreesPerSecond = streakSpeed,
                    MeteorStreakFadeSeconds = streakFade,
                    MeteorSpreadRadiusDegrees = spreadRadius,
                    Magnitude = (float)(-1.0 + random.NextDouble() * 2.0),
                    ColorTemperature = (float)(5500.0 + random.NextDouble() * 3500.0),
                    Generated = true,
                });
            }

            // --- 2. Constellation-inherited meteor showers ---
            if (ConfigLoader.Internal.EnableConstellationMeteorShowers)
            {
                var cMin = ConfigLoader.Internal.ConstellationShowerMinRate;
                var cMax = ConfigLoader.Internal.ConstellationShowerMaxRate;

                // Each constellation has its own Random seeded from the world seed and its code.
                // Its shower parameters therefore do not shift when other constellations are added
                // or removed.
                foreach (var constellation in cachedConstellations)
                {
                    // Constellations with no positioned stars, or with a degenerate centroid, get
                    // no shower.
                    if (!TryComputeConstellationCentroid(constellation, out var centroidRA, out var centroidDec))
                        continue;

                    // The peak day is derived from the centroid RA shifted by 12h,
                    // mapped onto the calendar year.
                    var peakDayFraction = ((centroidRA + 12.0) % 24.0) / 24.0;
                    var peakDay = (float)(peakDayFraction * daysPerYear);

                    // Stable rate seeded from the world seed and constellation code.
                    var rateSeed = FoldSeed(worldSeed, constellation.Code);
                    var rateRandom = new Random(rateSeed);
                    var peakRate = (float)(cMin + rateRandom.NextDouble() * (cMax - cMin));

                    generatedMeteorShowers.Add(new CelestialObjectDefinition
                    {
                        Code = $"shower-{constellation.Code}",
                        Type = CelestialObjectType.MeteorShower,
                        MotionModel = CelestialMotionModel.Static,
                        RightAscensionHours = (float)centroidRA,
                        DeclinationDegrees = (float)centroidDec,
                        MeteorShowerPeakDay = peakDay,
                        MeteorShowerHalfWidthDays = (float)(4.0 + rateRandom.NextDouble() * 4.0),
                        MeteorShowerPeakRate = peakRate,
                        MeteorStreakLengthDegrees = (float)(2.5 + rateRandom.NextDouble() * 3.0),
                        MeteorStreakSpeedDegreesPerSecond = (float)(15.0 + rateRandom.NextDouble() * 30.0),
                        MeteorStreakFadeSeconds = (float)(0.8 + rateRandom.NextDouble() * 1.4),
                        MeteorSpreadRadiusDegrees = (float)(50.0 + rateRandom.NextDouble() * 25.0),
                        Magnitude = (float)(-0.5 + rateRandom.NextDouble() * 2.0),
                        ColorTemperature = (float)(5000.0 + rateRandom.NextDouble() * 5000.0),
                        Generated = true,
                    });
                }
            }

            // The constellation count is derived as the total minus the sky showers, so it
            // reflects any constellations that were skipped.
            api.Logger.Notification(
                "[AdAstra] Generated {0} meteor showers ({1} sky + {2} constellation) for world seed {3}.",
                generatedMeteorShowers.Count, showerCount, generatedMeteorShowers.Count - showerCount,
                worldSeed);
        }

        /// <summary>
        /// Explodes cluster definitions into individual star instances.
        /// </summary>
        private void ExpandClusters()
        {
            // Rebuilt from authored clusters only, so it requires authoredByCode to be populated
            // first.
            expandedClusterStars.Clear();

            foreach (var cluster in authoredByCode.Values)
            {
                if (cluster.Type != CelestialObjectType.Cluster)
                    continue;

                // Clusters with no stars or a non-positive radius produce nothing.
                if (cluster.ClusterStarCount <= 0 || cluster.ClusterRadiusDegrees <= 0f)
                    continue;

                // The world seed is fixed at 0, so a cluster's stars are laid out the same in
                // every world.
                var seed = FoldSeed(0, cluster.Code);
                var random = new Random(seed);
                // The cosine of declination widens RA offsets away from the equator. Its 0.05
                // floor limits that stretch near the poles: at 60°, the cosine is 0.5, so a 1°
                // offset becomes 2° of RA, or about 0.133 h.
                var cosDec = Math.Max(0.05f, MathF.Cos(cluster.DeclinationDegrees * MathF.PI / 180f));

                for (var star = 0; star < cluster.ClusterStarCount; star++)
                {
                    // A uniform draw raised to 0.6 keeps stars slightly more concentrated toward
                    // the center than an even spread over the disk would (that would use 0.5). A
                    // draw of 0.25 lands at about 0.44 of the radius.
                    var radius = MathF.Pow((float)random.NextDouble(), 0.6f) * cluster.ClusterRadiusDegrees;
                    var angle = (float)random.NextDouble() * 2f * MathF.PI;

                    var offsetX = radius * MathF.Cos(angle);
                    var offsetY = radius * MathF.Sin(angle);

                    // Dividing by 15 converts degrees to hours, since one hour of RA is 15°.
                    var starRa = cluster.RightAscensionHours + (offsetX / cosDec / 15f);
                    // These checks wrap the result back into [0, 24) after the offset.
                    if (starRa < 0f) starRa += 24f;
                    if (starRa >= 24f) starRa -= 24f;

                    // Declination is clamped rather than wrapped over the pole, and it stays short
                    // of ±90°.
                    var starDec = Math.Clamp(cluster.DeclinationDegrees + offsetY, -89.9f, 89.9f);

                    // The variance lies within ±half the spread around the average magnitude; the
                    // color variance below works the same way.
                    var magVariance = (((float)random.NextDouble() - 0.5f) * cluster.ClusterStarMagnitudeSpread);
                    var starMagnitude = cluster.ClusterStarMagnitudeAvg + magVariance;

                    var colorVariance = (((float)random.NextDouble() - 0.5f) * cluster.ClusterStarColorTempSpread);
                    var starTemperature = cluster.ClusterStarColorTempBase + colorVariance;

                    // Star codes carry at least a two-digit index suffix after the cluster code.
                    expandedClusterStars.Add(new CelestialObjectDefinition
                    {
                        Code = $"{cluster.Code}-{star:00}",
                        NameLangKey = string.Empty,
                        Type = CelestialObjectType.Star,
                        RightAscensionHours = starRa,
                        DeclinationDegrees = starDec,
                        Magnitude = starMagnitude,
                        ColorTemperature = starTemperature,
                        TexturePath = ConfigLoader.Internal.PickStarTexturePath(HashCode.Combine(seed, star)),
                        AngularSize = LegacyGeneratedStarPixelSizeToAngularDegrees(6.0f),
                        Opacity = 1.0f,
                        Generated = true
                    });
                }
            }

            // Logs only when at least one star was produced.
            if (expandedClusterStars.Count > 0)
            {
                api.Logger.Notification(
                    "[AdAstra] Expanded {0} cluster(s) into {1} stars.",
                    authoredByCode.Values.Count(d => d.Type == CelestialObjectType.Cluster),
                    expandedClusterStars.Count);
            }
        }

        /// <summary>
        /// Computes the average unit vector of a constellation's linked stars,
        /// projecting back to RA/Dec.
        /// </summary>
        private static bool TryComputeConstellationCentroid(
            ConstellationDefinition constellation,
            out double centroidRA,
            out double centroidDec)
        {
            // Averaging unit vectors instead of raw RA values handles wrap-around: stars at 23 h
            // and 1 h average to 0 h rather than 12 h.
            double sumX = 0, sumY = 0, sumZ = 0;
            int count = 0;

            foreach (var star in constellation.Stars)
            {
                // Stars without both coordinates are ignored and do not count toward the average.
                if (!star.RightAscensionHours.HasValue || !star.DeclinationDegrees.HasValue)
                    continue;

                var raRad = star.RightAscensionHours.Value * (Math.PI / 12.0);
                var decRad = star.DeclinationDegrees.Value * (Math.PI / 180.0);

                sumX += Math.Cos(decRad) * Math.Cos(raRad);
                sumY += Math.Cos(decRad) * Math.Sin(raRad);
                sumZ += Math.Sin(decRad);
                count++;
            }

            if (count == 0)
            {
                centroidRA = 0;
                centroidDec = 0;
                return false;
            }

            var magnitude = Math.Sqrt(sumX * sumX + sumY * sumY + sumZ * sumZ);
            // A near-zero sum, such as two opposite stars cancelling out, has no defined
            // direction, so no centroid is returned.
            if (magnitude < 1e-9)
            {
                centroidRA = 0;
                centroidDec = 0;
                return false;
            }

            // Atan2 yields −12 to 12 hours, and negative values are shifted into [0, 24).
            centroidRA = Math.Atan2(sumY, sumX) * (12.0 / Math.PI);
            if (centroidRA < 0) centroidRA += 24.0;

            // The clamp keeps floating-point rounding from pushing the ratio past ±1 before Asin
            // is taken.
            centroidDec = Math.Asin(Math.Clamp(sumZ / magnitude, -1.0, 1.0)) * (180.0 / Math.PI);
            return true;
        }

        // --- Static Brightness Helpers ---

        /// <summary>
        /// Converts astronomical apparent magnitude to linear brightness.
        /// </summary>
        private static float MagnitudeToLinearBrightness(float magnitude)
        {
            // Five magnitudes correspond to a factor of 100 in brightness; 10^(−0.4 × 5) = 0.01.
            return (float)Math.Pow(10.0, -0.4 * magnitude);
        }

        private static float LegacyGeneratedStarPixelSizeToAngularDegrees(float legacyPixelSize)
        {
            // The floor keeps every size at 0.01° or more; for example, 6 px becomes 0.18°.
            return Math.Max(0.01f, legacyPixelSize * 0.03f);
        }

        /// <summary>
        /// NotNullWhen(true) lets the caller use the definition without a null check once this
        /// returns true.
        /// </summary>
        private static bool IsValid([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] CelestialObjectDefinition? definition)
        {
            if (definition == null || string.IsNullOrWhiteSpace(definition.Code))
                return false;

            // Zenith-relative objects accept RA anywhere in [−24, 24], a wider range than the
            // default [0, 24).
            if (definition.MotionModel == CelestialMotionModel.SpawnZenithRelative)
            {
                if (float.IsNaN(definition.RightAscensionHours)
                    || float.IsInfinity(definition.RightAscensionHours)
                    || definition.RightAscensionHours < -24f
                    || definition.RightAscensionHours > 24f)
                    return false;

                if (float.IsNaN(definition.DeclinationDegrees)
                    || float.IsInfinity(definition.DeclinationDegrees)
                    || definition.DeclinationDegrees < -90f
                    || definition.DeclinationDegrees > 90f)
                    return false;

                return true;
            }

            // Beacon-relative objects are checked only on their azimuth and altitude offsets;
            // their RA and Dec are not checked.
            if (definition.MotionModel == CelestialMotionModel.BeaconRelative)
            {
                if (float.IsNaN(definition.BeaconAzimuthOffsetDegrees)
                    || float.IsInfinity(definition.BeaconAzimuthOffsetDegrees)
                    || definition.BeaconAzimuthOffsetDegrees < -360f
                    || definition.BeaconAzimuthOffsetDegrees > 360f)
                    return false;

                if (float.IsNaN(definition.BeaconAltitudeOffsetDegrees)
                    || float.IsInfinity(definition.BeaconAltitudeOffsetDegrees)
                    || definition.BeaconAltitudeOffsetDegrees < -90f
                    || definition.BeaconAltitudeOffsetDegrees > 90f)
                    return false;

                return true;
            }

            // All other motion models require RA in [0, 24) and Dec in [−90, 90], and reject NaN
            // and infinity.
            if (float.IsNaN(definition.RightAscensionHours)
                || float.IsInfinity(definition.RightAscensionHours)
                || definition.RightAscensionHours < 0f
                || definition.RightAscensionHours >= 24f)
                return false;

            if (float.IsNaN(definition.DeclinationDegrees)
                || float.IsInfinity(definition.DeclinationDegrees)
                || definition.DeclinationDegrees < -90f
                || definition.DeclinationDegrees > 90f)
                return false;

            return true;
        }

        /// <summary>
        /// Weighted buckets: about 8% of stars are 8500–12000 K, 20% are 6000–8500 K, 44% are
        /// 4300–6000 K and 28% are 2600–4300 K. Each call consumes exactly two draws.
        /// </summary>
        private static float GenerateStarTemperature(Random random)
        {
            var roll = random.NextDouble();
            if (roll < 0.08)
                return Lerp(8500f, 12000f, (float)random.NextDouble());
            if (roll < 0.28)
                return Lerp(6000f, 8500f, (float)random.NextDouble());
            if (roll < 0.72)
                return Lerp(4300f, 6000f, (float)random.NextDouble());

            return Lerp(2600f, 4300f, (float)random.NextDouble());
        }

        private static float Lerp(float from, float to, float amount)
        {
            // The amount is clamped, so the result stays between the endpoints; this also works
            // when from is greater than to, as with the maxMag-to-minMag mapping.
            return from + ((to - from) * Math.Clamp(amount, 0f, 1f));
        }

        private static int FoldSeed(long worldSeed, string salt)
        {
            // FNV-1a hash to fold the world seed and salt string into a stable stream ID.
            const ulong offset = 14695981039346656037ul;
            const ulong prime = 1099511628211ul;

            var hash = offset;
            void AddByte(byte value)
            {
                hash ^= value;
                hash *= prime;
            }

            // All eight bytes of the seed are hashed first, followed by the UTF-8 bytes of the
            // salt; a null salt hashes the same as an empty one.
            foreach (var b in BitConverter.GetBytes(worldSeed))
                AddByte(b);

            foreach (var b in Encoding.UTF8.GetBytes(salt ?? string.Empty))
                AddByte(b);

            // XOR-ing the high half into the low half lets all 64 bits affect the 32-bit result.
            // unchecked lets the narrowing cast drop the high bits without an overflow exception,
            // and the result may be negative.
            return unchecked((int)(hash ^ (hash >> 32)));
        }

        /// <summary>
        /// Adds a temporary runtime beacon at an anchor-relative position.
        /// The beacon uses BeaconRelative motion and the default star texture.
        /// </summary>
        public CelestialObjectDefinition AddRuntimeBeacon(double anchorRelativeX, double anchorRelativeZ)
        {
            // The counter is incremented before formatting, so the first code is
            // runtime-beacon-001; counts past 999 simply use more digits.
            runtimeBeaconSequence++;
            var code = $"runtime-beacon-{runtimeBeaconSequence:000}";
            var beacon = new CelestialObjectDefinition
            {
                Code = code,
                NameLangKey = string.Empty,
                Type = CelestialObjectType.Star,
                MotionModel = CelestialMotionModel.BeaconRelative,
                DisplayLayer = CelestialDisplayLayer.Stellar,
                AnchorX = anchorRelativeX,
                AnchorZ = anchorRelativeZ,
                BeaconAzimuthOffsetDegrees = 0f,
                BeaconAltitudeOffsetDegrees = 0f,
                Magnitude = 0.5f,
                ColorTemperature = 7800f,
                TexturePath = ConfigLoader.Internal.DefaultStarTexturePath(),
                AngularSize = 0.5f,
                Opacity = 1f,
                Generated = false
            };

            // Because codes come from an increasing counter, a new beacon never overwrites an
            // existing one between reloads.
            runtimeBeaconsByCode[code] = beacon;
            return beacon;
        }

        /// <summary>
        /// Removes the nearest runtime beacon within maxDistance of the given
        /// anchor-relative position. Returns the removed beacon,
        /// or null if nothing was in range.
        /// </summary>
        public CelestialObjectDefinition? RemoveNearestRuntimeBeacon(
            double anchorRelativeX,
            double anchorRelativeZ,
            double maxDistance)
        {
            string? bestCode = null;
            // Squared distances avoid a square root; a beacon exactly maxDistance away still
            // qualifies.
            var bestDistanceSq = maxDistance * maxDistance;

            foreach (var kvp in runtimeBeaconsByCode)
            {
                var beacon = kvp.Value;
                var dx = beacon.AnchorX - anchorRelativeX;
                var dz = beacon.AnchorZ - anchorRelativeZ;
                var distSq = (dx * dx) + (dz * dz);
                // The comparison uses <=, so when two beacons are equally near, the one enumerated
                // later is chosen.
                if (distSq <= bestDistanceSq)
                {
                    bestDistanceSq = distSq;
                    bestCode = kvp.Key;
                }
            }

            if (bestCode == null)
                return null;

            // Removal waits until the loop has finished, because modifying the dictionary during
            // foreach would throw.
            var removed = runtimeBeaconsByCode[bestCode];
            runtimeBeaconsByCode.Remove(bestCode);
            return removed;
        }
    }
}
