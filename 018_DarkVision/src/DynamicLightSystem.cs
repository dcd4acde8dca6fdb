/*
 * Estimates how much light from nearby sources reaches a player's eyes in the dark, as a single
 * float. GetDynamicLightLevel limits scans to the configured interval and returns the last result
 * in between. ScanNearbyLights skips everything when the player's own cell is already lit, then
 * walks the sources reported by DynamicLightDetector. For each source, sample cells on precomputed
 * rings around the light are tested for line of sight to the eye with a grid walk, in a horizontal
 * plane snapped to nearby floors and in a vertical plane facing the player, and the first visible
 * sample gives an intensity that falls off with ring index. The static ring table is rebuilt
 * whenever the configured ring count changes, and per-block solidity results are cached until the
 * next config update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace DarkVision;

public class DynamicLightSystem
{
    private readonly ICoreClientAPI capi;
    private DarkVisionConfig config;
    private DebugSystem debugSystem;
    /// <summary>
    /// When true, CalculateBillboard2D keeps testing every ring point instead of returning at the
    /// first visible one, and returns the best contribution found; combined with particles this
    /// marks every visible sample.
    /// </summary>
    public bool ShowAllRings { get; set; }
    /// <summary>
    /// Spawns a short-lived particle at each sample cell that passes the line-of-sight test.
    /// </summary>
    public bool EnableDynamicLightParticles { get; set; }

    // Dynamic light detection components
    private DynamicLightDetector lightDetector;

    // Early exit light level thresholds
    private const int EARLY_EXIT_BLOCK_LIGHT = 12;
    /// <summary>
    /// Compared against time-of-day sun light after SunLightCompensation has been subtracted, not
    /// against the raw reading.
    /// </summary>
    private const int EARLY_EXIT_SUN_LIGHT = 6;
    /// <summary>
    /// Direction components smaller than this are replaced by plus or minus this value, so the
    /// divisions in HasLineOfSight never divide by zero.
    /// </summary>
    private const double DDA_EPSILON = 0.0001; // Epsilon for DDA direction component clamping

    /// <summary>
    /// Static and keyed by ring index 1 to DynamicLightsMaxRings; ring 0 is never stored because
    /// the light's own cell is tested directly. lastMaxRings records which ring count the table was
    /// built for.
    /// </summary>
    private static Dictionary<int, (int dx, int dz)[]> ringPatternCache = new();
    private static int lastMaxRings = 0;
    /// <summary>
    /// Ring r is sampled on a circle of radius r times this spacing, in blocks.
    /// </summary>
    private const float RING_SPACING = 1.0f; // Distance between ring points

    // Block code cache for transparency checking
    private Dictionary<int, string> blockCodeCache = new();
    /// <summary>
    /// Keyed by block id; cleared in UpdateConfig because the result depends on the
    /// TransparentBlocks list, whereas blockCodeCache holds only values read from the block itself.
    /// </summary>
    private Dictionary<int, bool> blockSolidityCache = new();
    /// <summary>
    /// Reused for every block lookup in HasLineOfSight instead of allocating a position per step.
    /// </summary>
    private readonly BlockPos tempLosPos = new BlockPos(0);

    // Dynamic light debug tracking
    private long lastDynamicLightDebugMs = 0;
    /// <summary>
    /// At most one debug line per 2000 ms, however many scans run.
    /// </summary>
    private const long DYNAMIC_LIGHT_DEBUG_INTERVAL = 2000;

    // Dynamic light scan caching (reduces flash from rapid ring updates)
    private long lastScanMs = 0;
    /// <summary>
    /// Value handed back by GetDynamicLightLevel between scans.
    /// </summary>
    private float cachedDynamicLight = 0f;

    /// <summary>
    /// Ring patterns are built here so ringPatternCache is filled before the first scan indexes it.
    /// </summary>
    public DynamicLightSystem(ICoreClientAPI api, DarkVisionConfig config, DebugSystem debug)
    {
        capi = api;
        this.config = config;
        debugSystem = debug;
        lightDetector = new DynamicLightDetector(api, config, debug);
        PreCalculateRingPatterns();
    }

    /// <summary>
    /// The solidity cache is dropped because the transparency list may differ; ring patterns are
    /// rebuilt only when the ring count changed, since they depend on nothing else in the config.
    /// </summary>
    public void UpdateConfig(DarkVisionConfig newConfig)
    {
        config = newConfig;
        lightDetector.UpdateConfig(newConfig);
        blockSolidityCache.Clear();
        if (lastMaxRings != config.DynamicLightsMaxRings)
        {
            PreCalculateRingPatterns();
        }
    }

    /// <summary>
    /// For each ring, samples evenly spaced angles, floors the coordinates to block offsets and
    /// keeps the unique pairs; the pairs are relative to the light and are applied later along a
    /// plane's right and up axes.
    /// </summary>
    private void PreCalculateRingPatterns()
    {
        ringPatternCache.Clear();
        int maxRings = config.DynamicLightsMaxRings;
        lastMaxRings = maxRings;

        for (int ring = 1; ring <= maxRings; ring++)
        {
            // About one sample per half block of circumference, at least 8: ring 1 gives max(8,
            // ceil(12.57)) = 13 angles, ring 3 gives ceil(37.70) = 38.
            int points = Math.Max(8, (int)Math.Ceiling(2 * Math.PI * ring / 0.5));
            var horizontalOffsets = new HashSet<(int dx, int dz)>();

            // Calculate horizontal offsets (X, Z) on circle perimeter
            for (int i = 0; i < points; i++)
            {
                double angle = 2 * Math.PI * i / points;
                double x = Math.Cos(angle) * ring * RING_SPACING;
                double z = Math.Sin(angle) * ring * RING_SPACING;

                // Convert to block offsets
                int dx = (int)Math.Floor(x);
                int dz = (int)Math.Floor(z);
                // Flooring maps neighbouring angles to the same cell, so the set drops duplicates
                // and the stored array is usually shorter than the angle count.
                horizontalOffsets.Add((dx, dz));
            }

            ringPatternCache[ring] = horizontalOffsets.ToArray();
        }
    }

    /// <summary>
    /// Returns 0 for a missing player or position, or when disabled, without touching the cache.
    /// Example with a 250 ms interval: calls at 1000, 1100 and 1300 scan, reuse the cached value,
    /// and scan again.
    /// </summary>
    public float GetDynamicLightLevel(EntityPlayer player, long nowMs)
    {
        if (player == null || player.Pos == null) return 0;
        if (!config.DynamicLightsEnabled) return 0;

        // Update cache at configured interval (reduces rapid ring recalculations)
        if (nowMs - lastScanMs < config.DynamicLightsUpdateInterval)
        {
            return cachedDynamicLight;
        }
        // The timestamp is stored before scanning, so the next interval counts from the start of
        // this scan.
        lastScanMs = nowMs;

        float contribution = ScanNearbyLights(player, nowMs);
        cachedDynamicLight = contribution;
        return contribution;
    }

    private float ScanNearbyLights(EntityPlayer player, long nowMs)
    {
        var playerFeetPos = player.Pos.XYZ;
        var playerEyePos = playerFeetPos.AddCopy(player.LocalEyePos);
        BlockPos playerCheckPos = player.Pos.AsBlockPos;
        // Both readings are taken at the block containing the player's feet.
        int blockLight = capi.World.BlockAccessor.GetLightLevel(playerCheckPos, EnumLightLevelType.OnlyBlockLight);
        int rawSunLight = capi.World.BlockAccessor.GetLightLevel(playerCheckPos, EnumLightLevelType.TimeOfDaySunLight);
        // Example: raw sun light 8 with compensation 3 gives 5, below the threshold of 6, so
        // scanning continues.
        int sunLight = rawSunLight - (int)config.SunLightCompensation; // compensated for vanilla skylightstrength formula

        if (blockLight >= EARLY_EXIT_BLOCK_LIGHT || sunLight >= EARLY_EXIT_SUN_LIGHT)
        {
            return 0; // Too bright for dynamic light detection
        }

        // Detect all light sources
        var lightSources = lightDetector.DetectLightSources(player, playerFeetPos, playerEyePos, nowMs);

        // Counts every source examined, including those that contribute nothing, so at most
        // DynamicLightsMaxSources sources are checked, in the order the detector returns them.
        int processed = 0;
        foreach (var source in lightSources)
        {
            if (processed >= config.DynamicLightsMaxSources) break;
            processed++;

            // Calculate contribution using billboard algorithm with LOS and occlusion checks
            float lightContribution = CalculateBillboardLightContribution(
                source.Position,
                playerEyePos,
                source.Intensity,
                source.Distance);

            if (lightContribution > 0)
            {
                // Apply distance-based penalty multiplier to scale FPS light penalty
                float distanceMultiplier = CalculateDistanceMultiplier(source.Distance);
                float scaledContribution = lightContribution * distanceMultiplier;

                // Uses its own timestamp, so logging stays at one line per interval.
                if (debugSystem.IsDebugEnabled && nowMs - lastDynamicLightDebugMs >= DYNAMIC_LIGHT_DEBUG_INTERVAL)
                {
                    lastDynamicLightDebugMs = nowMs;
                    capi.Logger.Notification(
                        $"[DarkVision] Dynamic light: {source.DebugName}, " +
                        $"Distance={source.Distance:F1}, " +
                        $"Intensity={source.Intensity:F1}, " +
                        $"RingContribution={lightContribution:F1}, " +
                        $"DistMult={distanceMultiplier:F2}, " +
                        $"FinalContribution={scaledContribution:F1}");
                }

                if (scaledContribution > 0)
                {
                    // The first source with a positive result ends the scan; later sources are not
                    // compared, so the value is not a maximum over all sources.
                    return scaledContribution;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Same formula as in EyeAdaptationSystem. Example with CloseRangeEnd 2, CloseRangeStart 5,
    /// RaycastMaxDistance 15, CloseRangeMultiplier 3: distance 10 gives (15 - 10) / 10 = 0.5,
    /// distance 3.5 gives 1 + 0.5 × 2 = 2, distance 1 gives 3, distance 15 gives 0.
    /// </summary>
    private float CalculateDistanceMultiplier(float distance)
    {
        // Max light penalty at player's position (distance=0), scaling down with distance
        // Closer sources have more relative impact on player's perception

        // Beyond max distance → no penalty
        if (distance >= config.RaycastMaxDistance)
        {
            return 0f;
        }

        // Linear interpolation between 1.0 (CloseRangeStart) and 0 (RaycastMaxDistance)
        if (distance >= config.CloseRangeStart)
        {
            // Interpolate between CloseRangeStart and RaycastMaxDistance
            // At distance=CloseRangeStart, penalty=1.0
            // At distance=RaycastMaxDistance, penalty=0
            float rangeRange = config.RaycastMaxDistance - config.CloseRangeStart;
            if (rangeRange <= 0f)
            {
                return 0f;
            }
            float multiplier = (config.RaycastMaxDistance - distance) / rangeRange;
            return Math.Clamp(multiplier, 0f, 1f);
        }

        // Very close (distance < CloseRangeEnd) → maximum penalty
        if (distance <= config.CloseRangeEnd)
        {
            return config.CloseRangeMultiplier;
        }

        // Between CloseRangeEnd and CloseRangeStart → interpolate to close-range multiplier
        // At distance = CloseRangeStart → penalty=1.0
        // At distance = CloseRangeEnd → penalty=CloseRangeMultiplier
        float range = config.CloseRangeStart - config.CloseRangeEnd;
        float closeMultiplier = (config.CloseRangeStart - distance) / range;
        return 1.0f + (closeMultiplier * (config.CloseRangeMultiplier - 1.0f));
    }

    /// <summary>
    /// Both planes are always evaluated and the larger result is kept, so a light visible in either
    /// plane counts.
    /// </summary>
    private float CalculateBillboardLightContribution(
        Vec3d lightPos,
        Vec3d playerEye,
        float baseLightIntensity,
        float playerDistance)
    {
        float horizontalContribution = CalculateBillboard2D(
            lightPos, playerEye, baseLightIntensity, true, playerDistance);

        float verticalContribution = CalculateBillboard2D(
            lightPos, playerEye, baseLightIntensity, false, playerDistance);

        return Math.Max(horizontalContribution, verticalContribution);
    }

    /// <summary>
    /// Walks the rings from the light's own cell outward, tests each sample cell's center for line
    /// of sight to the eye, and weights a visible sample by 1 - ring / maxRingCount.
    /// </summary>
    private float CalculateBillboard2D(
        Vec3d lightPos,
        Vec3d playerEye,
        float baseLightIntensity,
        bool useHorizontalPlane,
        float playerDistance)
    {
        Vec3d right, up;

        // The horizontal plane maps ring offsets dx and dz straight onto world X and Z.
        if (useHorizontalPlane)
        {
            right = new Vec3d(1, 0, 0);
            up = new Vec3d(0, 0, 1);
        }
        else
        {
            Vec3d toPlayer = new Vec3d(
                playerEye.X - lightPos.X,
                0,
                playerEye.Z - lightPos.Z);

            // When the eye is almost straight above or below the light, the horizontal direction
            // is undefined, so +Z is used instead of normalising a zero vector.
            if (toPlayer.Length() < 0.01)
            {
                toPlayer = new Vec3d(0, 0, 1);
            }
            else
            {
                toPlayer = toPlayer.Normalize();
            }

            Vec3d worldUp = new Vec3d(0, 1, 0);
            // World up crossed with the horizontal direction to the player is horizontal and
            // perpendicular to it, so the vertical plane stands upright and faces the player, with
            // dz mapped to world Y.
            right = worldUp.Cross(toPlayer).Normalize();
            up = worldUp;
        }

        // Adaptive ring count based on distance
        int maxRingCount;
        if (playerDistance >= config.DynamicLightsDistantThreshold)
        {
            maxRingCount = Math.Min(config.DynamicLightsDistantMaxRings,
                (int)Math.Min(baseLightIntensity, config.DynamicLightsMaxRings));
        }
        else
        {
            maxRingCount = (int)Math.Min(baseLightIntensity, config.DynamicLightsMaxRings);
        }

        float verticalBias = 0;
        if (useHorizontalPlane)
        {
            // Half the eye's height above the light, clamped to ±5: an eye 6 blocks above gives 3,
            // one 20 blocks above gives 5. It steers which floor FindTerrainPosition prefers.
            verticalBias = Math.Clamp((float)(playerEye.Y - lightPos.Y) * 0.5f, -5f, 5f);
        }

        int testedPoints = 0;
        int unobstructedPoints = 0;
        float bestContribution = 0;

        for (int ringIndex = 0; ringIndex <= maxRingCount; ringIndex++)
        {
            if (ringIndex == 0)
            {
                Vec3d centerPos = lightPos.Clone();
                BlockPos bp = new BlockPos(
                    (int)Math.Floor(centerPos.X),
                    (int)Math.Floor(centerPos.Y),
                    (int)Math.Floor(centerPos.Z));
                // The center of the light's own cell is used, so the grid walk starts in that
                // cell, which HasLineOfSight never tests for solidity.
                Vec3d cellCenter = new Vec3d(bp.X + 0.5, bp.Y + 0.5, bp.Z + 0.5);

                testedPoints++;
                if (HasLineOfSight(cellCenter, playerEye))
                {
                    unobstructedPoints++;
                    float contribution = baseLightIntensity;
                    if (contribution > bestContribution)
                    {
                        bestContribution = contribution;
                    }

                    if (EnableDynamicLightParticles)
                    {
                        VisualizeRingPoint(cellCenter, ringIndex);
                    }

                    // Without ShowAllRings the first visible sample decides the result.
                    if (!ShowAllRings)
                    {
                        return contribution;
                    }
                }
            }
            else
            {
                // Indexes only rings 1 to maxRingCount, which never exceeds DynamicLightsMaxRings
                // and so always has an entry.
                var horizontalOffsets = ringPatternCache[ringIndex];

                foreach (var offset in horizontalOffsets)
                {
                    int dx = offset.dx;
                    int dz = offset.dz;

                    // The offset is laid out along the plane axes chosen above, starting from the
                    // exact light position rather than from its cell center.
                    Vec3d testPos = lightPos.AddCopy(right * dx).Add(up * dz);

                    if (useHorizontalPlane)
                    {
                        // Samples in the horizontal plane are moved onto a nearby floor; the
                        // vertical gap is added to the ring radius, and samples whose combined
                        // radius exceeds the ring count are skipped. Example: ring 3 with the
                        // floor 4 blocks below gives sqrt(9 + 16) = 5, skipped when maxRingCount
                        // is 4.
                        Vec3d terrainSurfacePos = FindTerrainPosition(testPos, lightPos.Y, verticalBias);
                        float verticalDistanceToLight = Math.Abs((float)(terrainSurfacePos.Y - lightPos.Y));
                        float effectiveRadius = (float)Math.Sqrt(ringIndex * ringIndex + verticalDistanceToLight * verticalDistanceToLight);

                        if (effectiveRadius > maxRingCount)
                        {
                            continue;
                        }

                        testPos = terrainSurfacePos;
                    }

                    BlockPos blockPos = new BlockPos(
                        (int)Math.Floor(testPos.X),
                        (int)Math.Floor(testPos.Y),
                        (int)Math.Floor(testPos.Z));
                    Vec3d blockCenter = new Vec3d(blockPos.X + 0.5, blockPos.Y + 0.5, blockPos.Z + 0.5);

                    testedPoints++;
                    if (HasLineOfSight(blockCenter, playerEye))
                    {
                        unobstructedPoints++;

                        // maxRingCount is at least 1 whenever this loop reaches ring 1 or more.
                        // Example: intensity 12, maxRingCount 4, ring 1 gives 12 × 0.75 = 9; a
                        // visible point on the outermost ring gives 0 and, without ShowAllRings,
                        // still ends the search with 0.
                        float contribution = baseLightIntensity * Math.Max(0, 1 - ((float)ringIndex / maxRingCount));

                        if (contribution > bestContribution)
                        {
                            bestContribution = contribution;
                        }

                        if (EnableDynamicLightParticles)
                        {
                            VisualizeRingPoint(blockCenter, ringIndex);
                        }

                        if (!ShowAllRings)
                        {
                            return contribution;
                        }
                    }
                }
            }
        }

        // 0 when no sample was visible; with ShowAllRings, the largest contribution seen.
        return bestContribution;
    }

    /// <summary>
    /// Find actual terrain surface position (floor/ground) near horizontal position,
    /// selecting exact light plane + verticalBias (player's eye level)
    /// </summary>
    private Vec3d FindTerrainPosition(Vec3d horizontalPos, double lightY, float verticalBias)
    {
        // Looks in the sample's column for a floor, meaning a non-solid cell directly above a
        // solid one, starting at the light's block height. A positive bias searches upward from
        // offset 0 first and then downward; otherwise it searches downward from offset 1 first and
        // then upward. Each pass stops at its first floor.
        BlockPos searchPos = new BlockPos(
            (int)Math.Floor(horizontalPos.X),
            (int)Math.Floor(lightY),
            (int)Math.Floor(horizontalPos.Z)
        );

        // Each search reaches 3 blocks plus the bias in its own direction: bias 2.5 gives 6 up and
        // 3 down, bias -1.2 gives 3 up and 5 down.
        int searchUp = (int)Math.Ceiling(Math.Max(0, verticalBias)) + 3;
        int searchDown = (int)Math.Ceiling(Math.Abs(Math.Min(0, verticalBias))) + 3;

        // Returned unchanged, at the light's height, when neither pass finds a floor.
        Vec3d terrainPos = new Vec3d(horizontalPos.X, lightY, horizontalPos.Z);
        double exactPlaneDistance = double.MaxValue;

        if (verticalBias > 0)
        {
            for (int offset = 0; offset <= searchUp; offset++)
            {
                searchPos.Y = (int)Math.Floor(lightY) + offset;
                Block block = capi.World.BlockAccessor.GetBlock(searchPos);
                if (!IsSolidBlock(block))
                {
                    // Steps down to read the cell beneath, then restores Y so the loop's own
                    // position stays consistent.
                    searchPos.Y--;
                    Block below = capi.World.BlockAccessor.GetBlock(searchPos);
                    searchPos.Y++;

                    if (IsSolidBlock(below))
                    {
                        // Distance is measured from the candidate cell's integer Y to the target
                        // height lightY + verticalBias.
                        double distanceToTarget = Math.Abs(searchPos.Y - (lightY + verticalBias));
                        if (distanceToTarget < exactPlaneDistance)
                        {
                            exactPlaneDistance = distanceToTarget;
                            // The returned point sits at the center height of the empty cell above
                            // the floor.
                            terrainPos = new Vec3d(horizontalPos.X, searchPos.Y + 0.5, horizontalPos.Z);
                        }
                        break;
                    }
                }
            }

            // The second pass runs only when the first found no floor within 2 blocks of the
            // target, and it replaces the first result only if it lands closer.
            if (exactPlaneDistance < 2.0)
            {
                return terrainPos;
            }

            for (int offset = 1; offset <= searchDown; offset++)
            {
                searchPos.Y = (int)Math.Floor(lightY) - offset;

                // Stops below world height 0 instead of reading blocks there.
                if (searchPos.Y < 0)
                {
                    break;
                }

                Block block = capi.World.BlockAccessor.GetBlock(searchPos);

                if (!IsSolidBlock(block))
                {
                    searchPos.Y--;
                    Block below = capi.World.BlockAccessor.GetBlock(searchPos);
                    searchPos.Y++;

                    if (IsSolidBlock(below))
                    {
                        double distanceToTarget = Math.Abs(searchPos.Y - (lightY + verticalBias));
                        if (distanceToTarget < exactPlaneDistance)
                        {
                            exactPlaneDistance = distanceToTarget;
                            terrainPos = new Vec3d(horizontalPos.X, searchPos.Y + 0.5, horizontalPos.Z);
                        }
                        break;
                    }
                }
            }
        }
        else
        {
            // Same searches as above in the opposite order, used when the eye is level with or
            // below the light.
            for (int offset = 1; offset <= searchDown; offset++)
            {
                searchPos.Y = (int)Math.Floor(lightY) - offset;

                if (searchPos.Y < 0)
                {
                    break;
                }

                Block block = capi.World.BlockAccessor.GetBlock(searchPos);

                if (!IsSolidBlock(block))
                {
                    searchPos.Y--;
                    Block below = capi.World.BlockAccessor.GetBlock(searchPos);
                    searchPos.Y++;

                    if (IsSolidBlock(below))
                    {
                        double distanceToTarget = Math.Abs(searchPos.Y - (lightY + verticalBias));
                        if (distanceToTarget < exactPlaneDistance)
                        {
                            exactPlaneDistance = distanceToTarget;
                            terrainPos = new Vec3d(horizontalPos.X, searchPos.Y + 0.5, horizontalPos.Z);
                        }
                        break;
                    }
                }
            }

            if (exactPlaneDistance < 2.0)
            {
                return terrainPos;
            }

            for (int offset = 0; offset <= searchUp; offset++)
            {
                searchPos.Y = (int)Math.Floor(lightY) + offset;
                Block block = capi.World.BlockAccessor.GetBlock(searchPos);

                if (!IsSolidBlock(block))
                {
                    searchPos.Y--;
                    Block below = capi.World.BlockAccessor.GetBlock(searchPos);
                    searchPos.Y++;

                    if (IsSolidBlock(below))
                    {
                        double distanceToTarget = Math.Abs(searchPos.Y - (lightY + verticalBias));
                        if (distanceToTarget < exactPlaneDistance)
                        {
                            exactPlaneDistance = distanceToTarget;
                            terrainPos = new Vec3d(horizontalPos.X, searchPos.Y + 0.5, horizontalPos.Z);
                        }
                        break;
                    }
                }
            }
        }

        return terrainPos;
    }

    /// <summary>
    /// Null blocks, id 0 and air are non-solid and never cached. Otherwise the lower-cased block
    /// code is checked: ground storage, and any code containing an entry of TransparentBlocks
    /// compared case-insensitively, count as non-solid, and every other block counts as solid.
    /// Results are cached per block id.
    /// </summary>
    private bool IsSolidBlock(Block block)
    {
        if (block == null || block.Id == 0) return false;
        if (block.BlockMaterial == EnumBlockMaterial.Air) return false;

        if (blockSolidityCache.TryGetValue(block.Id, out bool cachedSolidity))
        {
            return cachedSolidity;
        }

        if (!blockCodeCache.TryGetValue(block.Id, out string? blockCode))
        {
            blockCode = block.Code.ToString().ToLower();
            blockCodeCache[block.Id] = blockCode;
        }

        bool isSolid = true;

        if (blockCode.Contains("groundstorage"))
        {
            isSolid = false;
        }
        else
        {
            foreach (var transparentBlock in config.TransparentBlocks)
            {
                // Substring match: an entry also matches any code that merely contains it.
                if (blockCode.Contains(transparentBlock.ToLower()))
                {
                    isSolid = false;
                    break;
                }
            }
        }

        blockSolidityCache[block.Id] = isSolid;
        return isSolid;
    }

    /// <summary>
    /// Walks the grid cells crossed by the segment in order, a standard voxel traversal, and
    /// returns false at the first solid cell in between. The starting cell and the target cell are
    /// never tested, so a light inside a solid block, or an eye inside one, does not block itself.
    /// </summary>
    private bool HasLineOfSight(Vec3d from, Vec3d to)
    {
        Vec3d diff = to - from;
        double dist = diff.Length();
        // Points closer than 0.01 are treated as visible.
        if (dist < 0.01) return true;
        diff = diff.Normalize();

        double dirX = Math.Abs(diff.X) < DDA_EPSILON ? (diff.X >= 0 ? DDA_EPSILON : -DDA_EPSILON) : diff.X;
        double dirY = Math.Abs(diff.Y) < DDA_EPSILON ? (diff.Y >= 0 ? DDA_EPSILON : -DDA_EPSILON) : diff.Y;
        double dirZ = Math.Abs(diff.Z) < DDA_EPSILON ? (diff.Z >= 0 ? DDA_EPSILON : -DDA_EPSILON) : diff.Z;

        int curX = (int)Math.Floor(from.X);
        int curY = (int)Math.Floor(from.Y);
        int curZ = (int)Math.Floor(from.Z);
        int targetX = (int)Math.Floor(to.X);
        int targetY = (int)Math.Floor(to.Y);
        int targetZ = (int)Math.Floor(to.Z);

        int stepX = dirX > 0 ? 1 : -1;
        int stepY = dirY > 0 ? 1 : -1;
        int stepZ = dirZ > 0 ? 1 : -1;

        // tMax is the ray distance to the first boundary on each axis, and tDelta the distance
        // between successive boundaries; both rely on the normalised direction. Example: from x =
        // 2.3 heading +X with dirX 0.5, tMaxX is 0.7 / 0.5 = 1.4 and tDeltaX is 2.
        double tMaxX = ((stepX > 0 ? curX + 1 : curX) - from.X) / dirX;
        double tMaxY = ((stepY > 0 ? curY + 1 : curY) - from.Y) / dirY;
        double tMaxZ = ((stepZ > 0 ? curZ + 1 : curZ) - from.Z) / dirZ;

        double tDeltaX = Math.Abs(1.0 / dirX);
        double tDeltaY = Math.Abs(1.0 / dirY);
        double tDeltaZ = Math.Abs(1.0 / dirZ);

        double t = 0;
        // t is the ray distance at which the current cell was entered, so the walk ends after the
        // last cell the segment reaches.
        while (t <= dist)
        {
            // Each axis only steps in one direction, so this excludes only the starting cell on
            // the first iteration.
            if (curX != (int)Math.Floor(from.X) || curY != (int)Math.Floor(from.Y) || curZ != (int)Math.Floor(from.Z))
            {
                if (!(curX == targetX && curY == targetY && curZ == targetZ))
                {
                    tempLosPos.Set(curX, curY, curZ);
                    Block block = capi.World.BlockAccessor.GetBlock(tempLosPos);

                    if (IsSolidBlock(block))
                    {
                        return false;
                    }
                }
            }

            // Steps along whichever axis reaches its next boundary first; on a tie between X and
            // Y, X is not the axis stepped.
            if (tMaxX < tMaxY)
            {
                if (tMaxX < tMaxZ)
                {
                    curX += stepX;
                    t = tMaxX;
                    tMaxX += tDeltaX;
                }
                else
                {
                    curZ += stepZ;
                    t = tMaxZ;
                    tMaxZ += tDeltaZ;
                }
            }
            else
            {
                if (tMaxY < tMaxZ)
                {
                    curY += stepY;
                    t = tMaxY;
                    tMaxY += tDeltaY;
                }
                else
                {
                    curZ += stepZ;
                    t = tMaxZ;
                    tMaxZ += tDeltaZ;
                }
            }
        }

        return true;
    }

    private void VisualizeRingPoint(Vec3d position, int ring)
    {
        if (!EnableDynamicLightParticles) return;

        // The red term drops and the blue term rises by 20 per ring, both kept within 0 to 255:
        // ring 0 gives 255, 255, 0 and ring 5 gives 155, 255, 100; from ring 13 on, both are at
        // their limits.
        int red = 255 - (ring * 20);
        int green = 255;
        int blue = ring * 20;
        int color = ColorUtil.ToRgba(200, Math.Max(0, red), green, Math.Min(255, blue));

        // One fixed-size cube particle with no motion, lasting half a second.
        capi.World.SpawnParticles(new SimpleParticleProperties
        {
            MinPos = position,
            AddPos = new Vec3d(0, 0, 0),
            MinVelocity = new Vec3f(0, 0, 0),
            LifeLength = 0.5f,
            MinQuantity = 1f,
            ParticleModel = EnumParticleModel.Cube,
            Color = color,
            MinSize = 2.0f,
            MaxSize = 2.0f
        });
    }
}
